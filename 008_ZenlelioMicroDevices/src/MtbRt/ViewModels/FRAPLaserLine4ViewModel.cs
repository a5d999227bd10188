/*
 * Ties the device key MTBFRAPLaserLine4 to the unchanged LaserLineViewModel behaviour.
 */
namespace Zenlelio.Micro.Devices.MtbRt.ViewModels {
    using Reflection;

    [DeviceViewModel("MTBFRAPLaserLine4")]
    public class FRAPLaserLine4ViewModel : LaserLineViewModel {
    }
}
