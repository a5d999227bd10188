namespace Zenlelio.Micro.Resources {
    internal partial class LegacyOnlyGlobalStrings {

        internal static string Command_ExportSampleHolder {
            get => ResourceManager.GetString("Command_ExportSampleHolder", resourceCulture);
        }

        internal static string Command_ExportSampleHolderToolTip {
            get => ResourceManager.GetString("Command_ExportSampleHolderToolTip", resourceCulture);
        }

        internal static string Command_ExtendSelectionDown {
            get => ResourceManager.GetString("Command_ExtendSelectionDown", resourceCulture);
        }

        internal static string Command_ExtendSelectionLeft {
            get => ResourceManager.GetString("Command_ExtendSelectionLeft", resourceCulture);
        }

        internal static string Command_ExtendSelectionRight {
            get => ResourceManager.GetString("Command_ExtendSelectionRight", resourceCulture);
        }

        internal static string Command_ExtendSelectionUp {
            get => ResourceManager.GetString("Command_ExtendSelectionUp", resourceCulture);
        }

        internal static string Command_ExtractSampleHolderTemplate {
            get => ResourceManager.GetString("Command_ExtractSampleHolderTemplate", resourceCulture);
        }

        internal static string Command_Favorites {
            get => ResourceManager.GetString("Command_Favorites", resourceCulture);
        }

        internal static string Command_File {
            get => ResourceManager.GetString("Command_File", resourceCulture);
        }

        internal static string Command_FileToolTip {
            get => ResourceManager.GetString("Command_FileToolTip", resourceCulture);
        }

        internal static string Command_Find {
            get => ResourceManager.GetString("Command_Find", resourceCulture);
        }

        internal static string Command_FinishWizard {
            get => ResourceManager.GetString("Command_FinishWizard", resourceCulture);
        }

        internal static string Command_FinishWizardToolTip {
            get => ResourceManager.GetString("Command_FinishWizardToolTip", resourceCulture);
        }

        internal static string Command_FitToView {
            get => ResourceManager.GetString("Command_FitToView", resourceCulture);
        }

        internal static string Command_FitToViewToolTip {
            get => ResourceManager.GetString("Command_FitToViewToolTip", resourceCulture);
        }

        internal static string Command_FormatCustomGraphics {
            get => ResourceManager.GetString("Command_FormatCustomGraphics", resourceCulture);
        }

        internal static string Command_FormatCustomGraphicsToolTip {
            get => ResourceManager.GetString("Command_FormatCustomGraphicsToolTip", resourceCulture);
        }

        internal static string Command_FormatGraphics {
            get => ResourceManager.GetString("Command_FormatGraphics", resourceCulture);
        }

        internal static string Command_FormatGraphicsToolTip {
            get => ResourceManager.GetString("Command_FormatGraphicsToolTip", resourceCulture);
        }

        internal static string Command_FormatOverlay {
            get => ResourceManager.GetString("Command_FormatOverlay", resourceCulture);
        }

        internal static string Command_FormatOverlayToolTip {
            get => ResourceManager.GetString("Command_FormatOverlayToolTip", resourceCulture);
        }

        internal static string Command_GetHardwareSetting {
            get {
                return ResourceManager.GetString("Command_GetHardwareSetting", resourceCulture);
            }
        }

        internal static string Command_GetHardwareSettingToolTip {
            get => ResourceManager.GetString("Command_GetHardwareSettingToolTip", resourceCulture);
        }

        internal static string Command_GetMEDFSnap {
            get => ResourceManager.GetString("Command_GetMEDFSnap", resourceCulture);
        }

        internal static string Command_GetMEDSnap {
            get => ResourceManager.GetString("Command_GetMEDSnap", resourceCulture);
        }

        internal static string Command_GlobalFindFocus {
            get {
                return ResourceManager.GetString("Command_GlobalFindFocus", resourceCulture);
            }
        }

        internal static string Command_GlobalFindSurface {
            get {
                return ResourceManager.GetString("Command_GlobalFindSurface", resourceCulture);
            }
        }

        internal static string Command_GlobalSetExposure {
            get {
                return ResourceManager.GetString("Command_GlobalSetExposure", resourceCulture);
            }
        }

        internal static string Command_GlobalSetWhiteBalance {
            get {
                return ResourceManager.GetString("Command_GlobalSetWhiteBalance", resourceCulture);
            }
        }

        internal static string Command_GlobalStartLive {
            get {
                return ResourceManager.GetString("Command_GlobalStartLive", resourceCulture);
            }
        }

        internal static string Command_GlobalStartLiveToolTip {
            get => ResourceManager.GetString("Command_GlobalStartLiveToolTip", resourceCulture);
        }

        internal static string Command_GlobalStartSnap {
            get {
                return ResourceManager.GetString("Command_GlobalStartSnap", resourceCulture);
            }
        }

        internal static string Command_GlobalStartSnapToolTip {
            get => ResourceManager.GetString("Command_GlobalStartSnapToolTip", resourceCulture);
        }

        internal static string Command_GoCenter {
            get => ResourceManager.GetString("Command_GoCenter", resourceCulture);
        }

        internal static string Command_GoCenterToolTip {
            get => ResourceManager.GetString("Command_GoCenterToolTip", resourceCulture);
        }

        internal static string Command_GoFirst {
            get => ResourceManager.GetString("Command_GoFirst", resourceCulture);
        }

        internal static string Command_GoFirstToolTip {
            get => ResourceManager.GetString("Command_GoFirstToolTip", resourceCulture);
        }

        internal static string Command_GoLast {
            get => ResourceManager.GetString("Command_GoLast", resourceCulture);
        }

        internal static string Command_GoLastToolTip {
            get => ResourceManager.GetString("Command_GoLastToolTip", resourceCulture);
        }

        internal static string Command_GotoNextWindow {
            get => ResourceManager.GetString("Command_GotoNextWindow", resourceCulture);
        }

        internal static string Command_GotoNextWindowToolTip {
            get => ResourceManager.GetString("Command_GotoNextWindowToolTip", resourceCulture);
        }

        internal static string Command_GotoPreviousWindow {
            get => ResourceManager.GetString("Command_GotoPreviousWindow", resourceCulture);
        }

        internal static string Command_GotoPreviousWindowToolTip {
            get => ResourceManager.GetString("Command_GotoPreviousWindowToolTip", resourceCulture);
        }

        internal static string Command_GoToVitroArchive {
            get => ResourceManager.GetString("Command_GoToVitroArchive", resourceCulture);
        }

        internal static string Command_GroupOverlay {
            get => ResourceManager.GetString("Command_GroupOverlay", resourceCulture);
        }

        internal static string Command_GroupOverlayToolTip {
            get => ResourceManager.GetString("Command_GroupOverlayToolTip", resourceCulture);
        }

        internal static string Command_Help {
            get => ResourceManager.GetString("Command_Help", resourceCulture);
        }

        internal static string Command_HideBoundingBox {
            get => ResourceManager.GetString("Command_HideBoundingBox", resourceCulture);
        }

        internal static string Command_HideBoundingBoxToolTip {
            get => ResourceManager.GetString("Command_HideBoundingBoxToolTip", resourceCulture);
        }

        internal static string Command_HideCrossHairs {
            get => ResourceManager.GetString("Command_HideCrossHairs", resourceCulture);
        }

        internal static string Command_HideCrossHairsToolTip {
            get => ResourceManager.GetString("Command_HideCrossHairsToolTip", resourceCulture);
        }

        internal static string Command_Import {
            get => ResourceManager.GetString("Command_Import", resourceCulture);
        }

        internal static string Command_ImportDisplaySetting {
            get => ResourceManager.GetString("Command_ImportDisplaySetting", resourceCulture);
        }

        internal static string Command_ImportDisplaySettingIncludingColor {
            get {
                return ResourceManager.GetString("Command_ImportDisplaySettingIncludingColor", resourceCulture);
            }
        }

        internal static string Command_ImportDisplaySettingToolTip {
            get {
                return ResourceManager.GetString("Command_ImportDisplaySettingToolTip", resourceCulture);
            }
        }

        internal static string Command_ImportPreviewImage {
            get => ResourceManager.GetString("Command_ImportPreviewImage", resourceCulture);
        }

        internal static string Command_ImportPreviewImageToolTip {
            get => ResourceManager.GetString("Command_ImportPreviewImageToolTip", resourceCulture);
        }

        internal static string Command_ImportSampleHolder {
            get => ResourceManager.GetString("Command_ImportSampleHolder", resourceCulture);
        }

        internal static string Command_ImportSampleHolderToolTip {
            get => ResourceManager.GetString("Command_ImportSampleHolderToolTip", resourceCulture);
        }

        internal static string Command_ImportStageMarksAsPositions {
            get => ResourceManager.GetString("Command_ImportStageMarksAsPositions", resourceCulture);
        }

        internal static string Command_ImportStageMarksAsPositionsToolTip {
            get => ResourceManager.GetString("Command_ImportStageMarksAsPositionsToolTip", resourceCulture);
        }

        internal static string Command_ImportToolTip {
            get => ResourceManager.GetString("Command_ImportToolTip", resourceCulture);
        }

        internal static string Command_IncreaseZoom {
            get {
                return ResourceManager.GetString("Command_IncreaseZoom", resourceCulture);
            }
        }

        internal static string Command_IncreaseZoomToolTip {
            get => ResourceManager.GetString("Command_IncreaseZoomToolTip", resourceCulture);
        }

        internal static string Command_Keep {
            get {
                return ResourceManager.GetString("Command_Keep", resourceCulture);
            }
        }

        internal static string Command_KeepExtendedSelected {
            get => ResourceManager.GetString("Command_KeepExtendedSelected", resourceCulture);
        }

        internal static string Command_LoadGraphics {
            get {
                return ResourceManager.GetString("Command_LoadGraphics", resourceCulture);
            }
        }

        internal static string Command_LoadGraphicsToolTip {
            get => ResourceManager.GetString("Command_LoadGraphicsToolTip", resourceCulture);
        }

        internal static string Command_LocateStartLive {
            get {
                return ResourceManager.GetString("Command_LocateStartLive", resourceCulture);
            }
        }

        internal static string Command_LocateStartSnap {
            get {
                return ResourceManager.GetString("Command_LocateStartSnap", resourceCulture);
            }
        }

        internal static string Command_Login {
            get => ResourceManager.GetString("Command_Login", resourceCulture);
        }

        internal static string Command_LogoutAndExit {
            get => ResourceManager.GetString("Command_LogoutAndExit", resourceCulture);
        }

        internal static string Command_MoveDown {
            get {
                return ResourceManager.GetString("Command_MoveDown", resourceCulture);
            }
        }

        internal static string Command_MoveDownCustomGraphics {
            get => ResourceManager.GetString("Command_MoveDownCustomGraphics", resourceCulture);
        }

        internal static string Command_MoveDownCustomGraphicsToolTip {
            get => ResourceManager.GetString("Command_MoveDownCustomGraphicsToolTip", resourceCulture);
        }

        internal static string Command_MoveDownSelectedFeatures {
            get => ResourceManager.GetString("Command_MoveDownSelectedFeatures", resourceCulture);
        }

        internal static string Command_MoveDownSelectedFeaturesToolTip {
            get => ResourceManager.GetString("Command_MoveDownSelectedFeaturesToolTip", resourceCulture);
        }

        internal static string Command_MoveDownSelection {
            get => ResourceManager.GetString("Command_MoveDownSelection", resourceCulture);
        }

        internal static string Command_MoveDownSelectionToolTip {
            get => ResourceManager.GetString("Command_MoveDownSelectionToolTip", resourceCulture);
        }

        internal static string Command_MoveFocusBack {
            get => ResourceManager.GetString("Command_MoveFocusBack", resourceCulture);
        }

        internal static string Command_MoveFocusDown {
            get => ResourceManager.GetString("Command_MoveFocusDown", resourceCulture);
        }

        internal static string Command_MoveFocusForward {
            get => ResourceManager.GetString("Command_MoveFocusForward", resourceCulture);
        }

        internal static string Command_MoveFocusPageDown {
            get => ResourceManager.GetString("Command_MoveFocusPageDown", resourceCulture);
        }

        internal static string Command_MoveFocusPageUp {
            get => ResourceManager.GetString("Command_MoveFocusPageUp", resourceCulture);
        }

        internal static string Command_MoveFocusUp {
            get => ResourceManager.GetString("Command_MoveFocusUp", resourceCulture);
        }

        internal static string Command_MoveLeft {
            get => ResourceManager.GetString("Command_MoveLeft", resourceCulture);
        }

        internal static string Command_MoveRight {
            get => ResourceManager.GetString("Command_MoveRight", resourceCulture);
        }

        internal static string Command_MoveToEnd {
            get => ResourceManager.GetString("Command_MoveToEnd", resourceCulture);
        }

        internal static string Command_MoveToEndIndex {
            get => ResourceManager.GetString("Command_MoveToEndIndex", resourceCulture);
        }

        internal static string Command_MoveToEndIndexToolTip {
            get {
                return ResourceManager.GetString("Command_MoveToEndIndexToolTip", resourceCulture);
            }
        }

        internal static string Command_MoveToHome {
            get => ResourceManager.GetString("Command_MoveToHome", resourceCulture);
        }

        internal static string Command_MoveToHomeIndex {
            get {
                return ResourceManager.GetString("Command_MoveToHomeIndex", resourceCulture);
            }
        }

        internal static string Command_MoveToHomeIndexToolTip {
            get {
                return ResourceManager.GetString("Command_MoveToHomeIndexToolTip", resourceCulture);
            }
        }

        internal static string Command_MoveToPageDown {
            get => ResourceManager.GetString("Command_MoveToPageDown", resourceCulture);
        }

        internal static string Command_MoveToPageUp {
            get => ResourceManager.GetString("Command_MoveToPageUp", resourceCulture);
        }

        internal static string Command_MoveUp {
            get => ResourceManager.GetString("Command_MoveUp", resourceCulture);
        }

        internal static string Command_MoveUpCustomGraphics {
            get => ResourceManager.GetString("Command_MoveUpCustomGraphics", resourceCulture);
        }

        internal static string Command_MoveUpCustomGraphicsToolTip {
            get => ResourceManager.GetString("Command_MoveUpCustomGraphicsToolTip", resourceCulture);
        }

        internal static string Command_MoveUpSelectedFeatures {
            get => ResourceManager.GetString("Command_MoveUpSelectedFeatures", resourceCulture);
        }

        internal static string Command_MoveUpSelectedFeaturesToolTip {
            get => ResourceManager.GetString("Command_MoveUpSelectedFeaturesToolTip", resourceCulture);
        }

        internal static string Command_MoveUpSelection {
            get => ResourceManager.GetString("Command_MoveUpSelection", resourceCulture);
        }

        internal static string Command_MoveUpSelectionToolTip {
            get => ResourceManager.GetString("Command_MoveUpSelectionToolTip", resourceCulture);
        }

        internal static string Command_New {
            get => ResourceManager.GetString("Command_New", resourceCulture);
        }

        internal static string Command_NewToolTip {
            get => ResourceManager.GetString("Command_NewToolTip", resourceCulture);
        }

        internal static string Command_NextT {
            get => ResourceManager.GetString("Command_NextT", resourceCulture);
        }

        internal static string Command_NextTToolTip {
            get => ResourceManager.GetString("Command_NextTToolTip", resourceCulture);
        }

        internal static string Command_NextZ {
            get => ResourceManager.GetString("Command_NextZ", resourceCulture);
        }

        internal static string Command_NextZToolTip {
            get {
                return ResourceManager.GetString("Command_NextZToolTip", resourceCulture);
            }
        }

        internal static string Command_Open {
            get => ResourceManager.GetString("Command_Open", resourceCulture);
        }

        internal static string Command_OpenContainingFolder {
            get => ResourceManager.GetString("Command_OpenContainingFolder", resourceCulture);
        }

        internal static string Command_OpenContainingFolderToolTip {
            get => ResourceManager.GetString("Command_OpenContainingFolderToolTip", resourceCulture);
        }

        internal static string Command_OpenExport {
            get => ResourceManager.GetString("Command_OpenExport", resourceCulture);
        }

        internal static string Command_OpenExportToolTip {
            get => ResourceManager.GetString("Command_OpenExportToolTip", resourceCulture);
        }

        internal static string Command_OpenFileBrowser {
            get => ResourceManager.GetString("Command_OpenFileBrowser", resourceCulture);
        }

        internal static string Command_OpenFileBrowserToolTip {
            get => ResourceManager.GetString("Command_OpenFileBrowserToolTip", resourceCulture);
        }

        internal static string Command_OpenImport {
            get => ResourceManager.GetString("Command_OpenImport", resourceCulture);
        }

        internal static string Command_OpenImportToolTip {
            get => ResourceManager.GetString("Command_OpenImportToolTip", resourceCulture);
        }

        internal static string Command_OpenMovieExport {
            get => ResourceManager.GetString("Command_OpenMovieExport", resourceCulture);
        }

        internal static string Command_OpenMovieExportToolTip {
            get => ResourceManager.GetString("Command_OpenMovieExportToolTip", resourceCulture);
        }

        internal static string Command_OpenOmeTiffExport {
            get => ResourceManager.GetString("Command_OpenOmeTiffExport", resourceCulture);
        }

        internal static string Command_OpenOmeTiffExportToolTip {
            get => ResourceManager.GetString("Command_OpenOmeTiffExportToolTip", resourceCulture);
        }

        internal static string Command_OpenToolTip {
            get => ResourceManager.GetString("Command_OpenToolTip", resourceCulture);
        }

        internal static string Command_OpenZviExport {
            get => ResourceManager.GetString("Command_OpenZviExport", resourceCulture);
        }

        internal static string Command_OpenZviExportToolTip {
            get => ResourceManager.GetString("Command_OpenZviExportToolTip", resourceCulture);
        }

        internal static string Command_Paste {
            get => ResourceManager.GetString("Command_Paste", resourceCulture);
        }

        internal static string Command_PasteDisplaySetting {
            get {
                return ResourceManager.GetString("Command_PasteDisplaySetting", resourceCulture);
            }
        }

        internal static string Command_PasteDisplaySettingIncludingColor {
            get {
                return ResourceManager.GetString("Command_PasteDisplaySettingIncludingColor", resourceCulture);
            }
        }

        internal static string Command_PasteDisplaySettingToAll {
            get {
                return ResourceManager.GetString("Command_PasteDisplaySettingToAll", resourceCulture);
            }
        }

        internal static string Command_PasteDisplaySettingToAllIncludingColor {
            get {
                return ResourceManager.GetString("Command_PasteDisplaySettingToAllIncludingColor", resourceCulture);
            }
        }

        internal static string Command_PasteDisplaySettingToolTip {
            get {
                return ResourceManager.GetString("Command_PasteDisplaySettingToolTip", resourceCulture);
            }
        }

        internal static string Command_PasteSelectedFeatures {
            get => ResourceManager.GetString("Command_PasteSelectedFeatures", resourceCulture);
        }

        internal static string Command_PasteSelectedFeaturesToolTip {
            get => ResourceManager.GetString("Command_PasteSelectedFeaturesToolTip", resourceCulture);
        }

        internal static string Command_PasteToolTip {
            get => ResourceManager.GetString("Command_PasteToolTip", resourceCulture);
        }

        internal static string Command_PauseExperiment {
            get => ResourceManager.GetString("Command_PauseExperiment", resourceCulture);
        }

        internal static string Command_Play {
            get => ResourceManager.GetString("Command_Play", resourceCulture);
        }

        internal static string Command_PlayAutoReverse {
            get => ResourceManager.GetString("Command_PlayAutoReverse", resourceCulture);
        }

        internal static string Command_PlayAutoReverseToolTip {
            get => ResourceManager.GetString("Command_PlayAutoReverseToolTip", resourceCulture);
        }

        internal static string Command_PlayBackwards {
            get => ResourceManager.GetString("Command_PlayBackwards", resourceCulture);
        }

        internal static string Command_PlayBackwardsToolTip {
            get => ResourceManager.GetString("Command_PlayBackwardsToolTip", resourceCulture);
        }

        internal static string Command_PlayT {
            get => ResourceManager.GetString("Command_PlayT", resourceCulture);
        }

        internal static string Command_PlayToolTip {
            get => ResourceManager.GetString("Command_PlayToolTip", resourceCulture);
        }

        internal static string Command_PlayTToolTip {
            get => ResourceManager.GetString("Command_PlayTToolTip", resourceCulture);
        }

        internal static string Command_PlayZ {
            get => ResourceManager.GetString("Command_PlayZ", resourceCulture);
        }

        internal static string Command_PlayZToolTip {
            get => ResourceManager.GetString("Command_PlayZToolTip", resourceCulture);
        }

        internal static string Command_Print {
            get => ResourceManager.GetString("Command_Print", resourceCulture);
        }

        internal static string Command_PrintPreview {
            get {
                return ResourceManager.GetString("Command_PrintPreview", resourceCulture);
            }
        }

        internal static string Command_PrintPreviewToolTip {
            get {
                return ResourceManager.GetString("Command_PrintPreviewToolTip", resourceCulture);
            }
        }

        internal static string Command_PrintToolTip {
            get => ResourceManager.GetString("Command_PrintToolTip", resourceCulture);
        }

        internal static string Command_Properties {
            get => ResourceManager.GetString("Command_Properties", resourceCulture);
        }

        internal static string Command_QuickExport {
            get {
                return ResourceManager.GetString("Command_QuickExport", resourceCulture);
            }
        }

        internal static string Command_Redo {
            get => ResourceManager.GetString("Command_Redo", resourceCulture);
        }

        internal static string Command_RedoToolTip {
            get => ResourceManager.GetString("Command_RedoToolTip", resourceCulture);
        }

        internal static string Command_Refresh {
            get => ResourceManager.GetString("Command_Refresh", resourceCulture);
        }

        internal static string Command_RemoveAll {
            get => ResourceManager.GetString("Command_RemoveAll", resourceCulture);
        }

        internal static string Command_RemoveAllSelectedFeatures {
            get => ResourceManager.GetString("Command_RemoveAllSelectedFeatures", resourceCulture);
        }

        internal static string Command_RemoveAllSelectedFeaturesToolTip {
            get => ResourceManager.GetString("Command_RemoveAllSelectedFeaturesToolTip", resourceCulture);
        }

        internal static string Command_RemoveAllToolTip {
            get => ResourceManager.GetString("Command_RemoveAllToolTip", resourceCulture);
        }

        internal static string Command_RenameFile {
            get => ResourceManager.GetString("Command_RenameFile", resourceCulture);
        }

        internal static string Command_RenameFileToolTip {
            get => ResourceManager.GetString("Command_RenameFileToolTip", resourceCulture);
        }

        internal static string Command_RenameSelectedFeature {
            get => ResourceManager.GetString("Command_RenameSelectedFeature", resourceCulture);
        }

        internal static string Command_RenameSelectedFeatureToolTip {
            get => ResourceManager.GetString("Command_RenameSelectedFeatureToolTip", resourceCulture);
        }

        internal static string Command_Replace {
            get => ResourceManager.GetString("Command_Replace", resourceCulture);
        }

        internal static string Command_Reset {
            get => ResourceManager.GetString("Command_Reset", resourceCulture);
        }

        internal static string Command_ResetAll {
            get => ResourceManager.GetString("Command_ResetAll", resourceCulture);
        }

        internal static string Command_ResetAllChannels {
            get => ResourceManager.GetString("Command_ResetAllChannels", resourceCulture);
        }

        internal static string Command_ResetAllCustomDefaultGraphics {
            get => ResourceManager.GetString("Command_ResetAllCustomDefaultGraphics", resourceCulture);
        }

        internal static string Command_ResetAllElementsToDefaultFormat {
            get {
                return ResourceManager.GetString("Command_ResetAllElementsToDefaultFormat", resourceCulture);
            }
        }

        internal static string Command_ResetAllToolTip {
            get => ResourceManager.GetString("Command_ResetAllToolTip", resourceCulture);
        }

        internal static string Command_ResetDefaultGraphics {
            get => ResourceManager.GetString("Command_ResetDefaultGraphics", resourceCulture);
        }

        internal static string Command_ResetDefaultGraphicsToolTip {
            get => ResourceManager.GetString("Command_ResetDefaultGraphicsToolTip", resourceCulture);
        }

        internal static string Command_ResetFormatForAllElementsToFactoryDefault {
            get {
                return ResourceManager.GetString("Command_ResetFormatForAllElementsToFactoryDefault", resourceCulture);
            }
        }

        internal static string Command_ResetFrequentAnnotation {
            get => ResourceManager.GetString("Command_ResetFrequentAnnotation", resourceCulture);
        }

        internal static string Command_ResetFrequentAnnotationToolTip {
            get => ResourceManager.GetString("Command_ResetFrequentAnnotationToolTip", resourceCulture);
        }

        internal static string Command_ResetMenuConfiguration {
            get {
                return ResourceManager.GetString("Command_ResetMenuConfiguration", resourceCulture);
            }
        }

        internal static string Command_ResetSelectedCustomDefaultGraphics {
            get => ResourceManager.GetString("Command_ResetSelectedCustomDefaultGraphics", resourceCulture);
        }

        internal static string Command_ResetSelectedDefaultGraphics {
            get => ResourceManager.GetString("Command_ResetSelectedDefaultGraphics", resourceCulture);
        }

        internal static string Command_ResetSelectedDefaultGraphicsToolTip {
            get => ResourceManager.GetString("Command_ResetSelectedDefaultGraphicsToolTip", resourceCulture);
        }

        internal static string Command_ResetSelectedElementsToDefaultFormat {
            get {
                return ResourceManager.GetString("Command_ResetSelectedElementsToDefaultFormat", resourceCulture);
            }
        }

        internal static string Command_ResetToolTip {
            get => ResourceManager.GetString("Command_ResetToolTip", resourceCulture);
        }

        internal static string Command_ResetToolTipRestoreTheDefaultValues {
            get {
                return ResourceManager.GetString("Command_ResetToolTipRestoreTheDefaultValues", resourceCulture);
            }
        }

        internal static string Command_ResetWindowLayout {
            get {
                return ResourceManager.GetString("Command_ResetWindowLayout", resourceCulture);
            }
        }

        internal static string Command_ResetWindowLayoutToolTip {
            get => ResourceManager.GetString("Command_ResetWindowLayoutToolTip", resourceCulture);
        }

        internal static string Command_Save {
            get => ResourceManager.GetString("Command_Save", resourceCulture);
        }

        internal static string Command_SaveAll {
            get => ResourceManager.GetString("Command_SaveAll", resourceCulture);
        }

        internal static string Command_SaveAllToolTip {
            get => ResourceManager.GetString("Command_SaveAllToolTip", resourceCulture);
        }

        internal static string Command_SaveAs {
            get => ResourceManager.GetString("Command_SaveAs", resourceCulture);
        }

        internal static string Command_SaveAsToolTip {
            get => ResourceManager.GetString("Command_SaveAsToolTip", resourceCulture);
        }

        internal static string Command_SaveAsWithOptions {
            get => ResourceManager.GetString("Command_SaveAsWithOptions", resourceCulture);
        }

        internal static string Command_SaveGraphics {
            get => ResourceManager.GetString("Command_SaveGraphics", resourceCulture);
        }

        internal static string Command_SaveGraphicsToolTip {
            get => ResourceManager.GetString("Command_SaveGraphicsToolTip", resourceCulture);
        }

        internal static string Command_SavePreviewImages {
            get => ResourceManager.GetString("Command_SavePreviewImages", resourceCulture);
        }

        internal static string Command_SavePreviewImagesToolTip {
            get => ResourceManager.GetString("Command_SavePreviewImagesToolTip", resourceCulture);
        }

        internal static string Command_SaveToolTip {
            get => ResourceManager.GetString("Command_SaveToolTip", resourceCulture);
        }

        internal static string Command_ScrollPageDown {
            get {
                return ResourceManager.GetString("Command_ScrollPageDown", resourceCulture);
            }
        }

        internal static string Command_ScrollPageUp {
            get {
                return ResourceManager.GetString("Command_ScrollPageUp", resourceCulture);
            }
        }

        internal static string Command_Search {
            get => ResourceManager.GetString("Command_Search", resourceCulture);
        }

        internal static string Command_Select {
            get => ResourceManager.GetString("Command_Select", resourceCulture);
        }

        internal static string Command_SelectAll {
            get => ResourceManager.GetString("Command_SelectAll", resourceCulture);
        }

        internal static string Command_SelectAllFeatures {
            get => ResourceManager.GetString("Command_SelectAllFeatures", resourceCulture);
        }

        internal static string Command_SelectAllFeaturesToolTip {
            get => ResourceManager.GetString("Command_SelectAllFeaturesToolTip", resourceCulture);
        }

        internal static string Command_SelectAllSampleHolderTemplateShapes {
            get {
                return ResourceManager.GetString("Command_SelectAllSampleHolderTemplateShapes", resourceCulture);
            }
        }

        internal static string Command_SelectAllSelectedFeatures {
            get => ResourceManager.GetString("Command_SelectAllSelectedFeatures", resourceCulture);
        }

        internal static string Command_SelectAllSelectedFeaturesToolTip {
            get => ResourceManager.GetString("Command_SelectAllSelectedFeaturesToolTip", resourceCulture);
        }

        internal static string Command_SelectAllToolTip {
            get => ResourceManager.GetString("Command_SelectAllToolTip", resourceCulture);
        }

        internal static string Command_SelectDataSource {
            get => ResourceManager.GetString("Command_SelectDataSource", resourceCulture);
        }
    }
}
