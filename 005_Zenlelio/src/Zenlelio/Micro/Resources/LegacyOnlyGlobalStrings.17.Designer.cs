#pragma warning disable 1591

namespace Zenlelio.Micro.Resources {
    
    
    internal partial class LegacyOnlyGlobalStrings {
        
        internal static string ToolAreaItem_Processing_Settings
        {
            get { return ResourceManager.GetString("ToolAreaItem_Processing_Settings", resourceCulture); }
        }

        internal static string ToolAreaItem_Regions
        {
            get { return ResourceManager.GetString("ToolAreaItem_Regions", resourceCulture); }
        }

        internal static string ToolAreaItem_RemoteProcessing
        {
            get { return ResourceManager.GetString("ToolAreaItem_RemoteProcessing", resourceCulture); }
        }
        
        internal static string ToolAreaItem_Report
        {
            get { return ResourceManager.GetString("ToolAreaItem_Report", resourceCulture); }
        }
        
        internal static string ToolAreaItem_Rotation
        {
            get { return ResourceManager.GetString("ToolAreaItem_Rotation", resourceCulture); }
        }

        internal static string ToolAreaItem_Scripting
        {
            get { return ResourceManager.GetString("ToolAreaItem_Scripting", resourceCulture); }
        }

        internal static string ToolAreaItem_ShuttleAndFind
        {
            get { return ResourceManager.GetString("ToolAreaItem_ShuttleAndFind", resourceCulture); }
        }
        
        internal static string ToolAreaItem_Stage
        {
            get { return ResourceManager.GetString("ToolAreaItem_Stage", resourceCulture); }
        }
        
        internal static string ToolAreaItem_StatisticTable
        {
            get { return ResourceManager.GetString("ToolAreaItem_StatisticTable", resourceCulture); }
        }
        
        internal static string ToolAreaItem_Template
        {
            get { return ResourceManager.GetString("ToolAreaItem_Template", resourceCulture); }
        }
        
        internal static string ToolAreaItem_Tiles
        {
            get { return ResourceManager.GetString("ToolAreaItem_Tiles", resourceCulture); }
        }
        
        internal static string ToolAreaItem_TimeSeries
        {
            get { return ResourceManager.GetString("ToolAreaItem_TimeSeries", resourceCulture); }
        }

        internal static string ToolAreaItem_TimeSeriesPipette
        {
            get { return ResourceManager.GetString("ToolAreaItem_TimeSeriesPipette", resourceCulture); }
        }

        internal static string ToolAreaItem_TransposeTable
        {
            get { return ResourceManager.GetString("ToolAreaItem_TransposeTable", resourceCulture); }
        }

        internal static string ToolAreaItem_Undock
        {
            get { return ResourceManager.GetString("ToolAreaItem_Undock", resourceCulture); }
        }
        
        internal static string ToolAreaItem_VivaTome2
        {
            get { return ResourceManager.GetString("ToolAreaItem_VivaTome2", resourceCulture); }
        }
        
        internal static string ToolAreaItem_VivaTome2Acquisition
        {
            get { return ResourceManager.GetString("ToolAreaItem_VivaTome2Acquisition", resourceCulture); }
        }

        internal static string ToolAreaItem_Z_Stack
        {
            get { return ResourceManager.GetString("ToolAreaItem_Z-Stack", resourceCulture); }
        }

        internal static string ToolAreaTabItem_Acquisition
        {
            get { return ResourceManager.GetString("ToolAreaTabItem_Acquisition", resourceCulture); }
        }
        
        internal static string ToolAreaTabItem_Analysis
        {
            get { return ResourceManager.GetString("ToolAreaTabItem_Analysis", resourceCulture); }
        }
        
        internal static string ToolAreaTabItem_Applications
        {
            get { return ResourceManager.GetString("ToolAreaTabItem_Applications", resourceCulture); }
        }
        
        internal static string ToolAreaTabItem_Camera
        {
            get { return ResourceManager.GetString("ToolAreaTabItem_Camera", resourceCulture); }
        }
        
