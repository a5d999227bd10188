// Stand-in for the device host's double camera adapter changer: a changer that sends the light to one of two cameras.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class DoubleCameraAdapterChanger : Changer
    {
        public DoubleCameraAdapterChanger()
        {
        }

        public DoubleCameraAdapterChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
