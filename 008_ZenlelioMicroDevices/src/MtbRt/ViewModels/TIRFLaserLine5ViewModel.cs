/*
 * Ties the device key MTBTIRFLaserLine5 to the unchanged LaserLineViewModel behaviour.
 */
namespace Zenlelio.Micro.Devices.MtbRt.ViewModels {
    using Reflection;

    [DeviceViewModel("MTBTIRFLaserLine5")]
    public class TIRFLaserLine5ViewModel : LaserLineViewModel {
    }
}
