/*
 * Binds the MTBObjective3Correction2 device to the correction base and supplies only its display
 * name.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Reflection;

    [DeviceViewModel("MTBObjective3Correction2")]
    public class Objective3Correction2ViewModel : ObjectiveCorrectionBaseViewModel
    {
        public Objective3Correction2ViewModel()
        {
            DisplayName = "Correction 2 for Objective 3";
        }
    }
}
