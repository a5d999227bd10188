// Stand-in for the device host's configuration of one stage axis: whether it is there and its travel range (micrometers).
namespace Zenlelio.Micro.Devices.Mtb
{
    public class AxisConfiguration : DeviceConfiguration
    {
        public AxisConfiguration()
        {
            PositionUnit = "µm";
        }

        /// <summary>
        /// Unit of the positions: the stand-in's axes move in micrometers.
        /// </summary>
        public string PositionUnit { get; set; }

        public double MinPosition { get; set; }

        public double MaxPosition { get; set; }

        /// <summary>
        /// Smallest step the axis makes, in micrometers.
        /// </summary>
        public double StepWidth { get; set; }

        /// <summary>
        /// Unit of the continual (joystick) speed.
        /// </summary>
        public string ContinualSpeedUnit { get; set; } = "µm/s";

        public double MinContinualSpeed { get; set; }

        public double MaxContinualSpeed { get; set; }

        /// <summary>
        /// Unit and value of the acceleration of continual moves.
        /// </summary>
        public string ContinualAccelerationUnit { get; set; } = "µm/s²";

        public double ContinualAcceleration { get; set; }
    }
}
