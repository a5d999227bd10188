/*
 * Ties the device key MTBCSULaserLine5 to the unchanged LaserLineViewModel behaviour.
 */
namespace Zenlelio.Micro.Devices.MtbRt.ViewModels {
    using Reflection;

    [DeviceViewModel("MTBCSULaserLine5")]
    public class CSULaserLine5ViewModel : LaserLineViewModel {
    }
}
