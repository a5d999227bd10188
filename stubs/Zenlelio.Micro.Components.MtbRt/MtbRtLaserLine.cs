// Stand-in for the service's MTB real-time laser line component: one laser line of the real-time laser module of the microscope stand-in, switched and dimmed through its parameters.
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.MtbRt
{
    public class MtbRtLaserLine : MtbComponent
    {
        public MtbRtLaserLine(string componentId, Zenlelio.Micro.Devices.MtbRt.LaserLine line, SubHardwareManager manager)
            : base(componentId, line, manager)
        {
        }

        /// <summary>
        /// The line's configuration (its wavelength).
        /// </summary>
        public new Zenlelio.Micro.Devices.MtbRt.RTLaserLineConfiguration Configuration
        {
            get { return Device.Configuration as Zenlelio.Micro.Devices.MtbRt.RTLaserLineConfiguration; }
        }
    }
}
