/*
 * Ties the device key MTBFRAPLaserLine6 to the unchanged LaserLineViewModel behaviour.
 */
namespace Zenlelio.Micro.Devices.MtbRt.ViewModels {
    using Reflection;

    [DeviceViewModel("MTBFRAPLaserLine6")]
    public class FRAPLaserLine6ViewModel : LaserLineViewModel {
    }
}
