// Stand-in for the device host's Reflected Light Shutter: a Shutter at its own place in the microscope (ComponentIds.RLShutter).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ReflectedLightShutter : Shutter
    {
        public ReflectedLightShutter()
            : base(ComponentIds.RLShutter)
        {
        }

        public ReflectedLightShutter(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
