/*
 * Holds the fixed key strings that name each camera setting inside a ParameterCollectionSlim, a
 * set of dot-prefixed suffix strings, and a static routine that seeds a collection with a baseline
 * of parameters. A collection is built either empty with event routing switched on, or by copying
 * name and value pairs from an existing ParameterCollection. CreateStandardParameters then adds
 * entries in a fixed sequence: each parameter is created first and only then adjusted by the Set
 * calls for its key, and each pixel-type entry is paired with a write to the matching typed
 * property. The defaults describe an 8-bit grayscale image with unit pixel spacing, zero-size
 * frames and an unrotated orientation. Because the keys are const, callers in other assemblies
 * compile their values in, so renaming a key's string requires rebuilding every assembly that uses
 * it.
 */
namespace Zenlelio.Micro.Cameras
{
    #region using

    using Zenlelio.Micro.Devices;
    using System.Windows;
    using CyriTix;
    using Zenlelio.Micro.Utilities;

    #endregion using

    /// <summary>
    /// Contains information about the attached camera device.
    /// </summary> 
    public partial class CameraParameterCollection : ParameterCollectionSlim
    {
        #region Fields

        /// <summary>
        /// AbortOnMissedFramesParameterKey
        /// </summary>
        public const string AbortOnMissedFramesParameterKey = "AbortOnMissedFrames";

        /// <summary>
        /// Defines the AdjustParameterKey
        /// </summary>
        public const string AdjustParameterKey = "Adjust";

        /// <summary>
        /// Defines the AdjustFrameRateParameterKey
        /// </summary>
        public const string AdjustFrameRateParameterKey = "AdjustFrameRate";

        /// <summary>
        /// AnalogGainParameterKey
        /// </summary>
        public const string AnalogGainParameterKey = "AnalogGain";

        /// <summary>
        /// AnalogGainLockParameterKey
        /// </summary>
        public const string AnalogGainLockParameterKey = "AnalogGainLock";

        /// <summary>
        /// AnalogGainModeListParameterKey
        /// </summary>
        public const string AnalogGainModeListParameterKey = "AnalogGainModeList";

        /// <summary>
        /// AnalogOffsetParameterKey
        /// </summary>
        public const string AnalogOffsetParameterKey = "AnalogOffset";

        /// <summary>
        /// ApplyCameraProfileParameterKey
        /// </summary>
        public const string ApplyCameraProfileParameterKey = "ApplyCameraProfile";

        /// <summary>
        /// ApplyImageOrientationParameterKey
        /// </summary>
        public const string ApplyImageOrientationParameterKey = "ApplyImageOrientation";

        /// <summary>
        /// AutoExposureParameterKey
        /// </summary>
        public const string AutoExposureParameterKey = "AutoExposure";

        /// <summary>
        /// AutoExposureFrameParameterKey
        /// </summary>
        public const string AutoExposureFrameParameterKey = "AutoExposureFrame";

        /// <summary>
        /// AutomaticTriggerControlParameterKey
        /// </summary>
        public const string AutomaticTriggerControlParameterKey = "AutomaticTriggerControl";

        /// <summary>
        /// BertParameterKey
        /// </summary>
        public const string BertParameterKey = "Bert";

        /// <summary>
        /// BertThresholdParameterKey
        /// </summary>
        public const string BertThresholdParameterKey = "BertThreshold";

        /// <summary>
        /// BiasEnabledParameterKey
        /// </summary>
        public const string BiasEnabledParameterKey = "BiasEnabled";

        /// <summary>
        /// BiasParameterKey
        /// </summary>
        public const string BiasParameterKey = "Bias";

        /// <summary>
        /// BinningListParameterKey
        /// </summary>
        public const string BinningListParameterKey = "BinningList";

        /// <summary>
        /// BinningParameterKey
        /// </summary>
        public const string BinningParameterKey = "Binning";

        /// <summary>
        /// BlackLockEnabledParameterKey
        /// </summary>
        public const string BlackLockEnabledParameterKey = "BlackLockEnabled";

        /// <summary>
        /// BlackLockParameterKey
        /// </summary>
        public const string BlackLockParameterKey = "BlackLock";

        /// <summary>
        /// BlackoutModeParameterKey
        /// </summary>
        public const string BlackoutModeParameterKey = "BlackoutMode";

        /// <summary>
        /// BlackReferenceParameterKey
        /// </summary>
        public const string BlackReferenceParameterKey = "BlackReference";

        /// <summary>
        /// BrightnessParameterKey
        /// </summary>
        public const string BrightnessParameterKey = "Brightness";

        /// <summary>
        /// BusSpeedParameterKey
        /// </summary>
        public const string BusSpeedParameterKey = "BusSpeed";

        /// <summary>
        /// CameraBiasParameterKey
        /// </summary>
        public const string CameraBiasParameterKey = "CameraBias";

        /// <summary>
        /// CameraDisplayNameParameterKey
        /// </summary>
        public const string CameraDisplayNameParameterKey = "CameraDisplayName";

