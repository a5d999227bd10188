// Stand-in for the device host's changer between two camera ports with a visible (eyepiece) position.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class TwoTVVisibleCameraChanger : Changer
    {
        public TwoTVVisibleCameraChanger()
        {
        }

        public TwoTVVisibleCameraChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
