// Stand-in for the device host's camera adapter on the light path.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class CameraAdapter : LightPathDevice
    {
        public CameraAdapter()
        {
        }

        public CameraAdapter(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
