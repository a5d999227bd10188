/*
 * Binds the MTBObjective3Correction1 device to the correction base and supplies only its display
 * name.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Reflection;

    [DeviceViewModel("MTBObjective3Correction1")]
    public class Objective3Correction1ViewModel : ObjectiveCorrectionBaseViewModel
    {
        public Objective3Correction1ViewModel()
        {
            DisplayName = "Correction 1 for Objective 3";
        }
    }
}
