// Stand-in for the device host's fluorescence lamp configuration: the unit of the intensity.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class FluorescenceLampConfiguration : DeviceConfiguration
    {
        public FluorescenceLampConfiguration()
        {
            PositionUnit = "%";
        }

        public string PositionUnit { get; set; }
    }
}
