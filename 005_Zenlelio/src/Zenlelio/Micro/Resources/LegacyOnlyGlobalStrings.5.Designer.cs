namespace Zenlelio.Micro.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class LegacyOnlyGlobalStrings {
        
        internal static string DataSource_ChannelExposureTime {
            get {
                return ResourceManager.GetString("DataSource_ChannelExposureTime", resourceCulture);
            }
        }
        
        internal static string DataSource_ChannelInfo {
            get {
                return ResourceManager.GetString("DataSource_ChannelInfo", resourceCulture);
            }
        }
        
        internal static string DataSource_ChannelLightSourceName {
            get {
                return ResourceManager.GetString("DataSource_ChannelLightSourceName", resourceCulture);
            }
        }
        
        internal static string DataSource_ChannelName {
            get {
                return ResourceManager.GetString("DataSource_ChannelName", resourceCulture);
            }
        }
        
        internal static string DataSource_ChannelNames {
            get {
                return ResourceManager.GetString("DataSource_ChannelNames", resourceCulture);
            }
        }
        
        internal static string DataSource_Comment {
            get {
                return ResourceManager.GetString("DataSource_Comment", resourceCulture);
            }
        }
        
        internal static string DataSource_CompressionMethod {
            get {
                return ResourceManager.GetString("DataSource_CompressionMethod", resourceCulture);
            }
        }
        
        internal static string DataSource_ContrastMethod {
            get {
                return ResourceManager.GetString("DataSource_ContrastMethod", resourceCulture);
            }
        }
        
        internal static string DataSource_CoverglassRefractiveIndex {
            get {
                return ResourceManager.GetString("DataSource_CoverglassRefractiveIndex", resourceCulture);
            }
        }
        
        internal static string DataSource_CoverglassThickness {
            get {
                return ResourceManager.GetString("DataSource_CoverglassThickness", resourceCulture);
            }
        }
        
        internal static string DataSource_CreationDate {
            get {
                return ResourceManager.GetString("DataSource_CreationDate", resourceCulture);
            }
        }
        
        internal static string DataSource_CropOffset {
            get {
                return ResourceManager.GetString("DataSource_CropOffset", resourceCulture);
            }
        }
        
        internal static string DataSource_CryoBridgeTemperatureSensor {
            get {
                return ResourceManager.GetString("DataSource_CryoBridgeTemperatureSensor", resourceCulture);
            }
        }
        
        internal static string DataSource_CryoChamberTemperatureSensor {
            get {
                return ResourceManager.GetString("DataSource_CryoChamberTemperatureSensor", resourceCulture);
            }
        }
        
        internal static string DataSource_CryoDewarTemperatureSensor {
            get {
                return ResourceManager.GetString("DataSource_CryoDewarTemperatureSensor", resourceCulture);
            }
        }
        
        internal static string DataSource_DateModified {
            get {
                return ResourceManager.GetString("DataSource_DateModified", resourceCulture);
            }
        }
        
        internal static string DataSource_DepthOfFocus {
            get {
                return ResourceManager.GetString("DataSource_DepthOfFocus", resourceCulture);
            }
        }
        
        internal static string DataSource_Description {
            get {
                return ResourceManager.GetString("DataSource_Description", resourceCulture);
            }
        }
        
        internal static string DataSource_DetectionWavelength {
            get {
                return ResourceManager.GetString("DataSource_DetectionWavelength", resourceCulture);
            }
        }
        
        internal static string DataSource_Detector {
            get {
                return ResourceManager.GetString("DataSource_Detector", resourceCulture);
            }
        }
        
        internal static string DataSource_DetectorAcquisitionTime {
            get {
                return ResourceManager.GetString("DataSource_DetectorAcquisitionTime", resourceCulture);
            }
        }
        
        internal static string DataSource_DetectorExposureTimeString {
            get {
                return ResourceManager.GetString("DataSource_DetectorExposureTimeString", resourceCulture);
            }
        }
        
        internal static string DataSource_DetectorGain {
            get {
                return ResourceManager.GetString("DataSource_DetectorGain", resourceCulture);
            }
        }
        
        internal static string DataSource_DetectorOffset {
            get {
                return ResourceManager.GetString("DataSource_DetectorOffset", resourceCulture);
            }
        }
        
        internal static string DataSource_Detectors {
            get {
                return ResourceManager.GetString("DataSource_Detectors", resourceCulture);
            }
        }
        
        internal static string DataSource_DetectorType {
            get {
                return ResourceManager.GetString("DataSource_DetectorType", resourceCulture);
            }
        }
        
        internal static string DataSource_DigitalGain {
            get {
                return ResourceManager.GetString("DataSource_DigitalGain", resourceCulture);
            }
        }
        
        internal static string DataSource_DigitalInputName {
            get {
                return ResourceManager.GetString("DataSource_DigitalInputName", resourceCulture);
            }
        }
        
        internal static string DataSource_DigitalInputValue {
            get {
                return ResourceManager.GetString("DataSource_DigitalInputValue", resourceCulture);
            }
        }
        
        internal static string DataSource_Document {
            get {
                return ResourceManager.GetString("DataSource_Document", resourceCulture);
            }
        }
        
        internal static string DataSource_DocumentTitle {
            get {
                return ResourceManager.GetString("DataSource_DocumentTitle", resourceCulture);
            }
        }
        
        internal static string DataSource_EmbeddingRefractiveIndex {
            get {
                return ResourceManager.GetString("DataSource_EmbeddingRefractiveIndex", resourceCulture);
            }
        }
        
        internal static string DataSource_EMGain {
            get {
                return ResourceManager.GetString("DataSource_EMGain", resourceCulture);
            }
        }
        
        internal static string DataSource_EmissionWavelength {
            get {
                return ResourceManager.GetString("DataSource_EmissionWavelength", resourceCulture);
            }
        }
        
        internal static string DataSource_EncodingQuality {
            get {
                return ResourceManager.GetString("DataSource_EncodingQuality", resourceCulture);
            }
        }
        
        internal static string DataSource_EventInformation {
            get {
                return ResourceManager.GetString("DataSource_EventInformation", resourceCulture);
            }
        }
        
        internal static string DataSource_ExcitationWavelength {
            get {
                return ResourceManager.GetString("DataSource_ExcitationWavelength", resourceCulture);
            }
        }
        
        internal static string DataSource_ExecutionInformationType {
            get {
                return ResourceManager.GetString("DataSource_ExecutionInformationType", resourceCulture);
            }
        }
        
        internal static string DataSource_ExposureTime {
            get {
                return ResourceManager.GetString("DataSource_ExposureTime", resourceCulture);
            }
        }
        
        internal static string DataSource_ExposureTimeString {
            get {
                return ResourceManager.GetString("DataSource_ExposureTimeString", resourceCulture);
            }
        }
        
        internal static string DataSource_EyepieceTotalMagnification {
            get {
                return ResourceManager.GetString("DataSource_EyepieceTotalMagnification", resourceCulture);
            }
        }
        
        internal static string DataSource_FileCreationTime {
            get {
                return ResourceManager.GetString("DataSource_FileCreationTime", resourceCulture);
            }
        }
        
        internal static string DataSource_FileFullName {
            get {
                return ResourceManager.GetString("DataSource_FileFullName", resourceCulture);
            }
        }
        
        internal static string DataSource_FileInfo {
            get {
                return ResourceManager.GetString("DataSource_FileInfo", resourceCulture);
            }
        }
        
        internal static string DataSource_FileName {
            get {
                return ResourceManager.GetString("DataSource_FileName", resourceCulture);
            }
        }
        
        internal static string DataSource_FileSize {
            get {
                return ResourceManager.GetString("DataSource_FileSize", resourceCulture);
            }
        }
        
        internal static string DataSource_FileType {
            get {
                return ResourceManager.GetString("DataSource_FileType", resourceCulture);
            }
        }
        
        internal static string DataSource_FilterEmissionWavelength {
            get {
                return ResourceManager.GetString("DataSource_FilterEmissionWavelength", resourceCulture);
            }
        }
        
        internal static string DataSource_FilterExcitationWavelength {
            get {
                return ResourceManager.GetString("DataSource_FilterExcitationWavelength", resourceCulture);
            }
        }
        
        internal static string DataSource_FlashDuration {
            get {
                return ResourceManager.GetString("DataSource_FlashDuration", resourceCulture);
            }
        }
        
        internal static string DataSource_FocusAction {
            get {
                return ResourceManager.GetString("DataSource_FocusAction", resourceCulture);
            }
        }
        
        internal static string DataSource_FocusActionAction {
            get {
                return ResourceManager.GetString("DataSource_FocusActionAction", resourceCulture);
            }
        }
        
        internal static string DataSource_FocusActionDetailedInformation {
            get {
                return ResourceManager.GetString("DataSource_FocusActionDetailedInformation", resourceCulture);
            }
        }
        
        internal static string DataSource_FocusActionDeviation {
            get {
                return ResourceManager.GetString("DataSource_FocusActionDeviation", resourceCulture);
            }
        }
        
        internal static string DataSource_FocusActionPrimaryActionResult {
            get {
                return ResourceManager.GetString("DataSource_FocusActionPrimaryActionResult", resourceCulture);
            }
        }
        
        internal static string DataSource_FocusActionQuality {
            get {
                return ResourceManager.GetString("DataSource_FocusActionQuality", resourceCulture);
            }
        }
        
        internal static string DataSource_FocusActionResult {
            get {
                return ResourceManager.GetString("DataSource_FocusActionResult", resourceCulture);
            }
        }
        
        internal static string DataSource_FocusActionResultPosition {
            get {
                return ResourceManager.GetString("DataSource_FocusActionResultPosition", resourceCulture);
            }
        }
        
        internal static string DataSource_FocusActionShortInformation {
            get {
                return ResourceManager.GetString("DataSource_FocusActionShortInformation", resourceCulture);
            }
        }
        
        internal static string DataSource_FocusActionXYPosition {
            get {
                return ResourceManager.GetString("DataSource_FocusActionXYPosition", resourceCulture);
            }
        }
        
        internal static string DataSource_FocusPosition {
            get {
                return ResourceManager.GetString("DataSource_FocusPosition", resourceCulture);
            }
        }
        
        internal static string DataSource_FrameTime {
            get {
                return ResourceManager.GetString("DataSource_FrameTime", resourceCulture);
            }
        }
        
        internal static string DataSource_IlluminationWavelength {
            get {
                return ResourceManager.GetString("DataSource_IlluminationWavelength", resourceCulture);
            }
        }
        
        internal static string DataSource_IlluminationWavelengthSinglePeak {
            get {
                return ResourceManager.GetString("DataSource_IlluminationWavelengthSinglePeak", resourceCulture);
            }
        }
        
        internal static string DataSource_Image {
            get {
                return ResourceManager.GetString("DataSource_Image", resourceCulture);
            }
        }
        
        internal static string DataSource_ImageApplicationName {
            get {
                return ResourceManager.GetString("DataSource_ImageApplicationName", resourceCulture);
            }
        }
        
        internal static string DataSource_ImageApplicationVersion {
            get {
                return ResourceManager.GetString("DataSource_ImageApplicationVersion", resourceCulture);
            }
        }
        
        internal static string DataSource_ImageBitDepth {
            get {
                return ResourceManager.GetString("DataSource_ImageBitDepth", resourceCulture);
            }
        }
        
        internal static string DataSource_ImageCenterPosition {
            get {
                return ResourceManager.GetString("DataSource_ImageCenterPosition", resourceCulture);
            }
        }
        
        internal static string DataSource_ImageRelativeTime {
            get {
                return ResourceManager.GetString("DataSource_ImageRelativeTime", resourceCulture);
            }
        }
        
        internal static string DataSource_ImageRelFocusPosition {
            get {
                return ResourceManager.GetString("DataSource_ImageRelFocusPosition", resourceCulture);
            }
        }
        
        internal static string DataSource_ImageRelFocusPositionFromCurrent {
            get {
                return ResourceManager.GetString("DataSource_ImageRelFocusPositionFromCurrent", resourceCulture);
            }
        }
        
        internal static string DataSource_ImageSizePixels {
            get {
                return ResourceManager.GetString("DataSource_ImageSizePixels", resourceCulture);
            }
        }
        
        internal static string DataSource_ImageSizeScaled {
            get {
                return ResourceManager.GetString("DataSource_ImageSizeScaled", resourceCulture);
            }
        }
        
        internal static string DataSource_ImmersionInformation {
            get {
                return ResourceManager.GetString("DataSource_ImmersionInformation", resourceCulture);
            }
        }
        
        internal static string DataSource_JobStatus {
            get {
                return ResourceManager.GetString("DataSource_JobStatus", resourceCulture);
            }
        }
        
        internal static string DataSource_Keywords {
            get {
                return ResourceManager.GetString("DataSource_Keywords", resourceCulture);
            }
        }
        
        internal static string DataSource_Laser {
            get {
                return ResourceManager.GetString("DataSource_Laser", resourceCulture);
            }
        }
        
        internal static string DataSource_LaserAttenBleach {
            get {
                return ResourceManager.GetString("DataSource_LaserAttenBleach", resourceCulture);
            }
        }
        
        internal static string DataSource_LaserAttenMeas {
            get {
                return ResourceManager.GetString("DataSource_LaserAttenMeas", resourceCulture);
            }
        }
        
        internal static string DataSource_LaserAttenuatorState {
            get {
                return ResourceManager.GetString("DataSource_LaserAttenuatorState", resourceCulture);
            }
        }
        
        internal static string DataSource_LaserAveraging {
            get {
                return ResourceManager.GetString("DataSource_LaserAveraging", resourceCulture);
            }
        }
        
        internal static string DataSource_LaserAveragingMethod {
            get {
                return ResourceManager.GetString("DataSource_LaserAveragingMethod", resourceCulture);
            }
        }
        
        internal static string DataSource_LaserAveragingMode {
            get {
                return ResourceManager.GetString("DataSource_LaserAveragingMode", resourceCulture);
            }
        }
        
        internal static string DataSource_LaserBlanking {
            get {
                return ResourceManager.GetString("DataSource_LaserBlanking", resourceCulture);
            }
        }
        
        internal static string DataSource_LaserIntensity {
            get {
                return ResourceManager.GetString("DataSource_LaserIntensity", resourceCulture);
            }
        }
        
        internal static string DataSource_LaserScanSpeed {
            get {
                return ResourceManager.GetString("DataSource_LaserScanSpeed", resourceCulture);
            }
        }
        
        internal static string DataSource_LaserWavelength {
            get {
                return ResourceManager.GetString("DataSource_LaserWavelength", resourceCulture);
            }
        }
        
        internal static string DataSource_LastActiveImage {
            get {
                return ResourceManager.GetString("DataSource_LastActiveImage", resourceCulture);
            }
        }
        
        internal static string DataSource_LastActiveTable {
            get {
                return ResourceManager.GetString("DataSource_LastActiveTable", resourceCulture);
            }
        }
        
        internal static string DataSource_LightSourceIntensity {
            get {
                return ResourceManager.GetString("DataSource_LightSourceIntensity", resourceCulture);
            }
        }
        
        internal static string DataSource_LightSourceName {
            get {
                return ResourceManager.GetString("DataSource_LightSourceName", resourceCulture);
            }
        }
        
        internal static string DataSource_LineStep {
            get {
                return ResourceManager.GetString("DataSource_LineStep", resourceCulture);
            }
        }
        
        internal static string DataSource_LineTime {
            get {
                return ResourceManager.GetString("DataSource_LineTime", resourceCulture);
            }
        }
        
        internal static string DataSource_LinkamHeatingStage {
            get {
                return ResourceManager.GetString("DataSource_LinkamHeatingStage", resourceCulture);
            }
        }
        
        internal static string DataSource_LinkamPressure {
            get {
                return ResourceManager.GetString("DataSource_LinkamPressure", resourceCulture);
            }
        }
        
        internal static string DataSource_LinkamTemperature {
            get {
                return ResourceManager.GetString("DataSource_LinkamTemperature", resourceCulture);
            }
        }
        
        internal static string DataSource_Microscope {
            get {
                return ResourceManager.GetString("DataSource_Microscope", resourceCulture);
            }
        }
        
        internal static string DataSource_MicroscopeModel {
            get {
                return ResourceManager.GetString("DataSource_MicroscopeModel", resourceCulture);
            }
        }
        
        internal static string DataSource_MicroscopeName {
            get {
                return ResourceManager.GetString("DataSource_MicroscopeName", resourceCulture);
            }
        }
        
        internal static string DataSource_MicroscopeZoom {
            get {
                return ResourceManager.GetString("DataSource_MicroscopeZoom", resourceCulture);
            }
        }
        
        internal static string DataSource_MultiChannelExposureTime {
            get {
                return ResourceManager.GetString("DataSource_MultiChannelExposureTime", resourceCulture);
            }
        }
        
        internal static string DataSource_MultiChannelIndex {
            get {
                return ResourceManager.GetString("DataSource_MultiChannelIndex", resourceCulture);
            }
        }
        
        internal static string DataSource_MultiChannelName {
            get {
                return ResourceManager.GetString("DataSource_MultiChannelName", resourceCulture);
            }
        }
        
        internal static string DataSource_ObjectiveCorrectionCollar1 {
            get {
                return ResourceManager.GetString("DataSource_ObjectiveCorrectionCollar1", resourceCulture);
            }
        }
        
        internal static string DataSource_ObjectiveCorrectionCollar2 {
            get {
                return ResourceManager.GetString("DataSource_ObjectiveCorrectionCollar2", resourceCulture);
            }
        }
        
        internal static string DataSource_ObjectiveCorrectionControllerBottomThickness {
            get {
                return ResourceManager.GetString("DataSource_ObjectiveCorrectionControllerBottomThickness", resourceCulture);
            }
        }
        
        internal static string DataSource_ObjectiveCorrectionControllerImagingDepth {
            get {
                return ResourceManager.GetString("DataSource_ObjectiveCorrectionControllerImagingDepth", resourceCulture);
            }
        }
        
        internal static string DataSource_ObjectiveCorrectionControllerMode {
            get {
                return ResourceManager.GetString("DataSource_ObjectiveCorrectionControllerMode", resourceCulture);
            }
        }
        
        internal static string DataSource_ObjectiveImmersion {
            get {
                return ResourceManager.GetString("DataSource_ObjectiveImmersion", resourceCulture);
            }
        }
        
        internal static string DataSource_ObjectiveMagnification {
            get {
                return ResourceManager.GetString("DataSource_ObjectiveMagnification", resourceCulture);
            }
        }
        
        internal static string DataSource_ObjectiveNA {
            get {
                return ResourceManager.GetString("DataSource_ObjectiveNA", resourceCulture);
            }
        }
        
        internal static string DataSource_ObjectiveName {
            get {
                return ResourceManager.GetString("DataSource_ObjectiveName", resourceCulture);
            }
        }
        
        internal static string DataSource_OCR {
            get {
                return ResourceManager.GetString("DataSource_OCR", resourceCulture);
            }
        }
        
        internal static string DataSource_OptovarName {
            get {
                return ResourceManager.GetString("DataSource_OptovarName", resourceCulture);
            }
        }
        
        internal static string DataSource_Other {
            get {
                return ResourceManager.GetString("DataSource_Other", resourceCulture);
            }
        }
        
        internal static string DataSource_PinholeSize {
            get {
                return ResourceManager.GetString("DataSource_PinholeSize", resourceCulture);
            }
        }
        
        internal static string DataSource_PinholeSizeAiry {
            get {
                return ResourceManager.GetString("DataSource_PinholeSizeAiry", resourceCulture);
            }
        }
        
        internal static string DataSource_PixelTime {
            get {
                return ResourceManager.GetString("DataSource_PixelTime", resourceCulture);
            }
        }
        
        internal static string DataSource_PixelType {
            get {
                return ResourceManager.GetString("DataSource_PixelType", resourceCulture);
            }
        }
        
        internal static string DataSource_Rating {
            get {
                return ResourceManager.GetString("DataSource_Rating", resourceCulture);
            }
        }
        
        internal static string DataSource_Reflector {
            get {
                return ResourceManager.GetString("DataSource_Reflector", resourceCulture);
            }
        }
        
        internal static string DataSource_Reflectors {
            get {
                return ResourceManager.GetString("DataSource_Reflectors", resourceCulture);
            }
        }
        
        internal static string DataSource_RelativeAcquisitionTimeFromCurrent {
            get {
                return ResourceManager.GetString("DataSource_RelativeAcquisitionTimeFromCurrent", resourceCulture);
            }
        }
        
        internal static string DataSource_RoiOffset {
            get {
                return ResourceManager.GetString("DataSource_RoiOffset", resourceCulture);
            }
        }
        
        internal static string DataSource_RoiOffsetX {
            get {
                return ResourceManager.GetString("DataSource_RoiOffsetX", resourceCulture);
            }
        }
        
        internal static string DataSource_RoiOffsetY {
            get {
                return ResourceManager.GetString("DataSource_RoiOffsetY", resourceCulture);
            }
        }
        
        internal static string DataSource_RoiRotation {
            get {
                return ResourceManager.GetString("DataSource_RoiRotation", resourceCulture);
            }
        }
        
        internal static string DataSource_SampleRotation {
            get {
                return ResourceManager.GetString("DataSource_SampleRotation", resourceCulture);
            }
        }
        
        internal static string DataSource_Scaling {
            get {
                return ResourceManager.GetString("DataSource_Scaling", resourceCulture);
            }
        }
        
        internal static string DataSource_ScalingX {
            get {
                return ResourceManager.GetString("DataSource_ScalingX", resourceCulture);
            }
        }
        
        internal static string DataSource_ScalingY {
            get {
                return ResourceManager.GetString("DataSource_ScalingY", resourceCulture);
            }
        }
        
        internal static string DataSource_ScannerZoom {
            get {
                return ResourceManager.GetString("DataSource_ScannerZoom", resourceCulture);
            }
        }
        
        internal static string DataSource_ScanningMode {
            get {
                return ResourceManager.GetString("DataSource_ScanningMode", resourceCulture);
            }
        }
        
        internal static string DataSource_SceneArrayName {
            get {
                return ResourceManager.GetString("DataSource_SceneArrayName", resourceCulture);
            }
        }
        
        internal static string DataSource_SceneCategoryColor {
            get {
                return ResourceManager.GetString("DataSource_SceneCategoryColor", resourceCulture);
            }
        }
        
        internal static string DataSource_SceneCategoryDescription {
            get {
                return ResourceManager.GetString("DataSource_SceneCategoryDescription", resourceCulture);
            }
        }
        
        internal static string DataSource_SceneCategoryName {
            get {
                return ResourceManager.GetString("DataSource_SceneCategoryName", resourceCulture);
            }
        }
        
        internal static string DataSource_SceneCenterPosition {
            get {
                return ResourceManager.GetString("DataSource_SceneCenterPosition", resourceCulture);
            }
        }
        
        internal static string DataSource_SceneIndex {
            get {
                return ResourceManager.GetString("DataSource_SceneIndex", resourceCulture);
            }
        }
        
        internal static string DataSource_SceneName {
            get {
                return ResourceManager.GetString("DataSource_SceneName", resourceCulture);
            }
        }
        
        internal static string DataSource_Scenes {
            get {
                return ResourceManager.GetString("DataSource_Scenes", resourceCulture);
            }
        }
        
        internal static string DataSource_SceneShapeCenterPosition {
            get {
                return ResourceManager.GetString("DataSource_SceneShapeCenterPosition", resourceCulture);
            }
        }
        
        internal static string DataSource_SceneShapeColumnIndex {
            get {
                return ResourceManager.GetString("DataSource_SceneShapeColumnIndex", resourceCulture);
            }
        }
        
        internal static string DataSource_SceneShapeName {
            get {
                return ResourceManager.GetString("DataSource_SceneShapeName", resourceCulture);
            }
        }
        
        internal static string DataSource_SceneShapeRowIndex {
            get {
                return ResourceManager.GetString("DataSource_SceneShapeRowIndex", resourceCulture);
            }
        }
        
        internal static string DataSource_SectionThickness {
            get {
                return ResourceManager.GetString("DataSource_SectionThickness", resourceCulture);
            }
        }
        
        internal static string DataSource_SEM {
            get {
                return ResourceManager.GetString("DataSource_SEM", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMAcceleratingVoltage {
            get {
                return ResourceManager.GetString("DataSource_SEMAcceleratingVoltage", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMAirWaterMode {
            get {
                return ResourceManager.GetString("DataSource_SEMAirWaterMode", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMApertureNumber {
            get {
                return ResourceManager.GetString("DataSource_SEMApertureNumber", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMApertureSelection {
            get {
                return ResourceManager.GetString("DataSource_SEMApertureSelection", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMApertureSize {
            get {
                return ResourceManager.GetString("DataSource_SEMApertureSize", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMBeamCurrent {
            get {
                return ResourceManager.GetString("DataSource_SEMBeamCurrent", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMBrightness {
            get {
                return ResourceManager.GetString("DataSource_SEMBrightness", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMChamberPressure {
            get {
                return ResourceManager.GetString("DataSource_SEMChamberPressure", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMCollectorBias {
            get {
                return ResourceManager.GetString("DataSource_SEMCollectorBias", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMContrast {
            get {
                return ResourceManager.GetString("DataSource_SEMContrast", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMExtractionCurrent {
            get {
                return ResourceManager.GetString("DataSource_SEMExtractionCurrent", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMExtractorVoltage {
            get {
                return ResourceManager.GetString("DataSource_SEMExtractorVoltage", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMFIBAperture {
            get {
                return ResourceManager.GetString("DataSource_SEMFIBAperture", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMFIBGISChannel {
            get {
                return ResourceManager.GetString("DataSource_SEMFIBGISChannel", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMFIBMode {
            get {
                return ResourceManager.GetString("DataSource_SEMFIBMode", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMFIBProbeCurrent {
            get {
                return ResourceManager.GetString("DataSource_SEMFIBProbeCurrent", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMFIBVoltage {
            get {
                return ResourceManager.GetString("DataSource_SEMFIBVoltage", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMFilamentCurrent {
            get {
                return ResourceManager.GetString("DataSource_SEMFilamentCurrent", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMFilamentType {
            get {
                return ResourceManager.GetString("DataSource_SEMFilamentType", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMFrameStoreResolution {
            get {
                return ResourceManager.GetString("DataSource_SEMFrameStoreResolution", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMHighCurrentMode {
            get {
                return ResourceManager.GetString("DataSource_SEMHighCurrentMode", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMMagnification {
            get {
                return ResourceManager.GetString("DataSource_SEMMagnification", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMNoiseReduction {
            get {
                return ResourceManager.GetString("DataSource_SEMNoiseReduction", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMNoiseReductionMode {
            get {
                return ResourceManager.GetString("DataSource_SEMNoiseReductionMode", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMOptiBeamMode {
            get {
                return ResourceManager.GetString("DataSource_SEMOptiBeamMode", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMPhotoNumber {
            get {
                return ResourceManager.GetString("DataSource_SEMPhotoNumber", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMProbeCurrent {
            get {
                return ResourceManager.GetString("DataSource_SEMProbeCurrent", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMSampleId {
            get {
                return ResourceManager.GetString("DataSource_SEMSampleId", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMScanSpeed {
            get {
                return ResourceManager.GetString("DataSource_SEMScanSpeed", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMSpecimenCurrent {
            get {
                return ResourceManager.GetString("DataSource_SEMSpecimenCurrent", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMStageRotation {
            get {
                return ResourceManager.GetString("DataSource_SEMStageRotation", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMStageTemperature {
            get {
                return ResourceManager.GetString("DataSource_SEMStageTemperature", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMStageTilt {
            get {
                return ResourceManager.GetString("DataSource_SEMStageTilt", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMStageZPosition {
            get {
                return ResourceManager.GetString("DataSource_SEMStageZPosition", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMStigmationX {
            get {
                return ResourceManager.GetString("DataSource_SEMStigmationX", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMStigmationY {
            get {
                return ResourceManager.GetString("DataSource_SEMStigmationY", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMSystemName {
            get {
                return ResourceManager.GetString("DataSource_SEMSystemName", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMSystemVacuum {
            get {
                return ResourceManager.GetString("DataSource_SEMSystemVacuum", resourceCulture);
            }
        }
        
        internal static string DataSource_SEMVPAperture {
            get {
                return ResourceManager.GetString("DataSource_SEMVPAperture", resourceCulture);
            }
        }
        
        internal static string DataSource_SetInterval {
            get {
                return ResourceManager.GetString("DataSource_SetInterval", resourceCulture);
            }
        }
        
        internal static string DataSource_ShuttleAndFind {
            get {
                return ResourceManager.GetString("DataSource_ShuttleAndFind", resourceCulture);
            }
        }
        
        internal static string DataSource_ShuttleAndFindHolder {
            get {
                return ResourceManager.GetString("DataSource_ShuttleAndFindHolder", resourceCulture);
            }
        }
        
        internal static string DataSource_ShuttleAndFindMarker1 {
            get {
                return ResourceManager.GetString("DataSource_ShuttleAndFindMarker1", resourceCulture);
            }
        }
        
        internal static string DataSource_ShuttleAndFindMarker2 {
            get {
                return ResourceManager.GetString("DataSource_ShuttleAndFindMarker2", resourceCulture);
            }
        }
        
        internal static string DataSource_ShuttleAndFindMarker3 {
            get {
                return ResourceManager.GetString("DataSource_ShuttleAndFindMarker3", resourceCulture);
            }
        }
        
        internal static string DataSource_ShuttleAndFindMarkers {
            get {
                return ResourceManager.GetString("DataSource_ShuttleAndFindMarkers", resourceCulture);
            }
        }
        
        internal static string DataSource_SIM {
            get {
                return ResourceManager.GetString("DataSource_SIM", resourceCulture);
            }
        }
        
        internal static string DataSource_SIMBeamSplitters {
            get {
                return ResourceManager.GetString("DataSource_SIMBeamSplitters", resourceCulture);
            }
        }
        
        internal static string DataSource_SIMFilterEmissionWavelength {
            get {
                return ResourceManager.GetString("DataSource_SIMFilterEmissionWavelength", resourceCulture);
            }
        }
        
        internal static string DataSource_SIMFilterExcitationWavelength {
            get {
                return ResourceManager.GetString("DataSource_SIMFilterExcitationWavelength", resourceCulture);
            }
        }
        
        internal static string DataSource_SIMGridDescription {
            get {
                return ResourceManager.GetString("DataSource_SIMGridDescription", resourceCulture);
            }
        }
        
        internal static string DataSource_SIMReflectorName {
            get {
                return ResourceManager.GetString("DataSource_SIMReflectorName", resourceCulture);
            }
        }
    }
}
