// Stand-in for the device host's Reflected Light External Filter Changer: a Changer at its own place in the microscope (new ComponentId("MTBReflectedLightExternalFilterChanger")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ReflectedLightExternalFilterChanger : Changer
    {
        public ReflectedLightExternalFilterChanger()
            : base(new ComponentId("MTBReflectedLightExternalFilterChanger"))
        {
        }

        public ReflectedLightExternalFilterChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
