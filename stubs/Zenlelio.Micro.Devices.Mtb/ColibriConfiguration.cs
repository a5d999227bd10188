// Stand-in for the device host's LED light source (Colibri) configuration: its LED modules.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ColibriConfiguration : DeviceConfiguration
    {
    }
}
