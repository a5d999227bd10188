// Stand-in for the device host's focus configuration: travel range and step (micrometers), continual speed range and direction.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class FocusConfiguration : AxisConfiguration
    {
        public FocusConfiguration()
        {
            MinPosition = 0.0;
            MaxPosition = 10000.0;
            StepWidth = 0.025;
            MaxContinualSpeed = 100.0;
            IsPositiveDirectionAgainstGravity = true;
        }

        public bool IsPositiveDirectionAgainstGravity { get; set; }
    }
}
