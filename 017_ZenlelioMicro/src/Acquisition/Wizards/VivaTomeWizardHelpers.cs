/*
 * Added (absent from the first commit): the devices the VivaTome calibrations work with, each a
 * new client device of the microscope's component, connected (as VivaTomeWizardDevices makes
 * them), and the setting that leaves the VivaTome with its calibration pattern switched off.
 * The camera and the VivaTome are required: a stand without them raises a localized exception.
 * The HXP 120 shutter and the reflector changer are optional: null when the stand has none.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Devices.Cameras;
    using Zenlelio.Micro.Devices.Mtb;
    using Zenlelio.Micro.Devices.VivaTome;

    internal static class VivaTomeWizardHelpers
    {
        /// <summary>
        /// The place of the VivaTome's camera on the stand.
        /// </summary>
        internal const string VivaTomeCameraLocation = "MTBCamera_MTBElnerioSD62";

        /// <summary>
        /// A connected client of the VivaTome's camera.
        /// </summary>
        internal static Camera GetVivaTomeCamera()
        {
            Device device = Microscope.Instance.GetDeviceByLocation(VivaTomeCameraLocation);
            Camera camera = device != null ? DeviceFactory.CreateInstance(device.ComponentId) as Camera : null;
            if (camera == null)
            {
                throw new VivaTomeCalibrationLocalizedException("The VivaTome camera is not available.", "VivaTomeCalibrationWizard_ErrorNoCamera");
            }

            camera.ConnectComplete();
            return camera;
        }

        /// <summary>
        /// The microscope's own VivaTome camera (the device of the stand, not a client); null when
        /// the stand has none.
        /// </summary>
        internal static Camera GetImmediateVivaTomeCamera()
        {
            return Microscope.Instance.GetDeviceByLocation(VivaTomeCameraLocation) as Camera;
        }

        /// <summary>
        /// A connected client of the VivaTome.
        /// </summary>
        internal static VivaTomeHardware GetVivaTomeDevice()
        {
            VivaTomeHardware vivaTome = Microscope.Instance.HasDevice(ComponentIds.VivaTome) ? DeviceFactory.CreateInstance(ComponentIds.VivaTome) as VivaTomeHardware : null;
            if (vivaTome == null)
            {
                throw new VivaTomeCalibrationLocalizedException("The VivaTome is not available.", "VivaTomeCalibrationWizard_ErrorNoVivaTome");
            }

            vivaTome.ConnectComplete();
            return vivaTome;
        }

        /// <summary>
        /// A connected client of the HXP 120 shutter; null when the stand has none.
        /// </summary>
        internal static HXP120Shutter GetHXP120Shutter()
        {
            return Connect(Microscope.Instance.HasDevice(ComponentIds.HXP120Shutter) ? DeviceFactory.CreateInstance(ComponentIds.HXP120Shutter) as HXP120Shutter : null);
        }

        /// <summary>
        /// A connected client of the reflector changer; null when the stand has none.
        /// </summary>
        internal static ReflectorChanger GetReflectorChanger()
        {
            return Connect(Microscope.Instance.HasDevice(ComponentIds.ReflectorChanger) ? DeviceFactory.CreateInstance(ComponentIds.ReflectorChanger) as ReflectorChanger : null);
        }

        /// <summary>
        /// Sets the VivaTome's IsCalibrationPatternOff to true in the group (adding the VivaTome's
        /// parameters where the group has none), so that applying it switches the pattern off.
        /// </summary>
        internal static void EnsureCalibrationPatternDisabled(ParameterCollectionGroup parameterGroup)
        {
            parameterGroup.Merge(ComponentIds.VivaTome, new Parameter("IsCalibrationPatternOff", true));
        }

        private static T Connect<T>(T device) where T : Device
        {
            if (device != null)
            {
                device.ConnectComplete();
            }

            return device;
        }
    }
}
