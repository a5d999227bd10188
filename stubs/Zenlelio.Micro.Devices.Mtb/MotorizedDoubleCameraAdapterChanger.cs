// Stand-in for the device host's motorized double camera adapter: a changer between its two camera ports, with motorized x, y, focus and phi adjustments that keep the positions they are sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class MotorizedDoubleCameraAdapterChanger : Changer
    {
        public MotorizedDoubleCameraAdapterChanger()
        {
        }

        public MotorizedDoubleCameraAdapterChanger(ComponentId componentId)
            : base(componentId)
        {
        }

        public new MotorizedDoubleCameraAdapterChangerConfiguration Configuration
        {
            get { return base.Configuration as MotorizedDoubleCameraAdapterChangerConfiguration; }
            set { base.Configuration = value; }
        }

        public int DoubleCameraAdapterChangerPosition
        {
            get { return Position; }
            set { Position = value; }
        }

        public string DoubleCameraAdapterChangerPositionName
        {
            get { return PositionName; }
            set { PositionName = value; }
        }

        public ChangerElementConfiguration CurrentDoubleCameraAdapterChangerItem
        {
            get { return CurrentChangerItem; }
        }

        public double XAdjustPosition
        {
            get { return GetParameterValue(TargetParameters, "XAdjustPosition", XAdjustActualPosition); }
            set { SetParameterValue(TargetParameters, "XAdjustPosition", value); }
        }

        public double XAdjustActualPosition
        {
            get { return GetParameterValue(ActualParameters, "XAdjustPosition", 0.0); }
        }

        /// <summary>
        /// The adjustment measured from its zero point: the stand-in measures from 0.
        /// </summary>
        public double XAdjustActualMeasurementPosition
        {
            get { return XAdjustActualPosition; }
        }

        public double YAdjustPosition
        {
            get { return GetParameterValue(TargetParameters, "YAdjustPosition", YAdjustActualPosition); }
            set { SetParameterValue(TargetParameters, "YAdjustPosition", value); }
        }

        public double YAdjustActualPosition
        {
            get { return GetParameterValue(ActualParameters, "YAdjustPosition", 0.0); }
        }

        /// <summary>
        /// The adjustment measured from its zero point: the stand-in measures from 0.
        /// </summary>
        public double YAdjustActualMeasurementPosition
        {
            get { return YAdjustActualPosition; }
        }

        public double FocusAdjustPosition
        {
            get { return GetParameterValue(TargetParameters, "FocusAdjustPosition", FocusAdjustActualPosition); }
            set { SetParameterValue(TargetParameters, "FocusAdjustPosition", value); }
        }

        public double FocusAdjustActualPosition
        {
            get { return GetParameterValue(ActualParameters, "FocusAdjustPosition", 0.0); }
        }

        /// <summary>
        /// The adjustment measured from its zero point: the stand-in measures from 0.
        /// </summary>
        public double FocusAdjustActualMeasurementPosition
        {
            get { return FocusAdjustActualPosition; }
        }

        public double PhiAdjustPosition
        {
            get { return GetParameterValue(TargetParameters, "PhiAdjustPosition", PhiAdjustActualPosition); }
            set { SetParameterValue(TargetParameters, "PhiAdjustPosition", value); }
        }

        public double PhiAdjustActualPosition
        {
            get { return GetParameterValue(ActualParameters, "PhiAdjustPosition", 0.0); }
        }

        /// <summary>
        /// The adjustment measured from its zero point: the stand-in measures from 0.
        /// </summary>
        public double PhiAdjustActualMeasurementPosition
        {
            get { return PhiAdjustActualPosition; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new MotorizedDoubleCameraAdapterChangerConfiguration();
        }
    }
}