        /// <summary>
        /// CameraGeometryParameterKey
        /// </summary>
        public const string CameraGeometryParameterKey = "CameraGeometry";

        /// <summary>
        /// CameraIdentifierParameterKey
        /// </summary>
        public const string CameraIdentifierParameterKey = "CameraIdentifier";

        /// <summary>
        /// CameraImageStreamIdParameterKey
        /// </summary>
        public const string CameraImageStreamIdParameterKey = "CameraImageStreamId";

        /// <summary>
        /// CameraOrientationParameterKey
        /// </summary>
        public const string CameraOrientationParameterKey = "CameraOrientation";

        /// <summary>
        /// CameraPixelAccuracyParameterKey
        /// </summary>
        public const string CameraPixelAccuracyParameterKey = "CameraPixelAccuracy";

        /// <summary>
        /// CameraPixelDistancesParameterKey
        /// </summary>
        public const string CameraPixelDistancesParameterKey = "CameraPixelDistances";

        /// <summary>
        /// CameraPixelMaximumParameterKey
        /// </summary>
        public const string CameraPixelMaximumParameterKey = "CameraPixelMaximum";

        /// <summary>
        /// CameraPixelMinimumParameterKey
        /// </summary>
        public const string CameraPixelMinimumParameterKey = "CameraPixelMinimum";

        /// <summary>
        /// CameraPixelScaleFactorParameterKey
        /// </summary>
        public const string CameraPixelScaleFactorParameterKey = "CameraPixelScaleFactor";

        /// <summary>
        /// CameraPixelTypeParameterKey
        /// </summary>
        public const string CameraPixelTypeParameterKey = "CameraPixelType";

        /// <summary>
        /// CameraProfileParameterKey
        /// </summary>
        public const string CameraProfileParameterKey = "CameraProfile";

        /// <summary>
        /// ClearCountParameterKey
        /// </summary>
        public const string ClearCountParameterKey = "ClearCount";

        /// <summary>
        /// ClearModeParameterKey
        /// </summary>
        public const string ClearModeParameterKey = "ClearMode";

        /// <summary>
        /// ClockModeParameterKey
        /// </summary>
        public const string ClockModeParameterKey = "ClockMode";

        /// <summary>
        /// ColorModeParameterKey
        /// </summary>
        public const string ColorModeParameterKey = "ColorMode";

        /// <summary>
        /// ColorSaturationParameterKey
        /// </summary>
        public const string ColorSaturationParameterKey = "ColorSaturation";

        /// <summary>
        /// ContinuousAcquisitionModeParameterKey
        /// </summary>
        public const string ContinuousAcquisitionModeParameterKey = "ContinuousAcquisitionMode";

        /// <summary>
        /// ContinuousAcquisitionTriggerEventNameParameterKey
        /// </summary>
        public const string ContinuousAcquisitionTriggerEventNameParameterKey = "ContinuousAcquisitionTriggerEventName";

        /// <summary>
        /// ContinuousAcquisitionSafeModeParameterKey
        /// </summary>
        public const string ContinuousAcquisitionSafeModeParameterKey = "ContinuousAcquisitionSafeMode";

        /// <summary>
        /// ContrastParameterKey
        /// </summary>
        public const string ContrastParameterKey = "Contrast";

        /// <summary>
        /// DefectPixelCorrectionParameterKey
        /// </summary>
        public const string DefectPixelCorrectionParameterKey = "DefectPixelCorrection";

        /// <summary>
        /// DoPostProcessingParameterKey
        /// </summary>
        public const string DoPostProcessingParameterKey = "DoPostProcessing";

        /// <summary>
        /// DualCameraCalibrationParameterKey
        /// </summary>
        public const string DualCameraCalibrationParameterKey = "DualCameraCalibration";

        /// <summary>
        /// DualCameraCalibrationIdParameterKey
        /// </summary>
        public const string DualCameraCalibrationIdParameterKey = "DualCameraCalibrationId";

        /// <summary>
        /// EMGainParameterKey
        /// </summary>
        public const string EMGainParameterKey = "EMGain";

        /// <summary>
        /// EMGainDirectParameterKey
        /// </summary>
        public const string EMGainDirectParameterKey = "EMGainDirect";

        /// <summary>
        /// EMGainLockParameterKey
        /// </summary>
        public const string EMGainLockParameterKey = "EMGainLock";

        /// <summary>
        /// EMGainLockGainParameterKey
        /// </summary>
        public const string EMGainLockGainParameterKey = "EMGainLockGain";

        /// <summary>
        /// EMGainModeParameterKey
        /// </summary>
        public const string EMGainModeParameterKey = "EMGainMode";

        /// <summary>
        /// EMGainProtectionParameterKey
        /// </summary>
        public const string EMGainProtectionParameterKey = "EMGainProtection";

        /// <summary>
        /// EMGainStateParameterKey
        /// </summary>
        public const string EMGainStateParameterKey = "EMGainState";

        /// <summary>
        /// ExposureBufferSizeParameterKey
        /// </summary>
        public const string ExposureBufferSizeParameterKey = "ExposureBufferSize";

