/*
 * Ties the device key MTBFRAPLaserLine1 to the unchanged LaserLineViewModel behaviour.
 */
namespace Zenlelio.Micro.Devices.MtbRt.ViewModels {
    using Reflection;

    [DeviceViewModel("MTBFRAPLaserLine1")]
    public class FRAPLaserLine1ViewModel : LaserLineViewModel {
    }
}
