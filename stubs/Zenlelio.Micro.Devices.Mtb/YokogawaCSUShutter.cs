// Stand-in for the device host's spinning disk unit's shutter.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class YokogawaCSUShutter : Shutter
    {
        public YokogawaCSUShutter()
        {
        }

        public YokogawaCSUShutter(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
