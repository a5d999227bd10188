// Stand-in for the device host's configuration of the fluorescence LED of the stand.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class LEDConfiguration : DeviceConfiguration
    {
    }
}
