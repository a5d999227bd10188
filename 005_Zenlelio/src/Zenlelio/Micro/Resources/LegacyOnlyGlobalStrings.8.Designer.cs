namespace Zenlelio.Micro.Resources {
    internal partial class LegacyOnlyGlobalStrings {

        #region auto-generated code
        internal static string Feature_ImageSceneRow {
            get {
                return ResourceManager.GetString("Feature_ImageSceneRow", resourceCulture);
            }
        }
        
        internal static string Feature_ImageSizeX {
            get {
                return ResourceManager.GetString("Feature_ImageSizeX", resourceCulture);
            }
        }
        
        internal static string Feature_ImageSizeX1 {
            get {
                return ResourceManager.GetString("Feature_ImageSizeX1", resourceCulture);
            }
        }
        
        internal static string Feature_ImageSizeY {
            get {
                return ResourceManager.GetString("Feature_ImageSizeY", resourceCulture);
            }
        }
        
        internal static string Feature_ImageSizeY1 {
            get {
                return ResourceManager.GetString("Feature_ImageSizeY1", resourceCulture);
            }
        }
        
        internal static string Feature_ImageStageXPosition {
            get {
                return ResourceManager.GetString("Feature_ImageStageXPosition", resourceCulture);
            }
        }
        
        internal static string Feature_ImageStageXPosition0 {
            get {
                return ResourceManager.GetString("Feature_ImageStageXPosition0", resourceCulture);
            }
        }
        
        internal static string Feature_ImageStageYPosition {
            get {
                return ResourceManager.GetString("Feature_ImageStageYPosition", resourceCulture);
            }
        }
        
        internal static string Feature_ImageStageYPosition0 {
            get {
                return ResourceManager.GetString("Feature_ImageStageYPosition0", resourceCulture);
            }
        }
        
        internal static string Feature_ImageWidth {
            get {
                return ResourceManager.GetString("Feature_ImageWidth", resourceCulture);
            }
        }
        
        internal static string Feature_ImageWidth1 {
            get {
                return ResourceManager.GetString("Feature_ImageWidth1", resourceCulture);
            }
        }
        
        internal static string Feature_Index {
            get {
                return ResourceManager.GetString("Feature_Index", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityCenterX {
            get {
                return ResourceManager.GetString("Feature_IntensityCenterX", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityCenterX1 {
            get {
                return ResourceManager.GetString("Feature_IntensityCenterX1", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityCenterY {
            get {
                return ResourceManager.GetString("Feature_IntensityCenterY", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityCenterY1 {
            get {
                return ResourceManager.GetString("Feature_IntensityCenterY1", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityEllipseAngle {
            get {
                return ResourceManager.GetString("Feature_IntensityEllipseAngle", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityEllipseAngle1 {
            get {
                return ResourceManager.GetString("Feature_IntensityEllipseAngle1", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityEllipseMajor {
            get {
                return ResourceManager.GetString("Feature_IntensityEllipseMajor", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityEllipseMajor1 {
            get {
                return ResourceManager.GetString("Feature_IntensityEllipseMajor1", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityEllipseMinor {
            get {
                return ResourceManager.GetString("Feature_IntensityEllipseMinor", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityEllipseMinor1 {
            get {
                return ResourceManager.GetString("Feature_IntensityEllipseMinor1", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityEnergy {
            get {
                return ResourceManager.GetString("Feature_IntensityEnergy", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityEntropy {
            get {
                return ResourceManager.GetString("Feature_IntensityEntropy", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityKurtosis {
            get {
                return ResourceManager.GetString("Feature_IntensityKurtosis", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMaximum {
            get {
                return ResourceManager.GetString("Feature_IntensityMaximum", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMaximumPos {
            get {
                return ResourceManager.GetString("Feature_IntensityMaximumPos", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMaximumPosX {
            get {
                return ResourceManager.GetString("Feature_IntensityMaximumPosX", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMaximumPosY {
            get {
                return ResourceManager.GetString("Feature_IntensityMaximumPosY", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMean {
            get {
                return ResourceManager.GetString("Feature_IntensityMean", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMean_Blue {
            get {
                return ResourceManager.GetString("Feature_IntensityMean_Blue", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMean_Green {
            get {
                return ResourceManager.GetString("Feature_IntensityMean_Green", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMean_Red {
            get {
                return ResourceManager.GetString("Feature_IntensityMean_Red", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMeanInner {
            get {
                return ResourceManager.GetString("Feature_IntensityMeanInner", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMeanOuter {
            get {
                return ResourceManager.GetString("Feature_IntensityMeanOuter", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMedian {
            get {
                return ResourceManager.GetString("Feature_IntensityMedian", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMinimum {
            get {
                return ResourceManager.GetString("Feature_IntensityMinimum", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMinimumPos {
            get {
                return ResourceManager.GetString("Feature_IntensityMinimumPos", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMinimumPosX {
            get {
                return ResourceManager.GetString("Feature_IntensityMinimumPosX", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMinimumPosY {
            get {
                return ResourceManager.GetString("Feature_IntensityMinimumPosY", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMoment {
            get {
                return ResourceManager.GetString("Feature_IntensityMoment", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMoment1 {
            get {
                return ResourceManager.GetString("Feature_IntensityMoment1", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMomentHu1 {
            get {
                return ResourceManager.GetString("Feature_IntensityMomentHu1", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMomentHu2 {
            get {
                return ResourceManager.GetString("Feature_IntensityMomentHu2", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMomentHu3 {
            get {
                return ResourceManager.GetString("Feature_IntensityMomentHu3", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMomentHu4 {
            get {
                return ResourceManager.GetString("Feature_IntensityMomentHu4", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMomentHu5 {
            get {
                return ResourceManager.GetString("Feature_IntensityMomentHu5", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMomentHu6 {
            get {
                return ResourceManager.GetString("Feature_IntensityMomentHu6", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityMomentHu7 {
            get {
                return ResourceManager.GetString("Feature_IntensityMomentHu7", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityRange {
            get {
                return ResourceManager.GetString("Feature_IntensityRange", resourceCulture);
            }
        }
        
        internal static string Feature_IntensitySkewness {
            get {
                return ResourceManager.GetString("Feature_IntensitySkewness", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityStd {
            get {
                return ResourceManager.GetString("Feature_IntensityStd", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityStd_Blue {
            get {
                return ResourceManager.GetString("Feature_IntensityStd_Blue", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityStd_Green {
            get {
                return ResourceManager.GetString("Feature_IntensityStd_Green", resourceCulture);
            }
        }
        
        internal static string Feature_IntensityStd_Red {
            get {
                return ResourceManager.GetString("Feature_IntensityStd_Red", resourceCulture);
            }
        }
        
        internal static string Feature_IntensitySuffix {
            get {
                return ResourceManager.GetString("Feature_IntensitySuffix", resourceCulture);
            }
        }
        
        internal static string Feature_IntensitySum0 {
            get {
                return ResourceManager.GetString("Feature_IntensitySum0", resourceCulture);
            }
        }
        
        internal static string Feature_IntensitySum1 {
            get {
                return ResourceManager.GetString("Feature_IntensitySum1", resourceCulture);
            }
        }
        
        internal static string Feature_IntensitySum2 {
            get {
                return ResourceManager.GetString("Feature_IntensitySum2", resourceCulture);
            }
        }
        
        internal static string Feature_IntensitySum3 {
            get {
                return ResourceManager.GetString("Feature_IntensitySum3", resourceCulture);
            }
        }
        
        internal static string Feature_IntensitySum4 {
            get {
                return ResourceManager.GetString("Feature_IntensitySum4", resourceCulture);
            }
        }
        
        internal static string Feature_IntensitySurfaceArea {
            get {
                return ResourceManager.GetString("Feature_IntensitySurfaceArea", resourceCulture);
            }
        }
        
        internal static string Feature_IntensitySurfaceArea_Short {
            get {
                return ResourceManager.GetString("Feature_IntensitySurfaceArea_Short", resourceCulture);
            }
        }
        
        internal static string Feature_IntensitySurfaceAreaBase {
            get {
                return ResourceManager.GetString("Feature_IntensitySurfaceAreaBase", resourceCulture);
            }
        }
        
        internal static string Feature_IntensitySurfaceAreaBase_Short {
            get {
                return ResourceManager.GetString("Feature_IntensitySurfaceAreaBase_Short", resourceCulture);
            }
        }
        
        internal static string Feature_IntensitySurfaceAreaRatio {
            get {
                return ResourceManager.GetString("Feature_IntensitySurfaceAreaRatio", resourceCulture);
            }
        }
        
        internal static string Feature_IntensitySurfaceAreaRatio_Short {
            get {
                return ResourceManager.GetString("Feature_IntensitySurfaceAreaRatio_Short", resourceCulture);
            }
        }
        
        internal static string Feature_IntersectCount {
            get {
                return ResourceManager.GetString("Feature_IntersectCount", resourceCulture);
            }
        }
        
        internal static string Feature_IntersectLength {
            get {
                return ResourceManager.GetString("Feature_IntersectLength", resourceCulture);
            }
        }
        
        internal static string Feature_IntersectLength1 {
            get {
                return ResourceManager.GetString("Feature_IntersectLength1", resourceCulture);
            }
        }
        
        internal static string Feature_IntersectRatio {
            get {
                return ResourceManager.GetString("Feature_IntersectRatio", resourceCulture);
            }
        }
        
        internal static string Feature_IsContourCCW {
            get {
                return ResourceManager.GetString("Feature_IsContourCCW", resourceCulture);
            }
        }
        
        internal static string Feature_IsFrameTouched {
            get {
                return ResourceManager.GetString("Feature_IsFrameTouched", resourceCulture);
            }
        }
        
        internal static string Feature_KeyBoundCenter {
            get {
                return ResourceManager.GetString("Feature_KeyBoundCenter", resourceCulture);
            }
        }
        
        internal static string Feature_KeyBoundLeftTop {
            get {
                return ResourceManager.GetString("Feature_KeyBoundLeftTop", resourceCulture);
            }
        }
        
        internal static string Feature_KeyCenter {
            get {
                return ResourceManager.GetString("Feature_KeyCenter", resourceCulture);
            }
        }
        
        internal static string Feature_MeanArg1 {
            get {
                return ResourceManager.GetString("Feature_MeanArg1", resourceCulture);
            }
        }
        
        internal static string Feature_MeanReg {
            get {
                return ResourceManager.GetString("Feature_MeanReg", resourceCulture);
            }
        }
        
        internal static string Feature_Moment {
            get {
                return ResourceManager.GetString("Feature_Moment", resourceCulture);
            }
        }
        
        internal static string Feature_Moment1 {
            get {
                return ResourceManager.GetString("Feature_Moment1", resourceCulture);
            }
        }
        
        internal static string Feature_MomentHu1 {
            get {
                return ResourceManager.GetString("Feature_MomentHu1", resourceCulture);
            }
        }
        
        internal static string Feature_MomentHu2 {
            get {
                return ResourceManager.GetString("Feature_MomentHu2", resourceCulture);
            }
        }
        
        internal static string Feature_MomentHu3 {
            get {
                return ResourceManager.GetString("Feature_MomentHu3", resourceCulture);
            }
        }
        
        internal static string Feature_MomentHu4 {
            get {
                return ResourceManager.GetString("Feature_MomentHu4", resourceCulture);
            }
        }
        
        internal static string Feature_MomentHu5 {
            get {
                return ResourceManager.GetString("Feature_MomentHu5", resourceCulture);
            }
        }
        
        internal static string Feature_MomentHu6 {
            get {
                return ResourceManager.GetString("Feature_MomentHu6", resourceCulture);
            }
        }
        
        internal static string Feature_MomentHu7 {
            get {
                return ResourceManager.GetString("Feature_MomentHu7", resourceCulture);
            }
        }
        
        internal static string Feature_Number {
            get {
                return ResourceManager.GetString("Feature_Number", resourceCulture);
            }
        }
        
        internal static string Feature_ParentID {
            get {
                return ResourceManager.GetString("Feature_ParentID", resourceCulture);
            }
        }
        
        internal static string Feature_Perimeter {
            get {
                return ResourceManager.GetString("Feature_Perimeter", resourceCulture);
            }
        }
        
        internal static string Feature_Perimeter1 {
            get {
                return ResourceManager.GetString("Feature_Perimeter1", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterConvex {
            get {
                return ResourceManager.GetString("Feature_PerimeterConvex", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterConvex1 {
            get {
                return ResourceManager.GetString("Feature_PerimeterConvex1", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterCrofton {
            get {
                return ResourceManager.GetString("Feature_PerimeterCrofton", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterCrofton1 {
            get {
                return ResourceManager.GetString("Feature_PerimeterCrofton1", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterCroftonF {
            get {
                return ResourceManager.GetString("Feature_PerimeterCroftonF", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterCroftonF1 {
            get {
                return ResourceManager.GetString("Feature_PerimeterCroftonF1", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterCroftonFrameF {
            get {
                return ResourceManager.GetString("Feature_PerimeterCroftonFrameF", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterCroftonFrameF1 {
            get {
                return ResourceManager.GetString("Feature_PerimeterCroftonFrameF1", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterF {
            get {
                return ResourceManager.GetString("Feature_PerimeterF", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterF1 {
            get {
                return ResourceManager.GetString("Feature_PerimeterF1", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterFP {
            get {
                return ResourceManager.GetString("Feature_PerimeterFP", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterFrameF {
            get {
                return ResourceManager.GetString("Feature_PerimeterFrameF", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterFrameF1 {
            get {
                return ResourceManager.GetString("Feature_PerimeterFrameF1", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterP {
            get {
                return ResourceManager.GetString("Feature_PerimeterP", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterP1 {
            get {
                return ResourceManager.GetString("Feature_PerimeterP1", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterPF {
            get {
                return ResourceManager.GetString("Feature_PerimeterPF", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterPF1 {
            get {
                return ResourceManager.GetString("Feature_PerimeterPF1", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterX {
            get {
                return ResourceManager.GetString("Feature_PerimeterX", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterX1 {
            get {
                return ResourceManager.GetString("Feature_PerimeterX1", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterXF {
            get {
                return ResourceManager.GetString("Feature_PerimeterXF", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterXF1 {
            get {
                return ResourceManager.GetString("Feature_PerimeterXF1", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterXY {
            get {
                return ResourceManager.GetString("Feature_PerimeterXY", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterXY1 {
            get {
                return ResourceManager.GetString("Feature_PerimeterXY1", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterXYF {
            get {
                return ResourceManager.GetString("Feature_PerimeterXYF", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterXYF1 {
            get {
                return ResourceManager.GetString("Feature_PerimeterXYF1", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterY {
            get {
                return ResourceManager.GetString("Feature_PerimeterY", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterY1 {
            get {
                return ResourceManager.GetString("Feature_PerimeterY1", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterYF {
            get {
                return ResourceManager.GetString("Feature_PerimeterYF", resourceCulture);
            }
        }
        
        internal static string Feature_PerimeterYF1 {
            get {
                return ResourceManager.GetString("Feature_PerimeterYF1", resourceCulture);
            }
        }
        
        internal static string Feature_PixelValue {
            get {
                return ResourceManager.GetString("Feature_PixelValue", resourceCulture);
            }
        }
        
        internal static string Feature_Radius {
            get {
                return ResourceManager.GetString("Feature_Radius", resourceCulture);
            }
        }
        
        internal static string Feature_Radius1 {
            get {
                return ResourceManager.GetString("Feature_Radius1", resourceCulture);
            }
        }
        
        internal static string Feature_RectangleHeight {
            get {
                return ResourceManager.GetString("Feature_RectangleHeight", resourceCulture);
            }
        }
        
        internal static string Feature_RectangleWidth {
            get {
                return ResourceManager.GetString("Feature_RectangleWidth", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsArea {
            get {
                return ResourceManager.GetString("Feature_RegionsArea", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsArea1 {
            get {
                return ResourceManager.GetString("Feature_RegionsArea1", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsAreaCut {
            get {
                return ResourceManager.GetString("Feature_RegionsAreaCut", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsAreaCut1 {
            get {
                return ResourceManager.GetString("Feature_RegionsAreaCut1", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsAreaHolesPercentage {
            get {
                return ResourceManager.GetString("Feature_RegionsAreaHolesPercentage", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsAreaPercentage {
            get {
                return ResourceManager.GetString("Feature_RegionsAreaPercentage", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsAreaPercentageCut {
            get {
                return ResourceManager.GetString("Feature_RegionsAreaPercentageCut", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsBoundBottom {
            get {
                return ResourceManager.GetString("Feature_RegionsBoundBottom", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsBoundLeft {
            get {
                return ResourceManager.GetString("Feature_RegionsBoundLeft", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsBoundRight {
            get {
                return ResourceManager.GetString("Feature_RegionsBoundRight", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsBoundTop {
            get {
                return ResourceManager.GetString("Feature_RegionsBoundTop", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsCount {
            get {
                return ResourceManager.GetString("Feature_RegionsCount", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsCountPerSquareMillimeter {
            get {
                return ResourceManager.GetString("Feature_RegionsCountPerSquareMillimeter", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsEventArea {
            get {
                return ResourceManager.GetString("Feature_RegionsEventArea", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsEventArea1 {
            get {
                return ResourceManager.GetString("Feature_RegionsEventArea1", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsEventAreaPercentage {
            get {
                return ResourceManager.GetString("Feature_RegionsEventAreaPercentage", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsEventCount {
            get {
                return ResourceManager.GetString("Feature_RegionsEventCount", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsFrame1Area {
            get {
                return ResourceManager.GetString("Feature_RegionsFrame1Area", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsFrame1Area1 {
            get {
                return ResourceManager.GetString("Feature_RegionsFrame1Area1", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsFrame1Area100 {
            get {
                return ResourceManager.GetString("Feature_RegionsFrame1Area100", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsFrame1BoundBottom1 {
            get {
                return ResourceManager.GetString("Feature_RegionsFrame1BoundBottom1", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsFrame1BoundHeight1 {
            get {
                return ResourceManager.GetString("Feature_RegionsFrame1BoundHeight1", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsFrame1BoundLeft1 {
            get {
                return ResourceManager.GetString("Feature_RegionsFrame1BoundLeft1", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsFrame1BoundRight1 {
            get {
                return ResourceManager.GetString("Feature_RegionsFrame1BoundRight1", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsFrame1BoundTop1 {
            get {
                return ResourceManager.GetString("Feature_RegionsFrame1BoundTop1", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsFrame1BoundWidth1 {
            get {
                return ResourceManager.GetString("Feature_RegionsFrame1BoundWidth1", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsFrame1Count {
            get {
                return ResourceManager.GetString("Feature_RegionsFrame1Count", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsFrame1Index {
            get {
                return ResourceManager.GetString("Feature_RegionsFrame1Index", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsIntensityMaximum {
            get {
                return ResourceManager.GetString("Feature_RegionsIntensityMaximum", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsIntensityMean {
            get {
                return ResourceManager.GetString("Feature_RegionsIntensityMean", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsIntensityMinimum {
            get {
                return ResourceManager.GetString("Feature_RegionsIntensityMinimum", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsIntensityRange {
            get {
                return ResourceManager.GetString("Feature_RegionsIntensityRange", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsIntensityStd {
            get {
                return ResourceManager.GetString("Feature_RegionsIntensityStd", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsIntensitySum0 {
            get {
                return ResourceManager.GetString("Feature_RegionsIntensitySum0", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsIntensitySum1 {
            get {
                return ResourceManager.GetString("Feature_RegionsIntensitySum1", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsIntensitySum2 {
            get {
                return ResourceManager.GetString("Feature_RegionsIntensitySum2", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsMeanArea {
            get {
                return ResourceManager.GetString("Feature_RegionsMeanArea", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsMeanCenterX {
            get {
                return ResourceManager.GetString("Feature_RegionsMeanCenterX", resourceCulture);
            }
        }
        
        internal static string Feature_RegionsMeanCenterY {
            get {
                return ResourceManager.GetString("Feature_RegionsMeanCenterY", resourceCulture);
            }
        }
        
        internal static string Feature_Roundness {
            get {
                return ResourceManager.GetString("Feature_Roundness", resourceCulture);
            }
        }
        
        internal static string Feature_RoundnessP {
            get {
                return ResourceManager.GetString("Feature_RoundnessP", resourceCulture);
            }
        }
        
        internal static string Feature_SetRegionBit {
            get {
                return ResourceManager.GetString("Feature_SetRegionBit", resourceCulture);
            }
        }
        
        internal static string Feature_SetRegionValue {
            get {
                return ResourceManager.GetString("Feature_SetRegionValue", resourceCulture);
            }
        }
        
        internal static string Feature_ShapeClass {
            get {
                return ResourceManager.GetString("Feature_ShapeClass", resourceCulture);
            }
        }
        
        internal static string Feature_ShapeClassText {
            get {
                return ResourceManager.GetString("Feature_ShapeClassText", resourceCulture);
            }
        }
        
        internal static string Feature_SizeClass {
            get {
                return ResourceManager.GetString("Feature_SizeClass", resourceCulture);
            }
        }
        
        internal static string Feature_Sum0 {
            get {
                return ResourceManager.GetString("Feature_Sum0", resourceCulture);
            }
        }
        
        internal static string Feature_Sum1 {
            get {
                return ResourceManager.GetString("Feature_Sum1", resourceCulture);
            }
        }
        
        internal static string Feature_Sum2 {
            get {
                return ResourceManager.GetString("Feature_Sum2", resourceCulture);
            }
        }
        
        internal static string Feature_Sum3 {
            get {
                return ResourceManager.GetString("Feature_Sum3", resourceCulture);
            }
        }
        
        internal static string Feature_Sum4 {
            get {
                return ResourceManager.GetString("Feature_Sum4", resourceCulture);
            }
        }
        
        internal static string Feature_ThicknessMax {
            get {
                return ResourceManager.GetString("Feature_ThicknessMax", resourceCulture);
            }
        }
        
        internal static string Feature_ThicknessMean {
            get {
                return ResourceManager.GetString("Feature_ThicknessMean", resourceCulture);
            }
        }
        
        internal static string Feature_ThicknessMin {
            get {
                return ResourceManager.GetString("Feature_ThicknessMin", resourceCulture);
            }
        }
        
        internal static string Feature_ThresholdLowerIsoData {
            get {
                return ResourceManager.GetString("Feature_ThresholdLowerIsoData", resourceCulture);
            }
        }
        
        internal static string Feature_ThresholdLowerMaximumPeak {
            get {
                return ResourceManager.GetString("Feature_ThresholdLowerMaximumPeak", resourceCulture);
            }
        }
        
        internal static string Feature_ThresholdLowerOtsu {
            get {
                return ResourceManager.GetString("Feature_ThresholdLowerOtsu", resourceCulture);
            }
        }
        
        internal static string Feature_ThresholdLowerThreeSigma {
            get {
                return ResourceManager.GetString("Feature_ThresholdLowerThreeSigma", resourceCulture);
            }
        }
        
        internal static string Feature_ThresholdLowerTriangle {
            get {
                return ResourceManager.GetString("Feature_ThresholdLowerTriangle", resourceCulture);
            }
        }
        
        internal static string Feature_ThresholdUpperIsoData {
            get {
                return ResourceManager.GetString("Feature_ThresholdUpperIsoData", resourceCulture);
            }
        }
        
        internal static string Feature_ThresholdUpperMaximumPeak {
            get {
                return ResourceManager.GetString("Feature_ThresholdUpperMaximumPeak", resourceCulture);
            }
        }
        
        internal static string Feature_ThresholdUpperOtsu {
            get {
                return ResourceManager.GetString("Feature_ThresholdUpperOtsu", resourceCulture);
            }
        }
        
        internal static string Feature_ThresholdUpperThreeSigma {
            get {
                return ResourceManager.GetString("Feature_ThresholdUpperThreeSigma", resourceCulture);
            }
        }
        
        internal static string Feature_ThresholdUpperTriangle {
            get {
                return ResourceManager.GetString("Feature_ThresholdUpperTriangle", resourceCulture);
            }
        }
        
        internal static string Feature_TopoArea100Above {
            get {
                return ResourceManager.GetString("Feature_TopoArea100Above", resourceCulture);
            }
        }
        
        internal static string Feature_TopoArea100Above_Long {
            get {
                return ResourceManager.GetString("Feature_TopoArea100Above_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoArea100Above_Short {
            get {
                return ResourceManager.GetString("Feature_TopoArea100Above_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoArea100Below {
            get {
                return ResourceManager.GetString("Feature_TopoArea100Below", resourceCulture);
            }
        }
        
        internal static string Feature_TopoArea100Below_Long {
            get {
                return ResourceManager.GetString("Feature_TopoArea100Below_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoArea100Below_Short {
            get {
                return ResourceManager.GetString("Feature_TopoArea100Below_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoArea100Between {
            get {
                return ResourceManager.GetString("Feature_TopoArea100Between", resourceCulture);
            }
        }
        
        internal static string Feature_TopoArea100Between_Long {
            get {
                return ResourceManager.GetString("Feature_TopoArea100Between_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoArea100Between_Short {
            get {
                return ResourceManager.GetString("Feature_TopoArea100Between_Short", resourceCulture);
            }
        }
        
        internal static string Feature_TopoAreaHoles {
            get {
                return ResourceManager.GetString("Feature_TopoAreaHoles", resourceCulture);
            }
        }
        
        internal static string Feature_TopoAreaHoles_Long {
            get {
                return ResourceManager.GetString("Feature_TopoAreaHoles_Long", resourceCulture);
            }
        }
        
        internal static string Feature_TopoAreaHoles_Short {
            get {
                return ResourceManager.GetString("Feature_TopoAreaHoles_Short", resourceCulture);
            }
        }
        #endregion
    }
}
