// Stand-in for the device host's specimen position on the light path.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Specimen : LightPathDevice
    {
        public Specimen()
        {
        }

        public Specimen(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
