// Stand-in for the device host's laser mirror (a compound device on the light path).
namespace Zenlelio.Micro.Devices.Compounds
{
    public class LaserMirror : LightPathDevice
    {
        public LaserMirror()
        {
        }

        public LaserMirror(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