        internal static string ToolAreaTabItem_Extensions
        {
            get { return ResourceManager.GetString("ToolAreaTabItem_Extensions", resourceCulture); }
        }
        
        internal static string ToolAreaTabItem_Ocular
        {
            get { return ResourceManager.GetString("ToolAreaTabItem_Ocular", resourceCulture); }
        }

        internal static string ToolAreaTabItem_Processing
        {
            get { return ResourceManager.GetString("ToolAreaTabItem_Processing", resourceCulture); }
        }

        internal static string ToolAreaTabItem_Reporting
        {
            get { return ResourceManager.GetString("ToolAreaTabItem_Reporting", resourceCulture); }
        }

        internal static string ToolAreaTabItem_Sample
        {
            get { return ResourceManager.GetString("ToolAreaTabItem_Sample", resourceCulture); }
        }
        
        internal static string ToolAreaTabItem_Scan
        {
            get { return ResourceManager.GetString("ToolAreaTabItem_Scan", resourceCulture); }
        }
        
        internal static string TopographyMethod_Centroid
        {
            get { return ResourceManager.GetString("TopographyMethod_Centroid", resourceCulture); }
        }
        
        internal static string TopographyMethod_CentroidLinear
        {
            get { return ResourceManager.GetString("TopographyMethod_CentroidLinear", resourceCulture); }
        }
        
        internal static string TopographyMethod_Maximum
        {
            get { return ResourceManager.GetString("TopographyMethod_Maximum", resourceCulture); }
        }
        
        internal static string TopographyMethod_TextureDetail
        {
            get { return ResourceManager.GetString("TopographyMethod_TextureDetail", resourceCulture); }
        }
        
        internal static string UnsharpMaskColorMode_Luminance
        {
            get { return ResourceManager.GetString("UnsharpMaskColorMode_Luminance", resourceCulture); }
        }
        
        internal static string UnsharpMaskColorMode_RGB
        {
            get { return ResourceManager.GetString("UnsharpMaskColorMode_RGB", resourceCulture); }
        }

        internal static string UnsharpMaskThresholdMode_Binary
        {
            get { return ResourceManager.GetString("UnsharpMaskThresholdMode_Binary", resourceCulture); }
        }

        internal static string UnsharpMaskThresholdMode_Linear
        {
            get { return ResourceManager.GetString("UnsharpMaskThresholdMode_Linear", resourceCulture); }
        }

        internal static string UnsharpMaskThresholdMode_None
        {
            get { return ResourceManager.GetString("UnsharpMaskThresholdMode_None", resourceCulture); }
        }

        internal static string View_25D
        {
            get { return ResourceManager.GetString("View_25D", resourceCulture); }
        }
        
        internal static string View_2D
        {
            get { return ResourceManager.GetString("View_2D", resourceCulture); }
        }
        
        internal static string View_3D
        {
            get { return ResourceManager.GetString("View_3D", resourceCulture); }
        }
        
        internal static string View_Analysis
        {
            get { return ResourceManager.GetString("View_Analysis", resourceCulture); }
        }

        internal static string View_Colocalization
        {
            get { return ResourceManager.GetString("View_Colocalization", resourceCulture); }
        }
        
        internal static string View_Cut
        {
            get { return ResourceManager.GetString("View_Cut", resourceCulture); }
        }
        
        internal static string View_DataDisplay
        {
            get { return ResourceManager.GetString("View_DataDisplay", resourceCulture); }
        }

        internal static string View_FileBrowserForm
        {
            get { return ResourceManager.GetString("View_FileBrowserForm", resourceCulture); }
        }

        internal static string View_FileBrowserGallery
        {
            get { return ResourceManager.GetString("View_FileBrowserGallery", resourceCulture); }
        }

        internal static string View_FileBrowserTable
        {
            get { return ResourceManager.GetString("View_FileBrowserTable", resourceCulture); }
        }

        internal static string View_Gallery
        {
            get { return ResourceManager.GetString("View_Gallery", resourceCulture); }
        }

        internal static string View_Histogram
        {
            get { return ResourceManager.GetString("View_Histogram", resourceCulture); }
        }

        internal static string View_Info
        {
            get { return ResourceManager.GetString("View_Info", resourceCulture); }
        }

