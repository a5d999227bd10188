// Stand-in for the device host's Definite Focus (focus stabilizer): keeps the period and modes it is sent to; initializing stores the reference, stabilizing finds no deviation on the simulated stand.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class DefiniteFocus : LightPathDevice
    {
        public DefiniteFocus()
        {
        }

        public DefiniteFocus(ComponentId componentId)
            : base(componentId)
        {
        }

        public new DefiniteFocusConfiguration Configuration
        {
            get { return base.Configuration as DefiniteFocusConfiguration; }
            set { base.Configuration = value; }
        }

        /// <summary>
        /// Target period of the periodic stabilization in seconds.
        /// </summary>
        public int Period
        {
            get { return GetParameterValue(TargetParameters, "Period", ActualPeriod); }
            set { SetParameterValue(TargetParameters, "Period", value); }
        }

        public int ActualPeriod
        {
            get { return GetParameterValue(ActualParameters, "Period", 0); }
        }

        public bool IsStabilizingPeriodically
        {
            get { return GetParameterValue(TargetParameters, "IsStabilizingPeriodically", ActualIsStabilizingPeriodically); }
            set { SetParameterValue(TargetParameters, "IsStabilizingPeriodically", value); }
        }

        public bool ActualIsStabilizingPeriodically
        {
            get { return GetParameterValue(ActualParameters, "IsStabilizingPeriodically", false); }
        }

        public bool IsExclusiveModeEnabled
        {
            get { return GetParameterValue(TargetParameters, "IsExclusiveModeEnabled", GetParameterValue(ActualParameters, "IsExclusiveModeEnabled", false)); }
            set { SetParameterValue(TargetParameters, "IsExclusiveModeEnabled", value); }
        }

        public bool ActualIsInitialized
        {
            get { return GetParameterValue(ActualParameters, "IsInitialized", false); }
        }

        /// <summary>
        /// Holding the focus once initialized; measuring while it stabilizes periodically.
        /// </summary>
        public DefiniteFocusStatus ActualStatus
        {
            get
            {
                if (!ActualIsInitialized)
                {
                    return DefiniteFocusStatus.Off;
                }

                return ActualIsStabilizingPeriodically ? DefiniteFocusStatus.ModeAndActive : DefiniteFocusStatus.Mode;
            }
        }

        /// <summary>
        /// Deviation from the stored reference in micrometers: none on the simulated stand.
        /// </summary>
        public double ActualDeviation
        {
            get { return 0.0; }
        }

        /// <summary>
        /// Stores the current focus position as the reference to hold.
        /// </summary>
        public HardwareFunction InitializeOnCurrentPosition()
        {
            return new HardwareFunction(() => SetParameterValue(ActualParameters, "IsInitialized", true));
        }

        /// <summary>
        /// Brings the focus back to the reference once.
        /// </summary>
        public HardwareFunction StabilizeNow()
        {
            return new HardwareFunction(() => Apply());
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new DefiniteFocusConfiguration();
        }
    }
}
