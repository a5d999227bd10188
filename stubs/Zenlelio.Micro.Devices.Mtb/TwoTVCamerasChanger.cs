// Stand-in for the device host's changer between two camera ports.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class TwoTVCamerasChanger : Changer
    {
        public TwoTVCamerasChanger()
        {
        }

        public TwoTVCamerasChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
