/*
 * Binds the MTBObjective4Correction2 device to the correction base and supplies only its display
 * name.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Reflection;

    [DeviceViewModel("MTBObjective4Correction2")]
    public class Objective4Correction2ViewModel : ObjectiveCorrectionBaseViewModel
    {
        public Objective4Correction2ViewModel()
        {
            DisplayName = "Correction 2 for Objective 4";
        }
    }
}
