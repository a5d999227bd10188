// Stand-in for the service's ApoTome hardware component: the ApoTome (structured illumination grid) of the microscope stand-in, with its configuration (grids, stand magnification).
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices.ApoTome;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.ApoTome
{
    public class ApoTomeHardwareDevice : MtbComponent
    {
        public ApoTomeHardwareDevice(string componentId, ApoTomeHardware apoTome, SubHardwareManager manager)
            : base(componentId, apoTome, manager)
        {
        }

        public new ApoTomeConfiguration Configuration
        {
            get { return ((ApoTomeHardware)Device).Configuration; }
        }
    }
}
