// Stand-in for the device host's motorized axis (focus drive, condenser focus, stage axis): keeps the position, speed and modes it is sent to; home, work and load positions come from the configuration.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class Axis : LightPathDevice
    {
        public Axis()
        {
        }

        public Axis(ComponentId componentId)
            : base(componentId)
        {
        }

        public new AxisConfiguration Configuration
        {
            get { return base.Configuration as AxisConfiguration; }
            set { base.Configuration = value; }
        }

        /// <summary>
        /// Target position in micrometers; reached on Apply.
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

        /// <summary>
        /// The position measured from the measurement origin that Reset sets.
        /// </summary>
        public double ActualMeasurementPosition
        {
            get { return ActualPosition - GetParameterValue(ActualParameters, "MeasurementOrigin", 0.0); }
        }

        public double Speed
        {
            get { return GetParameterValue(TargetParameters, "Speed", GetParameterValue(ActualParameters, "Speed", 100.0)); }
            set { SetParameterValue(TargetParameters, "Speed", value); }
        }

        public bool IsPrecise
        {
            get { return GetParameterValue(TargetParameters, "IsPrecise", GetParameterValue(ActualParameters, "IsPrecise", false)); }
            set { SetParameterValue(TargetParameters, "IsPrecise", value); }
        }

        public bool IsHandwheelDeactivated
        {
            get { return GetParameterValue(TargetParameters, "IsHandwheelDeactivated", ActualIsHandwheelDeactivated); }
            set { SetParameterValue(TargetParameters, "IsHandwheelDeactivated", value); }
        }

        public bool ActualIsHandwheelDeactivated
        {
            get { return GetParameterValue(ActualParameters, "IsHandwheelDeactivated", false); }
        }

        /// <summary>
        /// Moves to the lower end of the travel range.
        /// </summary>
        public HardwareFunction Home()
        {
            return MoveTo(() => Configuration != null ? Configuration.MinPosition : 0.0);
        }

        /// <summary>
        /// Moves back to the position the axis stood at before Load.
        /// </summary>
        public HardwareFunction Work()
        {
            return MoveTo(() => GetParameterValue(ActualParameters, "WorkPosition", ActualPosition));
        }

        /// <summary>
        /// Remembers the working position and moves to the lower end (the load position).
        /// </summary>
        public HardwareFunction Load()
        {
            return new HardwareFunction(() =>
            {
                SetParameterValue(ActualParameters, "WorkPosition", ActualPosition);
                Position = Configuration != null ? Configuration.MinPosition : 0.0;
                Apply();
            });
        }

        /// <summary>
        /// The stand-in needs no calibration: it runs through the travel range and comes back.
        /// </summary>
        public HardwareFunction AutoCalibrate()
        {
            return MoveTo(() => ActualPosition);
        }

        public HardwareFunction ManualCalibrate()
        {
            return MoveTo(() => ActualPosition);
        }

        /// <summary>
        /// Makes the actual position the origin of the measurement position.
        /// </summary>
        public HardwareFunction Reset()
        {
            return new HardwareFunction(() => SetParameterValue(ActualParameters, "MeasurementOrigin", ActualPosition));
        }

        /// <summary>
        /// Stops a move: the target becomes the position reached.
        /// </summary>
        public void Stop()
        {
            Position = ActualPosition;
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new AxisConfiguration();
        }

        private HardwareFunction MoveTo(System.Func<double> target)
        {
            return new HardwareFunction(() =>
            {
                Position = target();
                Apply();
            });
        }
    }
}
