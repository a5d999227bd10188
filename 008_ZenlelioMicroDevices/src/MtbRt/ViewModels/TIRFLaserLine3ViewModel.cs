/*
 * Ties the device key MTBTIRFLaserLine3 to the unchanged LaserLineViewModel behaviour.
 */
namespace Zenlelio.Micro.Devices.MtbRt.ViewModels {
    using Reflection;

    [DeviceViewModel("MTBTIRFLaserLine3")]
    public class TIRFLaserLine3ViewModel : LaserLineViewModel {
    }
}
