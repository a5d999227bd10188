// Stand-in for the device host's motorized double camera adapter changer.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class MotorizedDoubleCameraAdapterChanger : Changer
    {
        public MotorizedDoubleCameraAdapterChanger()
        {
        }

        public MotorizedDoubleCameraAdapterChanger(ComponentId componentId)
            : base(componentId)
        {
        }
    }
}
