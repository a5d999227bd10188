/*
 * Base view model for devices shown in the light path; it adds nothing to DeviceViewModelBase
 * except a parameterless constructor.
 */
namespace Zenlelio.Micro.Devices.ViewModels
{
    /// <summary>
    /// common ViewModel of all devices which are part of the Light Path
    /// (shown as a icon in the light path view, like compounds such Optovar or TubeLenses)
    /// </summary>
    public class LightPathDeviceViewModel : DeviceViewModelBase
    {
        public LightPathDeviceViewModel()
        {
        }
    }
}
