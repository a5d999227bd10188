// Stand-in for the device host's Yokogawa CSU spinning disk confocal unit: keeps the shutter state and disk speed it is sent to, and reports the optical section depth it is given.
namespace Zenlelio.Micro.Devices.Yokogawa
{
    public class YokogawaCSU : LightPathDevice
    {
        public YokogawaCSU()
        {
        }

        public YokogawaCSU(ComponentId componentId)
            : base(componentId)
        {
        }

        public new YokogawaCSUConfiguration Configuration
        {
            get { return base.Configuration as YokogawaCSUConfiguration; }
        }

        public bool ShutterIsClosed
        {
            get { return GetParameterValue(TargetParameters, "ShutterIsClosed", ActualShutterIsClosed); }
            set { SetParameterValue(TargetParameters, "ShutterIsClosed", value); }
        }

        public bool ActualShutterIsClosed
        {
            get { return GetParameterValue(ActualParameters, "ShutterIsClosed", true); }
        }

        public bool SpinningDiskIsRotationOff
        {
            get { return GetParameterValue(TargetParameters, "SpinningDiskIsRotationOff", ActualSpinningDiskIsRotationOff); }
            set { SetParameterValue(TargetParameters, "SpinningDiskIsRotationOff", value); }
        }

        public bool ActualSpinningDiskIsRotationOff
        {
            get { return GetParameterValue(ActualParameters, "SpinningDiskIsRotationOff", false); }
        }

        /// <summary>
        /// Rotation speed of the spinning disk in rpm.
        /// </summary>
        public double SpinningDiskRotationSpeed
        {
            get { return GetParameterValue(TargetParameters, "SpinningDiskRotationSpeed", ActualSpinningDiskRotationSpeed); }
            set { SetParameterValue(TargetParameters, "SpinningDiskRotationSpeed", value); }
        }

        public double ActualSpinningDiskRotationSpeed
        {
            get { return GetParameterValue(ActualParameters, "SpinningDiskRotationSpeed", 0.0); }
        }

        /// <summary>
        /// Depth of the optical section in micrometers, as the unit reports it for the current objective.
        /// </summary>
        public double ActualOpticalSectionDepth
        {
            get { return GetParameterValue(ActualParameters, "OpticalSectionDepth", 0.0); }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new YokogawaCSUConfiguration();
        }
    }
}
