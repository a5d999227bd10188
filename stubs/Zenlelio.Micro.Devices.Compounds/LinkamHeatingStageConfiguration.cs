// Stand-in for the device host's Linkam heating stage configuration.
namespace Zenlelio.Micro.Devices.Compounds
{
    public class LinkamHeatingStageConfiguration : DeviceConfiguration
    {
    }
}
