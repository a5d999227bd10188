// Stand-in for the device host's Definite Focus configuration.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class DefiniteFocusConfiguration : DeviceConfiguration
    {
    }
}
