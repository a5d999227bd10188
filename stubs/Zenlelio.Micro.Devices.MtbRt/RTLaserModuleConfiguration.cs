// Stand-in for the device host's configuration of the real-time laser module (its lasers and ports).
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class RTLaserModuleConfiguration : DeviceConfiguration
    {
    }
}
