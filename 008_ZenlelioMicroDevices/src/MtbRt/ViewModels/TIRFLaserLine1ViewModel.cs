/*
 * Ties the device key MTBTIRFLaserLine1 to the unchanged LaserLineViewModel behaviour.
 */
namespace Zenlelio.Micro.Devices.MtbRt.ViewModels {
    using Reflection;

    [DeviceViewModel("MTBTIRFLaserLine1")]
    public class TIRFLaserLine1ViewModel : LaserLineViewModel {
    }
}