        internal static string View_MeanROI
        {
            get { return ResourceManager.GetString("View_MeanROI", resourceCulture); }
        }
        
        internal static string View_Measurement
        {
            get { return ResourceManager.GetString("View_Measurement", resourceCulture); }
        }
        
        internal static string View_MultiSplit
        {
            get { return ResourceManager.GetString("View_MultiSplit", resourceCulture); }
        }
        
        internal static string View_Ortho
        {
            get { return ResourceManager.GetString("View_Ortho", resourceCulture); }
        }
        
        internal static string View_Profile
        {
            get { return ResourceManager.GetString("View_Profile", resourceCulture); }
        }
        
        internal static string View_ShuttleAndFind
        {
            get { return ResourceManager.GetString("View_ShuttleAndFind", resourceCulture); }
        }
        
        internal static string View_Split
        {
            get { return ResourceManager.GetString("View_Split", resourceCulture); }
        }
        
        internal static string View_Tree
        {
            get { return ResourceManager.GetString("View_Tree", resourceCulture); }
        }

        internal static string ViewDirection_Frontal
        {
            get { return ResourceManager.GetString("ViewDirection_Frontal", resourceCulture); }
        }

        internal static string ViewDirection_Sagittal
        {
            get { return ResourceManager.GetString("ViewDirection_Sagittal", resourceCulture); }
        }
        
        internal static string ViewDirection_Transverse
        {
            get { return ResourceManager.GetString("ViewDirection_Transverse", resourceCulture); }
        }
        
        internal static string ViewOptions_2_5DDisplay
        {
            get { return ResourceManager.GetString("ViewOptions_2_5DDisplay", resourceCulture); }
        }
        
        internal static string ViewOptions_2_5DDisplayOptions
        {
            get { return ResourceManager.GetString("ViewOptions_2_5DDisplayOptions", resourceCulture); }
        }
        
        internal static string ViewOptions_2_5DSeries
        {
            get { return ResourceManager.GetString("ViewOptions_2_5DSeries", resourceCulture); }
        }
        
        internal static string ViewOptions_2DDisplay
        {
            get { return ResourceManager.GetString("ViewOptions_2DDisplay", resourceCulture); }
        }
        
        internal static string ViewOptions_3DAnalysis
        {
            get { return ResourceManager.GetString("ViewOptions_3DAnalysis", resourceCulture); }
        }
        
        internal static string ViewOptions_3DAppearance
        {
            get { return ResourceManager.GetString("ViewOptions_3DAppearance", resourceCulture); }
        }
        
        internal static string ViewOptions_3DBasic
        {
            get { return ResourceManager.GetString("ViewOptions_3DBasic", resourceCulture); }
        }
        
        internal static string ViewOptions_3DClipping
        {
            get { return ResourceManager.GetString("ViewOptions_3DClipping", resourceCulture); }
        }
        
        internal static string ViewOptions_3DMeasurement
        {
            get { return ResourceManager.GetString("ViewOptions_3DMeasurement", resourceCulture); }
        }
        
        internal static string ViewOptions_3DSeries
        {
            get { return ResourceManager.GetString("ViewOptions_3DSeries", resourceCulture); }
        }

        internal static string ViewOptions_AcqBlockNavigation
        {
            get { return ResourceManager.GetString("ViewOptions_AcqBlockNavigation", resourceCulture); }
        }

        internal static string ViewOptions_AiryScanDimensions
        {
            get { return ResourceManager.GetString("ViewOptions_AiryScanDimensions", resourceCulture); }
        }

        internal static string ViewOptions_Alignment
        {
            get { return ResourceManager.GetString("ViewOptions_Alignment", resourceCulture); }
        }

        internal static string ViewOptions_Animation
        {
            get { return ResourceManager.GetString("ViewOptions_Animation", resourceCulture); }
        }
        
        internal static string ViewOptions_ApoTomeDcvViewer
        {
            get { return ResourceManager.GetString("ViewOptions_ApoTomeDcvViewer", resourceCulture); }
        }
        
