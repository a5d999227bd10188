// Stand-in for the device host's configuration of the microscope manager of the stand (light manager and contrast manager modes).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class MicroscopeManagerConfiguration : DeviceConfiguration
    {
    }
}
