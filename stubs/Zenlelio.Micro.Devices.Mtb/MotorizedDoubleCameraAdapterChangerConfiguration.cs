// Stand-in for the device host's configuration of a motorized double camera adapter: a changer configuration.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class MotorizedDoubleCameraAdapterChangerConfiguration : ChangerConfiguration
    {
    }
}
