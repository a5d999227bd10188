/*
 * Binds the MTBObjective4Correction1 device to the correction base and supplies only its display
 * name.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Reflection;

    [DeviceViewModel("MTBObjective4Correction1")]
    public class Objective4Correction1ViewModel : ObjectiveCorrectionBaseViewModel
    {
        public Objective4Correction1ViewModel()
        {
            DisplayName = "Correction 1 for Objective 4";
        }
    }
}
