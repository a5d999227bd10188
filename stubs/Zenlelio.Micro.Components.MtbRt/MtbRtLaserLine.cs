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
    }
}
