// Stand-in for the device host's VivaTome optical sectioning unit (ComponentIds.VivaTome): a LightPathDevice that keeps the values it is sent to.
using Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.Devices.VivaTome
{
    public class VivaTomeHardware : LightPathDevice
    {
        public VivaTomeHardware()
            : base(ComponentIds.VivaTome)
        {
            ActualOpticalSectionInformation = new VivaTomeOpticalSectionInformation();
        }

        public VivaTomeHardware(ComponentId componentId)
            : base(componentId)
        {
            ActualOpticalSectionInformation = new VivaTomeOpticalSectionInformation();
        }

        public new VivaTomeConfiguration Configuration
        {
            get { return base.Configuration as VivaTomeConfiguration; }
        }

        /// <summary>
        /// Optical section thickness per wavelength, as the device last reported it.
        /// </summary>
        public VivaTomeOpticalSectionInformation ActualOpticalSectionInformation { get; private set; }

        public VivaTomeStatus ActualDeviceStatus
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "DeviceStatus", null), VivaTomeStatus.Ok); }
        }

        public bool ActualIsRecommendedGridSelected
        {
            get { return GetParameterValue(ActualParameters, "IsRecommendedGridSelected", true); }
        }

        public bool IsDeviceOff
        {
            get { return GetParameterValue(TargetParameters, "IsDeviceOff", GetParameterValue(ActualParameters, "IsDeviceOff", false)); }
            set { SetParameterValue(TargetParameters, "IsDeviceOff", value); }
        }

        public VivaTomeLedMode ButtonIlluminationMode
        {
            get { return ParseEnum(GetParameterValue(TargetParameters, "ButtonIlluminationMode", null), ActualButtonIlluminationMode); }
            set { SetParameterValue(TargetParameters, "ButtonIlluminationMode", value.ToString()); }
        }

        public VivaTomeLedMode ActualButtonIlluminationMode
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "ButtonIlluminationMode", null), VivaTomeLedMode.On); }
        }

        public VivaTomeImageProcessingMode LiveProcessingMode
        {
            get { return ParseEnum(GetParameterValue(TargetParameters, "LiveProcessingMode", null), ActualLiveProcessingMode); }
            set { SetParameterValue(TargetParameters, "LiveProcessingMode", value.ToString()); }
        }

        public VivaTomeImageProcessingMode ActualLiveProcessingMode
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "LiveProcessingMode", null), VivaTomeImageProcessingMode.Raw); }
        }

        public VivaTomeImageProcessingMode AcquisitionProcessingMode
        {
            get { return ParseEnum(GetParameterValue(TargetParameters, "AcquisitionProcessingMode", null), ActualAcquisitionProcessingMode); }
            set { SetParameterValue(TargetParameters, "AcquisitionProcessingMode", value.ToString()); }
        }

        public VivaTomeImageProcessingMode ActualAcquisitionProcessingMode
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "AcquisitionProcessingMode", null), VivaTomeImageProcessingMode.Raw); }
        }

        /// <summary>
        /// Number of images averaged into one.
        /// </summary>
        public int ImageAveraging
        {
            get { return GetParameterValue(TargetParameters, "ImageAveraging", ActualImageAveraging); }
            set { SetParameterValue(TargetParameters, "ImageAveraging", value); }
        }

        public int ActualImageAveraging
        {
            get { return GetParameterValue(ActualParameters, "ImageAveraging", 1); }
        }

        public bool IsCalibrationPatternOff
        {
            get { return GetParameterValue(TargetParameters, "IsCalibrationPatternOff", GetParameterValue(ActualParameters, "IsCalibrationPatternOff", true)); }
            set { SetParameterValue(TargetParameters, "IsCalibrationPatternOff", value); }
        }

        public bool IsShutterClosed
        {
            get { return GetParameterValue(TargetParameters, "IsShutterClosed", GetParameterValue(ActualParameters, "IsShutterClosed", false)); }
            set { SetParameterValue(TargetParameters, "IsShutterClosed", value); }
        }

        public bool IsShadingCorrectionActive
        {
            get { return GetParameterValue(TargetParameters, "IsShadingCorrectionActive", GetParameterValue(ActualParameters, "IsShadingCorrectionActive", false)); }
            set { SetParameterValue(TargetParameters, "IsShadingCorrectionActive", value); }
        }

        public bool IsImageNormalizationActive
        {
            get { return GetParameterValue(TargetParameters, "IsImageNormalizationActive", ActualIsImageNormalizationActive); }
            set { SetParameterValue(TargetParameters, "IsImageNormalizationActive", value); }
        }

        public bool ActualIsImageNormalizationActive
        {
            get { return GetParameterValue(ActualParameters, "IsImageNormalizationActive", false); }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new VivaTomeConfiguration();
        }

        private static T ParseEnum<T>(string text, T defaultValue) where T : struct
        {
            T value;
            return text != null && System.Enum.TryParse(text, out value) ? value : defaultValue;
        }
    }
}
