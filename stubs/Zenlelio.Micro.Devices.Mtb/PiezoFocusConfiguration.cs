// Stand-in for the device host's configuration of a piezo focus drive: its travel range (micrometers, 0 to 100 unless configured), its drive voltage at the upper end, its speed (micrometers per millisecond) and its settling time (milliseconds).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class PiezoFocusConfiguration : AxisConfiguration
    {
        public PiezoFocusConfiguration()
        {
            MinPosition = 0.0;
            MaxPosition = 100.0;
            MaxVoltage = 10.0;
            Speed = 1.0;
            SettlingTime = 20.0;
        }

        public double MaxVoltage { get; set; }

        public double Speed { get; set; }

        public double SettlingTime { get; set; }
    }
}
