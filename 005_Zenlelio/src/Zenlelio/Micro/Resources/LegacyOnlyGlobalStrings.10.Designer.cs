namespace Zenlelio.Micro.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class LegacyOnlyGlobalStrings {

        internal static string Feature_TopoSegmentationS5p_Short {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationS5p_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationS5v {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationS5v", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationS5v_Long {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationS5v_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationS5v_Short {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationS5v_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationSda {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationSda", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationSda_Long {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationSda_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationSda_Short {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationSda_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationSdv {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationSdv", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationSdv_Long {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationSdv_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationSdv_Short {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationSdv_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationSha {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationSha", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationSha_Long {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationSha_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationSha_Short {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationSha_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationShv {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationShv", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationShv_Long {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationShv_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationShv_Short {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationShv_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationSpc {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationSpc", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationSpc_Long {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationSpc_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationSpc_Short {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationSpc_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationSpd {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationSpd", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationSpd_Long {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationSpd_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSegmentationSpd_Short {
            get {
                return ResourceManager.GetString("Feature_TopoSegmentationSpd_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSpatialSal {
            get {
                return ResourceManager.GetString("Feature_TopoSpatialSal", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSpatialSal_Long {
            get {
                return ResourceManager.GetString("Feature_TopoSpatialSal_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSpatialSal_Short {
            get {
                return ResourceManager.GetString("Feature_TopoSpatialSal_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSpatialStd {
            get {
                return ResourceManager.GetString("Feature_TopoSpatialStd", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSpatialStd_Long {
            get {
                return ResourceManager.GetString("Feature_TopoSpatialStd_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSpatialStd_Short {
            get {
                return ResourceManager.GetString("Feature_TopoSpatialStd_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSpatialStr {
            get {
                return ResourceManager.GetString("Feature_TopoSpatialStr", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSpatialStr_Long {
            get {
                return ResourceManager.GetString("Feature_TopoSpatialStr_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoSpatialStr_Short {
            get {
                return ResourceManager.GetString("Feature_TopoSpatialStr_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeHoles {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeHoles", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeHoles_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeHoles_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeHoles_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeHoles_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterial100Above {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterial100Above", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterial100Above_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterial100Above_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterial100Above_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterial100Above_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterial100Below {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterial100Below", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterial100Below_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterial100Below_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterial100Below_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterial100Below_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterial100Between {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterial100Between", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterial100Between_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterial100Between_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterial100Between_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterial100Between_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterialAbove {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterialAbove", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterialAbove_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterialAbove_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterialAbove_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterialAbove_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterialBelow {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterialBelow", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterialBelow_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterialBelow_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterialBelow_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterialBelow_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterialBetween {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterialBetween", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterialBetween_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterialBetween_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeMaterialBetween_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeMaterialBetween_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumePeaks {
            get {
                return ResourceManager.GetString("Feature_TopoVolumePeaks", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumePeaks_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumePeaks_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumePeaks_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumePeaks_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeThresholdLower {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeThresholdLower", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeThresholdLower_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeThresholdLower_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeThresholdLower_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeThresholdLower_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeThresholdUpper {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeThresholdUpper", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeThresholdUpper_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeThresholdUpper_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeThresholdUpper_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeThresholdUpper_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoid100Above {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoid100Above", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoid100Above_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoid100Above_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoid100Above_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoid100Above_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoid100Below {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoid100Below", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoid100Below_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoid100Below_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoid100Below_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoid100Below_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoid100Between {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoid100Between", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoid100Between_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoid100Between_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoid100Between_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoid100Between_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoidAbove {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoidAbove", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoidAbove_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoidAbove_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoidAbove_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoidAbove_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoidBelow {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoidBelow", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoidBelow_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoidBelow_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoidBelow_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoidBelow_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoidBetween {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoidBetween", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoidBetween_Long {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoidBetween_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoVolumeVoidBetween_Short {
            get {
                return ResourceManager.GetString("Feature_TopoVolumeVoidBetween_Short", resourceCulture);
            }
        }
        
        internal static string Feature_UserFirstName {
            get {
                return ResourceManager.GetString("Feature_UserFirstName", resourceCulture);
            }
        }
        
        internal static string Feature_UserLastName {
            get {
                return ResourceManager.GetString("Feature_UserLastName", resourceCulture);
            }
        }
        
        internal static string FFTCorrelationNormalization_None {
            get {
                return ResourceManager.GetString("FFTCorrelationNormalization_None", resourceCulture);
            }
        }
        
        internal static string FFTCorrelationNormalization_Normalized {
            get {
                return ResourceManager.GetString("FFTCorrelationNormalization_Normalized", resourceCulture);
            }
        }
        
        internal static string FFTCorrelationNormalization_PhaseOnly {
            get {
                return ResourceManager.GetString("FFTCorrelationNormalization_PhaseOnly", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_ACEAsInZENBlack {
            get {
                return ResourceManager.GetString("FunctionProperty_ACEAsInZENBlack", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_ACEComponents {
            get {
                return ResourceManager.GetString("FunctionProperty_ACEComponents", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AddToCalibration {
            get {
                return ResourceManager.GetString("FunctionProperty_AddToCalibration", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AiryscanExternalPsfInput {
            get {
                return ResourceManager.GetString("FunctionProperty_AiryscanExternalPsfInput", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AiryscanUseExternalPsf {
            get {
                return ResourceManager.GetString("FunctionProperty_AiryscanUseExternalPsf", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AllowIntensityFiltering {
            get {
                return ResourceManager.GetString("FunctionProperty_AllowIntensityFiltering", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AllowScalingModification {
            get {
                return ResourceManager.GetString("FunctionProperty_AllowScalingModification", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AllT {
            get {
                return ResourceManager.GetString("FunctionProperty_AllT", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AllZ {
            get {
                return ResourceManager.GetString("FunctionProperty_AllZ", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Angle {
            get {
                return ResourceManager.GetString("FunctionProperty_Angle", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AngleC {
            get {
                return ResourceManager.GetString("FunctionProperty_AngleC", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AngleT {
            get {
                return ResourceManager.GetString("FunctionProperty_AngleT", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AngleX {
            get {
                return ResourceManager.GetString("FunctionProperty_AngleX", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AngleY {
            get {
                return ResourceManager.GetString("FunctionProperty_AngleY", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AngleZ {
            get {
                return ResourceManager.GetString("FunctionProperty_AngleZ", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Antialiasing {
            get {
                return ResourceManager.GetString("FunctionProperty_Antialiasing", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Area {
            get {
                return ResourceManager.GetString("FunctionProperty_Area", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AttachPSF {
            get {
                return ResourceManager.GetString("FunctionProperty_AttachPSF", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AttachSLM {
            get {
                return ResourceManager.GetString("FunctionProperty_AttachSLM", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Auto {
            get {
                return ResourceManager.GetString("FunctionProperty_Auto", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AutoFactor {
            get {
                return ResourceManager.GetString("FunctionProperty_AutoFactor", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Autoscale {
            get {
                return ResourceManager.GetString("FunctionProperty_Autoscale", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AutoWiener {
            get {
                return ResourceManager.GetString("FunctionProperty_AutoWiener", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AutoWienerIntensity {
            get {
                return ResourceManager.GetString("FunctionProperty_AutoWienerIntensity", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AverageBeads {
            get {
                return ResourceManager.GetString("FunctionProperty_AverageBeads", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AveragePixels3rd {
            get {
                return ResourceManager.GetString("FunctionProperty_AveragePixels3rd", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AveragePixelsX {
            get {
                return ResourceManager.GetString("FunctionProperty_AveragePixelsX", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AveragePixelsY {
            get {
                return ResourceManager.GetString("FunctionProperty_AveragePixelsY", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_AveragingLength {
            get {
                return ResourceManager.GetString("FunctionProperty_AveragingLength", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_BeadProximity {
            get {
                return ResourceManager.GetString("FunctionProperty_BeadProximity", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Binary {
            get {
                return ResourceManager.GetString("FunctionProperty_Binary", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_BlackValue {
            get {
                return ResourceManager.GetString("FunctionProperty_BlackValue", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_BlendingOverlap {
            get {
                return ResourceManager.GetString("FunctionProperty_BlendingOverlap", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_BlurRadius {
            get {
                return ResourceManager.GetString("FunctionProperty_BlurRadius", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_BorderMode {
            get {
                return ResourceManager.GetString("FunctionProperty_BorderMode", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Brightness {
            get {
                return ResourceManager.GetString("FunctionProperty_Brightness", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CalculateConfidence {
            get {
                return ResourceManager.GetString("FunctionProperty_CalculateConfidence", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CalculateResiduals {
            get {
                return ResourceManager.GetString("FunctionProperty_CalculateResiduals", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CenterC {
            get {
                return ResourceManager.GetString("FunctionProperty_CenterC", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CenterT {
            get {
                return ResourceManager.GetString("FunctionProperty_CenterT", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CenterX {
            get {
                return ResourceManager.GetString("FunctionProperty_CenterX", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CenterY {
            get {
                return ResourceManager.GetString("FunctionProperty_CenterY", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CenterZ {
            get {
                return ResourceManager.GetString("FunctionProperty_CenterZ", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Channel {
            get {
                return ResourceManager.GetString("FunctionProperty_Channel", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_ChannelComponent {
            get {
                return ResourceManager.GetString("FunctionProperty_ChannelComponent", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_ChannelSpecific {
            get {
                return ResourceManager.GetString("FunctionProperty_ChannelSpecific", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_ClassCount {
            get {
                return ResourceManager.GetString("FunctionProperty_ClassCount", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Classifier {
            get {
                return ResourceManager.GetString("FunctionProperty_Classifier", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_ClipLimit {
            get {
                return ResourceManager.GetString("FunctionProperty_ClipLimit", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_ColumnRegion {
            get {
                return ResourceManager.GetString("FunctionProperty_ColumnRegion", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_ColumnSelection {
            get {
                return ResourceManager.GetString("FunctionProperty_ColumnSelection", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_ColumnSelection1 {
            get {
                return ResourceManager.GetString("FunctionProperty_ColumnSelection1", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_ColumnSelection2 {
            get {
                return ResourceManager.GetString("FunctionProperty_ColumnSelection2", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CompatAV4 {
            get {
                return ResourceManager.GetString("FunctionProperty_CompatAV4", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Compression {
            get {
                return ResourceManager.GetString("FunctionProperty_Compression", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_ConcatenateDimension {
            get {
                return ResourceManager.GetString("FunctionProperty_ConcatenateDimension", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_ConfidenceThreshold {
            get {
                return ResourceManager.GetString("FunctionProperty_ConfidenceThreshold", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Contrast {
            get {
                return ResourceManager.GetString("FunctionProperty_Contrast", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Converge {
            get {
                return ResourceManager.GetString("FunctionProperty_Converge", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_ConversionStrategy {
            get {
                return ResourceManager.GetString("FunctionProperty_ConversionStrategy", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CorrectionMode {
            get {
                return ResourceManager.GetString("FunctionProperty_CorrectionMode", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CorrelateT {
            get {
                return ResourceManager.GetString("FunctionProperty_CorrelateT", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CorrelateX {
            get {
                return ResourceManager.GetString("FunctionProperty_CorrelateX", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CorrelateY {
            get {
                return ResourceManager.GetString("FunctionProperty_CorrelateY", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CorrelateZ {
            get {
                return ResourceManager.GetString("FunctionProperty_CorrelateZ", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Count {
            get {
                return ResourceManager.GetString("FunctionProperty_Count", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CreateBackground {
            get {
                return ResourceManager.GetString("FunctionProperty_CreateBackground", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CreateMultiBlockImage {
            get {
                return ResourceManager.GetString("FunctionProperty_CreateMultiBlockImage", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CreatePsf {
            get {
                return ResourceManager.GetString("FunctionProperty_CreatePsf", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CropOutput {
            get {
                return ResourceManager.GetString("FunctionProperty_CropOutput", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CrossCorrelation {
            get {
                return ResourceManager.GetString("FunctionProperty_CrossCorrelation", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_CurveRoi {
            get {
                return ResourceManager.GetString("FunctionProperty_CurveRoi", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_DataRegion {
            get {
                return ResourceManager.GetString("FunctionProperty_DataRegion", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_DeltaSigma {
            get {
                return ResourceManager.GetString("FunctionProperty_DeltaSigma", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Description {
            get {
                return ResourceManager.GetString("FunctionProperty_Description", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_DescriptorType {
            get {
                return ResourceManager.GetString("FunctionProperty_DescriptorType", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_DesignImmersionIndex {
            get {
                return ResourceManager.GetString("FunctionProperty_DesignImmersionIndex", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_DestinationType {
            get {
                return ResourceManager.GetString("FunctionProperty_DestinationType", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_DetectionMethod {
            get {
                return ResourceManager.GetString("FunctionProperty_DetectionMethod", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_DetectionWavelength {
            get {
                return ResourceManager.GetString("FunctionProperty_DetectionWavelength", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_DetectMinima {
            get {
                return ResourceManager.GetString("FunctionProperty_DetectMinima", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_DiagnosticInfo {
            get {
                return ResourceManager.GetString("FunctionProperty_DiagnosticInfo", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Dimension {
            get {
                return ResourceManager.GetString("FunctionProperty_Dimension", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Dimension3rd {
            get {
                return ResourceManager.GetString("FunctionProperty_Dimension3rd", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Disparity {
            get {
                return ResourceManager.GetString("FunctionProperty_Disparity", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Distribution {
            get {
                return ResourceManager.GetString("FunctionProperty_Distribution", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_DoDebugging {
            get {
                return ResourceManager.GetString("FunctionProperty_DoDebugging", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_DoPresmooth {
            get {
                return ResourceManager.GetString("FunctionProperty_DoPresmooth", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_DoSobel {
            get {
                return ResourceManager.GetString("FunctionProperty_DoSobel", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_DualSideFusion {
            get {
                return ResourceManager.GetString("FunctionProperty_DualSideFusion", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_EDFDecayFlickerCorrection {
            get {
                return ResourceManager.GetString("FunctionProperty_EDFDecayFlickerCorrection", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_EDFLengthScale {
            get {
                return ResourceManager.GetString("FunctionProperty_EDFLengthScale", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_EDFReconstructionFactor {
            get {
                return ResourceManager.GetString("FunctionProperty_EDFReconstructionFactor", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_EDFSmoothing {
            get {
                return ResourceManager.GetString("FunctionProperty_EDFSmoothing", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_EDFZStackAlignment {
            get {
                return ResourceManager.GetString("FunctionProperty_EDFZStackAlignment", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_EdgeSmoothing {
            get {
                return ResourceManager.GetString("FunctionProperty_EdgeSmoothing", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Estimates {
            get {
                return ResourceManager.GetString("FunctionProperty_Estimates", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_ExecutionOption {
            get {
                return ResourceManager.GetString("FunctionProperty_ExecutionOption", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Factor {
            get {
                return ResourceManager.GetString("FunctionProperty_Factor", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Factor1 {
            get {
                return ResourceManager.GetString("FunctionProperty_Factor1", resourceCulture);
            }
        }
        
        internal static string FunctionProperty_Factor2 {
            get {
                return ResourceManager.GetString("FunctionProperty_Factor2", resourceCulture);
            }
        }
    }
}
