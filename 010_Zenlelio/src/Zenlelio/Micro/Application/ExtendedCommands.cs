/*
 * Declares the application's own routed commands as static read-only fields, each filled by
 * passing a name string to the shared command manager's OpenRoutedCommand through the private Open
 * helper. All seventy-nine fields are set by static field initializers, which run in the order the
 * fields are written, so the first read of any one field opens every command in a single pass. The
 * class attaches no handlers and holds no other state: it only asks the manager for the command
 * objects and keeps them. Because readonly fields cannot be reassigned later, the command a field
 * holds is fixed once the class is initialized.
 */
namespace Zenlelio.Micro.Application
{
    using System.Windows.Input;

    /// <summary>
    /// The application's own routed commands. Each is opened through
    /// <see cref="ApplicationCommandManager.OpenRoutedCommand"/> under its field name, so a command
    /// found by name (menus, soft keys, scripts) is the same object as the field.
    /// </summary>
    public static class ExtendedCommands
    {
        /// <summary>
        /// Fields are kept in ordinal name order, with upper case sorting before lower case, so
        /// ASSAY comes ahead of Add. Since initializers run top to bottom, this is also the order
        /// in which the manager is asked for the commands.
        /// </summary>
        public static readonly RoutedCommand ASSAYBuilderProtocolDevelopment = Open("ASSAYBuilderProtocolDevelopment");

        public static readonly RoutedCommand ASSAYBuilderSendImage = Open("ASSAYBuilderSendImage");

        public static readonly RoutedCommand ASSAYBuilderStartOnly = Open("ASSAYBuilderStartOnly");

        public static readonly RoutedCommand ASSAYBuilderView = Open("ASSAYBuilderView");

        /// <summary>
        /// The string literal repeats the field name letter for letter and nameof is not used.
        /// Renaming a field alone therefore leaves its command opened under the old name, so the
        /// literal must be changed with it.
        /// </summary>
        public static readonly RoutedCommand AddDocumentsToBatchProcessing = Open("AddDocumentsToBatchProcessing");

        public static readonly RoutedCommand AddFilterControl = Open("AddFilterControl");

        public static readonly RoutedCommand AddItemToBatchProcessingList = Open("AddItemToBatchProcessingList");

        public static readonly RoutedCommand AddPoint = Open("AddPoint");

        public static readonly RoutedCommand AlignCenterColumn = Open("AlignCenterColumn");

        public static readonly RoutedCommand AlignLeftColumn = Open("AlignLeftColumn");

        public static readonly RoutedCommand AlignRightColumn = Open("AlignRightColumn");

        public static readonly RoutedCommand ApplyHardwareSettingFromParameter = Open("ApplyHardwareSettingFromParameter");

        public static readonly RoutedCommand ApplyProcessingFunction = Open("ApplyProcessingFunction");

        public static readonly RoutedCommand BrowseForBatchProcessing = Open("BrowseForBatchProcessing");

        public static readonly RoutedCommand BurnInAnnotations = Open("BurnInAnnotations");

        public static readonly RoutedCommand ChangeColumnNameWindow = Open("ChangeColumnNameWindow");

        public static readonly RoutedCommand ClearSorting = Open("ClearSorting");

        public static readonly RoutedCommand ContinueExperiment = Open("ContinueExperiment");

        public static readonly RoutedCommand CopyROI = Open("CopyROI");

        public static readonly RoutedCommand DeletePoint = Open("DeletePoint");

        public static readonly RoutedCommand DeleteROI = Open("DeleteROI");

        public static readonly RoutedCommand DeleteRowsRange = Open("DeleteRowsRange");

        public static readonly RoutedCommand EndEditPoints = Open("EndEditPoints");

        public static readonly RoutedCommand ExecuteScript = Open("ExecuteScript");

        public static readonly RoutedCommand ExportSampleHolder = Open("ExportSampleHolder");

        public static readonly RoutedCommand ExtractSampleHolderTemplate = Open("ExtractSampleHolderTemplate");

        public static readonly RoutedCommand FitWidthColumn = Open("FitWidthColumn");

        public static readonly RoutedCommand GetMEDFSnap = Open("GetMEDFSnap");

        public static readonly RoutedCommand GlobalFindFocus = Open("GlobalFindFocus");

        public static readonly RoutedCommand GlobalSetExposure = Open("GlobalSetExposure");

        public static readonly RoutedCommand GlobalSetWhiteBalance = Open("GlobalSetWhiteBalance");

        public static readonly RoutedCommand GlobalStartLive = Open("GlobalStartLive");

        public static readonly RoutedCommand GlobalStartSnap = Open("GlobalStartSnap");

        public static readonly RoutedCommand ImportPreviewImage = Open("ImportPreviewImage");

        public static readonly RoutedCommand ImportSampleHolder = Open("ImportSampleHolder");

        public static readonly RoutedCommand InsertNewColumnWnd = Open("InsertNewColumnWnd");

        public static readonly RoutedCommand InsertNewRow = Open("InsertNewRow");

        public static readonly RoutedCommand LoadPositionFromSeries = Open("LoadPositionFromSeries");

