// Stand-in for the device host's configuration of the Yokogawa CSU spinning disk confocal unit.
namespace Zenlelio.Micro.Devices.Yokogawa
{
    public class YokogawaCSUConfiguration : DeviceConfiguration
    {
    }
}