        internal static string ViewOptions_ApoTomeViewer
        {
            get { return ResourceManager.GetString("ViewOptions_ApoTomeViewer", resourceCulture); }
        }

        internal static string ViewOptions_ATSLayers
        {
            get { return ResourceManager.GetString("ViewOptions_ATSLayers", resourceCulture); }
        }

        internal static string ViewOptions_Autofocus
        {
            get { return ResourceManager.GetString("ViewOptions_Autofocus", resourceCulture); }
        }
        
        internal static string ViewOptions_AutoMeasure
        {
            get { return ResourceManager.GetString("ViewOptions_AutoMeasure", resourceCulture); }
        }
        
        internal static string ViewOptions_BasicLayout
        {
            get { return ResourceManager.GetString("ViewOptions_BasicLayout", resourceCulture); }
        }
        
        internal static string ViewOptions_Calibration
        {
            get { return ResourceManager.GetString("ViewOptions_Calibration", resourceCulture); }
        }
        
        internal static string ViewOptions_CalibrationStatus
        {
            get { return ResourceManager.GetString("ViewOptions_CalibrationStatus", resourceCulture); }
        }
        
        internal static string ViewOptions_Camera
        {
            get { return ResourceManager.GetString("ViewOptions_Camera", resourceCulture); }
        }
        
        internal static string ViewOptions_Carrier
        {
            get { return ResourceManager.GetString("ViewOptions_Carrier", resourceCulture); }
        }

        internal static string ViewOptions_CatRibbons
        {
            get { return ResourceManager.GetString("ViewOptions_CatRibbons", resourceCulture); }
        }

        internal static string ViewOptions_CatRois
        {
            get { return ResourceManager.GetString("ViewOptions_CatRois", resourceCulture); }
        }

        internal static string ViewOptions_CatSection
        {
            get { return ResourceManager.GetString("ViewOptions_CatSection", resourceCulture); }
        }

        internal static string ViewOptions_CatUndoRedo
        {
            get { return ResourceManager.GetString("ViewOptions_CatUndoRedo", resourceCulture); }
        }
        
        internal static string ViewOptions_ChartAreaProperties
        {
            get { return ResourceManager.GetString("ViewOptions_ChartAreaProperties", resourceCulture); }
        }
        
        internal static string ViewOptions_ChartAxisScaling
        {
            get { return ResourceManager.GetString("ViewOptions_ChartAxisScaling", resourceCulture); }
        }
        
        internal static string ViewOptions_ChartAxisStyle
        {
            get { return ResourceManager.GetString("ViewOptions_ChartAxisStyle", resourceCulture); }
        }

        internal static string ViewOptions_ChartExportOptions
        {
            get { return ResourceManager.GetString("ViewOptions_ChartExportOptions", resourceCulture); }
        }

        internal static string ViewOptions_ChartLegend
        {
            get { return ResourceManager.GetString("ViewOptions_ChartLegend", resourceCulture); }
        }

        internal static string ViewOptions_ChartSettingsProperties
        {
            get { return ResourceManager.GetString("ViewOptions_ChartSettingsProperties", resourceCulture); }
        }
        
        internal static string ViewOptions_ChartTools
        {
            get { return ResourceManager.GetString("ViewOptions_ChartTools", resourceCulture); }
        }
        
        internal static string ViewOptions_ColocalizationTools
        {
            get { return ResourceManager.GetString("ViewOptions_ColocalizationTools", resourceCulture); }
        }
        
        internal static string ViewOptions_ConditionalFormattingControl
        {
            get { return ResourceManager.GetString("ViewOptions_ConditionalFormattingControl", resourceCulture); }
        }
        
        internal static string ViewOptions_CustomChartOptions
        {
            get { return ResourceManager.GetString("ViewOptions_CustomChartOptions", resourceCulture); }
        }
        
        internal static string ViewOptions_CutDisplay
        {
            get { return ResourceManager.GetString("ViewOptions_CutDisplay", resourceCulture); }
        }

        internal static string ViewOptions_Cws3DDimensions
        {
            get { return ResourceManager.GetString("ViewOptions_Cws3DDimensions", resourceCulture); }
        }

