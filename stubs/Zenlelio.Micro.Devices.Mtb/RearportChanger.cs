// Stand-in for the device host's Rearport Changer: a Changer at its own place in the microscope (ComponentIds.RearportChanger).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class RearportChanger : Changer
    {
        public RearportChanger()
            : base(ComponentIds.RearportChanger)
        {
        }

        public RearportChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