        /// <summary>
        /// ExposureDelayParameterKey
        /// </summary>
        public const string ExposureDelayParameterKey = "ExposureDelay";

        /// <summary>
        /// ExposureModeParameterKey
        /// </summary>
        public const string ExposureModeParameterKey = "ExposureMode";

        /// <summary>
        /// Defines the ExposureTimeParameterKey
        /// </summary>
        public const string ExposureTimeParameterKey = "ExposureTime";

        /// <summary>
        /// Defines the AutoExposureTimeIncrementParameterKey
        /// </summary>
        public const string AutoExposureTimeIncrementParameterKey = "AutoExposureTimeIncrement";

        /// <summary>
        /// FanModeParameterKey
        /// </summary>
        public const string FanModeParameterKey = "FanMode";

        /// <summary>
        /// FrameParameterKey
        /// </summary>
        public const string FrameParameterKey = "Frame";

        /// <summary>
        /// FrameRateParameterKey
        /// </summary>
        public const string FrameRateParameterKey = "FrameRate";

        /// <summary>
        /// FrameRateTargetParameterKey
        /// </summary>
        public const string FrameRateTargetParameterKey = "FrameRateTarget";

        /// <summary>
        /// GammaParameterKey
        /// </summary>
        public const string GammaParameterKey = "Gamma";

        /// <summary>
        /// HDRBitsParameterKey
        /// </summary>
        public const string HDRBitsParameterKey = "HDRBits";

        /// <summary>
        /// HighDynamicParameterKey
        /// </summary>
        public const string HighDynamicParameterKey = "HighDynamic";

        /// <summary>
        /// HueParameterKey
        /// </summary>
        public const string HueParameterKey = "Hue";

        /// <summary>
        /// ICCProfileParameterKey
        /// </summary>
        public const string ICCProfileParameterKey = "ICCProfile";

        /// <summary>
        /// ImageByteSizeParameterKey
        /// </summary>
        public const string ImageByteSizeParameterKey = "ImageByteSize";

        /// <summary>
        /// ImageCountParameterKey
        /// </summary>
        public const string ImageCountParameterKey = "ImageCount";

        /// <summary>
        /// ImageDeliveryBufferCountParameterKey
        /// </summary>
        public const string ImageDeliveryBufferCountParameterKey = "ImageDeliveryBufferCount";

        /// <summary>
        /// ImageFormatParameterKey
        /// </summary>
        public const string ImageFormatParameterKey = "ImageFormat";

        /// <summary>
        /// ImageFrameParameterKey
        /// </summary>
        public const string ImageFrameParameterKey = "ImageFrame";

        /// <summary>
        /// ImageOrientationParameterKey
        /// </summary>
        public const string ImageOrientationParameterKey = "ImageOrientation";

        /// <summary>
        /// ImagePixelAccuracyParameterKey
        /// </summary>
        public const string ImagePixelAccuracyParameterKey = "ImagePixelAccuracy";

        /// <summary>
        /// ImagePixelDistancesParameterKey
        /// </summary>
        public const string ImagePixelDistancesParameterKey = "ImagePixelDistances";

        /// <summary>
        /// ImagePixelScaleFactorParameterKey
        /// </summary>
        public const string ImagePixelScaleFactorParameterKey = "ImagePixelScaleFactor";

        /// <summary>
        /// ImagePixelTypeParameterKey
        /// </summary>
        public const string ImagePixelTypeParameterKey = "ImagePixelType";

        /// <summary>
        /// InternalTriggerParameterKey
        /// </summary>
        public const string InternalTriggerParameterKey = "InternalTrigger";

        /// <summary>
        /// InternalTriggerMinExposureParameterKey
        /// </summary>
        public const string InternalTriggerMinExposureParameterKey = "InternalTriggerMinExposure";

        /// <summary>
        /// ISOSpeedParameterKey
        /// </summary>
        public const string ISOSpeedParameterKey = "ISOSpeed";

        /// <summary>
        /// LinearGainParameterKey
        /// </summary>
        public const string LinearGainParameterKey = "LinearGain";

        /// <summary>
        /// LiveFrameParameterKey
        /// </summary>
        public const string LiveFrameParameterKey = "LiveFrame";

        /// <summary>
        /// LiveImageByteSizeParameterKey
        /// </summary>
        public const string LiveImageByteSizeParameterKey = "LiveImageByteSize";

        /// <summary>
        /// LiveImageFrameParameterKey
        /// </summary>
        public const string LiveImageFrameParameterKey = "LiveImageFrame";

        /// <summary>
        /// LiveImagePixelAccuracyParameterKey
        /// </summary>
        public const string LiveImagePixelAccuracyParameterKey = "LiveImagePixelAccuracy";

        /// <summary>
        /// LiveImagePixelScaleFactorParameterKey
        /// </summary>
        public const string LiveImagePixelScaleFactorParameterKey = "LiveImagePixelScaleFactor";

        /// <summary>
        /// LiveImagePixelDistancesParameterKey
        /// </summary>
        public const string LiveImagePixelDistancesParameterKey = "LiveImagePixelDistances";

