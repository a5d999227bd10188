// Stand-in for the service's MTB camera adapter component: the camera adapter of the microscope stand-in, with what is known of the camera mounted on it.
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbCameraAdapter : MtbComponent
    {
        public MtbCameraAdapter(string componentId, Device device, SubHardwareManager manager)
            : base(componentId, device, manager)
        {
        }

        /// <summary>
        /// What the adapter knows of the camera on it; null while nothing is configured.
        /// </summary>
        public MtbCameraInfo CameraInfo { get; set; }

        /// <summary>
        /// The adapter's names and magnification.
        /// </summary>
        public new Zenlelio.Micro.Devices.Mtb.CameraAdapterConfiguration Configuration
        {
            get { return Device.Configuration as Zenlelio.Micro.Devices.Mtb.CameraAdapterConfiguration; }
        }
    }
}
