/*
 * Holds an editable copy of acquisition preferences for an options page. Initialize copies values
 * from three stores into private fields: the string-keyed Options.Instance, the static
 * AcquisitionOptions and ApplicationOptions. The bound properties change those fields, and
 * Uninitialize writes them back to the same stores. Every setter compares against the current
 * value and only on a real change sets the page-wide Dirty flag and raises a notification through
 * either OnPropertyChanged or OnOptionPropertyChanged. Uninitialize persists nothing unless it is
 * asked to apply and Dirty is set, so if Initialize has not run, the field initializers are what
 * gets written. The two static lists expose the CSV delimiter enums for selection.
 */
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// View model for <see cref="Zenlelio.Micro.Acquisition.GUI.AcquisitionOptionsPage"/>.
    /// </summary>
    [DataContextEntry("AcquisitionOptionsPage")]
    public class AcquisitionOptionsPage : OptionsPageViewModel
    {
        #region Fields

        /// <summary>
        /// These three are loaded in Initialize through their properties rather than straight into
        /// the fields, so a stored true replacing the false initializer raises a notification and
        /// sets Dirty.
        /// </summary>
        private bool isChannelSupportDeactivated;
        private bool areAfterAutomatismsDeactivatedWhileLive;
        private bool isLiveAutomaticallyStarted;

        /// <summary>
        /// Stored under the Options key "CloseLiveAfterSnap" and read back with true as the
        /// default, matching this initializer.
        /// </summary>
        private bool closeLiveAfterSnap = true;
        /// <summary>
        /// Persisted as its Int32 value under "UserDefinedOptionsAfterSnap" and cast back to the
        /// enum on load, with 0 passed as the default.
        /// </summary>
        private UserDefinedOptionsAfterSnapModes userDefinedOptionsAfterSnap;

        /// <summary>
        /// The true initializers of this group hold only until Initialize overwrites them from
        /// AcquisitionOptions.
        /// </summary>
        private bool isTilesLiveInitiallyStarted = true;
        private bool isLiveNavigatorAutoSnap = true;
        private bool isTilesSnapAnimation = true;
        private bool showSampleHolderTemplateShapeLabels = false;
        /// <summary>
        /// Built once per type from the enum's members and shared by every page instance; exposed
        /// read-only through TilesCSVDelimiterTypes.
        /// </summary>
        private static readonly MetadataListItemCollection tilesCSVDelimiterTypes = MetadataListItemCollection.ForEnum(typeof(CSVDelimiterType));
        /// <summary>
        /// Held as the enum while editing, but stored in AcquisitionOptions as an invariant string;
        /// Initialize and Uninitialize do the conversion.
        /// </summary>
        private CSVDelimiterType tilesCSVDelimiterType;

        private static readonly MetadataListItemCollection scanCSVDelimiterTypes = MetadataListItemCollection.ForEnum(typeof(ScanCSVDelimiterType));
        /// <summary>
        /// Both flags are copied between AcquisitionOptions and the field directly, so loading them
        /// raises no notification.
        /// </summary>
        private bool askUserToUpdatePositionedRegionsInTilesSetup;
        private bool isOnlineStitchingEnabledDefault;

        /// <summary>
        /// Copied straight from and to AcquisitionOptions like the tiles flags above; the true
        /// initializers are replaced on load.
        /// </summary>
        private bool isPanoramaLiveInitiallyStarted = true;
        private bool isPanoramaSnapAnimation = true;

        /// <summary>
        /// All five display flags round-trip through AcquisitionOptions and are loaded straight
        /// into the fields.
        /// </summary>
        private bool showTilesAdvancedSetupInfoTitle = true;
        private bool showPanoramaViewInfoTitle = true;
        private bool showPhysiologyROIDefinitionInfoTitle = true;
        private bool isPanoramaSelectionOpacityEnabled = true;
        private bool showSampleHolderTemplateShapesToolTip = true;

        /// <summary>
        /// Initialize replaces Tab with the value converted from the stored string, passing
        /// default(ScanCSVDelimiterType), the enum's zero value, rather than Tab as the fallback
        /// argument.
        /// </summary>
        private ScanCSVDelimiterType scanCSVDelimiterType = ScanCSVDelimiterType.Tab;

        /// <summary>
        /// Initial values only; Initialize replaces all three from AcquisitionOptions, and
        /// Uninitialize writes them back there.
        /// </summary>
        private bool isFocusSurfaceOutlierRemovingEnabled = true;
        private int focusSurfaceOutlierExpansionDegree = 1;
        private double focusSurfaceOutlierThresholdSigma = 2.75;

        /// <summary>
        /// Read from Options with the field's current value as the default, so these 50
        /// initializers decide the loaded value when nothing is stored yet.
        /// </summary>
        private int autoZStackFirstFocusScoreMatch = 50;
        private int autoZStackLastFocusScoreMatch = 50;

        /// <summary>
        /// followAcquisition is loaded and saved through ApplicationOptions, directly through the
        /// field.
        /// </summary>
        private bool followAcquisition = false;
        private bool allowPauseAcquisition = false;

        /// <summary>
        /// The first two come from ApplicationOptions, the third from the Options key of the same
        /// name; all three are loaded through their properties.
        /// </summary>
        private bool isCameraExpertOptionsShown;
        private bool isStageNavigationInLiveViewEnabled = true;
        private bool unloadLastTrayAfterScanIsFinished = true;

        #endregion Fields

        #region Properties

        public static MetadataListItemCollection TilesCSVDelimiterTypes
        {
            // Returns the shared list built once in the static field, so every instance hands out
            // the same object.
            get { return tilesCSVDelimiterTypes; }
        }

        public static MetadataListItemCollection ScanCSVDelimiterTypes
        {
            // Same shared-list pattern, built from the ScanCSVDelimiterType members.
            get { return scanCSVDelimiterTypes; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to close Live view after Snap.
        /// </summary>
        public bool IsCloseLiveAfterSnap
        {
            get { return closeLiveAfterSnap; }
            set
            {
                // Equal values return early, so rebinding the same value leaves Dirty and
                // listeners untouched; every setter below follows this rule.
                if (closeLiveAfterSnap != value)
                {
                    closeLiveAfterSnap = value;
                    // Dirty is the single page-wide flag that Uninitialize checks; nothing in this
                    // class clears it.
                    this.Dirty = true;
                    this.OnPropertyChanged("IsCloseLiveAfterSnap");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating which post processing action is performed after a Snap.
        /// </summary>
        public Int32 UserDefinedActionsAfterSnapAsInteger
        {
            // Casts between the enum and its underlying integer; the setter goes through
            // UserDefinedOptionsAfterSnap, so the change check, Dirty flag and notification are
            // that property's.
            get { return (Int32)this.UserDefinedOptionsAfterSnap; }
            set { this.UserDefinedOptionsAfterSnap = (UserDefinedOptionsAfterSnapModes)value; }
        }

        /// <summary>
        /// Gets or sets a value indicating which post processing action is performed after a Snap.
        /// </summary>
        public UserDefinedOptionsAfterSnapModes UserDefinedOptionsAfterSnap
        {
            get { return userDefinedOptionsAfterSnap; }
            set
            {
                if (userDefinedOptionsAfterSnap != value)
                {
                    // Uninitialize writes this as an Int32 under the Options key
                    // "UserDefinedOptionsAfterSnap".
                    userDefinedOptionsAfterSnap = value;
                    this.Dirty = true;
                    this.OnPropertyChanged("UserDefinedOptionsAfterSnap");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the initial state of Tiles tool window Live button.
        /// </summary>
        public bool IsTilesLiveInitiallyStarted
        {
            get { return isTilesLiveInitiallyStarted; }
            set
            {
                // This and the following display settings notify through OnOptionPropertyChanged,
                // whereas the close-live, after-snap and several later settings use plain
                // OnPropertyChanged.
                if (isTilesLiveInitiallyStarted != value)
                {
                    isTilesLiveInitiallyStarted = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("IsTilesLiveInitiallyStarted");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Live Navigator snaps automatically.
        /// </summary>
        public bool IsLiveNavigatorAutoSnap
        {
            get { return isLiveNavigatorAutoSnap; }
            set
            {
                // Initialize loads this straight into the field, so a stored value reaches the
                // view only through the page's initial binding, not through this setter.
                if (isLiveNavigatorAutoSnap != value)
                {
                    isLiveNavigatorAutoSnap = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("IsLiveNavigatorAutoSnap");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Tiles Snap Animation is shown.
        /// </summary>
        public bool IsTilesSnapAnimation
        {
            get { return isTilesSnapAnimation; }
            set
            {
                // Saved to AcquisitionOptions.IsTilesSnapAnimation when the page is applied with
                // changes.
                if (isTilesSnapAnimation != value)
                {
                    isTilesSnapAnimation = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("IsTilesSnapAnimation");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the initial state of Panorama Live view.
        /// </summary>
        public bool IsPanoramaLiveInitiallyStarted
        {
            get { return isPanoramaLiveInitiallyStarted; }
            set
            {
                // Paired with the tiles live flag; both are written to AcquisitionOptions in
                // Uninitialize.
                if (isPanoramaLiveInitiallyStarted != value)
                {
                    isPanoramaLiveInitiallyStarted = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("IsPanoramaLiveInitiallyStarted");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Panorama Snap Animation is shown.
        /// </summary>
        public bool IsPanoramaSnapAnimation
        {
            get { return isPanoramaSnapAnimation; }
            set
            {
                if (isPanoramaSnapAnimation != value)
                {
                    isPanoramaSnapAnimation = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("IsPanoramaSnapAnimation");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the Tiles Advanced Setup title information after closing.
        /// </summary>
        public bool ShowTilesAdvancedSetupInfoTitle
        {
            get { return showTilesAdvancedSetupInfoTitle; }
            set
            {
                // The three info-title flags share one pattern: the field is loaded from
                // AcquisitionOptions and written back only on an applied, dirty page.
                if (showTilesAdvancedSetupInfoTitle != value)
                {
                    showTilesAdvancedSetupInfoTitle = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("ShowTilesAdvancedSetupInfoTitle");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the Panorama View title information after closing.
        /// </summary>
        public bool ShowPanoramaViewInfoTitle
        {
            get { return showPanoramaViewInfoTitle; }
            set
            {
                if (showPanoramaViewInfoTitle != value)
                {
                    showPanoramaViewInfoTitle = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("ShowPanoramaViewInfoTitle");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the panorama selection opacity is enabled or not.
        /// </summary>
        public bool IsPanoramaSelectionOpacityEnabled
        {
            get { return isPanoramaSelectionOpacityEnabled; }
            set
            {
                // Saved to AcquisitionOptions.IsPanoramaSelectionOpacityEnabled.
                if (isPanoramaSelectionOpacityEnabled != value)
                {
                    isPanoramaSelectionOpacityEnabled = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("IsPanoramaSelectionOpacityEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the Sample holder template shape labels.
        /// </summary>
        public bool ShowSampleHolderTemplateShapeLabels
        {
            get { return showSampleHolderTemplateShapeLabels; }
            set
            {
                // Starts false, unlike the tooltip flag below, until Initialize loads the stored
                // value.
                if (showSampleHolderTemplateShapeLabels != value)
                {
                    showSampleHolderTemplateShapeLabels = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("ShowSampleHolderTemplateShapeLabels");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the Sample holder template shapes tooltip.
        /// </summary>
        public bool ShowSampleHolderTemplateShapesToolTip
        {
            get { return showSampleHolderTemplateShapesToolTip; }
            set
            {
                // Written to AcquisitionOptions.ShowSampleHolderTemplateShapesToolTip by
                // Uninitialize.
                if (showSampleHolderTemplateShapesToolTip != value)
                {
                    showSampleHolderTemplateShapesToolTip = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("ShowSampleHolderTemplateShapesToolTip");
                }
            }
        }

        /// <summary>
        /// Gets or sets the CSV delimiter to use when exporting CSV file for tiles positions.
        /// </summary>
        public CSVDelimiterType TilesCSVDelimiterType
        {
            get { return tilesCSVDelimiterType; }
            set
            {
                // Uninitialize stores this through PropertyConverter.GetInvariantStringFromEnum,
                // so the persisted form is text that Initialize converts back.
                if (tilesCSVDelimiterType != value)
                {
                    tilesCSVDelimiterType = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("TilesCSVDelimiterType");
                }
            }
        }

        /// <summary>
        /// Gets or sets the CSV delimiter to use when exporting CSV file for scan positions.
        /// </summary>
        public ScanCSVDelimiterType ScanCSVDelimiterType
        {
            get { return scanCSVDelimiterType; }
            set
            {
                // Same text round-trip as TilesCSVDelimiterType, with its own enum and its own
                // AcquisitionOptions property.
                if (scanCSVDelimiterType != value)
                {
                    scanCSVDelimiterType = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("ScanCSVDelimiterType");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the focus surface outlier removing is activated.
        /// </summary>
        public bool IsFocusSurfaceOutlierRemovingEnabled
        {
            get { return isFocusSurfaceOutlierRemovingEnabled; }
            set
            {
                if (isFocusSurfaceOutlierRemovingEnabled != value)
                {
                    // Toggling this does not reset the expansion degree or threshold; all three
                    // are saved independently.
                    isFocusSurfaceOutlierRemovingEnabled = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("IsFocusSurfaceOutlierRemovingEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets the number add-on neighbour pixels which should be checked by the focus surface outlier removing algorithm.
        /// To improve error recognition near to the actual pixel, neighbour pixels are included.
        /// The modeled error strength is extended to these values too.
        /// </summary>
        public int FocusSurfaceOutlierExpansionDegree
        {
            get { return focusSurfaceOutlierExpansionDegree; }
            set
            {
                // Any int is stored; for example, setting 2 after a load of 1 marks the page
                // dirty, and Uninitialize later writes 2 to AcquisitionOptions.
                if (focusSurfaceOutlierExpansionDegree != value)
                {
                    focusSurfaceOutlierExpansionDegree = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("FocusSurfaceOutlierExpansionDegree");
                }
            }
        }

        /// <summary>
        /// Gets or sets the threshold that represents the accepted error from the multiple of the standard deviation,
        /// for rejecting a focus surface pixel at focus surface outlier removing algorithm.
        /// </summary>
        public double FocusSurfaceOutlierThresholdSigma
        {
            get { return focusSurfaceOutlierThresholdSigma; }
            set
            {
                // Compared by exact double inequality, so even a tiny change such as 2.75 to
                // 2.7500001 marks the page dirty.
                if (focusSurfaceOutlierThresholdSigma != value)
                {
                    focusSurfaceOutlierThresholdSigma = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("FocusSurfaceOutlierThresholdSigma");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a view model should ask the user to update the already acquired tiles after editing them.
        /// </summary>
        public bool AskUserToUpdatePositionedRegionsInTilesSetup
        {
            get { return askUserToUpdatePositionedRegionsInTilesSetup; }
            set
            {
                // Loaded straight into the field from AcquisitionOptions and written back on
                // apply.
                if (askUserToUpdatePositionedRegionsInTilesSetup != value)
                {
                    askUserToUpdatePositionedRegionsInTilesSetup = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("AskUserToUpdatePositionedRegionsInTilesSetup");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the initial state of online auto stitching regions for the tool window.
        /// </summary>
        public bool IsOnlineStitchingEnabledDefault
        {
            get { return isOnlineStitchingEnabledDefault; }
            set
            {
                // Written to AcquisitionOptions.IsOnlineStitchingEnabledDefault by Uninitialize.
                if (isOnlineStitchingEnabledDefault != value)
                {
                    isOnlineStitchingEnabledDefault = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("IsOnlineStitchingEnabledDefault");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the Physiology ROI definition information after closing.
        /// </summary>
        public bool ShowPhysiologyROIDefinitionInfoTitle
        {
            get { return showPhysiologyROIDefinitionInfoTitle; }
            set
            {
                // Loaded last among the AcquisitionOptions values in Initialize, directly into the
                // field.
                if (showPhysiologyROIDefinitionInfoTitle != value)
                {
                    showPhysiologyROIDefinitionInfoTitle = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("ShowPhysiologyROIDefinitionInfoTitle");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the channel feature is deactivated. This refers to the CameraPortChannels only, not to the true channel feature.
        /// </summary>
        public bool IsChannelSupportDeactivated
        {
            get { return isChannelSupportDeactivated; }
            set
            {
                // Initialize assigns through this setter, so loading true over the false field
                // both notifies and sets Dirty, which lets a later apply write the loaded values
                // back even without user edits.
                if (isChannelSupportDeactivated != value)
                {
                    isChannelSupportDeactivated = value;
                    this.Dirty = true;
                    this.OnPropertyChanged("IsChannelSupportDeactivated");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether after-automatisms are deactivated while setting toolwindow set to live.
        /// </summary>
        public bool AreAfterAutomatismsDeactivatedWhileLive
        {
            get { return areAfterAutomatismsDeactivatedWhileLive; }
            set
            {
                // Also loaded through this setter, with the same effect on Dirty when the stored
                // value is true.
                if (areAfterAutomatismsDeactivatedWhileLive != value)
                {
                    areAfterAutomatismsDeactivatedWhileLive = value;
                    this.Dirty = true;
                    this.OnPropertyChanged("AreAfterAutomatismsDeactivatedWhileLive");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether live is started automatically when time Z navigator selected.
        /// </summary>
        public bool IsLiveAutomaticallyStarted
        {
            get { return isLiveAutomaticallyStarted; }
            set
            {
                // Also loaded through this setter from AcquisitionOptions.
                if (isLiveAutomaticallyStarted != value)
                {
                    isLiveAutomaticallyStarted = value;
                    this.Dirty = true;
                    this.OnPropertyChanged("IsLiveAutomaticallyStarted");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the percentage of the first focus score to match for the auto z stack.
        /// </summary>
        public int AutoZStackFirstFocusScoreMatch
        {
            get { return autoZStackFirstFocusScoreMatch; }
            set
            {
                // Persisted under the Options key "AutoZStackFirstFocusScoreMatch"; the setter
                // stores any int, with no clamping to a percentage range here.
                if (autoZStackFirstFocusScoreMatch != value)
                {
                    autoZStackFirstFocusScoreMatch = value;
                    this.Dirty = true;
                    this.OnPropertyChanged("AutoZStackFirstFocusScoreMatch");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the percentage of the last focus score to match for the auto z stack.
        /// </summary>
        public int AutoZStackLastFocusScoreMatch
        {
            get { return autoZStackLastFocusScoreMatch; }
            set
            {
                // Persisted under "AutoZStackLastFocusScoreMatch"; it follows the same rules as
                // the first-score value.
                if (autoZStackLastFocusScoreMatch != value)
                {
                    autoZStackLastFocusScoreMatch = value;
                    this.Dirty = true;
                    this.OnPropertyChanged("AutoZStackLastFocusScoreMatch");
                }
            }
        }


        public bool FollowAcquisition
        {
            get { return followAcquisition; }
            set
            {
                // Saved to ApplicationOptions.FollowAcquisition.
                if (followAcquisition != value)
                {
                    followAcquisition = value;
                    this.Dirty = true;
                    this.OnPropertyChanged("FollowAcquisition");
                }
            }
        }

        public bool AllowPauseAcquisition
        {
            get { return allowPauseAcquisition; }
            set
            {
                if (allowPauseAcquisition != value)
                {
                    allowPauseAcquisition = value;
                    this.Dirty = true;
                    this.OnPropertyChanged("AllowPauseAcquisition");
                }
            }
        }

        /// <summary>
        /// Show the Camera Expert tool window in LM.
        /// </summary>
        public bool IsCameraExpertOptionsShown
        {
            get { return isCameraExpertOptionsShown; }
            set
            {
                // Loaded through this setter from ApplicationOptions and saved back there.
                if (isCameraExpertOptionsShown != value)
                {
                    isCameraExpertOptionsShown = value;
                    this.Dirty = true;
                    this.OnPropertyChanged("IsCameraExpertOptionsShown");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether stage navigation in the Live view is enabled.
        /// </summary>
        public bool IsStageNavigationInLiveViewEnabled
        {
            get { return isStageNavigationInLiveViewEnabled; }
            set
            {
                // Notifies through OnOptionPropertyChanged, unlike the camera-expert setting
                // above, although both persist to ApplicationOptions.
                if (isStageNavigationInLiveViewEnabled != value)
                {
                    isStageNavigationInLiveViewEnabled = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("IsStageNavigationInLiveViewEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating should the last tray be unloaded after scan is finished.
        /// </summary>
        public bool UnloadLastTrayAfterScanIsFinished
        {
            get { return unloadLastTrayAfterScanIsFinished; }
            set
            {
                // Stored under the Options key "UnloadLastTrayAfterScanIsFinished".
                if (unloadLastTrayAfterScanIsFinished != value)
                {
                    unloadLastTrayAfterScanIsFinished = value;
                    this.Dirty = true;
                    this.OnOptionPropertyChanged("UnloadLastTrayAfterScanIsFinished");
                }
            }
        }

        public bool IsSlideScan
        {
            // Computed on every read from the currently enabled application; it is neither loaded
            // nor saved and raises no notification.
            get { return ApplicationTypeManager.Instance.EnabledApplication is SlideScanApplication; }
        }

        #endregion Properties

        #region Methods

        public override void Uninitialize(bool apply)
        {
            // Returns when the page is cancelled (apply false) or nothing changed; for example,
            // apply true with Dirty false writes nothing.
            if (!(apply && this.Dirty))
                return;

            // Each Options key and option property written here must match the one Initialize
            // reads, or a saved value will not come back.
            Options.Instance.SetValue("CloseLiveAfterSnap", closeLiveAfterSnap);
            // Stored as the enum's integer, matching the int read and cast in Initialize.
            Options.Instance.SetValue("UserDefinedOptionsAfterSnap", (Int32)userDefinedOptionsAfterSnap);
            AcquisitionOptions.IsTilesLiveInitiallyStarted = isTilesLiveInitiallyStarted;
            AcquisitionOptions.IsLiveNavigatorAutoSnap = isLiveNavigatorAutoSnap;
            AcquisitionOptions.IsTilesSnapAnimation = isTilesSnapAnimation;
            AcquisitionOptions.IsPanoramaLiveInitiallyStarted = isPanoramaLiveInitiallyStarted;
            AcquisitionOptions.IsPanoramaSnapAnimation = isPanoramaSnapAnimation;
            AcquisitionOptions.IsChannelSupportDeactivated = isChannelSupportDeactivated;
            AcquisitionOptions.AreAfterAutomatismsDeactivatedWhileLive = areAfterAutomatismsDeactivatedWhileLive;
            AcquisitionOptions.IsLiveAutomaticallyStarted = isLiveAutomaticallyStarted;
            AcquisitionOptions.ShowTilesAdvancedSetupInfoTitle = showTilesAdvancedSetupInfoTitle;
            AcquisitionOptions.ShowPanoramaViewInfoTitle = showPanoramaViewInfoTitle;
            AcquisitionOptions.IsPanoramaSelectionOpacityEnabled = isPanoramaSelectionOpacityEnabled;
            AcquisitionOptions.ShowSampleHolderTemplateShapeLabels = showSampleHolderTemplateShapeLabels;
            AcquisitionOptions.ShowSampleHolderTemplateShapesToolTip = showSampleHolderTemplateShapesToolTip;
            AcquisitionOptions.ShowPhysiologyROIDefinitionInfoTitle = showPhysiologyROIDefinitionInfoTitle;
            // Batch POSITIONS support - BEGIN
            AcquisitionOptions.TilesCSVDelimiterType = PropertyConverter.GetInvariantStringFromEnum(tilesCSVDelimiterType);
            // Both delimiters are saved as invariant strings, not as enum values; Initialize
            // converts them back with PropertyConverter.GetEnumFromString.
            AcquisitionOptions.ScanCSVDelimiterType = PropertyConverter.GetInvariantStringFromEnum(scanCSVDelimiterType);
            // Batch POSITIONS support - END
            AcquisitionOptions.IsFocusSurfaceOutlierRemovingEnabled = isFocusSurfaceOutlierRemovingEnabled;
            AcquisitionOptions.FocusSurfaceOutlierExpansionDegree = focusSurfaceOutlierExpansionDegree;
            AcquisitionOptions.FocusSurfaceOutlierThresholdSigma = focusSurfaceOutlierThresholdSigma;
            AcquisitionOptions.AskUserToUpdatePositionedRegionsInTilesSetup = askUserToUpdatePositionedRegionsInTilesSetup;
            AcquisitionOptions.IsOnlineStitchingEnabledDefault = isOnlineStitchingEnabledDefault;

            // These literal keys must match those in Initialize exactly, or the value is written
            // under one key and read from another.
            Options.Instance.SetValue("AutoZStackFirstFocusScoreMatch", autoZStackFirstFocusScoreMatch);
            Options.Instance.SetValue("AutoZStackLastFocusScoreMatch", autoZStackLastFocusScoreMatch);

            ApplicationOptions.FollowAcquisition = followAcquisition;

            // The camera-expert and stage-navigation flags go to ApplicationOptions, while the
            // tray flag below goes to Options.Instance.
            ApplicationOptions.IsCameraExpertOptionsShown = isCameraExpertOptionsShown;
            ApplicationOptions.IsStageNavigationInLiveViewEnabled = isStageNavigationInLiveViewEnabled;
            Options.Instance.SetValue("UnloadLastTrayAfterScanIsFinished", unloadLastTrayAfterScanIsFinished);
        }

        public override void Initialize(bool isDirectlyOpened)
        {
            // Most values are written straight to fields, bypassing setters, so loading them
            // raises no notification and leaves Dirty alone.
            closeLiveAfterSnap = Options.Instance.GetValue("CloseLiveAfterSnap", true);
            // 0 is passed as the default when the key is absent, and the result is cast to the
            // enum.
            userDefinedOptionsAfterSnap = (UserDefinedOptionsAfterSnapModes)Options.Instance.GetValue("UserDefinedOptionsAfterSnap", 0);
            isTilesLiveInitiallyStarted = AcquisitionOptions.IsTilesLiveInitiallyStarted;
            isLiveNavigatorAutoSnap = AcquisitionOptions.IsLiveNavigatorAutoSnap;
            isTilesSnapAnimation = AcquisitionOptions.IsTilesSnapAnimation;
            isPanoramaLiveInitiallyStarted = AcquisitionOptions.IsPanoramaLiveInitiallyStarted;
            isPanoramaSnapAnimation = AcquisitionOptions.IsPanoramaSnapAnimation;
            // These three go through their properties, so a loaded value that differs from the
            // field raises a notification and sets Dirty.
            this.IsChannelSupportDeactivated = AcquisitionOptions.IsChannelSupportDeactivated;
            this.AreAfterAutomatismsDeactivatedWhileLive = AcquisitionOptions.AreAfterAutomatismsDeactivatedWhileLive;
            this.IsLiveAutomaticallyStarted = AcquisitionOptions.IsLiveAutomaticallyStarted;
            showTilesAdvancedSetupInfoTitle = AcquisitionOptions.ShowTilesAdvancedSetupInfoTitle;
            showPanoramaViewInfoTitle = AcquisitionOptions.ShowPanoramaViewInfoTitle;
            isPanoramaSelectionOpacityEnabled = AcquisitionOptions.IsPanoramaSelectionOpacityEnabled;
            showSampleHolderTemplateShapeLabels = AcquisitionOptions.ShowSampleHolderTemplateShapeLabels;
            showSampleHolderTemplateShapesToolTip = AcquisitionOptions.ShowSampleHolderTemplateShapesToolTip;
            // Batch POSITIONS support - BEGIN
            tilesCSVDelimiterType = PropertyConverter.GetEnumFromString(AcquisitionOptions.TilesCSVDelimiterType, default(CSVDelimiterType));
            // The second argument, default of the enum type, is the enum's zero value and is given
            // to the converter alongside the stored string.
            scanCSVDelimiterType = PropertyConverter.GetEnumFromString(AcquisitionOptions.ScanCSVDelimiterType, default(ScanCSVDelimiterType));
            // Batch POSITIONS support - END
            isFocusSurfaceOutlierRemovingEnabled = AcquisitionOptions.IsFocusSurfaceOutlierRemovingEnabled;
            focusSurfaceOutlierExpansionDegree = AcquisitionOptions.FocusSurfaceOutlierExpansionDegree;
            focusSurfaceOutlierThresholdSigma = AcquisitionOptions.FocusSurfaceOutlierThresholdSigma;
            askUserToUpdatePositionedRegionsInTilesSetup = AcquisitionOptions.AskUserToUpdatePositionedRegionsInTilesSetup;
            isOnlineStitchingEnabledDefault = AcquisitionOptions.IsOnlineStitchingEnabledDefault;
            showPhysiologyROIDefinitionInfoTitle = AcquisitionOptions.ShowPhysiologyROIDefinitionInfoTitle;

            // Passes the field's current value as the default; on a fresh instance that is the
            // initializer 50.
            autoZStackFirstFocusScoreMatch = Options.Instance.GetValue("AutoZStackFirstFocusScoreMatch", autoZStackFirstFocusScoreMatch);
            autoZStackLastFocusScoreMatch = Options.Instance.GetValue("AutoZStackLastFocusScoreMatch", autoZStackLastFocusScoreMatch);
            followAcquisition = ApplicationOptions.FollowAcquisition;
            // Loaded through the properties, with the same notify-and-Dirty effect as the channel
            // settings above.
            this.IsCameraExpertOptionsShown = ApplicationOptions.IsCameraExpertOptionsShown;
            this.IsStageNavigationInLiveViewEnabled = ApplicationOptions.IsStageNavigationInLiveViewEnabled;
            // Reads the property itself as the default, so its true initializer decides when
            // Options has no entry.
            this.UnloadLastTrayAfterScanIsFinished = Options.Instance.GetValue("UnloadLastTrayAfterScanIsFinished", UnloadLastTrayAfterScanIsFinished);
        }

        #endregion Methods
    }
}
