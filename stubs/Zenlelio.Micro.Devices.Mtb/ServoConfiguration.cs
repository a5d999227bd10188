// Stand-in for the device host's servo configuration: the travel range and the unit of the position ("NA", "mm", "%"...).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ServoConfiguration : DeviceConfiguration
    {
        public ServoConfiguration()
        {
            MinPosition = 0.0;
            MaxPosition = 1.0;
            PositionUnit = "%";
        }

        public double MinPosition { get; set; }

        public double MaxPosition { get; set; }

        public string PositionUnit { get; set; }
    }
}
