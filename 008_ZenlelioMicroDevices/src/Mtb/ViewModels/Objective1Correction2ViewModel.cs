/*
 * Binds the MTBObjective1Correction2 device to the correction base and supplies only its display
 * name.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    using Zenlelio.Micro.Reflection;

    [DeviceViewModel("MTBObjective1Correction2")]
    public class Objective1Correction2ViewModel : ObjectiveCorrectionBaseViewModel
    {
        public Objective1Correction2ViewModel()
        {
            DisplayName = "Correction 2 for Objective 1";
        }
    }
}
