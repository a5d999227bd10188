// Stand-in for the device host's shutter of the HXP 120 lamp.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class HXP120Shutter : Shutter
    {
        public HXP120Shutter()
        {
        }

        public HXP120Shutter(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
