// Stand-in for the device host's zoom optics on the light path.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Zoom : LightPathDevice
    {
        public Zoom()
        {
        }

        public Zoom(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
