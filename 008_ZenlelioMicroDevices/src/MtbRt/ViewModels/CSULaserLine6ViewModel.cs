/*
 * Ties the device key MTBCSULaserLine6 to the unchanged LaserLineViewModel behaviour.
 */
namespace Zenlelio.Micro.Devices.MtbRt.ViewModels {
    using Reflection;

    [DeviceViewModel("MTBCSULaserLine6")]
    public class CSULaserLine6ViewModel : LaserLineViewModel {
    }
}
