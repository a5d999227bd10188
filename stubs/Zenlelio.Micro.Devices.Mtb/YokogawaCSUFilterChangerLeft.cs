// Stand-in for the device host's spinning disk unit's left (camera port) filter changer.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class YokogawaCSUFilterChangerLeft : Changer
    {
        public YokogawaCSUFilterChangerLeft()
        {
        }

        public YokogawaCSUFilterChangerLeft(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
