// Stand-in for the device host's lamp configuration: the intensity range and its unit ("Volt", "%").
namespace Zenlelio.Micro.Devices.Mtb
{
    public class LampConfiguration : DeviceConfiguration
    {
        public LampConfiguration()
        {
            MinPosition = 0.0;
            MaxPosition = 100.0;
            PositionUnit = "%";
            LampType = LampType.Bulb;
        }

        /// <summary>
        /// The kind of lamp (a halogen bulb unless configured otherwise).
        /// </summary>
        public LampType LampType { get; set; }

        public double MinPosition { get; set; }

        public double MaxPosition { get; set; }

        public string PositionUnit { get; set; }

        /// <summary>
        /// Smallest intensity change the lamp makes, in PositionUnit.
        /// </summary>
        public double StepWidth { get; set; } = 1.0;
    }
}
