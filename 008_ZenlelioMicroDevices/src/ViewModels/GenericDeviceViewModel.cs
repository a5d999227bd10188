/*
 * View model of a device that the light path knows only by its component id (a generic device):
 * it shows the device in the light path under the device's name, with no popup of its own.
 */
namespace Zenlelio.Micro.Devices.ViewModels
{
    public class GenericDeviceViewModel : LightPathDeviceViewModel
    {
        public GenericDeviceViewModel()
        {
        }

        /// <summary>
        /// Gets or sets the generic device represented by this view model.
        /// </summary>
        public new GenericDevice Device
        {
            get { return (GenericDevice)base.Device; }
            set { base.Device = value; }
        }
    }
}
