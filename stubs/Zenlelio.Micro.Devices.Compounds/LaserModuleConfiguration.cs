// Stand-in for the device host's configuration of the laser module (lasers, AOTFs and beam combiners as one compound): the configurations of its main shutter and its beam splitter changer.
namespace Zenlelio.Micro.Devices.Compounds
{
    public class LaserModuleConfiguration : DeviceConfiguration
    {
        public LaserModuleConfiguration()
        {
            Shutter = new DeviceConfiguration();
            FilterChanger = new DeviceConfiguration();
        }

        public DeviceConfiguration Shutter { get; set; }

        public DeviceConfiguration FilterChanger { get; set; }
    }
}
