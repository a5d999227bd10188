/*
 * A hardware setting as a device manager: devices connected through a setting (the view models'
 * ConnectComplete, ConnectSubDevices, FillForcedActivatedDevices, which read the setting's forced list
 * back through `deviceManager as HardwareSetting`) find the stand's devices of the components it sets.
 */
namespace Zenlelio.Micro.Devices
{
    public partial class HardwareSetting : IDeviceManager
    {
        /// <summary>
        /// Set on settings the acquisition builds for itself (a focus map's setting), which are not to
        /// change which light path devices count as active when the light path is updated.
        /// </summary>
        public bool IgnoreActivityOnLightPathUpdate { get; set; }

        /// <summary>
        /// The device of the component <paramref name="componentId"/> in the microscope.
        /// </summary>
        public Device FindDevice(ComponentId componentId)
        {
            return DeviceManager.Instance.FindDevice(componentId);
        }
    }
}
