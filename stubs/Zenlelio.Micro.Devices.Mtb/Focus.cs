// Stand-in for the device host's focus drive: keeps the z position (micrometers) and speed it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Focus : LightPathDevice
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
        /// Target z position; reached on Apply.
        /// </summary>
        public double Position
        {
            get { return GetParameterValue(TargetParameters, "Position", ActualPosition); }
            set { SetParameterValue(TargetParameters, "Position", value); }
        }

        public double ActualPosition
        {
            get { return GetParameterValue(ActualParameters, "Position", 0.0); }
        }

        public double Speed
        {
            get { return GetParameterValue(TargetParameters, "Speed", GetParameterValue(ActualParameters, "Speed", 0.0)); }
            set { SetParameterValue(TargetParameters, "Speed", value); }
        }

        public double ContinualSpeed
        {
            get { return GetParameterValue(TargetParameters, "ContinualSpeed", GetParameterValue(ActualParameters, "ContinualSpeed", 0.0)); }
            set { SetParameterValue(TargetParameters, "ContinualSpeed", value); }
        }

        /// <summary>
        /// Stops a move: the target becomes the position reached.
        /// </summary>
        public void Stop()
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
