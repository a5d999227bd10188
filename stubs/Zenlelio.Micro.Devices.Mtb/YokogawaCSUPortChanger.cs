// Stand-in for the device host's spinning disk unit's port changer.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class YokogawaCSUPortChanger : Changer
    {
        public YokogawaCSUPortChanger()
        {
        }

        public YokogawaCSUPortChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
