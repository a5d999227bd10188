// Stand-in for the device host's Fiberlight3 lamp: a Lamp at its own place in the microscope (new ComponentId("MTBFiberlight3")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Fiberlight3 : Lamp
    {
        public Fiberlight3()
            : base(new ComponentId("MTBFiberlight3"))
        {
        }

        public Fiberlight3(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
