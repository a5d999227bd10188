// Stand-in for the device host's configuration of the laser module (lasers, AOTFs and beam combiners as one compound).
namespace Zenlelio.Micro.Devices.Compounds
{
    public class LaserModuleConfiguration : DeviceConfiguration
    {
    }
}
