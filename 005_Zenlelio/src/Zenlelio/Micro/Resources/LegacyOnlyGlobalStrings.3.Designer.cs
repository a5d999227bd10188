#pragma warning disable 1591

namespace Zenlelio.Micro.Resources {
    
    internal partial class LegacyOnlyGlobalStrings {
        
        internal static string Command_SelectDataSourceToolTip {
            get {
                return ResourceManager.GetString("Command_SelectDataSourceToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SelectDesign {
            get {
                return ResourceManager.GetString("Command_SelectDesign", resourceCulture);
            }
        }
        
        internal static string Command_SelectMeasureFeatures {
            get {
                return ResourceManager.GetString("Command_SelectMeasureFeatures", resourceCulture);
            }
        }
        
        internal static string Command_SelectMeasureFeaturesToolTip {
            get {
                return ResourceManager.GetString("Command_SelectMeasureFeaturesToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SelectROI {
            get {
                return ResourceManager.GetString("Command_SelectROI", resourceCulture);
            }
        }
        
        internal static string Command_SelectROIToolTip {
            get {
                return ResourceManager.GetString("Command_SelectROIToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SelectToEnd {
            get {
                return ResourceManager.GetString("Command_SelectToEnd", resourceCulture);
            }
        }
        
        internal static string Command_SelectToHome {
            get {
                return ResourceManager.GetString("Command_SelectToHome", resourceCulture);
            }
        }
        
        internal static string Command_SelectToolTip {
            get {
                return ResourceManager.GetString("Command_SelectToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SelectToPageDown {
            get {
                return ResourceManager.GetString("Command_SelectToPageDown", resourceCulture);
            }
        }
        
        internal static string Command_SelectToPageUp {
            get {
                return ResourceManager.GetString("Command_SelectToPageUp", resourceCulture);
            }
        }
        
        internal static string Command_SendBackward {
            get {
                return ResourceManager.GetString("Command_SendBackward", resourceCulture);
            }
        }
        
        internal static string Command_SendBackwardToolTip {
            get {
                return ResourceManager.GetString("Command_SendBackwardToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SendToAim {
            get {
                return ResourceManager.GetString("Command_SendToAim", resourceCulture);
            }
        }
        
        internal static string Command_SendToAimToolTip {
            get {
                return ResourceManager.GetString("Command_SendToAimToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SendToBack {
            get {
                return ResourceManager.GetString("Command_SendToBack", resourceCulture);
            }
        }
        
        internal static string Command_SendToBackToolTip {
            get {
                return ResourceManager.GetString("Command_SendToBackToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SendToV4D {
            get {
                return ResourceManager.GetString("Command_SendToV4D", resourceCulture);
            }
        }
        
        internal static string Command_SendToV4DToolTip {
            get {
                return ResourceManager.GetString("Command_SendToV4DToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetActionAlwaysCreateNew {
            get {
                return ResourceManager.GetString("Command_SetActionAlwaysCreateNew", resourceCulture);
            }
        }
        
        internal static string Command_SetActionOverwriteCurrent {
            get {
                return ResourceManager.GetString("Command_SetActionOverwriteCurrent", resourceCulture);
            }
        }
        
        internal static string Command_SetActionSelectAutomatically {
            get {
                return ResourceManager.GetString("Command_SetActionSelectAutomatically", resourceCulture);
            }
        }
        
        internal static string Command_SetBestFit {
            get {
                return ResourceManager.GetString("Command_SetBestFit", resourceCulture);
            }
        }
        
        internal static string Command_SetBestFitToolTip {
            get {
                return ResourceManager.GetString("Command_SetBestFitToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetGamma045 {
            get {
                return ResourceManager.GetString("Command_SetGamma045", resourceCulture);
            }
        }
        
        internal static string Command_SetGamma045ToolTip {
            get {
                return ResourceManager.GetString("Command_SetGamma045ToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetGamma1 {
            get {
                return ResourceManager.GetString("Command_SetGamma1", resourceCulture);
            }
        }
        
        internal static string Command_SetGamma1ToolTip {
            get {
                return ResourceManager.GetString("Command_SetGamma1ToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetMinMax {
            get {
                return ResourceManager.GetString("Command_SetMinMax", resourceCulture);
            }
        }
        
        internal static string Command_SetMinMaxToolTip {
            get {
                return ResourceManager.GetString("Command_SetMinMaxToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeAutoContainerLayout {
            get {
                return ResourceManager.GetString("Command_SetModeAutoContainerLayout", resourceCulture);
            }
        }
        
        internal static string Command_SetModeAutoContainerLayoutToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeAutoContainerLayoutToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeClone {
            get {
                return ResourceManager.GetString("Command_SetModeClone", resourceCulture);
            }
        }
        
        internal static string Command_SetModeCloneToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeCloneToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeCut {
            get {
                return ResourceManager.GetString("Command_SetModeCut", resourceCulture);
            }
        }
        
        internal static string Command_SetModeCutToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeCutToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayAcquisitionTime {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayAcquisitionTime", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayAcquisitionTimeToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayAcquisitionTimeToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayActiveCurve {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayActiveCurve", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayActiveCurveToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayActiveCurveToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayActiveOutline {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayActiveOutline", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayActiveOutlineToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayActiveOutlineToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayAdimension {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayAdimension", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayAdimensionToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayAdimensionToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayAlignedRectangle {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayAlignedRectangle", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayAlignedRectangleToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayAlignedRectangleToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayArrow {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayArrow", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayArrowToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayArrowToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayCaliper {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayCaliper", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayCaliperToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayCaliperToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayChannelName {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayChannelName", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayChannelNameToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayChannelNameToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayCircle {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayCircle", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayCircleToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayCircleToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayConnectedAngle {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayConnectedAngle", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayConnectedAngleToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayConnectedAngleToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayCoordinateSystem {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayCoordinateSystem", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayCoordinateSystemToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayCoordinateSystemToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayCurve {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayCurve", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayCurveSpline {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayCurveSpline", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayCurveSplineToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayCurveSplineToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayCurveToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayCurveToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayCustomFrequentAnnotation {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayCustomFrequentAnnotation", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayCustomFrequentAnnotationToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayCustomFrequentAnnotationToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayDisconnectedAngle {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayDisconnectedAngle", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayDisconnectedAngleToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayDisconnectedAngleToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayDistance {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayDistance", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayDistanceToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayDistanceToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayEllipse {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayEllipse", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayEllipseToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayEllipseToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayEvents {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayEvents", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayEventsToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayEventsToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayExposureTime {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayExposureTime", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayExposureTimeToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayExposureTimeToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayFocusPosition {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayFocusPosition", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayFocusPositionToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayFocusPositionToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayGrid {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayGrid", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayGridToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayGridToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayInOutCircle {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayInOutCircle", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayInOutCircleToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayInOutCircleToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayLength {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayLength", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayLengthToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayLengthToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayLine {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayLine", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayLineToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayLineToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayMarker {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayMarker", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayMarkerToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayMarkerToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayMultipleCalipers {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayMultipleCalipers", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayMultipleCalipersToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayMultipleCalipersToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayMultipleDistance {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayMultipleDistance", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayMultipleDistanceToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayMultipleDistanceToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayMultiplePolygons {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayMultiplePolygons", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayMultiplePolygonsToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayMultiplePolygonsToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayOutInCircle {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayOutInCircle", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayOutInCircleToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayOutInCircleToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayOutline {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayOutline", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayOutlineSpline {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayOutlineSpline", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayOutlineSplineToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayOutlineSplineToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayOutlineToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayOutlineToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayPalette {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayPalette", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayPointsCircle {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayPointsCircle", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayPointsCircleToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayPointsCircleToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayPointsRelative {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayPointsRelative", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayPointsRelativeToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayPointsRelativeToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayProfile {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayProfile", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayProfileToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayProfileToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayRectangleProfile {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayRectangleProfile", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayRectangleProfileToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayRectangleProfileToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayRelativeFocus {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayRelativeFocus", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayRelativeFocusToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayRelativeFocusToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayRelativeTime {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayRelativeTime", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayRelativeTimeToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayRelativeTimeToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayScaleBar {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayScaleBar", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayScaleBarToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayScaleBarToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayScaledProfile {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayScaledProfile", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayScaledProfileToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayScaledProfileToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlaySceneContainerName {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlaySceneContainerName", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlaySelect {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlaySelect", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlaySelectedWorkflowToolGraphics1Item {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlaySelectedWorkflowToolGraphics1Item", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlaySelectedWorkflowToolGraphics1ItemToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlaySelectedWorkflowToolGraphics1ItemToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlaySelectedWorkflowToolGraphics2Item {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlaySelectedWorkflowToolGraphics2Item", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlaySelectedWorkflowToolGraphics2ItemToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlaySelectedWorkflowToolGraphics2ItemToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlaySelectToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlaySelectToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayText {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayText", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayTextToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayTextToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayTiltRectangle {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayTiltRectangle", resourceCulture);
            }
        }
        
        internal static string Command_SetModeDrawOverlayTiltRectangleToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeDrawOverlayTiltRectangleToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeGlobalShowAll {
            get {
                return ResourceManager.GetString("Command_SetModeGlobalShowAll", resourceCulture);
            }
        }
        
        internal static string Command_SetModeGlobalShowAllToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeGlobalShowAllToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeInnerZoom {
            get {
                return ResourceManager.GetString("Command_SetModeInnerZoom", resourceCulture);
            }
        }
        
        internal static string Command_SetModeInnerZoomToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeInnerZoomToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeLargePreview {
            get {
                return ResourceManager.GetString("Command_SetModeLargePreview", resourceCulture);
            }
        }
        
        internal static string Command_SetModeLargePreviewToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeLargePreviewToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeNonePreview {
            get {
                return ResourceManager.GetString("Command_SetModeNonePreview", resourceCulture);
            }
        }
        
        internal static string Command_SetModeNonePreviewToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeNonePreviewToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModePan {
            get {
                return ResourceManager.GetString("Command_SetModePan", resourceCulture);
            }
        }
        
        internal static string Command_SetModePanToolTip {
            get {
                return ResourceManager.GetString("Command_SetModePanToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModePickPixelValues {
            get {
                return ResourceManager.GetString("Command_SetModePickPixelValues", resourceCulture);
            }
        }
        
        internal static string Command_SetModePickPixelValuesToolTip {
            get {
                return ResourceManager.GetString("Command_SetModePickPixelValuesToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeSelect {
            get {
                return ResourceManager.GetString("Command_SetModeSelect", resourceCulture);
            }
        }
        
        internal static string Command_SetModeSelectToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeSelectToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeSeparateViewOptionsArea {
            get {
                return ResourceManager.GetString("Command_SetModeSeparateViewOptionsArea", resourceCulture);
            }
        }
        
        internal static string Command_SetModeSeparateViewOptionsAreaToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeSeparateViewOptionsAreaToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeSharedViewOptionsArea {
            get {
                return ResourceManager.GetString("Command_SetModeSharedViewOptionsArea", resourceCulture);
            }
        }
        
        internal static string Command_SetModeSharedViewOptionsAreaToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeSharedViewOptionsAreaToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeSmallPreview {
            get {
                return ResourceManager.GetString("Command_SetModeSmallPreview", resourceCulture);
            }
        }
        
        internal static string Command_SetModeSmallPreviewToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeSmallPreviewToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeSplit {
            get {
                return ResourceManager.GetString("Command_SetModeSplit", resourceCulture);
            }
        }
        
        internal static string Command_SetModeSplitToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeSplitToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeTestAddRegionsRenderer {
            get {
                return ResourceManager.GetString("Command_SetModeTestAddRegionsRenderer", resourceCulture);
            }
        }
        
        internal static string Command_SetModeTestAddRegionsRendererToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeTestAddRegionsRendererToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetModeZoomRectangle {
            get {
                return ResourceManager.GetString("Command_SetModeZoomRectangle", resourceCulture);
            }
        }
        
        internal static string Command_SetModeZoomRectangleToolTip {
            get {
                return ResourceManager.GetString("Command_SetModeZoomRectangleToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetNextTImage {
            get {
                return ResourceManager.GetString("Command_SetNextTImage", resourceCulture);
            }
        }
        
        internal static string Command_SetNextTImageToolTip {
            get {
                return ResourceManager.GetString("Command_SetNextTImageToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetNextZImage {
            get {
                return ResourceManager.GetString("Command_SetNextZImage", resourceCulture);
            }
        }
        
        internal static string Command_SetNextZImageToolTip {
            get {
                return ResourceManager.GetString("Command_SetNextZImageToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetNormalView {
            get {
                return ResourceManager.GetString("Command_SetNormalView", resourceCulture);
            }
        }
        
        internal static string Command_SetNormalViewToolTip {
            get {
                return ResourceManager.GetString("Command_SetNormalViewToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetPreviousTImage {
            get {
                return ResourceManager.GetString("Command_SetPreviousTImage", resourceCulture);
            }
        }
        
        internal static string Command_SetPreviousTImageToolTip {
            get {
                return ResourceManager.GetString("Command_SetPreviousTImageToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetPreviousZImage {
            get {
                return ResourceManager.GetString("Command_SetPreviousZImage", resourceCulture);
            }
        }
        
        internal static string Command_SetPreviousZImageToolTip {
            get {
                return ResourceManager.GetString("Command_SetPreviousZImageToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetZoom100 {
            get {
                return ResourceManager.GetString("Command_SetZoom100", resourceCulture);
            }
        }
        
        internal static string Command_SetZoom100ToolTip {
            get {
                return ResourceManager.GetString("Command_SetZoom100ToolTip", resourceCulture);
            }
        }
        
        internal static string Command_SetZoom200 {
            get {
                return ResourceManager.GetString("Command_SetZoom200", resourceCulture);
            }
        }
        
        internal static string Command_ShowApoTomeFocusCalibrationWizard {
            get {
                return ResourceManager.GetString("Command_ShowApoTomeFocusCalibrationWizard", resourceCulture);
            }
        }
        
        internal static string Command_ShowApoTomeFocusCalibrationWizardToolTip {
            get {
                return ResourceManager.GetString("Command_ShowApoTomeFocusCalibrationWizardToolTip", resourceCulture);
            }
        }
        
        internal static string Command_ShowApoTomeFocusWizard {
            get {
                return ResourceManager.GetString("Command_ShowApoTomeFocusWizard", resourceCulture);
            }
        }
        
        internal static string Command_ShowApoTomePhaseCalibrationWizard {
            get {
                return ResourceManager.GetString("Command_ShowApoTomePhaseCalibrationWizard", resourceCulture);
            }
        }
        
        internal static string Command_ShowApoTomePhaseCalibrationWizardToolTip {
            get {
                return ResourceManager.GetString("Command_ShowApoTomePhaseCalibrationWizardToolTip", resourceCulture);
            }
        }
        
        internal static string Command_ShowApoTomePhaseWizard {
            get {
                return ResourceManager.GetString("Command_ShowApoTomePhaseWizard", resourceCulture);
            }
        }
        
        internal static string Command_ShowBoundingBox {
            get {
                return ResourceManager.GetString("Command_ShowBoundingBox", resourceCulture);
            }
        }
        
        internal static string Command_ShowBoundingBoxToolTip {
            get {
                return ResourceManager.GetString("Command_ShowBoundingBoxToolTip", resourceCulture);
            }
        }
        
        internal static string Command_ShowCrossHairs {
            get {
                return ResourceManager.GetString("Command_ShowCrossHairs", resourceCulture);
            }
        }
    }
}
#pragma warning restore 1591
