// Stand-in for the device host's Fiberlight2 lamp: a Lamp at its own place in the microscope (new ComponentId("MTBFiberlight2")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Fiberlight2 : Lamp
    {
        public Fiberlight2()
            : base(new ComponentId("MTBFiberlight2"))
        {
        }

        public Fiberlight2(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
