/*
 * Declares an illumination setup view model whose constructor adds nothing to SetupViewModelBase.
 */
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public class IlluminationViewModel : SetupViewModelBase
    {
        public IlluminationViewModel()
        {
        }


    }
}
