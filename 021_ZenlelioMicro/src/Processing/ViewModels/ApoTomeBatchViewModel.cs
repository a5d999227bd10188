/*
 * Batch view model for ApoTomeBatchProcessing; only the parameterless constructor collapses the
 * default button, while the one taking a view model leaves it as it is.
 */
using System.Windows;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
  using Reflection;

  [DataContextEntry("ApoTomeBatchViewModel")]
  public class ApoTomeBatchViewModel : BatchableFunctionParametersViewModel<ApoTomeBatchProcessing>
  {
    public ApoTomeBatchViewModel(FunctionViewModel viewModel) : base(viewModel)
    {}

    public ApoTomeBatchViewModel()
    {
      DefaultButtonVisibility = Visibility.Collapsed;
    }
  }
}
