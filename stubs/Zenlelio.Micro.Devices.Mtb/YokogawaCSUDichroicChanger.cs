// Stand-in for the device host's spinning disk unit's dichroic changer.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class YokogawaCSUDichroicChanger : Changer
    {
        public YokogawaCSUDichroicChanger()
        {
        }

        public YokogawaCSUDichroicChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
