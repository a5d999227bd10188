/*
 * Ties the device key MTBTIRFLaserLine2 to the unchanged LaserLineViewModel behaviour.
 */
namespace Zenlelio.Micro.Devices.MtbRt.ViewModels {
    using Reflection;

    [DeviceViewModel("MTBTIRFLaserLine2")]
    public class TIRFLaserLine2ViewModel : LaserLineViewModel {
    }
}
