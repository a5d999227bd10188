// Stand-in for the device host's laser line of a real-time laser port (TIRF, CSU lasers): keeps the switch state and intensity it is sent to.
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class LaserLine : Zenlelio.Micro.Devices.LaserLine
    {
        public LaserLine()
        {
        }

        public LaserLine(ComponentId componentId)
            : base(componentId)
        {
        }

        public new RTLaserLineConfiguration Configuration
        {
            get { return base.Configuration as RTLaserLineConfiguration; }
            set { base.Configuration = value; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new RTLaserLineConfiguration();
        }
    }
}
