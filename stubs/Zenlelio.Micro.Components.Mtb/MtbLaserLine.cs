// Stand-in for the service's MTB laser line component: one laser line of an AOTF of the microscope stand-in, switched and dimmed through its parameters.
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbLaserLine : MtbComponent
    {
        public MtbLaserLine(string componentId, Device device, SubHardwareManager manager)
            : base(componentId, device, manager)
        {
        }

        /// <summary>
        /// The line's configuration (its wavelength).
        /// </summary>
        public new LaserLineConfiguration Configuration
        {
            get { return Device.Configuration as LaserLineConfiguration; }
        }
    }
}
