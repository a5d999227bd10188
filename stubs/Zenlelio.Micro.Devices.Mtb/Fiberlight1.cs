// Stand-in for the device host's Fiberlight1 lamp: a Lamp at its own place in the microscope (new ComponentId("MTBFiberlight1")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Fiberlight1 : Lamp
    {
        public Fiberlight1()
            : base(new ComponentId("MTBFiberlight1"))
        {
        }

        public Fiberlight1(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