        internal static string ViewOptions_DataConnection
        {
            get { return ResourceManager.GetString("ViewOptions_DataConnection", resourceCulture); }
        }
        
        internal static string ViewOptions_Debug
        {
            get { return ResourceManager.GetString("ViewOptions_Debug", resourceCulture); }
        }

        internal static string ViewOptions_DFTViewer
        {
            get { return ResourceManager.GetString("ViewOptions_DFTViewer", resourceCulture); }
        }

        internal static string ViewOptions_Dimensions
        {
            get { return ResourceManager.GetString("ViewOptions_Dimensions", resourceCulture); }
        }

        internal static string ViewOptions_Display
        {
            get { return ResourceManager.GetString("ViewOptions_Display", resourceCulture); }
        }
        
        internal static string ViewOptions_DualLiveDisplay
        {
            get { return ResourceManager.GetString("ViewOptions_DualLiveDisplay", resourceCulture); }
        }
        
        internal static string ViewOptions_ExportTools
        {
            get { return ResourceManager.GetString("ViewOptions_ExportTools", resourceCulture); }
        }
        
        internal static string ViewOptions_FileBrowserTools
        {
            get { return ResourceManager.GetString("ViewOptions_FileBrowserTools", resourceCulture); }
        }

        internal static string ViewOptions_Focus
        {
            get { return ResourceManager.GetString("ViewOptions_Focus", resourceCulture); }
        }

        internal static string ViewOptions_FretOptions
        {
            get { return ResourceManager.GetString("ViewOptions_FretOptions", resourceCulture); }
        }

        internal static string ViewOptions_FretParameters
        {
            get { return ResourceManager.GetString("ViewOptions_FretParameters", resourceCulture); }
        }

        internal static string ViewOptions_FretSettings
        {
            get { return ResourceManager.GetString("ViewOptions_FretSettings", resourceCulture); }
        }

        internal static string ViewOptions_FretThresholds
        {
            get { return ResourceManager.GetString("ViewOptions_FretThresholds", resourceCulture); }
        }

        internal static string ViewOptions_GalleryAppearance
        {
            get { return ResourceManager.GetString("ViewOptions_GalleryAppearance", resourceCulture); }
        }

        internal static string ViewOptions_GalleryTools
        {
            get { return ResourceManager.GetString("ViewOptions_GalleryTools", resourceCulture); }
        }

        internal static string ViewOptions_General
        {
            get { return ResourceManager.GetString("ViewOptions_General", resourceCulture); }
        }
        
        internal static string ViewOptions_Graphics
        {
            get { return ResourceManager.GetString("ViewOptions_Graphics", resourceCulture); }
        }

        internal static string ViewOptions_Graphics3D
        {
            get { return ResourceManager.GetString("ViewOptions_Graphics3D", resourceCulture); }
        }
        
        internal static string ViewOptions_GridDisplay
        {
            get { return ResourceManager.GetString("ViewOptions_GridDisplay", resourceCulture); }
        }
        
        internal static string ViewOptions_HistogramDefinition
        {
            get { return ResourceManager.GetString("ViewOptions_HistogramDefinition", resourceCulture); }
        }

        internal static string ViewOptions_HistogramView
        {
            get { return ResourceManager.GetString("ViewOptions_HistogramView", resourceCulture); }
        }

        internal static string ViewOptions_Illumination
        {
            get { return ResourceManager.GetString("ViewOptions_Illumination", resourceCulture); }
        }

        internal static string ViewOptions_ImageDataConnection
        {
            get { return ResourceManager.GetString("ViewOptions_ImageDataConnection", resourceCulture); }
        }
        
        internal static string ViewOptions_ImageLayout
        {
            get { return ResourceManager.GetString("ViewOptions_ImageLayout", resourceCulture); }
        }

        internal static string ViewOptions_ImageMetaInfoStyleControl
        {
            get { return ResourceManager.GetString("ViewOptions_ImageMetaInfoStyleControl", resourceCulture); }
        }

        internal static string ViewOptions_ImagesSelection
        {
            get { return ResourceManager.GetString("ViewOptions_ImagesSelection", resourceCulture); }
        }

