/*
 * Batch parameter view model for the AttachPsf function; both constructors leave all the work to
 * the generic batchable base.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
  using Reflection;

  [DataContextEntry("AttachPsfViewModel")]
  public class AttachPsfViewModel : BatchableFunctionParametersViewModel<AttachPsf>
  {
    public AttachPsfViewModel(FunctionViewModel functionViewModel) : base(functionViewModel)
    {}

    public AttachPsfViewModel()
    {}
  }
}
