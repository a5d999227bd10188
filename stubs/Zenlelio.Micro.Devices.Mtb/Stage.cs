// Stand-in for the device host's xy stage: keeps the position (micrometers) and speeds it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Stage : LightPathDevice
    {
        public Stage()
        {
        }

        public Stage(ComponentId componentId)
            : base(componentId)
        {
        }

        public new StageConfiguration Configuration
        {
            get { return base.Configuration as StageConfiguration; }
            set { base.Configuration = value; }
        }

        public double PositionX
        {
            get { return GetParameterValue(TargetParameters, "PositionX", ActualPositionX); }
            set { SetParameterValue(TargetParameters, "PositionX", value); }
        }

        public double PositionY
        {
            get { return GetParameterValue(TargetParameters, "PositionY", ActualPositionY); }
            set { SetParameterValue(TargetParameters, "PositionY", value); }
        }

        public double ActualPositionX
        {
            get { return GetParameterValue(ActualParameters, "PositionX", 0.0); }
        }

        public double ActualPositionY
        {
            get { return GetParameterValue(ActualParameters, "PositionY", 0.0); }
        }

        public double SpeedX
        {
            get { return GetParameterValue(TargetParameters, "SpeedX", GetParameterValue(ActualParameters, "SpeedX", 0.0)); }
            set { SetParameterValue(TargetParameters, "SpeedX", value); }
        }

        public double SpeedY
        {
            get { return GetParameterValue(TargetParameters, "SpeedY", GetParameterValue(ActualParameters, "SpeedY", 0.0)); }
            set { SetParameterValue(TargetParameters, "SpeedY", value); }
        }

        public double ContinualSpeedX
        {
            get { return GetParameterValue(TargetParameters, "ContinualSpeedX", ActualContinualSpeedX); }
            set { SetParameterValue(TargetParameters, "ContinualSpeedX", value); }
        }

        public double ContinualSpeedY
        {
            get { return GetParameterValue(TargetParameters, "ContinualSpeedY", ActualContinualSpeedY); }
            set { SetParameterValue(TargetParameters, "ContinualSpeedY", value); }
        }

        public double ActualContinualSpeedX
        {
            get { return GetParameterValue(ActualParameters, "ContinualSpeedX", 0.0); }
        }

        public double ActualContinualSpeedY
        {
            get { return GetParameterValue(ActualParameters, "ContinualSpeedY", 0.0); }
        }

        public bool IsPreciseX
        {
            get { return GetParameterValue(TargetParameters, "IsPreciseX", false); }
            set { SetParameterValue(TargetParameters, "IsPreciseX", value); }
        }

        public bool IsPreciseY
        {
            get { return GetParameterValue(TargetParameters, "IsPreciseY", false); }
            set { SetParameterValue(TargetParameters, "IsPreciseY", value); }
        }

        /// <summary>
        /// Stops a move: the target becomes the position reached and continual moves end.
        /// </summary>
        public void Stop()
        {
            PositionX = ActualPositionX;
            PositionY = ActualPositionY;
            ContinualSpeedX = 0.0;
            ContinualSpeedY = 0.0;
            Apply();
        }

        /// <summary>
        /// Finds the stage's reference by itself. The simulated stage knows its position exactly,
        /// so the run ends with the stage standing where it was.
        /// </summary>
        public HardwareFunction AutoCalibrate()
        {
            return new HardwareFunction(Stop);
        }

        /// <summary>
        /// Calibration from reference positions that the user picks on the specimen; the simulated
        /// stage needs no correction, so the run ends with the stage standing where it was.
        /// </summary>
        public HardwareFunction ManuallyCalibrate()
        {
            return new HardwareFunction(Stop);
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new StageConfiguration();
        }
    }
}
