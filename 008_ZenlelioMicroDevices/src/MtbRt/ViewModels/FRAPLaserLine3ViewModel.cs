/*
 * Ties the device key MTBFRAPLaserLine3 to the unchanged LaserLineViewModel behaviour.
 */
namespace Zenlelio.Micro.Devices.MtbRt.ViewModels {
    using Reflection;

    [DeviceViewModel("MTBFRAPLaserLine3")]
    public class FRAPLaserLine3ViewModel : LaserLineViewModel {
    }
}
