// Stand-in for the device host's stage configuration: its two axes and their continual (joystick) speed ranges.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class StageConfiguration : DeviceConfiguration
    {
        public StageConfiguration()
        {
            XAxis = new AxisConfiguration { Name = "X", MinPosition = -100000.0, MaxPosition = 100000.0 };
            YAxis = new AxisConfiguration { Name = "Y", MinPosition = -100000.0, MaxPosition = 100000.0 };
            ContinualSpeedUnitX = "%";
            ContinualSpeedUnitY = "%";
            MaxContinualSpeedX = 100.0;
            MaxContinualSpeedY = 100.0;
            MaxDeviationX = 0.1;
            MaxDeviationY = 0.1;
        }

        public AxisConfiguration XAxis { get; set; }

        public AxisConfiguration YAxis { get; set; }

        public double MinPositionX
        {
            get { return XAxis.MinPosition; }
        }

        public double MaxPositionX
        {
            get { return XAxis.MaxPosition; }
        }

        public double MinPositionY
        {
            get { return YAxis.MinPosition; }
        }

        public double MaxPositionY
        {
            get { return YAxis.MaxPosition; }
        }

        /// <summary>
        /// Largest distance (micrometers) at which the stage counts as at its target.
        /// </summary>
        public double MaxDeviationX { get; set; }

        public double MaxDeviationY { get; set; }

        public string ContinualSpeedUnitX { get; set; }

        public string ContinualSpeedUnitY { get; set; }

        public double MinContinualSpeedX { get; set; }

        public double MinContinualSpeedY { get; set; }

        public double MaxContinualSpeedX { get; set; }

        public double MaxContinualSpeedY { get; set; }
    }
}
