// Stand-in for the device host's Reflected Light Aperture Stop Changer: a Changer at its own place in the microscope (new ComponentId("MTBReflectedLightApertureStopChanger")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ReflectedLightApertureStopChanger : Changer
    {
        public ReflectedLightApertureStopChanger()
            : base(new ComponentId("MTBReflectedLightApertureStopChanger"))
        {
        }

        public ReflectedLightApertureStopChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
