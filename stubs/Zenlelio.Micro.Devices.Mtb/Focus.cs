// Stand-in for the device host's focus drive: keeps the z position (micrometers) and speed it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Focus : Axis
    {
        public Focus()
        {
        }

        public Focus(ComponentId componentId)
            : base(componentId)
        {
        }

        public new FocusConfiguration Configuration
        {
            get { return base.Configuration as FocusConfiguration; }
            set { base.Configuration = value; }
        }

        /// <summary>
        /// Factor of the speed that follows the depth of field of the objective in use; the
        /// stand-in has no optics and moves at the plain speed.
        /// </summary>
        public double DepthOfFieldDependentSpeed
        {
            get { return 1.0; }
        }

        public double ContinualSpeed
        {
            get { return GetParameterValue(TargetParameters, "ContinualSpeed", GetParameterValue(ActualParameters, "ContinualSpeed", 0.0)); }
            set { SetParameterValue(TargetParameters, "ContinualSpeed", value); }
        }

        /// <summary>
        /// Stops a move: the target becomes the position reached.
        /// </summary>
        public new void Stop()
        {
            Position = ActualPosition;
            SetParameterValue(TargetParameters, "ContinualSpeed", 0.0);
            Apply();
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new FocusConfiguration();
        }
    }
}
