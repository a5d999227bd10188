/*
 * Exposes stored user settings for acquisition screens and workflows as static properties. Each
 * property reads and writes one key of the shared Options.Instance store. Every getter passes a
 * default that applies until a value has been stored. Every setter writes straight through without
 * validation, so a change made anywhere in the program shows up at the next read. The key strings
 * identify the stored values, not the property names. Several keys differ from their property
 * names, and changing a key would leave values stored under the old key unread.
 */
using Zenlelio.Micro;

namespace Zenlelio.Micro.Acquisition
{
    // These settings can be managed using the options dialog
    /// <summary>
    /// Global UI layout and behavior settings
    /// </summary>
    public static class AcquisitionOptions
    {
        #region Tiles

        /// <summary>
        /// Defaults to true, like the other tile and panorama flags below, so these behaviors are
        /// on until a user turns them off.
        /// </summary>
        public static bool IsTilesLiveInitiallyStarted
        {
            get { return Options.Instance.GetValue<bool>("IsTilesLiveInitiallyStarted", true); }
            set { Options.Instance.SetValue<bool>("IsTilesLiveInitiallyStarted", value); }
        }

        /// <summary>
        /// Stored under the key "LiveNavigatorAutoSnap", which lacks the "Is" prefix of the
        /// property name. The getter and setter must keep using this same key, or reads would
        /// ignore what was written.
        /// </summary>
        public static bool IsLiveNavigatorAutoSnap
        {
            get { return Options.Instance.GetValue<bool>("LiveNavigatorAutoSnap", true); }
            set { Options.Instance.SetValue<bool>("LiveNavigatorAutoSnap", value); }
        }

        /// <summary>
        /// The key "TilesSnapAnimation" drops the "Is" prefix. Changing the key in only one
        /// accessor would make reads and writes go to different entries.
        /// </summary>
        public static bool IsTilesSnapAnimation
        {
            get { return Options.Instance.GetValue<bool>("TilesSnapAnimation", true); }
            set { Options.Instance.SetValue<bool>("TilesSnapAnimation", value); }
        }

        #endregion

        #region Panorama

        /// <summary>
        /// Uses a separate key from the tiles setting, so panorama and tiles can start live
        /// independently of each other.
        /// </summary>
        public static bool IsPanoramaLiveInitiallyStarted
        {
            get { return Options.Instance.GetValue<bool>("IsPanoramaLiveInitiallyStarted", true); }
            set { Options.Instance.SetValue<bool>("IsPanoramaLiveInitiallyStarted", value); }
        }

        /// <summary>
        /// The key "PanoramaSnapAnimation" lacks the property's "Is" prefix. The default is true.
        /// </summary>
        public static bool IsPanoramaSnapAnimation
        {
            get { return Options.Instance.GetValue<bool>("PanoramaSnapAnimation", true); }
            set { Options.Instance.SetValue<bool>("PanoramaSnapAnimation", value); }
        }

        #endregion

        #region Acquisition Dialog
        /// <summary>
        /// The default true means the info title is shown until the user turns it off and false is
        /// stored.
        /// </summary>
        public static bool ShowTilesAdvancedSetupInfoTitle
        {
            get { return Options.Instance.GetValue<bool>("ShowTilesAdvancedSetupInfoTitle", true); }
            set { Options.Instance.SetValue<bool>("ShowTilesAdvancedSetupInfoTitle", value); }
        }
        #endregion
        #region PhysiologyROIDefinitionTool
        /// <summary>
        /// Follows the same pattern as the other info-title flags: shown by default and stored
        /// under its own key, so hiding it does not affect the tiles or panorama titles.
        /// </summary>
        public static bool ShowPhysiologyROIDefinitionInfoTitle
        {
            get { return Options.Instance.GetValue<bool>("ShowPhysiologyROIDefinitionInfoTitle", true); }
            set { Options.Instance.SetValue<bool>("ShowPhysiologyROIDefinitionInfoTitle", value); }
        }
        #endregion

        #region Panorama View
        public static bool ShowPanoramaViewInfoTitle
        {
            get { return Options.Instance.GetValue<bool>("ShowPanoramaViewInfoTitle", true); }
            set { Options.Instance.SetValue<bool>("ShowPanoramaViewInfoTitle", value); }
        }

        /// <summary>
        /// The key "PanoramaSelectionOpacityEnabled" omits the "Is" prefix. The default is true.
        /// </summary>
        public static bool IsPanoramaSelectionOpacityEnabled
        {
            get { return Options.Instance.GetValue<bool>("PanoramaSelectionOpacityEnabled", true); }
            set { Options.Instance.SetValue<bool>("PanoramaSelectionOpacityEnabled", value); }
        }
        #endregion

        #region SampleHolderManagerView

        /// <summary>
        /// One of the few settings that default to false, so shape labels stay hidden until
        /// enabled, while the tooltip below defaults to shown.
        /// </summary>
        public static bool ShowSampleHolderTemplateShapeLabels
        {
            get { return Options.Instance.GetValue<bool>("ShowSampleHolderTemplateShapeLabels", false); }
            set { Options.Instance.SetValue<bool>("ShowSampleHolderTemplateShapeLabels", value); }
        }

        public static bool ShowSampleHolderTemplateShapesToolTip
        {
            get { return Options.Instance.GetValue<bool>("ShowSampleHolderTemplateShapesToolTip", true); }
            set { Options.Instance.SetValue<bool>("ShowSampleHolderTemplateShapesToolTip", value); }
        }
        #endregion

