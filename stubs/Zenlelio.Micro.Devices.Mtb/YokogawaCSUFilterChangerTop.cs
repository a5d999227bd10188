// Stand-in for the device host's spinning disk unit's top (camera port) filter changer.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class YokogawaCSUFilterChangerTop : Changer
    {
        public YokogawaCSUFilterChangerTop()
        {
        }

        public YokogawaCSUFilterChangerTop(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
