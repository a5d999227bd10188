// Stand-in for the service's MTB LED component: one LED of an LED light source (Colibri) of the microscope stand-in, switched and dimmed through its parameters.
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbLED : MtbComponent
    {
        public MtbLED(string componentId, Device device, SubHardwareManager manager)
            : base(componentId, device, manager)
        {
        }
    }
}