        #region CSV
        /// <summary>
        /// The CSVDelimiterType contains the delimiter type used to generate teh CSV file when doing a Tile or Scan comparison measurement with the Metrology application.
        /// The file can then be imported into Excel or Origin, for example.
        /// </summary>
        /// <remarks>
        /// Value is empty (default: Metrology_On-Stage_TileScan) or one of { ";", " "};
        /// </remarks>
        public static string TilesCSVDelimiterType
        {
            // Returns an empty string until a delimiter is stored. The setter stores whatever
            // string it is given, so any check against the allowed values is up to the caller.
            get { return Options.Instance.GetValue<string>("TilesCSVDelimiterType", string.Empty); }
            set { Options.Instance.SetValue<string>("TilesCSVDelimiterType", value); }
        }

        /// <summary>
        /// The CSVDelimiterType contains the delimiter type used to generate teh CSV file when doing a Tile or Scan comparison measurement with the Metrology application.
        /// The file can then be imported into Excel or Origin, for example.
        /// </summary>
        /// <remarks>
        /// Value is empty (default: Metrology_On-Stage_TileScan) or one of { ";", " "};
        /// </remarks>
        public static string ScanCSVDelimiterType
        {
            // Uses a separate key from TilesCSVDelimiterType, so tile and scan exports can use
            // different delimiters.
            get { return Options.Instance.GetValue<string>("ScanCSVDelimiterType", string.Empty); }
            set { Options.Instance.SetValue<string>("ScanCSVDelimiterType", value); }
        }

        #endregion

        #region FocusSurface

        /// <summary>
        /// Determines, whether focus surface outliers shall removed by the fitting workflow or not.
        /// </summary>
        public static bool IsFocusSurfaceOutlierRemovingEnabled
        {
            // Defaults to true, so outlier removal runs in the fitting workflow unless a user
            // switches it off.
            get { return Options.Instance.GetValue<bool>("IsFocusSurfaceOutlierRemovingEnabled", true); }
            set { Options.Instance.SetValue<bool>("IsFocusSurfaceOutlierRemovingEnabled", value); }
        }

        /// <summary>
        /// The gloval degree of expansion at which outlier detection does not longer detect more outlier
        /// </summary>
        public static int FocusSurfaceOutlierExpansionDegree
        {
            // The default degree is 1. The value is stored as an int without a range check, so
            // zero or negative values reach the fitting code unchanged.
            get { return Options.Instance.GetValue<int>("FocusSurfaceOutlierExpansionDegree", 1); }
            set { Options.Instance.SetValue<int>("FocusSurfaceOutlierExpansionDegree", value); }
        }
        
        /// <summary>
        /// Threashold level to change from coase to fine detection method
        /// </summary>
        public static double FocusSurfaceOutlierThresholdSigma
        {
            // The default is 2.75. Any double, including zero or a negative value, is stored as
            // given.
            get { return Options.Instance.GetValue<double>("FocusSurfaceOutlierThresholdSigma", 2.75); }
            set { Options.Instance.SetValue<double>("FocusSurfaceOutlierThresholdSigma", value); }
        }

        #endregion

        #region Tiles Positions
        /// <summary>
        /// Specifies, whether a comment should be displayed to the user in the tiles setup dialog when missing scan areas or overlapping scan areas where detected in the sample.
        /// </summary>
        public static bool AskUserToUpdatePositionedRegionsInTilesSetup
        {
            // Defaults to false, so the comment is not shown unless this option is enabled.
            get { return Options.Instance.GetValue<bool>("AskUserToUpdatePositionedRegionsInTilesSetup", false); }
            set { Options.Instance.SetValue<bool>("AskUserToUpdatePositionedRegionsInTilesSetup", value); }
        }
        #endregion

        #region Online Stitching
        public static bool IsOnlineStitchingEnabledDefault
        {
            // Calls the generic methods without a type argument. The bool default false makes the
            // compiler infer GetValue<bool> and SetValue<bool>, so it uses the same typed access
            // as the explicit calls elsewhere.
            get { return Options.Instance.GetValue("IsOnlineStitchingEnabledDefault", false); }
            set { Options.Instance.SetValue("IsOnlineStitchingEnabledDefault", value); }
        }
        #endregion
        #region Channels

        /// <summary>
        /// Is the support on channels deactivated.
        /// </summary>
        public static bool IsChannelSupportDeactivated
        {
            // Defaults to false, so channel support stays active unless this is set.
            get { return Options.Instance.GetValue<bool>("IsChannelSupportDeactivated", false); }
            set { Options.Instance.SetValue<bool>("IsChannelSupportDeactivated", value); }
        }

        #endregion

        #region Live after automatism

        /// <summary>
        /// Are all Modules (e.g AutoFocus, AutoExposure) are deactivated during Live
        /// </summary>
        public static bool AreAfterAutomatismsDeactivatedWhileLive
        {
            // Stored under "AreAutomatismsDeactivatedWhileLive", which lacks the "After" in the
            // property name. The default is false.
            get { return Options.Instance.GetValue<bool>("AreAutomatismsDeactivatedWhileLive", false); }
            set { Options.Instance.SetValue<bool>("AreAutomatismsDeactivatedWhileLive", value); }
        }

        /// <summary>
        /// Is the Live-Mode activated automatically, after an experiment ended
        /// </summary>
        public static bool IsLiveAutomaticallyStarted
        {
            // Defaults to false, so live mode does not start by itself after an experiment ends
            // unless enabled.
            get { return Options.Instance.GetValue<bool>("IsLiveAutomaticallyStarted", false); }
            set { Options.Instance.SetValue<bool>("IsLiveAutomaticallyStarted", value); }
        }

        #endregion
    }
}
