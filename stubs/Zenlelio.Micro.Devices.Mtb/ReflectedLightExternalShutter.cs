// Stand-in for the device host's Reflected Light External Shutter: a Shutter at its own place in the microscope (ComponentIds.RLExternalShutter).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ReflectedLightExternalShutter : Shutter
    {
        public ReflectedLightExternalShutter()
            : base(ComponentIds.RLExternalShutter)
        {
        }

        public ReflectedLightExternalShutter(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
