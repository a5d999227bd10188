// Stand-in for the device host's spinning disk configuration: the exposure time range (ms) the disk can sync to and whether it can sync itself.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class SpinningDiskConfiguration : DeviceConfiguration
    {
        public SpinningDiskConfiguration()
        {
            MinExposureTime = 1.0;
            MaxExposureTime = 10000.0;
        }

        public double MinExposureTime { get; set; }

        public double MaxExposureTime { get; set; }

        public bool IsAutoSyncAvailable { get; set; }
    }
}
