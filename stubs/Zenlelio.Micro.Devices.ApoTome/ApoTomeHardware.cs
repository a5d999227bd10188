// Stand-in for the device host's ApoTome hardware (grid slider, phase and focus positions, calibration mode): keeps the values it is sent to.
namespace Zenlelio.Micro.Devices.ApoTome
{
    public class ApoTomeHardware : LightPathDevice
    {
        public ApoTomeHardware()
        {
            ActualDepthInfo = new ApoTomeDepthInfo();
        }

        public ApoTomeHardware(ComponentId componentId)
            : base(componentId)
        {
            ActualDepthInfo = new ApoTomeDepthInfo();
        }

        public new ApoTomeConfiguration Configuration
        {
            get { return base.Configuration as ApoTomeConfiguration; }
        }

        public bool ActualIsCalibrated
        {
            get { return GetParameterValue(ActualParameters, "IsCalibrated", false); }
        }

        public ApoTomeStatus ActualStatus
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "Status", null), ActualIsCalibrated ? ApoTomeStatus.Calibrated : ApoTomeStatus.NotCalibrated); }
        }

        public ApoTomeGrid ActualRecommendedGrid
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "RecommendedGrid", null), ApoTomeGrid.Undefined); }
        }

        public ApoTomeHardwareVersion ActualHardwareVersion
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "HardwareVersion", null), ApoTomeHardwareVersion.AT2); }
        }

        /// <summary>
        /// Calibrated zoom positions of the click stops, as an invariant list of numbers.
        /// </summary>
        public string ActualZoomCalibration
        {
            get { return GetParameterValue(ActualParameters, "ZoomCalibration", string.Empty); }
        }

        /// <summary>
        /// Optical section thickness per wavelength, as the device last reported it.
        /// </summary>
        public ApoTomeDepthInfo ActualDepthInfo { get; private set; }

        public ApoTomeGrid Grid
        {
            get { return ParseEnum(GetParameterValue(TargetParameters, "ApoTomeGrid", null), ActualGrid); }
            set { SetParameterValue(TargetParameters, "ApoTomeGrid", value.ToString()); }
        }

        public ApoTomeGrid ActualGrid
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "ApoTomeGrid", null), ApoTomeGrid.Undefined); }
        }

        public bool AutomaticGridControl
        {
            get { return GetParameterValue(TargetParameters, "AutomaticGridControl", ActualAutomaticGridControl); }
            set { SetParameterValue(TargetParameters, "AutomaticGridControl", value); }
        }

        public bool ActualAutomaticGridControl
        {
            get { return GetParameterValue(ActualParameters, "AutomaticGridControl", false); }
        }

        /// <summary> What the unit does while a calibration wizard runs (the positions are driven directly in the calibration modes). </summary>
        public ApoTomeCalibrationMode CalibrationMode
        {
            get { return ParseEnum(GetParameterValue(TargetParameters, "CalibrationMode", null), ActualCalibrationMode); }
            set { SetParameterValue(TargetParameters, "CalibrationMode", value.ToString()); }
        }

        public ApoTomeCalibrationMode ActualCalibrationMode
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "CalibrationMode", null), ApoTomeCalibrationMode.Normal); }
        }

        /// <summary> Phase (grid shift) position in motor steps. </summary>
        public int PhasePosition
        {
            get { return GetParameterValue(TargetParameters, "PhasePosition", ActualPhasePosition); }
            set { SetParameterValue(TargetParameters, "PhasePosition", value); }
        }

        public int ActualPhasePosition
        {
            get { return GetParameterValue(ActualParameters, "PhasePosition", 0); }
        }

        /// <summary> Grid focus position (1 to 256). </summary>
        public double FocusPosition
        {
            get { return GetParameterValue(TargetParameters, "FocusPosition", ActualFocusPosition); }
            set { SetParameterValue(TargetParameters, "FocusPosition", value); }
        }

        public double ActualFocusPosition
        {
            get { return GetParameterValue(ActualParameters, "FocusPosition", 0.0); }
        }

        /// <summary> Phase steps that shift the grid by one period, as calibrated for the actual grid (0 when not calibrated). </summary>
        public double ActualFullPhase
        {
            get { return GetParameterValue(ActualParameters, "FullPhase", 0.0); }
        }

        /// <summary> Speed of the grid's phase movement while imaging. </summary>
        public int WobbleSpeed
        {
            get { return GetParameterValue(TargetParameters, "WobbleSpeed", GetParameterValue(ActualParameters, "WobbleSpeed", 0)); }
            set { SetParameterValue(TargetParameters, "WobbleSpeed", value); }
        }

        /// <summary> True when the slider is pushed in to its grid position. </summary>
        public bool ActualSliderReady
        {
            get { return GetParameterValue(ActualParameters, "SliderReady", true); }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new ApoTomeConfiguration();
        }

        private static T ParseEnum<T>(string text, T defaultValue) where T : struct
        {
            T value;
            return text != null && System.Enum.TryParse(text, out value) ? value : defaultValue;
        }
    }
}