        public static readonly RoutedCommand OpenExport = Open("OpenExport");

        public static readonly RoutedCommand OpenImport = Open("OpenImport");

        public static readonly RoutedCommand OpenMovieExport = Open("OpenMovieExport");

        public static readonly RoutedCommand OpenOmeTiffExport = Open("OpenOmeTiffExport");

        public static readonly RoutedCommand OpenZviExport = Open("OpenZviExport");

        public static readonly RoutedCommand PauseExperiment = Open("PauseExperiment");

        public static readonly RoutedCommand PhysiologyChartDeleteSeriesAndROI = Open("PhysiologyChartDeleteSeriesAndROI");

        public static readonly RoutedCommand QuickExport = Open("QuickExport");

        public static readonly RoutedCommand RemoveAll = Open("RemoveAll");

        /// <summary>
        /// Spelling differs in case between fields, for example RunAutofocus and
        /// ShowWindowAutofocus beside StartAutoFocus and StopAutoFocus. A caller looking a command
        /// up by name should copy the exact string used here, since that string is what the command
        /// is opened under.
        /// </summary>
        public static readonly RoutedCommand RunAutofocus = Open("RunAutofocus");

        public static readonly RoutedCommand RunBatchProcessing = Open("RunBatchProcessing");

        public static readonly RoutedCommand SelectMeasureFeatures = Open("SelectMeasureFeatures");

        public static readonly RoutedCommand SelectROI = Open("SelectROI");

        public static readonly RoutedCommand ShowApoTomeFocusWizard = Open("ShowApoTomeFocusWizard");

        public static readonly RoutedCommand ShowApoTomePhaseWizard = Open("ShowApoTomePhaseWizard");

        public static readonly RoutedCommand ShowBatchProcessing = Open("ShowBatchProcessing");

        public static readonly RoutedCommand ShowDualCameraCalibrationWizard = Open("ShowDualCameraCalibrationWizard");

        public static readonly RoutedCommand ShowVivaTomeCalibrationWizard = Open("ShowVivaTomeCalibrationWizard");

        public static readonly RoutedCommand ShowVivaTomeWizard = Open("ShowVivaTomeWizard");

        public static readonly RoutedCommand ShowWindowAutofocus = Open("ShowWindowAutofocus");

        public static readonly RoutedCommand ShowWindowAxioScanCalibrationWizard = Open("ShowWindowAxioScanCalibrationWizard");

        public static readonly RoutedCommand ShowWindowValidationRulesManager = Open("ShowWindowValidationRulesManager");

        public static readonly RoutedCommand ShowWindowVivaTomeQuickCalibration = Open("ShowWindowVivaTomeQuickCalibration");

        public static readonly RoutedCommand SortAscending = Open("SortAscending");

        public static readonly RoutedCommand SortDescending = Open("SortDescending");

        public static readonly RoutedCommand SortWindow = Open("SortWindow");

        public static readonly RoutedCommand StartAutoExposure = Open("StartAutoExposure");

        public static readonly RoutedCommand StartAutoFocus = Open("StartAutoFocus");

        public static readonly RoutedCommand StartContinuous = Open("StartContinuous");

        public static readonly RoutedCommand StartEditPoints = Open("StartEditPoints");

        public static readonly RoutedCommand StartExperiment = Open("StartExperiment");

        /// <summary>
        /// StartLive and StartSnap are opened under names of their own, apart from GlobalStartLive
        /// and GlobalStartSnap. Nothing in this class links the two pairs or gives either of them a
        /// handler.
        /// </summary>
        public static readonly RoutedCommand StartLive = Open("StartLive");

        public static readonly RoutedCommand StartSnap = Open("StartSnap");

        public static readonly RoutedCommand StopAutoExposure = Open("StopAutoExposure");

        public static readonly RoutedCommand StopAutoFocus = Open("StopAutoFocus");

        public static readonly RoutedCommand StopContinuous = Open("StopContinuous");

        public static readonly RoutedCommand StopExperiment = Open("StopExperiment");

        public static readonly RoutedCommand StopLive = Open("StopLive");

        public static readonly RoutedCommand StopSnap = Open("StopSnap");

        public static readonly RoutedCommand TimeStitch = Open("TimeStitch");

        /// <summary>
        /// UseAsBleachROI is the last initializer. A field added anywhere in the list is opened in
        /// the same static pass as the others, so the new command exists as soon as any field of
        /// this class is read.
        /// </summary>
        public static readonly RoutedCommand UseAsBleachROI = Open("UseAsBleachROI");

        /// <summary>
        /// Open is called only from the field initializers and adds no checks or caching of its
        /// own. Whatever OpenRoutedCommand returns for a name, including for a name asked twice, is
        /// exactly what the field holds.
        /// </summary>
        private static RoutedCommand Open(string name)
        {
            // Instance is read afresh on every one of the seventy-nine calls, so the manager's
            // singleton must already exist when the static initialization runs. The class has no
            // static constructor, so the runtime may run that initialization at any moment before
            // the first field read, not only at that read.
            return ApplicationCommandManager.Instance.OpenRoutedCommand(name);
        }
    }
}
