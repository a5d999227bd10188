// Stand-in for the device host's camera port changer: a changer whose elements are the camera ports.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class CameraPortChanger : Changer
    {
        public CameraPortChanger()
        {
        }

        public CameraPortChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
