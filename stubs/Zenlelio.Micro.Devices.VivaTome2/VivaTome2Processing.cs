// Stand-in for the device host's VivaTome 2 image processing (live and acquisition mode): keeps the values it is sent to.
namespace Zenlelio.Micro.Devices.VivaTome2
{
    public class VivaTome2Processing : LightPathDevice
    {
        public VivaTome2Processing()
        {
        }

        public VivaTome2Processing(ComponentId componentId)
            : base(componentId)
        {
        }

        public bool ActualIsCalibrated
        {
            get { return GetParameterValue(ActualParameters, "IsCalibrated", false); }
        }

        public VivaTome2AcquisitionMode LiveMode
        {
            get { return ParseEnum(GetParameterValue(TargetParameters, "LiveMode", null), ActualLiveMode); }
            set { SetParameterValue(TargetParameters, "LiveMode", value.ToString()); }
        }

        public VivaTome2AcquisitionMode ActualLiveMode
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "LiveMode", null), VivaTome2AcquisitionMode.StandardTransmitted); }
        }

        public VivaTome2AcquisitionMode AcquisitionMode
        {
            get { return ParseEnum(GetParameterValue(TargetParameters, "AcquisitionMode", null), ActualAcquisitionMode); }
            set { SetParameterValue(TargetParameters, "AcquisitionMode", value.ToString()); }
        }

        public VivaTome2AcquisitionMode ActualAcquisitionMode
        {
            get { return ParseEnum(GetParameterValue(ActualParameters, "AcquisitionMode", null), VivaTome2AcquisitionMode.StandardTransmitted); }
        }

        public int AveragingCount
        {
            get { return GetParameterValue(TargetParameters, "AveragingCount", ActualAveragingCount); }
            set { SetParameterValue(TargetParameters, "AveragingCount", value); }
        }

        public int ActualAveragingCount
        {
            get { return GetParameterValue(ActualParameters, "AveragingCount", 1); }
        }

        public bool Normalization
        {
            get { return GetParameterValue(TargetParameters, "Normalization", ActualNormalization); }
            set { SetParameterValue(TargetParameters, "Normalization", value); }
        }

        public bool ActualNormalization
        {
            get { return GetParameterValue(ActualParameters, "Normalization", false); }
        }

        public bool ShadingCorrection
        {
            get { return GetParameterValue(TargetParameters, "ShadingCorrection", ActualShadingCorrection); }
            set { SetParameterValue(TargetParameters, "ShadingCorrection", value); }
        }

        public bool ActualShadingCorrection
        {
            get { return GetParameterValue(ActualParameters, "ShadingCorrection", false); }
        }

        private static T ParseEnum<T>(string text, T defaultValue) where T : struct
        {
            T value;
            return text != null && System.Enum.TryParse(text, out value) ? value : defaultValue;
        }
    }
}
