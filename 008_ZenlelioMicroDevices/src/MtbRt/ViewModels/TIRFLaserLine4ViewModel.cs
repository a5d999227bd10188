/*
 * Ties the device key MTBTIRFLaserLine4 to the unchanged LaserLineViewModel behaviour.
 */
namespace Zenlelio.Micro.Devices.MtbRt.ViewModels {
    using Reflection;

    [DeviceViewModel("MTBTIRFLaserLine4")]
    public class TIRFLaserLine4ViewModel : LaserLineViewModel {
    }
}
