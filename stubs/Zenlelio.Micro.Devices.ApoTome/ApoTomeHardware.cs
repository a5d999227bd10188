// Stand-in for the device host's ApoTome hardware (grid slider, phase and focus positions): keeps the values it is sent to.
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
            get { return ParseEnum(GetParameterValue(ActualParameters, "Status", (string)null), ActualIsCalibrated ? ApoTomeStatus.Calibrated : ApoTomeStatus.NotCalibrated); }
        }

        public ApoTomeGrid ActualRecommendedGrid
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "RecommendedGrid", (string)null), ApoTomeGrid.Undefined); }
        }

        public ApoTomeHardwareVersion ActualHardwareVersion
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "HardwareVersion", (string)null), ApoTomeHardwareVersion.AT2); }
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
            get { return ParseEnum(GetParameterValue(TargetParameters, "Grid", (string)null), ActualGrid); }
            set { SetParameterValue(TargetParameters, "Grid", value.ToString()); }
        }

        public ApoTomeGrid ActualGrid
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "Grid", (string)null), ApoTomeGrid.Undefined); }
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
