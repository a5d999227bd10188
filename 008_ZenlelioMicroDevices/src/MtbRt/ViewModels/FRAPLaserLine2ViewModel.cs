/*
 * Ties the device key MTBFRAPLaserLine2 to the unchanged LaserLineViewModel behaviour.
 */
namespace Zenlelio.Micro.Devices.MtbRt.ViewModels {
    using Reflection;

    [DeviceViewModel("MTBFRAPLaserLine2")]
    public class FRAPLaserLine2ViewModel : LaserLineViewModel {
    }
}
