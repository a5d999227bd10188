// Stand-in for the device host's Transmitted Light Filter Changer: a Changer at its own place in the microscope (new ComponentId("MTBTLFilterChanger1")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class TransmittedLightFilterChanger1 : Changer
    {
        public TransmittedLightFilterChanger1()
            : base(new ComponentId("MTBTLFilterChanger1"))
        {
        }

        public TransmittedLightFilterChanger1(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
