/*
 * Ties the device key MTBFRAPLaserLine5 to the unchanged LaserLineViewModel behaviour.
 */
namespace Zenlelio.Micro.Devices.MtbRt.ViewModels {
    using Reflection;

    [DeviceViewModel("MTBFRAPLaserLine5")]
    public class FRAPLaserLine5ViewModel : LaserLineViewModel {
    }
}
