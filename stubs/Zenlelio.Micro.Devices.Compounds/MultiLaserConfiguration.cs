// Stand-in for the device host's multi-line laser configuration.
namespace Zenlelio.Micro.Devices.Compounds
{
    public class MultiLaserConfiguration : DeviceConfiguration
    {
    }
}
