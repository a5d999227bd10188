// Stand-in for the device host's generic device: a device on the light path that the host knows only by its component id (no special type); keeps the values it is sent to.
namespace Zenlelio.Micro.Devices
{
    public class GenericDevice : LightPathDevice
    {
        public GenericDevice()
        {
        }

        public GenericDevice(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
