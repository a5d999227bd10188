namespace Zenlelio.Micro.Resources {
    internal partial class LegacyOnlyGlobalStrings {

        internal static string Zenlelio_Micro_Diagnostics_UserInformationType_None {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Diagnostics_UserInformationType_None", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Diagnostics_UserInformationType_PopupInfo {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Diagnostics_UserInformationType_PopupInfo", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Diagnostics_UserInformationType_WaitInfo {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Diagnostics_UserInformationType_WaitInfo", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Diagnostics_UserInformationType_Warning {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Diagnostics_UserInformationType_Warning", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Graphics_Animation_KeyFrameInterpolationMode_Constant {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Graphics_Animation_KeyFrameInterpolationMode_Constant", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Graphics_Animation_KeyFrameInterpolationMode_Linear {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Graphics_Animation_KeyFrameInterpolationMode_Linear", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Graphics_Animation_KeyFrameInterpolationMode_Spline {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Graphics_Animation_KeyFrameInterpolationMode_Spline", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_A {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_A", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_B {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_B", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_C {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_C", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_H {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_H", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_I {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_I", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_M {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_M", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_None {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_None", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_R {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_R", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_S {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_S", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_T {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_T", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_V {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_V", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_X {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_X", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_XY {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_XY", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_XYZ {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_XYZ", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_XZ {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_XZ", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_Y {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_Y", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_YZ {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_YZ", resourceCulture);
            }
        }
        
        internal static string CyriTix_ImageDimension_Z {
            get {
                return ResourceManager.GetString("CyriTix_ImageDimension_Z", resourceCulture);
            }
        }
        
        internal static string CyriTix_PixelType_Bgr192ComplexFloat {
            get {
                return ResourceManager.GetString("CyriTix_PixelType_Bgr192ComplexFloat", resourceCulture);
            }
        }
        
        internal static string CyriTix_PixelType_Bgr24 {
            get {
                return ResourceManager.GetString("CyriTix_PixelType_Bgr24", resourceCulture);
            }
        }
        
        internal static string CyriTix_PixelType_Bgr48 {
            get {
                return ResourceManager.GetString("CyriTix_PixelType_Bgr48", resourceCulture);
            }
        }
        
        internal static string CyriTix_PixelType_Bgr96Float {
            get {
                return ResourceManager.GetString("CyriTix_PixelType_Bgr96Float", resourceCulture);
            }
        }
        
        internal static string CyriTix_PixelType_Bgra32 {
            get {
                return ResourceManager.GetString("CyriTix_PixelType_Bgra32", resourceCulture);
            }
        }
        
        internal static string CyriTix_PixelType_Gray16 {
            get {
                return ResourceManager.GetString("CyriTix_PixelType_Gray16", resourceCulture);
            }
        }
        
        internal static string CyriTix_PixelType_Gray32Float {
            get {
                return ResourceManager.GetString("CyriTix_PixelType_Gray32Float", resourceCulture);
            }
        }
        
        internal static string CyriTix_PixelType_Gray64ComplexFloat {
            get {
                return ResourceManager.GetString("CyriTix_PixelType_Gray64ComplexFloat", resourceCulture);
            }
        }
        
        internal static string CyriTix_PixelType_Gray8 {
            get {
                return ResourceManager.GetString("CyriTix_PixelType_Gray8", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dClippingWedge_XyAndXz {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dClippingWedge_XyAndXz", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dClippingWedge_XyAndYz {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dClippingWedge_XyAndYz", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dClippingWedge_XzAndYz {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dClippingWedge_XzAndYz", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dClipPlaneStyle_Binary {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dClipPlaneStyle_Binary", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dClipPlaneStyle_Colored {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dClipPlaneStyle_Colored", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dClipPlaneStyle_Invisible {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dClipPlaneStyle_Invisible", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dClipPlaneStyle_TexturedOpaque {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dClipPlaneStyle_TexturedOpaque", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dClipPlaneStyle_Transparent {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dClipPlaneStyle_Transparent", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dMeasurementTool_Angle {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dMeasurementTool_Angle", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dMeasurementTool_Line {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dMeasurementTool_Line", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dMeasurementTool_None {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dMeasurementTool_None", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dMeasurementTool_Polygon {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dMeasurementTool_Polygon", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dMeasurementTool_Polyline {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dMeasurementTool_Polyline", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dMode_Maximum {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dMode_Maximum", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dMode_MaximumIntensity {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dMode_MaximumIntensity", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dMode_Mixed {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dMode_Mixed", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dMode_Surface {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dMode_Surface", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dMode_Transparency {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dMode_Transparency", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dMode_Volume {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dMode_Volume", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dScaleBar_Horizontal {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dScaleBar_Horizontal", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dScaleBar_None {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dScaleBar_None", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dScaleBar_Vertical {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dScaleBar_Vertical", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dStereoMode_RedCyanAnaglyph {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dStereoMode_RedCyanAnaglyph", resourceCulture);
            }
        }
        
        internal static string CyriTix_ViewModels_Render3dStereoMode_RedGreenAnaglyph {
            get {
                return ResourceManager.GetString("CyriTix_ViewModels_Render3dStereoMode_RedGreenAnaglyph", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_BeamCentralizerQuality_Bad {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_BeamCentralizerQuality_Bad", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_BeamCentralizerQuality_Error {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_BeamCentralizerQuality_Error", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_BeamCentralizerQuality_Good {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_BeamCentralizerQuality_Good", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_BeamCentralizerQuality_NoBeam {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_BeamCentralizerQuality_NoBeam", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_BeamCentralizerQuality_Unknown {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_BeamCentralizerQuality_Unknown", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_Detectors_TypeAiryscan {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_Detectors_TypeAiryscan", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_Detectors_TypeGaAsP {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_Detectors_TypeGaAsP", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_Detectors_TypeMultiAlkali {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_Detectors_TypeMultiAlkali", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_Detectors_TypePhotoDiode {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_Acquisition_AcquisitionEngine_Detectors_TypePhotoDiode", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_Acquisition_Bleaching_InteractiveBleachingTriggerBehaviour_BleachFixedIterationCount {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_Acquisition_Bleaching_InteractiveBleachingTriggerBehaviour_BleachFixedIterationCount", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_Acquisition_Bleaching_InteractiveBleachingTriggerBehaviour_BleachUntilCancel {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_Acquisition_Bleaching_InteractiveBleachingTriggerBehaviour_BleachUntilCancel", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_Acquisition_LsmAutofocusClientSideExtension_OnCompletion_TimeoutException {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_Acquisition_LsmAutofocusClientSideExtension_OnCompletion_TimeoutExce" +
                        "ption", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_AcquisitionEngine_OnlineStitching_AiryscanAndOnlineStitchingTitle {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_AcquisitionEngine_OnlineStitching_AiryscanAndOnlineStitchingTitle", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_AcquisitionEngine_OnlineStitching_AiryscanAndOnlineStitchingWarning {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_AcquisitionEngine_OnlineStitching_AiryscanAndOnlineStitchingWarning" +
                        "", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_LsmDetectorAutoExposureError_IntensityRangeNotReached {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_LsmDetectorAutoExposureError_IntensityRangeNotReached", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_LsmDetectorAutoExposureError_IterationLimitReached {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_LsmDetectorAutoExposureError_IterationLimitReached", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_LsmDetectorAutoExposureError_LowerLimitReached {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_LsmDetectorAutoExposureError_LowerLimitReached", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_LsmDetectorAutoExposureError_NoError {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_LsmDetectorAutoExposureError_NoError", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_LsmDetectorAutoExposureError_UnexpectedBehavior {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_LsmDetectorAutoExposureError_UnexpectedBehavior", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_LsmDetectorAutoExposureError_UpperLimitReached {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_LsmDetectorAutoExposureError_UpperLimitReached", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_LsmDetectorOverload_SwitchedOff {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_LsmDetectorOverload_SwitchedOff", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_LsmDetectorOverload_SwitchedOffDescription {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_LsmDetectorOverload_SwitchedOffDescription", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_Processing_AutoWienerMode_High {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_Processing_AutoWienerMode_High", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_Processing_AutoWienerMode_Low {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_Processing_AutoWienerMode_Low", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_LSM_Processing_AutoWienerMode_Standard {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_LSM_Processing_AutoWienerMode_Standard", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Metadata_BleachingType_InteractiveBleaching {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Metadata_BleachingType_InteractiveBleaching", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Metadata_BleachingType_TimedBleaching {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Metadata_BleachingType_TimedBleaching", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_AlignmentQuality_High {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_AlignmentQuality_High", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_AlignmentQuality_Highest {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_AlignmentQuality_Highest", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_AlignmentQuality_NoAlignment {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_AlignmentQuality_NoAlignment", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_AlignmentQuality_Normal {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_AlignmentQuality_Normal", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_ElnerioProcessingMode_Brightfield {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_ElnerioProcessingMode_Brightfield", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_ElnerioProcessingMode_RawData {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_ElnerioProcessingMode_RawData", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_ElnerioProcessingMode_Reflected {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_ElnerioProcessingMode_Reflected", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_ElnerioProcessingMode_Sectioned {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_ElnerioProcessingMode_Sectioned", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_ElnerioProcessingMode_SideBySide {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_ElnerioProcessingMode_SideBySide", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_ElnerioProcessingMode_Transmitted {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_ElnerioProcessingMode_Transmitted", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_ElnerioProcessingMode_Widefield {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_ElnerioProcessingMode_Widefield", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_ChannelProcessingMode_CopyChannel {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_ChannelProcessingMode_CopyChannel", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_ChannelProcessingMode_ProcessChannel {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_ChannelProcessingMode_ProcessChannel", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_ChannelProcessingMode_SkipChannel {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_ChannelProcessingMode_SkipChannel", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_CompensationMode_Calibration {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_CompensationMode_Calibration", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_CompensationMode_InputImage {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_CompensationMode_InputImage", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_CompensationMode_User {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_CompensationMode_User", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_CopyFile_Error_InputNotSaved {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_CopyFile+Error_InputNotSaved", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_CopyFile_Error_OutputDocumentHasFileInfo {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_CopyFile+Error_OutputDocumentHasFileInfo", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_CopyFile_Error_OutputFileExists {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_CopyFile+Error_OutputFileExists", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_FillMode_Black {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_FillMode_Black", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_FillMode_Previous {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_FillMode_Previous", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_IirFilterType_LaplaceOfGauss {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_IirFilterType_LaplaceOfGauss", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_IirFilterType_SmoothOrder1 {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_IirFilterType_SmoothOrder1", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_IirFilterType_SmoothOrder2 {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_IirFilterType_SmoothOrder2", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_MeanRoiChartDataSource_Focus {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_MeanRoiChartDataSource_Focus", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_MeanRoiChartDataSource_Intensity {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_MeanRoiChartDataSource_Intensity", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_MeanRoiChartDataSource_Marker {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_MeanRoiChartDataSource_Marker", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_MeanRoiChartDataSource_Temperature {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_MeanRoiChartDataSource_Temperature", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Numerics_DistributionType_Gauss {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Numerics_DistributionType_Gauss", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Numerics_DistributionType_Poisson {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Numerics_DistributionType_Poisson", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Addition {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Addition", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Average {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Average", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Combine {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Combine", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Division {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Division", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Maximum {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Maximum", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Minimum {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Minimum", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Multiplication {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Multiplication", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_None {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_None", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Subtraction {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_DyadicArithmeticMode_Subtraction", resourceCulture);
            }
        }
        
        internal static string Zenlelio_Micro_Processing_Primitives_SmoothingPrior_DifferenceOfGaussians {
            get {
                return ResourceManager.GetString("Zenlelio_Micro_Processing_Primitives_SmoothingPrior_DifferenceOfGaussians", resourceCulture);
            }
        }
    }
}
