// Stand-in for the service's MTB lamp component: a lamp of the microscope stand-in, its intensity as the continual position, with the lamp's configuration (kind of lamp).
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbLamp : MtbContinual
    {
        public MtbLamp(string componentId, Lamp device, SubHardwareManager manager)
            : base(componentId, device, manager)
        {
        }

        public new LampConfiguration Configuration
        {
            get { return ((Lamp)Device).Configuration; }
        }
    }
}
