// Stand-in for the device host's names of component parameters (each constant is the parameter's name as the devices and cameras carry it).
namespace Zenlelio.Micro.Devices
{
    public static class ParameterConstants
    {
        public const string AcquisitionProcessingMode = "AcquisitionProcessingMode";

        public const string ApoTomeAcquisitionMode = "ApoTomeAcquisitionMode";

        public const string ApoTomeGenericCamera = "ApoTomeGenericCamera";

        public const string ApoTomeGrid = "ApoTomeGrid";

        public const string Binning = "Binning";

        public const string EMGain = "EMGain";

        public const string EMGainLock = "EMGainLock";

        public const string EMGainLockGain = "EMGainLockGain";

        public const string ExposureTime = "ExposureTime";

        public const string GlassRefractiveIndex = "GlassRefractiveIndex";

        public const string ImagePixelDistances = "ImagePixelDistances";

        public const string ImagePixelType = "ImagePixelType";

        public const string Intensity = "Intensity";

        public const string IsEnabled = "IsEnabled";

        public const string IsTIRFAngleCalibrated = "IsTIRFAngleCalibrated";

        public const string OpticalSectionDepth = "OpticalSectionDepth";

        public const string Position = "Position";

        public const string RefractiveIndex = "RefractiveIndex";

        public const string TIRFAngle = "TIRFAngle";

        public const string ValidBits = "ValidBits";
    }
}