        /// <summary>
        /// LiveImagePixelTypeParameterKey
        /// </summary>
        public const string LiveImagePixelTypeParameterKey = "LiveImagePixelType";

        /// <summary>
        /// LiveModeParameterKey
        /// </summary>
        public const string LiveModeParameterKey = "LiveMode";

        /// <summary>
        /// LiveProcessingGraphParameterKey
        /// </summary>
        public const string LiveProcessingGraphParameterKey = "LiveProcessingGraph";

        /// <summary>
        /// LiveShutterParameterKey
        /// </summary>
        public const string LiveShutterParameterKey = "LiveShutter";

        /// <summary>
        /// LiveSpeedParameterKey
        /// </summary>
        public const string LiveSpeedParameterKey = "LiveSpeed";

        /// <summary>
        /// LiveValidBitsParameterKey
        /// </summary>
        public const string LiveValidBitsParameterKey = "LiveValidBits";

        /// <summary>
        /// LostFramesParameterKey
        /// </summary>
        public const string LostFramesParameterKey = "LostFrames";

        /// <summary>
        /// MaxSequenceCountParameterKey
        /// </summary>
        public const string MaxSequenceCountParameterKey = "MaxSequenceCount";

        /// <summary>
        /// MeteringModeParameterKey
        /// </summary>
        public const string MeteringModeParameterKey = "MeteringMode";

        /// <summary>
        /// MultiCameraSetupSizeParameterKey
        /// </summary>
        public const string MultiCameraSetupSizeParameterKey = "MultiCameraSetupSize";

        /// <summary>
        /// NIRModeParameterKey
        /// </summary>
        public const string NIRModeParameterKey = "NIRMode";

        /// <summary>
        /// NoiseFilterParameterKey
        /// </summary>
        public const string NoiseFilterParameterKey = "NoiseFilter";

        /// <summary>
        /// NoiseFilterThresholdParameterKey
        /// </summary>
        public const string NoiseFilterThresholdParameterKey = "NoiseFilterThreshold";

        /// <summary>
        /// OutputTriggerKindParameterKey
        /// </summary>
        public const string OutputTriggerKindParameterKey = "OutputTriggerKind";

        /// <summary>
        /// PhotonImagingModeParameterKey
        /// </summary>
        public const string PhotonImagingModeParameterKey = "PhotonImagingMode";

        /// <summary>
        /// PreProcessingLUTParameterKey
        /// </summary>
        public const string PreProcessingLUTParameterKey = "PreProcessingLUT";

        /// <summary>
        /// QuantViewParameterKey
        /// </summary>
        public const string QuantViewParameterKey = "QuantView";

        /// <summary>
        /// QuantViewEPCParameterKey
        /// </summary>
        public const string QuantViewEPCParameterKey = "QuantViewEPC";

        /// <summary>
        /// RawProcessingGraphParameterKey
        /// </summary>
        public const string RawProcessingGraphParameterKey = "RawProcessingGraph";

        /// <summary>
        /// ReadoutPortParameterKey
        /// </summary>
        public const string ReadoutPortParameterKey = "ReadoutPort";

        /// <summary>
        /// ReadoutSpeedParameterKey
        /// </summary>
        public const string ReadoutSpeedParameterKey = "ReadoutSpeed";

        /// <summary>
        /// ReferenceImageCountParameterKey
        /// </summary>
        public const string ReferenceImageCountParameterKey = "ReferenceImageCount";

        /// <summary>
        /// ResolutionParameterKey
        /// </summary>
        public const string ResolutionParameterKey = "Resolution";

        /// <summary>
        /// RingShutterParameterKey
        /// </summary>
        public const string RingShutterParameterKey = "RingShutter";

        /// <summary>
        /// ScanFrameParameterKey
        /// </summary>
        public const string ScanFrameParameterKey = "ScanFrame";

        /// <summary>
        /// ScanPixelTypeParameterKey
        /// </summary>
        public const string ScanPixelTypeParameterKey = "ScanPixelType";

        /// <summary>
        /// ScanDataFrameParameterKey
        /// </summary>
        public const string ScanDataFrameParameterKey = "ScanDataFrame";

        /// <summary>
        /// ScanFrameCountParameterKey
        /// </summary>
        public const string ScanFrameCountParameterKey = "ScanFrameCount";

        /// <summary>
        /// SensorCoolingModeParameterKey
        /// </summary>
        public const string SensorCoolingModeParameterKey = "SensorCoolingMode";

        /// <summary>
        /// SequenceCountParameterKey
        /// </summary>
        public const string SequenceCountParameterKey = "SequenceCount";

        /// <summary>
        /// SequenceProgressParameterKey
        /// </summary>
        public const string SequenceProgressParameterKey = "SequenceProgress";

        /// <summary>
        /// SequenceTriggerParameterKey
        /// </summary>
        public const string SequenceTriggerParameterKey = "SequenceTrigger";

        /// <summary>
        /// ShadingReferenceParameterKey
        /// </summary>
        public const string ShadingReferenceParameterKey = "ShadingReference";

