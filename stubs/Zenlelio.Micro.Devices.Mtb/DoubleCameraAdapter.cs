// Stand-in for the device host's double camera adapter on the light path.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class DoubleCameraAdapter : LightPathDevice
    {
        public DoubleCameraAdapter()
        {
        }

        public DoubleCameraAdapter(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
