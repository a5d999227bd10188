namespace Zenlelio.Micro.Resources {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class LegacyOnlyGlobalStrings {

        /// <summary>
        ///   Looks up a localized string similar to Rotates the coordinate system. The entire image volume moves into the opposite direction. This way the chosen cross section surface is kept stationary..
        /// </summary>
        internal static string ProcessingFunctionNames_Rotate {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Rotate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotate in plane.
        /// </summary>
        internal static string ProcessingFunctionNames_Rotate2 {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Rotate2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scrap.
        /// </summary>
        internal static string ProcessingFunctionNames_Scrap {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Scrap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Segmentation.
        /// </summary>
        internal static string ProcessingFunctionNames_Segmentation {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Segmentation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Separation.
        /// </summary>
        internal static string ProcessingFunctionNames_Separation {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Separation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shading Correction.
        /// </summary>
        internal static string ProcessingFunctionNames_ShadingCorrection {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_ShadingCorrection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sharpen.
        /// </summary>
        internal static string ProcessingFunctionNames_Sharpen {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Sharpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shift.
        /// </summary>
        internal static string ProcessingFunctionNames_Shift {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Shift", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shift Z.
        /// </summary>
        internal static string ProcessingFunctionNames_ShiftZ {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_ShiftZ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SIFT Registration.
        /// </summary>
        internal static string ProcessingFunctionNames_SiftRegistration {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_SiftRegistration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Multiply, Add, and/or Clip Channels.
        /// </summary>
        internal static string ProcessingFunctionNames_Sigma {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Sigma", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Single File Export.
        /// </summary>
        internal static string ProcessingFunctionNames_SingleFileExport {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_SingleFileExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Single Pixel.
        /// </summary>
        internal static string ProcessingFunctionNames_SinglePixel {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_SinglePixel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Smooth.
        /// </summary>
        internal static string ProcessingFunctionNames_Smooth {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Smooth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the localized name of the Sobel processing function.
        /// </summary>
        internal static string ProcessingFunctionNames_Sobel {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Sobel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HLS.
        /// </summary>
        internal static string ProcessingFunctionNames_SplitHls {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_SplitHls", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Split Multi Block.
        /// </summary>
        internal static string ProcessingFunctionNames_SplitMultiBlock {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_SplitMultiBlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RGB.
        /// </summary>
        internal static string ProcessingFunctionNames_SplitRgb {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_SplitRgb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Split Scenes.
        /// </summary>
        internal static string ProcessingFunctionNames_SplitScenes {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_SplitScenes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Split Scenes with Outputs.
        /// </summary>
        internal static string ProcessingFunctionNames_SplitScenesWithOutputs {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_SplitScenesWithOutputs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Square.
        /// </summary>
        internal static string ProcessingFunctionNames_Square {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Square", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Square Root.
        /// </summary>
        internal static string ProcessingFunctionNames_SquareRoot {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_SquareRoot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stack Correction.
        /// </summary>
        internal static string ProcessingFunctionNames_StackCorrection {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_StackCorrection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stage Alignment.
        /// </summary>
        internal static string ProcessingFunctionNames_StageAlignment {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_StageAlignment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Statistic.
        /// </summary>
        internal static string ProcessingFunctionNames_StatisticTable2 {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_StatisticTable2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stitching.
        /// </summary>
        internal static string ProcessingFunctionNames_Stitching {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Stitching", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Subblock Shading Correction.
        /// </summary>
        internal static string ProcessingFunctionNames_SubblockShadingCorrection {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_SubblockShadingCorrection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Algebra.
        /// </summary>
        internal static string ProcessingFunctionNames_Subtraction {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Subtraction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Thinning.
        /// </summary>
        internal static string ProcessingFunctionNames_Thinning {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Thinning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dynamic Threshold.
        /// </summary>
        internal static string ProcessingFunctionNames_Threshold {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Threshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatic Threshold.
        /// </summary>
        internal static string ProcessingFunctionNames_ThresholdAutomatic {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_ThresholdAutomatic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dynamic Threshold.
        /// </summary>
        internal static string ProcessingFunctionNames_ThresholdDynamic {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_ThresholdDynamic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Average.
        /// </summary>
        internal static string ProcessingFunctionNames_TimeAverage {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_TimeAverage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Concatenate.
        /// </summary>
        internal static string ProcessingFunctionNames_TimeConcatenate {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_TimeConcatenate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Derivative.
        /// </summary>
        internal static string ProcessingFunctionNames_TimeDerivative {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_TimeDerivative", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Lapse.
        /// </summary>
        internal static string ProcessingFunctionNames_Timelapse {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Timelapse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Lapse Alignment.
        /// </summary>
        internal static string ProcessingFunctionNames_TimelapseAlignment {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_TimelapseAlignment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time Profile Image.
        /// </summary>
        internal static string ProcessingFunctionNames_TimeProfileImage {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_TimeProfileImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top Hat Black.
        /// </summary>
        internal static string ProcessingFunctionNames_TopHatBlack {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_TopHatBlack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Top Hat White.
        /// </summary>
        internal static string ProcessingFunctionNames_TopHatWhite {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_TopHatWhite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Topo Export.
        /// </summary>
        internal static string ProcessingFunctionNames_TopoExport {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_TopoExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trained Segmentation.
        /// </summary>
        internal static string ProcessingFunctionNames_TrainedSegmentation {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_TrainedSegmentation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transpose Dimensions.
        /// </summary>
        internal static string ProcessingFunctionNames_TransposeTable {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_TransposeTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ultimate Erode.
        /// </summary>
        internal static string ProcessingFunctionNames_UltimateErode {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_UltimateErode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undo Stitching.
        /// </summary>
        internal static string ProcessingFunctionNames_UndoStitching {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_UndoStitching", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unsharp Mask.
        /// </summary>
        internal static string ProcessingFunctionNames_UnsharpMask {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_UnsharpMask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Utilities.
        /// </summary>
        internal static string ProcessingFunctionNames_Utilities {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Utilities", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Valleys.
        /// </summary>
        internal static string ProcessingFunctionNames_Valleys {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Valleys", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to VivaTome - Uncertainty.
        /// </summary>
        internal static string ProcessingFunctionNames_VivaTome2 {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_VivaTome2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to VivaTome - Uncertainty Batch.
        /// </summary>
        internal static string ProcessingFunctionNames_VivaTome2BatchProcessing {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_VivaTome2BatchProcessing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to VivaTome - Uncertainty.
        /// </summary>
        internal static string ProcessingFunctionNames_VivaTome2Processing {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_VivaTome2Processing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to VSBS Lambda Conversion.
        /// </summary>
        internal static string ProcessingFunctionNames_VsbsToLambdaConversion {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_VsbsToLambdaConversion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Watersheds.
        /// </summary>
        internal static string ProcessingFunctionNames_Watersheds {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Watersheds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to White Balance.
        /// </summary>
        internal static string ProcessingFunctionNames_WhiteBalance {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_WhiteBalance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to White Balance Correction.
        /// </summary>
        internal static string ProcessingFunctionNames_WhiteBalanceCorrection {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_WhiteBalanceCorrection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Xor.
        /// </summary>
        internal static string ProcessingFunctionNames_Xor {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_Xor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Z Stack Alignment.
        /// </summary>
        internal static string ProcessingFunctionNames_ZStackAlignment {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_ZStackAlignment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Z Stack Equalization.
        /// </summary>
        internal static string ProcessingFunctionNames_ZStackEqualization {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_ZStackEqualization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ZVI Export.
        /// </summary>
        internal static string ProcessingFunctionNames_ZviExport {
            get {
                return ResourceManager.GetString("ProcessingFunctionNames_ZviExport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Average.
        /// </summary>
        internal static string ProjectionMethod_Average {
            get {
                return ResourceManager.GetString("ProjectionMethod_Average", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Maximum.
        /// </summary>
        internal static string ProjectionMethod_Maximum {
            get {
                return ResourceManager.GetString("ProjectionMethod_Maximum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Weighted DFT Average.
        /// </summary>
        internal static string ProjectionMethod_WeightedDftAverage {
            get {
                return ResourceManager.GetString("ProjectionMethod_WeightedDftAverage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Force equal sizes.
        /// </summary>
        internal static string Registration_ForceSizes {
            get {
                return ResourceManager.GetString("Registration_ForceSizes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Affine.
        /// </summary>
        internal static string RegistrationMethod_Affine {
            get {
                return ResourceManager.GetString("RegistrationMethod_Affine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Affine.
        /// </summary>
        internal static string RegistrationMethod_Affine1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_Affine1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Correlation + Hardware Rotation.
        /// </summary>
        internal static string RegistrationMethod_CorrelationHardwareRotation {
            get {
                return ResourceManager.GetString("RegistrationMethod_CorrelationHardwareRotation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Correlation + Hardware Rotation.
        /// </summary>
        internal static string RegistrationMethod_CorrelationHardwareRotation1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_CorrelationHardwareRotation1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware Rotation.
        /// </summary>
        internal static string RegistrationMethod_HardwareRotation {
            get {
                return ResourceManager.GetString("RegistrationMethod_HardwareRotation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware Rotation.
        /// </summary>
        internal static string RegistrationMethod_HardwareRotation1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_HardwareRotation1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        internal static string RegistrationMethod_None {
            get {
                return ResourceManager.GetString("RegistrationMethod_None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        internal static string RegistrationMethod_None1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_None1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only precognition.
        /// </summary>
        internal static string RegistrationMethod_PreRegisterOnly {
            get {
                return ResourceManager.GetString("RegistrationMethod_PreRegisterOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only precognition.
        /// </summary>
        internal static string RegistrationMethod_PreRegisterOnly1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_PreRegisterOnly1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotation.
        /// </summary>
        internal static string RegistrationMethod_Rotation {
            get {
                return ResourceManager.GetString("RegistrationMethod_Rotation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotation.
        /// </summary>
        internal static string RegistrationMethod_Rotation1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_Rotation1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotation + ISO-Scaling.
        /// </summary>
        internal static string RegistrationMethod_RotationIsoScaling {
            get {
                return ResourceManager.GetString("RegistrationMethod_RotationIsoScaling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rotation + ISO-Scaling.
        /// </summary>
        internal static string RegistrationMethod_RotationIsoScaling1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_RotationIsoScaling1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Translation Correlation + Hardware Rotation.
        /// </summary>
        internal static string RegistrationMethod_TransHardwareRotation {
            get {
                return ResourceManager.GetString("RegistrationMethod_TransHardwareRotation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Translation Correlation + Hardware Rotation.
        /// </summary>
        internal static string RegistrationMethod_TransHardwareRotation1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_TransHardwareRotation1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Translation.
        /// </summary>
        internal static string RegistrationMethod_Translation {
            get {
                return ResourceManager.GetString("RegistrationMethod_Translation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Translation.
        /// </summary>
        internal static string RegistrationMethod_Translation1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_Translation1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Translation + ISO-Scaling.
        /// </summary>
        internal static string RegistrationMethod_TranslationIsoScaling {
            get {
                return ResourceManager.GetString("RegistrationMethod_TranslationIsoScaling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Translation + ISO-Scaling.
        /// </summary>
        internal static string RegistrationMethod_TranslationIsoScaling1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_TranslationIsoScaling1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Translation + Rotation.
        /// </summary>
        internal static string RegistrationMethod_TranslationRotation {
            get {
                return ResourceManager.GetString("RegistrationMethod_TranslationRotation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Translation + Rotation.
        /// </summary>
        internal static string RegistrationMethod_TranslationRotation1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_TranslationRotation1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Translation + Rotation + ISO-Scaling.
        /// </summary>
        internal static string RegistrationMethod_TranslationRotationIsoScaling {
            get {
                return ResourceManager.GetString("RegistrationMethod_TranslationRotationIsoScaling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Translation + Rotation + ISO-Scaling.
        /// </summary>
        internal static string RegistrationMethod_TranslationRotationIsoScaling1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_TranslationRotationIsoScaling1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Translation + Skew-Scaling.
        /// </summary>
        internal static string RegistrationMethod_TranslationSkewScaling {
            get {
                return ResourceManager.GetString("RegistrationMethod_TranslationSkewScaling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Translation + Skew-Scaling.
        /// </summary>
        internal static string RegistrationMethod_TranslationSkewScaling1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_TranslationSkewScaling1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Translation + Rotation.
        /// </summary>
        internal static string RegistrationMethod_TransRotation {
            get {
                return ResourceManager.GetString("RegistrationMethod_TransRotation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Translation + Rotation.
        /// </summary>
        internal static string RegistrationMethod_TransRotation1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_TransRotation1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware Rotation + Translation Correlation (X only).
        /// </summary>
        internal static string RegistrationMethod_TransRotationX {
            get {
                return ResourceManager.GetString("RegistrationMethod_TransRotationX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware Rotation + Translation Correlation (X only).
        /// </summary>
        internal static string RegistrationMethod_TransRotationX1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_TransRotationX1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware Rotation + Translation Correlation.
        /// </summary>
        internal static string RegistrationMethod_TransRotationXY {
            get {
                return ResourceManager.GetString("RegistrationMethod_TransRotationXY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware Rotation + Translation Correlation.
        /// </summary>
        internal static string RegistrationMethod_TransRotationXY1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_TransRotationXY1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware Rotation + Translation Correlation (Y only).
        /// </summary>
        internal static string RegistrationMethod_TransRotationY {
            get {
                return ResourceManager.GetString("RegistrationMethod_TransRotationY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hardware Rotation + Translation Correlation (Y only).
        /// </summary>
        internal static string RegistrationMethod_TransRotationY1 {
            get {
                return ResourceManager.GetString("RegistrationMethod_TransRotationY1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to High.
        /// </summary>
        internal static string RegistrationQuality_High {
            get {
                return ResourceManager.GetString("RegistrationQuality_High", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to High.
        /// </summary>
        internal static string RegistrationQuality_High1 {
            get {
                return ResourceManager.GetString("RegistrationQuality_High1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Highest.
        /// </summary>
        internal static string RegistrationQuality_Highest {
            get {
                return ResourceManager.GetString("RegistrationQuality_Highest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Highest.
        /// </summary>
        internal static string RegistrationQuality_Highest1 {
            get {
                return ResourceManager.GetString("RegistrationQuality_Highest1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Low.
        /// </summary>
        internal static string RegistrationQuality_Low {
            get {
                return ResourceManager.GetString("RegistrationQuality_Low", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Low.
        /// </summary>
        internal static string RegistrationQuality_Low1 {
            get {
                return ResourceManager.GetString("RegistrationQuality_Low1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Medium.
        /// </summary>
        internal static string RegistrationQuality_Medium {
            get {
                return ResourceManager.GetString("RegistrationQuality_Medium", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Medium.
        /// </summary>
        internal static string RegistrationQuality_Medium1 {
            get {
                return ResourceManager.GetString("RegistrationQuality_Medium1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Entropy.
        /// </summary>
        internal static string Regularization_Entropy {
            get {
                return ResourceManager.GetString("Regularization_Entropy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1. Order.
        /// </summary>
        internal static string Regularization_FirstOrder {
            get {
                return ResourceManager.GetString("Regularization_FirstOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        internal static string Regularization_None {
            get {
                return ResourceManager.GetString("Regularization_None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 2. Order.
        /// </summary>
        internal static string Regularization_SecondOrder {
            get {
                return ResourceManager.GetString("Regularization_SecondOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Total Variation.
        /// </summary>
        internal static string Regularization_TotalVariation {
            get {
                return ResourceManager.GetString("Regularization_TotalVariation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wavelet.
        /// </summary>
        internal static string Regularization_Wavelet {
            get {
                return ResourceManager.GetString("Regularization_Wavelet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 0. Order.
        /// </summary>
        internal static string Regularization_ZeroOrder {
            get {
                return ResourceManager.GetString("Regularization_ZeroOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All.
        /// </summary>
        internal static string S_All {
            get {
                return ResourceManager.GetString("S_All", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Angle.
        /// </summary>
        internal static string S_Angle {
            get {
                return ResourceManager.GetString("S_Angle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Angles.
        /// </summary>
        internal static string S_Angles {
            get {
                return ResourceManager.GetString("S_Angles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Application.
        /// </summary>
        internal static string S_ApplicationName {
            get {
                return ResourceManager.GetString("S_ApplicationName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Apply.
        /// </summary>
        internal static string S_Apply {
            get {
                return ResourceManager.GetString("S_Apply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Available Pagefile Memory.
        /// </summary>
        internal static string S_AvailablePagefileMemory {
            get {
                return ResourceManager.GetString("S_AvailablePagefileMemory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Available Physical Memory.
        /// </summary>
        internal static string S_AvailablePhysicalMemory {
            get {
                return ResourceManager.GetString("S_AvailablePhysicalMemory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Black.
        /// </summary>
        internal static string S_Black {
            get {
                return ResourceManager.GetString("S_Black", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Block.
        /// </summary>
        internal static string S_Block {
            get {
                return ResourceManager.GetString("S_Block", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Blue.
        /// </summary>
        internal static string S_Blue {
            get {
                return ResourceManager.GetString("S_Blue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Blue/Green.
        /// </summary>
        internal static string S_BlueGreen {
            get {
                return ResourceManager.GetString("S_BlueGreen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Byte.
        /// </summary>
        internal static string S_Byte {
            get {
                return ResourceManager.GetString("S_Byte", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Centimeter.
        /// </summary>
        internal static string S_Centimeter {
            get {
                return ResourceManager.GetString("S_Centimeter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Channel.
        /// </summary>
        internal static string S_Channel {
            get {
                return ResourceManager.GetString("S_Channel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Channels.
        /// </summary>
        internal static string S_Channels {
            get {
                return ResourceManager.GetString("S_Channels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color.
        /// </summary>
        internal static string S_Color {
            get {
                return ResourceManager.GetString("S_Color", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color...|Opens the Select color from range dialog.
        /// </summary>
        internal static string S_ColorCustom {
            get {
                return ResourceManager.GetString("S_ColorCustom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Gray|Grayscale gradient.
        /// </summary>
        internal static string S_ColorGray {
            get {
                return ResourceManager.GetString("S_ColorGray", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Color Lut.
        /// </summary>
        internal static string S_ColorLUT {
            get {
                return ResourceManager.GetString("S_ColorLUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Editor.
        /// </summary>
        internal static string S_ColorNone {
            get {
                return ResourceManager.GetString("S_ColorNone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Owner.
        /// </summary>
        internal static string S_Company {
            get {
                return ResourceManager.GetString("S_Company", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Complete.
        /// </summary>
        internal static string S_Complete {
            get {
                return ResourceManager.GetString("S_Complete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configuration.
        /// </summary>
        internal static string S_Configuration {
            get {
                return ResourceManager.GetString("S_Configuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copyright.
        /// </summary>
        internal static string S_Copyright {
            get {
                return ResourceManager.GetString("S_Copyright", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Count.
        /// </summary>
        internal static string S_Count {
            get {
                return ResourceManager.GetString("S_Count", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cyan.
        /// </summary>
        internal static string S_Cyan {
            get {
                return ResourceManager.GetString("S_Cyan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dark Gray.
        /// </summary>
        internal static string S_DarkGray {
            get {
                return ResourceManager.GetString("S_DarkGray", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dark Orange.
        /// </summary>
        internal static string S_DarkOrange {
            get {
                return ResourceManager.GetString("S_DarkOrange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dark Red.
        /// </summary>
        internal static string S_DarkRed {
            get {
                return ResourceManager.GetString("S_DarkRed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Date Modified.
        /// </summary>
        internal static string S_DateModified {
            get {
                return ResourceManager.GetString("S_DateModified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use as default experiments location.
        /// </summary>
        internal static string S_DefaultExperimentTooltip {
            get {
                return ResourceManager.GetString("S_DefaultExperimentTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Degree.
        /// </summary>
        internal static string S_Degree {
            get {
                return ResourceManager.GetString("S_Degree", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete.
        /// </summary>
        internal static string S_Delete {
            get {
                return ResourceManager.GetString("S_Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        internal static string S_Description {
            get {
                return ResourceManager.GetString("S_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dye.
        /// </summary>
        internal static string S_Dye {
            get {
                return ResourceManager.GetString("S_Dye", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit.
        /// </summary>
        internal static string S_Edit {
            get {
                return ResourceManager.GetString("S_Edit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Export.
        /// </summary>
        internal static string S_Export {
            get {
                return ResourceManager.GetString("S_Export", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File Copy Error.
        /// </summary>
        internal static string S_FileCopyError {
            get {
                return ResourceManager.GetString("S_FileCopyError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Free Disk Space.
        /// </summary>
        internal static string S_FreeDiskSpace {
            get {
                return ResourceManager.GetString("S_FreeDiskSpace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Gigabyte.
        /// </summary>
        internal static string S_Gigabyte {
            get {
                return ResourceManager.GetString("S_Gigabyte", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Gram.
        /// </summary>
        internal static string S_Gram {
            get {
                return ResourceManager.GetString("S_Gram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Gray.
        /// </summary>
        internal static string S_Gray {
            get {
                return ResourceManager.GetString("S_Gray", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Green.
        /// </summary>
        internal static string S_Green {
            get {
                return ResourceManager.GetString("S_Green", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Height.
        /// </summary>
        internal static string S_Height {
            get {
                return ResourceManager.GetString("S_Height", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hide.
        /// </summary>
        internal static string S_Hide {
            get {
                return ResourceManager.GetString("S_Hide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Illumination.
        /// </summary>
        internal static string S_Illumination {
            get {
                return ResourceManager.GetString("S_Illumination", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Image Too Large.
        /// </summary>
        internal static string S_ImageTooLarge {
            get {
                return ResourceManager.GetString("S_ImageTooLarge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import.
        /// </summary>
        internal static string S_Import {
            get {
                return ResourceManager.GetString("S_Import", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to in Channel.
        /// </summary>
        internal static string S_in_channel {
            get {
                return ResourceManager.GetString("S_in_channel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inch.
        /// </summary>
        internal static string S_Inch {
            get {
                return ResourceManager.GetString("S_Inch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you really want to delete {0}?.
        /// </summary>
        internal static string S_IsConfirmKeepOnCloseRequiredSuffix {
            get {
                return ResourceManager.GetString("S_IsConfirmKeepOnCloseRequiredSuffix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kilobyte.
        /// </summary>
        internal static string S_Kilobyte {
            get {
                return ResourceManager.GetString("S_Kilobyte", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kilogram.
        /// </summary>
        internal static string S_Kilogram {
            get {
                return ResourceManager.GetString("S_Kilogram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Light Blue.
        /// </summary>
        internal static string S_LightBlue {
            get {
                return ResourceManager.GetString("S_LightBlue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Light Gray.
        /// </summary>
        internal static string S_LightGray {
            get {
                return ResourceManager.GetString("S_LightGray", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lime.
        /// </summary>
        internal static string S_Lime {
            get {
                return ResourceManager.GetString("S_Lime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lime Green.
        /// </summary>
        internal static string S_LimeGreen {
            get {
                return ResourceManager.GetString("S_LimeGreen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load.
        /// </summary>
        internal static string S_Load {
            get {
                return ResourceManager.GetString("S_Load", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Machine.
        /// </summary>
        internal static string S_MachineName {
            get {
                return ResourceManager.GetString("S_MachineName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Magenta.
        /// </summary>
        internal static string S_Magenta {
            get {
                return ResourceManager.GetString("S_Magenta", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Markers.
        /// </summary>
        internal static string S_Markers {
            get {
                return ResourceManager.GetString("S_Markers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Max.
        /// </summary>
        internal static string S_MAX {
            get {
                return ResourceManager.GetString("S_MAX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mean.
        /// </summary>
        internal static string S_MEAN {
            get {
                return ResourceManager.GetString("S_MEAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Megabyte.
        /// </summary>
        internal static string S_Megabyte {
            get {
                return ResourceManager.GetString("S_Megabyte", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Meter.
        /// </summary>
        internal static string S_Meter {
            get {
                return ResourceManager.GetString("S_Meter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Microgram.
        /// </summary>
        internal static string S_Microgram {
            get {
                return ResourceManager.GetString("S_Microgram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Micrometer.
        /// </summary>
        internal static string S_Micrometer {
            get {
                return ResourceManager.GetString("S_Micrometer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mil (1/1000 inch).
        /// </summary>
        internal static string S_Mil {
            get {
                return ResourceManager.GetString("S_Mil", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Milligram.
        /// </summary>
        internal static string S_Milligram {
            get {
                return ResourceManager.GetString("S_Milligram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Millimeter.
        /// </summary>
        internal static string S_Millimeter {
            get {
                return ResourceManager.GetString("S_Millimeter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Min.
        /// </summary>
        internal static string S_MIN {
            get {
                return ResourceManager.GetString("S_MIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        internal static string S_Name {
            get {
                return ResourceManager.GetString("S_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nanogram.
        /// </summary>
        internal static string S_Nanogram {
            get {
                return ResourceManager.GetString("S_Nanogram", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nanometer.
        /// </summary>
        internal static string S_Nanometer {
            get {
                return ResourceManager.GetString("S_Nanometer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Navy.
        /// </summary>
        internal static string S_Navy {
            get {
                return ResourceManager.GetString("S_Navy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the localized label for the .NET Framework version.
        /// </summary>
        internal static string S_NetFrameworkVersion {
            get {
                return ResourceManager.GetString("S_NetFrameworkVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New.
        /// </summary>
        internal static string S_New {
            get {
                return ResourceManager.GetString("S_New", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New from....
        /// </summary>
        internal static string S_NewFrom {
            get {
                return ResourceManager.GetString("S_NewFrom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to New from file....
        /// </summary>
        internal static string S_NewFromFile {
            get {
                return ResourceManager.GetString("S_NewFromFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No templates found.
        /// </summary>
        internal static string S_NoTemplatesFound {
            get {
                return ResourceManager.GetString("S_NoTemplatesFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Olive.
        /// </summary>
        internal static string S_Olive {
            get {
                return ResourceManager.GetString("S_Olive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Options.
        /// </summary>
        internal static string S_Options {
            get {
                return ResourceManager.GetString("S_Options", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Orange.
        /// </summary>
        internal static string S_Orange {
            get {
                return ResourceManager.GetString("S_Orange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Language.
        /// </summary>
        internal static string S_OSLanguage {
            get {
                return ResourceManager.GetString("S_OSLanguage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MUI Language.
        /// </summary>
        internal static string S_OSMUILanguage {
            get {
                return ResourceManager.GetString("S_OSMUILanguage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OS.
        /// </summary>
        internal static string S_OSName {
            get {
                return ResourceManager.GetString("S_OSName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Regional Settings.
        /// </summary>
        internal static string S_OSRegionalSettings {
            get {
                return ResourceManager.GetString("S_OSRegionalSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OS Version.
        /// </summary>
        internal static string S_OSVersion {
            get {
                return ResourceManager.GetString("S_OSVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Phase.
        /// </summary>
        internal static string S_Phase {
            get {
                return ResourceManager.GetString("S_Phase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Picometer.
        /// </summary>
        internal static string S_Picometer {
            get {
                return ResourceManager.GetString("S_Picometer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pixels.
        /// </summary>
        internal static string S_Pixels {
            get {
                return ResourceManager.GetString("S_Pixels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Architecture.
        /// </summary>
        internal static string S_ProcArchitecture {
            get {
                return ResourceManager.GetString("S_ProcArchitecture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type.
        /// </summary>
        internal static string S_ProcessType {
            get {
                return ResourceManager.GetString("S_ProcessType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Identifier.
        /// </summary>
        internal static string S_ProcIdentifier {
            get {
                return ResourceManager.GetString("S_ProcIdentifier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Level.
        /// </summary>
        internal static string S_ProcLevel {
            get {
                return ResourceManager.GetString("S_ProcLevel", resourceCulture);
            }
        }
    }
}
