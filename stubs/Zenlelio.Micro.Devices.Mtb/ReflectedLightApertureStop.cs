// Stand-in for the device host's Reflected Light Aperture Stop servo: a Servo at its own place in the microscope (new ComponentId("MTBReflectedLightApertureStop")).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ReflectedLightApertureStop : Servo
    {
        public ReflectedLightApertureStop()
            : base(new ComponentId("MTBReflectedLightApertureStop"))
        {
        }

        public ReflectedLightApertureStop(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