        internal static string ViewOptions_MeanROI
        {
            get { return ResourceManager.GetString("ViewOptions_MeanROI", resourceCulture); }
        }
        
        internal static string ViewOptions_MeanRoiChartTools
        {
            get { return ResourceManager.GetString("ViewOptions_MeanRoiChartTools", resourceCulture); }
        }
        
        internal static string ViewOptions_MeanRoiExportTools
        {
            get { return ResourceManager.GetString("ViewOptions_MeanRoiExportTools", resourceCulture); }
        }
        
        internal static string ViewOptions_MeanRoiLayout
        {
            get { return ResourceManager.GetString("ViewOptions_MeanRoiLayout", resourceCulture); }
        }
        
        internal static string ViewOptions_MeanRoiRatioTools
        {
            get { return ResourceManager.GetString("ViewOptions_MeanRoiRatioTools", resourceCulture); }
        }
        
        internal static string ViewOptions_MeanRoiTools
        {
            get { return ResourceManager.GetString("ViewOptions_MeanRoiTools", resourceCulture); }
        }
        
        internal static string ViewOptions_Measure
        {
            get { return ResourceManager.GetString("ViewOptions_Measure", resourceCulture); }
        }
        
        internal static string ViewOptions_Measurement
        {
            get { return ResourceManager.GetString("ViewOptions_Measurement", resourceCulture); }
        }
        
        internal static string ViewOptions_Navigation
        {
            get { return ResourceManager.GetString("ViewOptions_Navigation", resourceCulture); }
        }
        
        internal static string ViewOptions_Objective
        {
            get { return ResourceManager.GetString("ViewOptions_Objective", resourceCulture); }
        }
        
        internal static string ViewOptions_OnlineProcessing
        {
            get { return ResourceManager.GetString("ViewOptions_OnlineProcessing", resourceCulture); }
        }

        internal static string ViewOptions_OrthoDCV
        {
            get { return ResourceManager.GetString("ViewOptions_OrthoDCV", resourceCulture); }
        }

        internal static string ViewOptions_OrthoDisplay
        {
            get { return ResourceManager.GetString("ViewOptions_OrthoDisplay", resourceCulture); }
        }
        
        internal static string ViewOptions_OverlayOptions
        {
            get { return ResourceManager.GetString("ViewOptions_OverlayOptions", resourceCulture); }
        }
        
        internal static string ViewOptions_Player
        {
            get { return ResourceManager.GetString("ViewOptions_Player", resourceCulture); }
        }
        
        internal static string ViewOptions_PositionSetup
        {
            get { return ResourceManager.GetString("ViewOptions_PositionSetup", resourceCulture); }
        }
        
        internal static string ViewOptions_PostProcessing
        {
            get { return ResourceManager.GetString("ViewOptions_PostProcessing", resourceCulture); }
        }

        internal static string ViewOptions_PreviewScan
        {
            get { return ResourceManager.GetString("ViewOptions_PreviewScan", resourceCulture); }
        }

        internal static string ViewOptions_ProfileDefinition
        {
            get { return ResourceManager.GetString("ViewOptions_ProfileDefinition", resourceCulture); }
        }
        
        internal static string ViewOptions_ProfileView
        {
            get { return ResourceManager.GetString("ViewOptions_ProfileView", resourceCulture); }
        }

        internal static string ViewOptions_PSFViewer
        {
            get { return ResourceManager.GetString("ViewOptions_PSFViewer", resourceCulture); }
        }

        internal static string ViewOptions_Raster
        {
            get { return ResourceManager.GetString("ViewOptions_Raster", resourceCulture); }
        }
        
        internal static string ViewOptions_RatioTools
        {
            get { return ResourceManager.GetString("ViewOptions_RatioTools", resourceCulture); }
        }
        
        internal static string ViewOptions_Recognition
        {
            get { return ResourceManager.GetString("ViewOptions_Recognition", resourceCulture); }
        }
        
        internal static string ViewOptions_RegionProperties
        {
            get { return ResourceManager.GetString("ViewOptions_RegionProperties", resourceCulture); }
        }

