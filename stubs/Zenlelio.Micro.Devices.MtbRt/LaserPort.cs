// Stand-in for the device host's real-time laser port: the lines of the port keep their switch states in the port's parameters, one collection a line.
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class LaserPort : LightPathDevice
    {
        public LaserPort()
        {
        }

        public LaserPort(ComponentId componentId)
            : base(componentId)
        {
        }

        public new RTLaserPortConfiguration Configuration
        {
            get { return base.Configuration as RTLaserPortConfiguration; }
            set { base.Configuration = value; }
        }

        /// <summary>
        /// Switches every line of the port off and applies it.
        /// </summary>
        public void SwitchAllLinesOff()
        {
            if (Configuration == null)
            {
                return;
            }

            foreach (RTLaserLineConfiguration line in Configuration.Lines)
            {
                ParameterCollection parameters;
                lock (LockTargetParameterGroup)
                {
                    parameters = TargetParameterGroup.OpenById(ComponentId.FromString(line.Id));
                }

                SetParameterValue(parameters, "IsEnabled", false);
            }

            ApplyAll();
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new RTLaserPortConfiguration();
        }
    }
}
