// Stand-in for the device host's second Reflected Light Filter Changer: a Changer at its own place in the microscope (ComponentIds.RLFilterChanger2).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ReflectedLightFilterChanger2 : Changer
    {
        public ReflectedLightFilterChanger2()
            : base(ComponentIds.RLFilterChanger2)
        {
        }

        public ReflectedLightFilterChanger2(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
