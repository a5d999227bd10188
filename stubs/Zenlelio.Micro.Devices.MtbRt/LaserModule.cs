// Stand-in for the device host's real-time laser module (its lasers, ports and main shutter): keeps the values it is sent to; the lines and lasers keep their switch states in the module's parameters, one collection a line or laser.
namespace Zenlelio.Micro.Devices.MtbRt
{
    public class LaserModule : LightPathDevice
    {
        public LaserModule()
        {
        }

        public LaserModule(ComponentId componentId)
            : base(componentId)
        {
        }

        public new RTLaserModuleConfiguration Configuration
        {
            get { return base.Configuration as RTLaserModuleConfiguration; }
        }

        /// <summary>
        /// The main shutter is closed.
        /// </summary>
        public bool ShutterIsClosed
        {
            get { return GetParameterValue(TargetParameters, "ShutterIsClosed", ActualShutterIsClosed); }
            set { SetParameterValue(TargetParameters, "ShutterIsClosed", value); }
        }

        public bool ActualShutterIsClosed
        {
            get { return GetParameterValue(ActualParameters, "ShutterIsClosed", true); }
        }

        /// <summary>
        /// Switches every line of every port off and applies it.
        /// </summary>
        public void SwitchAllLinesOff()
        {
            if (Configuration == null)
            {
                return;
            }

            foreach (RTLaserPortConfiguration port in Configuration.Ports)
            {
                foreach (RTLaserLineConfiguration line in port.Lines)
                {
                    SwitchOff(line.Id);
                }
            }

            ApplyAll();
        }

        /// <summary>
        /// Switches every laser of the module off and applies it.
        /// </summary>
        public void SwitchAllLasersOff()
        {
            if (Configuration == null)
            {
                return;
            }

            foreach (RTLaserConfiguration laser in Configuration.Lasers)
            {
                SwitchOff(laser.Id);
            }

            ApplyAll();
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new RTLaserModuleConfiguration();
        }

        private void SwitchOff(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            ParameterCollection parameters;
            lock (LockTargetParameterGroup)
            {
                parameters = TargetParameterGroup.OpenById(ComponentId.FromString(id));
            }

            SetParameterValue(parameters, "IsEnabled", false);
        }
    }
}