        internal static string ViewOptions_RegionSetup
        {
            get { return ResourceManager.GetString("ViewOptions_RegionSetup", resourceCulture); }
        }
        
        internal static string ViewOptions_ROITools
        {
            get { return ResourceManager.GetString("ViewOptions_ROITools", resourceCulture); }
        }

        internal static string ViewOptions_SampleCarrier
        {
            get { return ResourceManager.GetString("ViewOptions_SampleCarrier", resourceCulture); }
        }
        
        internal static string ViewOptions_ScanPosition
        {
            get { return ResourceManager.GetString("ViewOptions_ScanPosition", resourceCulture); }
        }

        internal static string ViewOptions_SceneTools
        {
            get { return ResourceManager.GetString("ViewOptions_SceneTools", resourceCulture); }
        }
        
        internal static string ViewOptions_Selection
        {
            get { return ResourceManager.GetString("ViewOptions_Selection", resourceCulture); }
        }
        
        internal static string ViewOptions_Sharpness
        {
            get { return ResourceManager.GetString("ViewOptions_Sharpness", resourceCulture); }
        }
        
        internal static string ViewOptions_ShuttleAndFind
        {
            get { return ResourceManager.GetString("ViewOptions_ShuttleAndFind", resourceCulture); }
        }

        internal static string ViewOptions_ShuttleAndFindOverlay
        {
            get { return ResourceManager.GetString("ViewOptions_ShuttleAndFindOverlay", resourceCulture); }
        }

        internal static string ViewOptions_SIMViewer
        {
            get { return ResourceManager.GetString("ViewOptions_SIMViewer", resourceCulture); }
        }
        
        internal static string ViewOptions_SplitDisplay
        {
            get { return ResourceManager.GetString("ViewOptions_SplitDisplay", resourceCulture); }
        }
        
        internal static string ViewOptions_Stage
        {
            get { return ResourceManager.GetString("ViewOptions_Stage", resourceCulture); }
        }
        
        internal static string ViewOptions_StyleControl
        {
            get { return ResourceManager.GetString("ViewOptions_StyleControl", resourceCulture); }
        }
        
        internal static string ViewOptions_SuperposeTools
        {
            get { return ResourceManager.GetString("ViewOptions_SuperposeTools", resourceCulture); }
        }
        
        internal static string ViewOptions_SupportPoints
        {
            get { return ResourceManager.GetString("ViewOptions_SupportPoints", resourceCulture); }
        }
        
        internal static string ViewOptions_SupportRegions
        {
            get { return ResourceManager.GetString("ViewOptions_SupportRegions", resourceCulture); }
        }
        
        internal static string ViewOptions_TableAxisScaling
        {
            get { return ResourceManager.GetString("ViewOptions_TableAxisScaling", resourceCulture); }
        }
        
        internal static string ViewOptions_TableAxisStyle
        {
            get { return ResourceManager.GetString("ViewOptions_TableAxisStyle", resourceCulture); }
        }
        
        internal static string ViewOptions_TableChartArea
        {
            get { return ResourceManager.GetString("ViewOptions_TableChartArea", resourceCulture); }
        }

        internal static string ViewOptions_TableChartDataSource
        {
            get { return ResourceManager.GetString("ViewOptions_TableChartDataSource", resourceCulture); }
        }

        internal static string ViewOptions_TableChartImportExport
        {
            get { return ResourceManager.GetString("ViewOptions_TableChartImportExport", resourceCulture); }
        }

        internal static string ViewOptions_TableChartSettings
        {
            get { return ResourceManager.GetString("ViewOptions_TableChartSettings", resourceCulture); }
        }
        
        internal static string ViewOptions_TableContentStyleControl
        {
            get { return ResourceManager.GetString("ViewOptions_TableContentStyleControl", resourceCulture); }
        }
        
        internal static string ViewOptions_TableErrorBars
        {
            get { return ResourceManager.GetString("ViewOptions_TableErrorBars", resourceCulture); }
        }
        
        internal static string ViewOptions_TableExport
        {
            get { return ResourceManager.GetString("ViewOptions_TableExport", resourceCulture); }
        }
        
