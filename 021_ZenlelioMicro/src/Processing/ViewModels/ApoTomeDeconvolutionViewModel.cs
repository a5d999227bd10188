/*
 * Deconvolution view model whose constructor installs a new ApoTomeDeconvolution as its function
 * and marks that function as having a view model.
 */
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
  [DataContextEntry("ApoTomeDeconvolutionViewModel")]
  public class ApoTomeDeconvolutionViewModel : DeconvolutionViewModel
  {
    public ApoTomeDeconvolutionViewModel()
    {
      Function = new ApoTomeDeconvolution();
      Function.SetHasViewModel();
    }
  }
}
