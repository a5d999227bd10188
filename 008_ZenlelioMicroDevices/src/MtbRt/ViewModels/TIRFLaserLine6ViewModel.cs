/*
 * Ties the device key MTBTIRFLaserLine6 to the unchanged LaserLineViewModel behaviour.
 */
namespace Zenlelio.Micro.Devices.MtbRt.ViewModels {
    using Reflection;

    [DeviceViewModel("MTBTIRFLaserLine6")]
    public class TIRFLaserLine6ViewModel : LaserLineViewModel {
    }
}
