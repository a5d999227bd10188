// Stand-in for the device host's tube changer between eyepieces and camera.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class TubeVisCamChanger : Changer
    {
        public TubeVisCamChanger()
        {
        }

        public TubeVisCamChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