        internal static string ViewOptions_TableHeaderStyleControl
        {
            get { return ResourceManager.GetString("ViewOptions_TableHeaderStyleControl", resourceCulture); }
        }
        
        internal static string ViewOptions_TableLayout
        {
            get { return ResourceManager.GetString("ViewOptions_TableLayout", resourceCulture); }
        }
        
        internal static string ViewOptions_TableLegend
        {
            get { return ResourceManager.GetString("ViewOptions_TableLegend", resourceCulture); }
        }
        
        internal static string ViewOptions_Test
        {
            get { return ResourceManager.GetString("ViewOptions_Test", resourceCulture); }
        }
        
        internal static string ViewOptions_TilesViewOptions
        {
            get { return ResourceManager.GetString("ViewOptions_TilesViewOptions", resourceCulture); }
        }
        
        internal static string ViewOptions_TissueDetection
        {
            get { return ResourceManager.GetString("ViewOptions_TissueDetection", resourceCulture); }
        }
        
        internal static string ViewOptions_Tomo3DDisplay
        {
            get { return ResourceManager.GetString("ViewOptions_Tomo3DDisplay", resourceCulture); }
        }
        
        internal static string ViewOptions_TopoDisplay
        {
            get { return ResourceManager.GetString("ViewOptions_TopoDisplay", resourceCulture); }
        }
        
        internal static string ViewOptions_TopoMeasure
        {
            get { return ResourceManager.GetString("ViewOptions_TopoMeasure", resourceCulture); }
        }
        
        internal static string ViewOptions_TopoProjection
        {
            get { return ResourceManager.GetString("ViewOptions_TopoProjection", resourceCulture); }
        }
        
        internal static string ViewOptions_TopoSeries
        {
            get { return ResourceManager.GetString("ViewOptions_TopoSeries", resourceCulture); }
        }
        
        internal static string ViewOptions_TreeDisplay
        {
            get { return ResourceManager.GetString("ViewOptions_TreeDisplay", resourceCulture); }
        }

        internal static string ViewOptions_UnmixingChartOptions
        {
            get { return ResourceManager.GetString("ViewOptions_UnmixingChartOptions", resourceCulture); }
        }

        internal static string ViewOptions_UnmixingTools
        {
            get { return ResourceManager.GetString("ViewOptions_UnmixingTools", resourceCulture); }
        }

        internal static string ViewOptions_UserGraphics
        {
            get { return ResourceManager.GetString("ViewOptions_UserGraphics", resourceCulture); }
        }
        
        internal static string ViewOptions_VivaTome2Viewer
        {
            get { return ResourceManager.GetString("ViewOptions_VivaTome2Viewer", resourceCulture); }
        }

        internal static string ViewOptions_VivaTomeDcvViewer
        {
            get { return ResourceManager.GetString("ViewOptions_VivaTomeDcvViewer", resourceCulture); }
        }

        internal static string Zenlelio_Micro_Diagnostics_UserInformationType_Choice
        {
            get { return ResourceManager.GetString("Zenlelio_Micro_Diagnostics_UserInformationType_Choice", resourceCulture); }
        }
        
        internal static string Zenlelio_Micro_Diagnostics_UserInformationType_Close
        {
            get { return ResourceManager.GetString("Zenlelio_Micro_Diagnostics_UserInformationType_Close", resourceCulture); }
        }
        
        internal static string Zenlelio_Micro_Diagnostics_UserInformationType_Error
        {
            get { return ResourceManager.GetString("Zenlelio_Micro_Diagnostics_UserInformationType_Error", resourceCulture); }
        }
        
        internal static string Zenlelio_Micro_Diagnostics_UserInformationType_ImportantInfo
        {
            get { return ResourceManager.GetString("Zenlelio_Micro_Diagnostics_UserInformationType_ImportantInfo", resourceCulture); }
        }
        
        internal static string Zenlelio_Micro_Diagnostics_UserInformationType_Info
        {
            get { return ResourceManager.GetString("Zenlelio_Micro_Diagnostics_UserInformationType_Info", resourceCulture); }
        }
    }
}
