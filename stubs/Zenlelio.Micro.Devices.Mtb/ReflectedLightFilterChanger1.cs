// Stand-in for the device host's first Reflected Light Filter Changer: a Changer at its own place in the microscope (ComponentIds.RLFilterChanger1).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ReflectedLightFilterChanger1 : Changer
    {
        public ReflectedLightFilterChanger1()
            : base(ComponentIds.RLFilterChanger1)
        {
        }

        public ReflectedLightFilterChanger1(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