        /// <summary>
        /// ShadingReferenceIdParameterKey
        /// </summary>
        public const string ShadingReferenceIdParameterKey = "ShadingReferenceId";

        /// <summary>
        /// ShadingStrengthParameterKey
        /// </summary>
        public const string ShadingStrengthParameterKey = "ShadingStrength";

        /// <summary>
        /// ShadingUseBiasParameterKey
        /// </summary>
        public const string ShadingUseBiasParameterKey = "ShadingUseBias";

        /// <summary>
        /// SharpnessParameterKey
        /// </summary>
        public const string SharpnessParameterKey = "Sharpness";

        /// <summary>
        /// ShutterCloseDelayParameterKey
        /// </summary>
        public const string ShutterCloseDelayParameterKey = "ShutterCloseDelay";

        /// <summary>
        /// ShutterModeParameterKey
        /// </summary>
        public const string ShutterModeParameterKey = "ShutterMode";

        /// <summary>
        /// ShutterOpenDelayParameterKey
        /// </summary>
        public const string ShutterOpenDelayParameterKey = "ShutterOpenDelay";

        /// <summary>
        /// ShutterTimeParameterKey
        /// </summary>
        public const string ShutterTimeParameterKey = "ShutterTime";

        /// <summary>
        /// SnapModeParameterKey
        /// </summary>
        public const string SnapModeParameterKey = "SnapMode";

        /// <summary>
        /// SnapProcessingGraphParameterKey
        /// </summary>
        public const string SnapProcessingGraphParameterKey = "SnapProcessingGraph";

        /// <summary>
        /// SnapShutterParameterKey
        /// </summary>
        public const string SnapShutterParameterKey = "SnapShutter";

        /// <summary>
        /// TargetTemperatureParameterKey
        /// </summary>
        public const string TargetTemperatureParameterKey = "TargetTemperature";

        /// <summary>
        /// TemperatureParameterKey
        /// </summary>
        public const string TemperatureParameterKey = "Temperature";

        /// <summary>
        /// TemperatureStateParameterKey
        /// </summary>
        public const string TemperatureStateParameterKey = "TemperatureState";

        /// <summary>
        /// TopLockEnabledParameterKey
        /// </summary>
        public const string TopLockEnabledParameterKey = "TopLockEnabled";

        /// <summary>
        /// TopLockParameterKey
        /// </summary>
        public const string TopLockParameterKey = "TopLock";

        /// <summary>
        /// TriggerParameterKey
        /// </summary>
        public const string TriggerParameterKey = "Trigger";

        /// <summary>
        /// TriggerModeParameterKey
        /// </summary>
        public const string TriggerModeParameterKey = "TriggerMode";

        /// <summary>
        /// UnsharpMaskParameterKey
        /// </summary>
        public const string UnsharpMaskParameterKey = "UnsharpMask";

        /// <summary>
        /// UnsharpMaskStateParameterKey
        /// </summary>
        public const string UnsharpMaskStateParameterKey = "UnsharpMaskState";

        /// <summary>
        /// ValidBitsParameterKey
        /// </summary>
        public const string ValidBitsParameterKey = "ValidBits";

        /// <summary>
        /// ValidPixelMaximumParameterKey
        /// </summary>
        public const string ValidPixelMaximumParameterKey = "ValidPixelMaximum";

        /// <summary>
        /// VariBitsParameterKey
        /// </summary>
        public const string VariBitsParameterKey = "VariBits";

        /// <summary>
        /// VariBitsEnabledParameterKey
        /// </summary>
        public const string VariBitsEnabledParameterKey = "VariBitsEnabled";

        /// <summary>
        /// WhiteBalanceParameterKey
        /// </summary>
        public const string WhiteBalanceParameterKey = "WhiteBalance";

        /// <summary>
        /// WhiteBalancePresetsParameterKey
        /// </summary>
        public const string WhiteBalancePresetsParameterKey = "WhiteBalancePresets";

        /// <summary>
        /// WhiteBalanceMeasurementPointParameterKey
        /// </summary>
        public const string WhiteBalanceMeasurementPointParameterKey = "WhiteBalanceMeasurementPoint";

        /// <summary>
        /// WhiteBalanceOffsetParameterKey
        /// </summary>
        public const string WhiteBalanceOffsetParameterKey = "WhiteBalanceOffset";

        /// <summary>
        /// DefaultKeyExtension
        /// </summary>
        public const string DefaultKeyExtension = ".Default";

        /// <summary>
        /// DisplayOrderKeyExtension
        /// </summary>
        public const string DisplayOrderKeyExtension = ".DisplayOrder";

        /// <summary>
        /// EnabledKeyExtension
        /// </summary>
        public const string EnabledKeyExtension = ".Enabled";

        /// <summary>
        /// GuiHintKeyExtension
        /// </summary>
        public const string GuiHintKeyExtension = ".GuiHint";

        /// <summary>
        /// IncrementKeyExtension
        /// </summary>
        public const string IncrementKeyExtension = ".Increment";

        /// <summary>
        /// LabelKeyExtension
        /// </summary>
        public const string LabelKeyExtension = ".Label";

