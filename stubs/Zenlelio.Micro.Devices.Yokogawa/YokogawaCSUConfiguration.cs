// Stand-in for the device host's configuration of the Yokogawa CSU spinning disk confocal unit: whether it feeds two cameras, and the configurations of its parts (shutter, spinning disk, dichroic, filter changers, port changer).
namespace Zenlelio.Micro.Devices.Yokogawa
{
    public class YokogawaCSUConfiguration : DeviceConfiguration
    {
        public YokogawaCSUConfiguration()
        {
            Shutter = new DeviceConfiguration();
            SpinningDisk = new DeviceConfiguration();
            DichroicChanger = new DeviceConfiguration();
            FilterChangerLeft = new DeviceConfiguration();
            FilterChangerTop = new DeviceConfiguration();
            PortChanger = new DeviceConfiguration();
        }

        public bool IsDualCamera { get; set; }

        public DeviceConfiguration Shutter { get; set; }

        public DeviceConfiguration SpinningDisk { get; set; }

        public DeviceConfiguration DichroicChanger { get; set; }

        public DeviceConfiguration FilterChangerLeft { get; set; }

        public DeviceConfiguration FilterChangerTop { get; set; }

        public DeviceConfiguration PortChanger { get; set; }
    }
}
