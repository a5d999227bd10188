/*
 * Binds the MTBObjective1Correction1 device to the correction base and supplies only its display
 * name.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Reflection;

    [DeviceViewModel("MTBObjective1Correction1")]
    public class Objective1Correction1ViewModel : ObjectiveCorrectionBaseViewModel
    {
        public Objective1Correction1ViewModel()
        {
            DisplayName = "Correction 1 for Objective 1";
        }
    }
}