        /// <summary>
        /// ListItemsKeyExtension
        /// </summary>
        public const string ListItemsKeyExtension = ".ListItems";

        /// <summary>
        /// MaxKeyExtension
        /// </summary>
        public const string MaxKeyExtension = ".Max";

        /// <summary>
        /// MinKeyExtension
        /// </summary>
        public const string MinKeyExtension = ".Min";

        /// <summary>
        /// ModeKeyExtension
        /// </summary>
        public const string ModeKeyExtension = ".Mode";

        /// <summary>
        /// ReadonlyKeyExtension
        /// </summary>
        public const string ReadonlyKeyExtension = ".Readonly";

        /// <summary>
        /// ToolTipKeyExtension
        /// </summary>
        public const string ToolTipKeyExtension = ".ToolTip";

        /// <summary>
        /// TypeKeyExtension
        /// </summary>
        public const string TypeKeyExtension = ".Type";

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the CameraParameterCollection class. <see cref="CameraParameterCollection()"/>
        /// </summary>
        public CameraParameterCollection()
        {
            // Only the parameterless constructor switches event routing on. It adds no parameters
            // at all, so a new instance stays empty until it is passed to CreateStandardParameters
            // or filled in some other way.
            this.IsEventRoutingEnabled = true;
        }

        /// <summary>
        /// Builds a collection by copying each entry of another ParameterCollection through
        /// AddParameter, using only the entry's Name and Value. IsEventRoutingEnabled is not
        /// assigned here, so this instance keeps whatever value the base class starts with rather
        /// than the true that the parameterless constructor sets.
        /// </summary>
        public CameraParameterCollection(ParameterCollection parameterCollection)
        {
            // A null source is accepted and yields an empty collection instead of an exception.
            // Without this check, the foreach would throw a NullReferenceException on a null
            // argument.
            if (parameterCollection != null)
                foreach (var parameter in parameterCollection)
                {
                    // Entries are added in the source's enumeration order. How a repeated name is
                    // handled is left to AddParameter. No other members of the source entry are
                    // read, so anything beyond the name and value is not carried into the new
                    // collection.
                    this.AddParameter(parameter.Name, parameter.Value);
                }
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Defines the <see cref="CreateStandardParameters"/>
        /// </summary>
        /// <param name="parameters">The <see cref="CameraParameterCollection"/></param>
        public static void CreateStandardParameters(CameraParameterCollection parameters)
        {
            // The method is static and does not create the collection; it writes into the one it
            // is given, so parameters must be non-null. The two flags start with different values:
            // ApplyCameraProfile starts as false, while ApplyImageOrientation on the next line
            // starts as true.
            CameraParameterCollection.CreateStandardParameter(parameters, CameraParameterCollection.ApplyCameraProfileParameterKey, false);
            // Starting this flag as true while the profile flag starts as false means a freshly
            // seeded collection has orientation application turned on and profile application
            // turned off.
            CameraParameterCollection.CreateStandardParameter(parameters, CameraParameterCollection.ApplyImageOrientationParameterKey, true);
            // CameraBias is seeded with the int 0 as an information parameter. It gets no range or
            // list, unlike the standard parameters created with extra arguments further down.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.CameraBiasParameterKey, 0);
            // A single item list is built here and handed later to both CameraOrientation and
            // ImageOrientation. Both parameters therefore offer the same eight choices in the same
            // order. Because both calls receive the same object, any edit to the list affects what
            // both parameters were given, unless CreateStandardParameter copies it.
            var orientations = new CameraItemCollection();
            // Each item is built from three parts: the enum value cast to int, the
            // culture-invariant name of the same enum member from PropertyConverter, and a label
            // from Localizer, which is given a resource key together with English text. The
            // localization variable is reused and reassigned before every Add, so each label must
            // be fetched immediately before its own item.
            string localization = Localizer.Instance.GetString(@"CameraControl_OrientationOriginal", @"Original");
            // ImageOriginal goes first. Its int value is also the default for both orientation
            // parameters further down, so this item must remain in the list for those defaults to
            // match one of its entries.
            orientations.Add(new CameraItem((int)ImageOrientation.Original, PropertyConverter.GetInvariantStringFromEnum(ImageOrientation.Original), localization));
            localization = Localizer.Instance.GetString(@"CameraControl_OrientationFlipHorizontally", @"Flip Horizontally");
            // The two flip items follow the same pattern as the first item. In each, the int cast
            // and the invariant name must come from the same enum member, or the numeric value and
            // the stored name of an item would disagree.
            orientations.Add(new CameraItem((int)ImageOrientation.Reverse, PropertyConverter.GetInvariantStringFromEnum(ImageOrientation.Reverse), localization));
            localization = Localizer.Instance.GetString(@"CameraControl_OrientationFlipVertically", @"Flip Vertically");
            // Vertical flip, the second of the two mirror-along-an-axis choices. It uses its own
            // resource key and English text, built in the same way as the horizontal flip before
            // it.
            orientations.Add(new CameraItem((int)ImageOrientation.Flip, PropertyConverter.GetInvariantStringFromEnum(ImageOrientation.Flip), localization));
            localization = Localizer.Instance.GetString(@"CameraControl_OrientationRotate90CW", @"Rotate 90 CW");
            // The two quarter-turn items are kept as separate enum members for each direction. The
            // label texts abbreviate the direction as CW and CCW, while the enum names spell it
            // out.
            orientations.Add(new CameraItem((int)ImageOrientation.Rotate, PropertyConverter.GetInvariantStringFromEnum(ImageOrientation.Rotate), localization));
            localization = Localizer.Instance.GetString(@"CameraControl_OrientationRotate90CCW", @"Rotate 90 CCW");
            // Counterclockwise quarter turn. Its label is fetched under a separate resource key,
            // so translations for the two directions are maintained independently.
            orientations.Add(new CameraItem((int)ImageOrientation.FlipReverseRotate, PropertyConverter.GetInvariantStringFromEnum(ImageOrientation.FlipReverseRotate), localization));
            localization = Localizer.Instance.GetString(@"CameraControl_OrientationRotate180", @"Rotate 180");
            // Half turn. Together with the two quarter turns, this covers all three non-trivial
            // rotations, and the two flips and two diagonal mirrors make up the remaining choices.
            orientations.Add(new CameraItem((int)ImageOrientation.FlipReverse, PropertyConverter.GetInvariantStringFromEnum(ImageOrientation.FlipReverse), localization));
            // The resource keys for the two diagonal mirrors contain the characters + and -. They
            // are verbatim string literals passed exactly as written, so resource files must use
            // these exact keys, including the sign characters.
            localization = Localizer.Instance.GetString(@"CameraControl_OrientationMirrorAt+45Diagonal", @"Mirror At +45 Diagonal");
            orientations.Add(new CameraItem((int)ImageOrientation.ReverseRotate, PropertyConverter.GetInvariantStringFromEnum(ImageOrientation.ReverseRotate), localization));
            // Last of the eight items. After this Add the list is complete and is not modified
            // again before it is passed to the two orientation parameters.
            localization = Localizer.Instance.GetString(@"CameraControl_OrientationMirrorAt-45Diagonal", @"Mirror At -45 Diagonal");
            orientations.Add(new CameraItem((int)ImageOrientation.FlipRotate, PropertyConverter.GetInvariantStringFromEnum(ImageOrientation.FlipRotate), localization));
            // The default is passed as the int cast of ImageOriginal rather than the enum itself,
            // which matches the int values stored in each CameraItem. The orientations list is
            // supplied as the selectable items.
            CameraParameterCollection.CreateStandardParameter(parameters, CameraParameterCollection.CameraOrientationParameterKey, (int)ImageOrientation.Original, orientations);
            // This call comes after the creation call for the same key, so it addresses a
            // parameter that already exists. CameraOrientation is made read-only, while
            // ImageOrientation, which is created below with the same items, is left writable.
            parameters.SetReadonly(CameraParameterCollection.CameraOrientationParameterKey, true);
            // Eight valid bits, as seeded below, give 256 levels, which matches this accuracy. The
            // Image and LiveImage accuracy entries repeat the same number, so all three should be
            // changed together if the bit depth default changes.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.CameraPixelAccuracyParameterKey, 0.00390625); // 1/256
            // Size here is the System.Windows structure. A width and height of 1 give unit spacing
            // between neighbouring pixels on both axes; the Image and LiveImage distance entries
            // below repeat this value.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.CameraPixelDistancesParameterKey, new Size(1, 1));
            // 255 is 2^8 − 1, the largest value an unsigned 8-bit sample can hold. This is
            // consistent with the Gray8 pixel type and the 8 valid bits seeded further down.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.CameraPixelMaximumParameterKey, 255);
            // Together with the maximum above, this spans 0 to 255, the full range of an 8-bit
            // grayscale sample.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.CameraPixelMinimumParameterKey, 0);
            // The information parameter stores the pixel type as the int cast of the enum. The
            // next line then sets the typed CameraPixelType property to the same enum member, so
            // if the default changes, both lines must use the same PixelType.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.CameraPixelTypeParameterKey, (int)PixelType.Gray8);
            // The typed property is assigned after the keyed parameter has been created. The same
            // pairing of keyed parameter and typed property is repeated for ImagePixelType and
            // LiveImagePixelType below.
            parameters.CameraPixelType = PixelType.Gray8;
            // ExposureTime is created with four numbers after the key: 20.0, 1.0, 600000.0 and
            // 1.0, in that order. Unlike the information parameters, it is a standard parameter
            // that receives extra arguments beyond its initial value.
            CameraParameterCollection.CreateStandardParameter(parameters, CameraParameterCollection.ExposureTimeParameterKey, 20.0, 1.0, 600000.0, 1.0);
            // The GUI hint is set after ExposureTime exists. StringBasedNumber marks it for entry
            // as a number given in text form, rather than through a list of items like the
            // orientation parameters.
            parameters.SetGuiHint(CameraParameterCollection.ExposureTimeParameterKey, Devices.GuiHintType.StringBasedNumber);
            // Rect.Empty in WPF is not a zero rectangle: its X and Y are positive infinity and its
            // width and height are negative infinity. It therefore differs from the Rect(0, 0, 0,
            // 0) used for the maximum on the next line and for the other frame parameters.
            CameraParameterCollection.CreateStandardParameter(parameters, CameraParameterCollection.FrameParameterKey, Rect.Empty);
            // The maximum is stored as a culture-invariant string, so the text form of the
            // rectangle does not change with the current culture. A zero-size rectangle leaves the
            // upper bound at nothing until it is set elsewhere.
            parameters.SetMaximum(CameraParameterCollection.FrameParameterKey, PropertyConverter.GetInvariantStringFromRect(new Rect(0, 0, 0, 0)));
            // A byte size of 0 fits the zero-size frames seeded here: 0 × 0 pixels at any depth is
            // 0 bytes.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.ImageByteSizeParameterKey, 0);
            // The image frame starts as a zero rectangle at the origin, not as Rect.Empty like the
            // writable Frame parameter above.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.ImageFrameParameterKey, new Rect(0, 0, 0, 0));
            // The same orientations object used for CameraOrientation is passed again here, with
            // the same ImageOriginal default as an int. No read-only call follows for this key, so
            // it remains writable.
            CameraParameterCollection.CreateStandardParameter(parameters, CameraParameterCollection.ImageOrientationParameterKey, (int)ImageOrientation.Original, orientations);
            // Only ImageOrientation gets a localized label in this method. The label is fetched
            // with its own resource key and English text, following the pattern used for the item
            // labels.
            parameters.SetLabel(CameraParameterCollection.ImageOrientationParameterKey, Localizer.Instance.GetString(@"CameraControl_Orientation", @"Orientation"));
            // ItemArrayBased goes with the item list passed when this parameter was created, in
            // contrast to the StringBasedNumber hint used for ExposureTime.
            parameters.SetGuiHint(CameraParameterCollection.ImageOrientationParameterKey, Devices.GuiHintType.ItemArrayBased);
            // This is the image-side copy of the camera accuracy default, so it must stay equal to
            // the camera and live values for an 8-bit setup.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.ImagePixelAccuracyParameterKey, 0.00390625); // 1/256
            // Unit spacing, repeated from the camera distances so that the image-side parameter
            // starts with the same Size(1, 1).
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.ImagePixelDistancesParameterKey, new Size(1, 1));
            // As with the camera pixel type, the information parameter holds the int cast and the
            // next line sets the typed property to the same Gray8 member.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.ImagePixelTypeParameterKey, (int)PixelType.Gray8);
            // This is the second keyed-parameter and typed-property pair. It has to stay in step
            // with the int value seeded on the previous line.
            parameters.ImagePixelType = PixelType.Gray8;
            // The live-path frame parameters start as zero rectangles, matching the image frame
            // rather than the Rect.Empty used for the writable Frame parameter.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.LiveFrameParameterKey, new Rect(0, 0, 0, 0));
            // A live byte size of 0 corresponds to the zero-size live frames, in the same way as
            // ImageByteSize above.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.LiveImageByteSizeParameterKey, 0);
            // Zero live image frame, seeded with the same value as ImageFrame.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.LiveImageFrameParameterKey, new Rect(0, 0, 0, 0));
            // Live accuracy repeats the 8-bit value used for the camera and image paths.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.LiveImagePixelAccuracyParameterKey, 0.00390625); // 1/256
            // Live pixel spacing starts as unit Size(1, 1), the same as the camera and image
            // entries.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.LiveImagePixelDistancesParameterKey, new Size(1, 1));
            // The live pixel type follows the same int-then-typed-property pattern as the other
            // two pixel-type entries.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.LiveImagePixelTypeParameterKey, (int)PixelType.Gray8);
            // This is the third typed pixel-type property. After this line, all three typed
            // properties hold Gray8, in agreement with their keyed int parameters.
            parameters.LiveImagePixelType = PixelType.Gray8;
            // Eight valid bits for the live path agree with Gray8 and with the 255 maximum: 2^8 =
            // 256 levels, numbered 0 to 255.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.LiveValidBitsParameterKey, 8);
            // The non-live valid-bit count is seeded to the same 8. The live and non-live counts
            // are separate parameters, so they can later differ.
            CameraParameterCollection.CreateInformationParameter(parameters, CameraParameterCollection.ValidBitsParameterKey, 8);
            // 255 is 2^8 − 1, consistent with the 8 valid bits just seeded. Unlike
            // CameraPixelMaximum, which is an information parameter, this one is created as a
            // standard parameter.
            CameraParameterCollection.CreateStandardParameter(parameters, CameraParameterCollection.ValidPixelMaximumParameterKey, 255);
            // Made read-only after creation, which is the last step of the method. Like
            // CameraOrientation, this setting is seeded through the standard-parameter path but
            // then locked against editing.
            parameters.SetReadonly(CameraParameterCollection.ValidPixelMaximumParameterKey, true);
        }

        #endregion Methods
    }
}
