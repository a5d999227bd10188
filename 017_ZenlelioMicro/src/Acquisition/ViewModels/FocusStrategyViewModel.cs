/*
 * Builds the focus choices a settings panel offers for automated acquisition and mirrors one
 * FocusStrategySetup, so that bindings read and write the stored strategy directly. When the
 * experiment, its current block, dimension activation, the owner's initialization or the licences
 * change, UpdateFocusStrategyModes rebuilds the offered strategy list from the active time series,
 * z-stack and regions setups and the available focus devices. It then forces the stored mode back
 * into that list and recomputes which loop intervals, surface settings and main or sub focus
 * actions apply. UpdateSupportPointsModes does the same for surface support points, and
 * UpdateFocusChannels flattens all track channels and keeps the reference channel pointing at one
 * of them. Live stage and focus readings fill the fixed and wait positions.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows.Input;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Setup, HardwareExperiment and OwnerViewModel come from SetupViewModelBase, and the protected
    /// overrides below are the hooks through which owner, experiment and setup changes reach this
    /// class.
    /// </summary>
    public class FocusStrategyViewModel : SetupViewModelBase
    {
        /// <summary>
        /// Shared by every instance and built once during static initialization;
        /// GetWaitPositionModes reads none of the other static fields, so its place ahead of them
        /// in declaration order does no harm.
        /// </summary>
        private static readonly MetadataListItemCollection WaitPositionModeList = GetWaitPositionModes();

        /// <summary>
        /// Metadata list item of strategy none.
        /// </summary>
        private static readonly MetadataListItem StrategyItemNone =
            new MetadataListItem(FocusStrategyMode.None, "None", "FocusStrategyViewModel_FocusStrategyMode.None");

        /// <summary>
        /// Metadata list item of strategy fixed position.
        /// </summary>
        private static readonly MetadataListItem StrategyItemFixedPosition =
            new MetadataListItem(FocusStrategyMode.FixedPosition, "Absolute Fixed Z-Position", "FocusStrategyViewModel_FocusStrategyMode.FixedPosition");

        /// <summary>
        /// Metadata list item of software autofocus.
        /// </summary>
        private static readonly MetadataListItem StrategyItemSoftwareAutofocus =
            new MetadataListItem(FocusStrategyMode.SoftwareAutofocus, "Software Autofocus", "FocusStrategyViewModel_FocusStrategyMode.SoftwareAutofocus");

        /// <summary>
        /// Metadata list item of hardware autofocus.
        /// </summary>
        private static readonly MetadataListItem StrategyItemHardwareAutofocus =
            new MetadataListItem(FocusStrategyMode.HardwareAutofocus, "Hardware Autofocus", "FocusStrategyViewModel_FocusStrategyMode.HardwareAutofocus");

        /// <summary>
        /// Metadata list item of definite focus.
        /// </summary>
        private static readonly MetadataListItem StrategyItemDefiniteFocus =
            new MetadataListItem(FocusStrategyMode.DefiniteFocus, "Definite Focus", "FocusStrategyViewModel_FocusStrategyMode.DefiniteFocus");

        /// <summary>
        /// Metadata list item of strategy software autofocus as reference for definite focus.
        /// </summary>
        private static readonly MetadataListItem StrategyItemSoftwareAutofocusAsReferenceForDefiniteFocus =
            new MetadataListItem(FocusStrategyMode.SoftwareAutofocusAsReferenceForDefiniteFocus, "Software Autofocus as Reference for Definite Focus", "FocusStrategyViewModel_FocusStrategyMode.SoftwareAutofocusAsReferenceForDefiniteFocus");

        /// <summary>
        /// Metadata list item of strategy definite focus as start for software autofocus.
        /// </summary>
        private static readonly MetadataListItem StrategyItemDefiniteFocusAsStartForSoftwareAutofocus =
            new MetadataListItem(FocusStrategyMode.DefiniteFocusAsStartForSoftwareAutofocus, "Definite Focus as Start for Software Autofocus", "FocusStrategyViewModel_FocusStrategyMode.DefiniteFocusAsStartForSoftwareAutofocus");

        /// <summary>
        /// Metadata list item of strategy local focus surface.
        /// </summary>
        private static readonly MetadataListItem StrategyItemLocalFocusSurface =
            new MetadataListItem(FocusStrategyMode.LocalFocusSurface, "Local Focus Surface", "FocusStrategyViewModel_FocusStrategyMode.LocalFocusSurface");

        /// <summary>
        /// Metadata list item of strategy local focus surface as start for software autofocus.
        /// </summary>
        private static readonly MetadataListItem StrategyItemLocalFocusSurfaceAsStartForSoftwareAutofocus =
            new MetadataListItem(FocusStrategyMode.LocalFocusSurfaceAsStartForSoftwareAutofocus, "Local Focus Surface as Start for Software Autofocus", "FocusStrategyViewModel_FocusStrategyMode.LocalFocusSurfaceAsStartForSoftwareAutofocus");

        /// <summary>
        /// Metadata list item of strategy local focus surface updated by software autofocus.
        /// </summary>
        private static readonly MetadataListItem StrategyItemLocalFocusSurfaceUpdatedBySoftwareAutofocus =
            new MetadataListItem(FocusStrategyMode.LocalFocusSurfaceUpdatedBySoftwareAutofocus, "Local Focus Surface Updated by Software Autofocus", "FocusStrategyViewModel_FocusStrategyMode.LocalFocusSurfaceUpdatedBySoftwareAutofocus");

        /// <summary>
        /// Metadata list item of strategy local focus surface as start for hardware autofocus.
        /// </summary>
        private static readonly MetadataListItem StrategyItemLocalFocusSurfaceAsStartForHardwareAutofocus =
            new MetadataListItem(FocusStrategyMode.LocalFocusSurfaceAsStartForHardwareAutofocus, "Local Focus Surface as Start for Hardware Autofocus", "FocusStrategyViewModel_FocusStrategyMode.LocalFocusSurfaceAsStartForHardwareAutofocus");

        /// <summary>
        /// Metadata list item of strategy local focus surface updated by hardware autofocus.
        /// </summary>
        private static readonly MetadataListItem StrategyItemLocalFocusSurfaceUpdatedByHardwareAutofocus =
            new MetadataListItem(FocusStrategyMode.LocalFocusSurfaceUpdatedByHardwareAutofocus, "Local Focus Surface Updated by Hardware Autofocus", "FocusStrategyViewModel_FocusStrategyMode.LocalFocusSurfaceUpdatedByHardwareAutofocus");

        /// <summary>
        /// Metadata list item of strategy local focus surface updated by definite focus.
        /// </summary>
        private static readonly MetadataListItem StrategyItemLocalFocusSurfaceUpdatedByDefiniteFocus =
            new MetadataListItem(FocusStrategyMode.LocalFocusSurfaceUpdatedByDefiniteFocus, "Local Focus Surface Updated by Definite Focus", "FocusStrategyViewModel_FocusStrategyMode.LocalFocusSurfaceUpdatedByDefiniteFocus");

        /// <summary>
        /// Metadata list item of strategy global focus surface.
        /// </summary>
        private static readonly MetadataListItem StrategyItemGlobalFocusSurface =
            new MetadataListItem(FocusStrategyMode.GlobalFocusSurface, "Global Focus Surface", "FocusStrategyViewModel_FocusStrategyMode.GlobalFocusSurface");

        /// <summary>
        /// Metadata list item of strategy global focus surface as start for software autofocus.
        /// </summary>
        private static readonly MetadataListItem StrategyItemGlobalFocusSurfaceAsStartForSoftwareAutofocus =
            new MetadataListItem(FocusStrategyMode.GlobalFocusSurfaceAsStartForSoftwareAutofocus, "Global Focus Surface as Start for Software Autofocus", "FocusStrategyViewModel_FocusStrategyMode.GlobalFocusSurfaceAsStartForSoftwareAutofocus");

        /// <summary>
        /// Metadata list item of strategy global focus surface updated by software autofocus.
        /// </summary>
        private static readonly MetadataListItem StrategyItemGlobalFocusSurfaceUpdatedBySoftwareAutofocus =
            new MetadataListItem(FocusStrategyMode.GlobalFocusSurfaceUpdatedBySoftwareAutofocus, "Global Focus Surface Updated by Software Autofocus", "FocusStrategyViewModel_FocusStrategyMode.GlobalFocusSurfaceUpdatedBySoftwareAutofocus");

        /// <summary>
        /// Metadata list item of strategy global focus surface as start for hardware autofocus.
        /// </summary>
        private static readonly MetadataListItem StrategyItemGlobalFocusSurfaceAsStartForHardwareAutofocus =
            new MetadataListItem(FocusStrategyMode.GlobalFocusSurfaceAsStartForHardwareAutofocus, "Global Focus Surface as Start for Hardware Autofocus", "FocusStrategyViewModel_FocusStrategyMode.GlobalFocusSurfaceAsStartForHardwareAutofocus");

        /// <summary>
        /// Metadata list item of strategy global focus surface updated by hardware autofocus.
        /// </summary>
        private static readonly MetadataListItem StrategyItemGlobalFocusSurfaceUpdatedByHardwareAutofocus =
            new MetadataListItem(FocusStrategyMode.GlobalFocusSurfaceUpdatedByHardwareAutofocus, "Global Focus Surface Updated by Hardware Autofocus", "FocusStrategyViewModel_FocusStrategyMode.GlobalFocusSurfaceUpdatedByHardwareAutofocus");

        /// <summary>
        /// Metadata list item of strategy global focus surface updated by definite focus.
        /// </summary>
        private static readonly MetadataListItem StrategyItemGlobalFocusSurfaceUpdatedByDefiniteFocus =
            new MetadataListItem(FocusStrategyMode.GlobalFocusSurfaceUpdatedByDefiniteFocus, "Global Focus Surface Updated by Definite Focus", "FocusStrategyViewModel_FocusStrategyMode.GlobalFocusSurfaceUpdatedByDefiniteFocus");

        /// <summary>
        /// Metadata list item of support points mode fixed z-position.
        /// </summary>
        private static readonly MetadataListItem SupportPointsModeFixedZPosition =
            new MetadataListItem(FocusSurfaceSupportPointsMode.FixedZPosition, "Fixed Z-Position", "FocusStrategyViewModel_FocusSurfaceSupportPointsMode.FixedZPosition");

        /// <summary>
        /// Metadata list item of support points mode software autofocus.
        /// </summary>
        private static readonly MetadataListItem SupportPointsModeSoftwareAutofocus =
            new MetadataListItem(FocusSurfaceSupportPointsMode.SoftwareAutofocus, "Software Autofocus", "FocusStrategyViewModel_FocusSurfaceSupportPointsMode.SoftwareAutofocus");

        /// <summary>
        /// Metadata list item of support points mode hardware autofocus.
        /// </summary>
        private static readonly MetadataListItem SupportPointsModeHardwareAutofocus =
            new MetadataListItem(FocusSurfaceSupportPointsMode.HardwareAutofocus, "Hardware Autofocus", "FocusStrategyViewModel_FocusSurfaceSupportPointsMode.HardwareAutofocus");

        /// <summary>
        /// Cached results of UpdateFocussingRequiredStates and UpdateFocusStrategyModes, written
        /// only through the private setters so that the view is notified only when a value actually
        /// flips.
        /// </summary>
        private bool isTimeSeriesLoopFocussingRequired;
        private bool isRegionsLoopFocussingRequired;
        private bool isTilesLoopFocussingRequired;
        private bool areFocusSurfaceSettingsRequired;
        private bool isSubIntervalRequired;
        private bool isTilesActivated;

        /// <summary>
        /// Derived from StrategyMode by UpdateMainAndSubFocusAction; the sub action is something
        /// other than None only for the two modes that combine software autofocus with definite
        /// focus.
        /// </summary>
        private FocusActionEntity mainFocusAction;
        private FocusActionEntity subFocusAction;
        /// <summary>
        /// Starts as an empty collection, so StrategyModes is never null even while no
        /// HardwareExperiment has been assigned and UpdateFocusStrategyModes has returned early;
        /// supportPointsModes instead gets its first list from the constructor.
        /// </summary>
        private MetadataListItemCollection strategyModes = new MetadataListItemCollection();
        private MetadataListItemCollection supportPointsModes;
        /// <summary>
        /// Snapshot of the dimensions active at the last UpdateFocusStrategyModes run;
        /// UpdateFocussingRequiredStates reads it, so it must be refreshed before those flags are
        /// recomputed. The default value has every flag false.
        /// </summary>
        private DimensionActivationState activationState = new DimensionActivationState();
        /// <summary>
        /// Created on the first read of RefreshFocusZStackModeCommand and reused afterwards.
        /// </summary>
        private RelayCommand refreshFocusZStackModeCommand;
        private ObservableCollection<TrackChannelContainer> focusTrackChannels = new ObservableCollection<TrackChannelContainer>();

        /// <summary>
        /// Fills all three lists at once: UpdateFocusStrategyModes and UpdateFocusChannels return
        /// early while HardwareExperiment is still null, leaving an empty strategy list, whereas
        /// UpdateSupportPointsModes always builds its list from the owner's state. The licensor
        /// subscription rebuilds the lists whenever the tiles or autofocus licence changes.
        /// </summary>
        public FocusStrategyViewModel(TransactedExperimentViewModel owner)
        {
            // Must come first, because UpdateFocusStrategyModes and UpdateSupportPointsModes both
            // cast OwnerViewModel to TransactedExperimentViewModel and read IsInitialized from it.
            this.OwnerViewModel = owner;

            UpdateFocusStrategyModes();
            UpdateFocusChannels();
            UpdateSupportPointsModes();

            ((BindableBase)ZENLicensor.Instance).PropertyChanged += new PropertyChangedEventHandler(this.Licensor_PropertyChanged);
        }
        #region Properties

        /// <summary>
        /// Looked up on every read, with the English text as fallback, so a changed localization
        /// shows up the next time a binding reads the value.
        /// </summary>
        public static string TimeSeriesLoopCounterName
        {
            get
            {
                return Localizer.Instance.GetString("FocusStrategyViewModel_TimeSeriesLoopCounterName", "Time Point");
            }
        }

        public static string TileRegionsLoopCounterName
        {
            get
            {
                return Localizer.Instance.GetString("FocusStrategyViewModel_TileRegionsLoopCounterName", "Tile Region");
            }
        }

        public static string TilesLoopCounterName
        {
            get
            {
                return Localizer.Instance.GetString("FocusStrategyViewModel_TilesLoopCounterName", "Tile");
            }
        }

        /// <summary>
        /// Returns the same shared collection to every instance, so callers must not modify it.
        /// </summary>
        public static MetadataListItemCollection WaitPositionModes
        {
            get { return WaitPositionModeList; }
        }

        /// <summary>
        /// Casts the base setup; if the base holds another setup type the read throws
        /// InvalidCastException. The pass-through properties below raise no notification of their
        /// own, and the Setup_PropertyChanged override reacts to the setup's own change reports
        /// instead.
        /// </summary>
        public FocusStrategySetup Setup
        {
            get { return (FocusStrategySetup)base.Setup; }
            set { base.Setup = value; }
        }

        /// <summary>
        /// When the setup reports a change of this value, Setup_PropertyChanged recomputes the
        /// required loop flags, the focus actions and the two computed requirement properties.
        /// </summary>
        public FocusStrategyMode StrategyMode
        {
            get { return this.Setup.StrategyMode; }
            set { this.Setup.StrategyMode = value; }
        }

        /// <summary>
        /// Holds a ChannelSetupId; UpdateFocusChannels resets it to the first listed channel when
        /// the stored ID no longer exists, and to 0 when there are no channels at all.
        /// </summary>
        public long ReferenceChannelId{
            get { return this.Setup.ReferenceChannelId; }
            set { this.Setup.ReferenceChannelId = value; }
        }

        public bool IsFocussingOnAllTracks
        {
            get { return this.Setup.IsFocussingOnAllTracks; }
            set { this.Setup.IsFocussingOnAllTracks = value; }
        }

        public bool IsFocussingBeforeAcquisition
        {
            get { return this.Setup.IsFocussingBeforeAcquisition; }
            set { this.Setup.IsFocussingBeforeAcquisition = value; }
        }

        public double FixedZPosition
        {
            get { return this.Setup.FixedZPosition; }
            set { this.Setup.FixedZPosition = value; }
        }

        public bool UseZPositionFromTilesSetup
        {
            get { return this.Setup.UseZPositionFromTilesSetup; }
            set { this.Setup.UseZPositionFromTilesSetup = value; }
        }

        /// <summary>
        /// Read-only here: the interval objects belong to the setup and are edited in place through
        /// their own members.
        /// </summary>
        public FocusIntervalInfo TimeSeriesIntervalInfo {
            get { return this.Setup.TimeSeriesIntervalInfo; }
        }

        public FocusIntervalInfo RegionsIntervalInfo
        {
            get { return Setup.RegionsIntervalInfo; }
        }

        public FocusIntervalInfo TilesIntervalInfo
        {
            get { return Setup.TilesIntervalInfo; }
        }

        /// <summary>
        /// Options object belonging to the setup, used when a hardware autofocus strategy is
        /// selected; the support-points variant below is a separate instance for the surface
        /// support points.
        /// </summary>
        public HardwareAutofocusStrategyOptions HardwareAutofocusOptions
        {
            get { return Setup.HardwareAutofocusOptions; }
        }

        public FocusSurfaceSupportPointsMode SupportPointsMode
        {
            get { return Setup.SupportPointsMode; }
            set { Setup.SupportPointsMode = value; }
        }

        public HardwareAutofocusStrategyOptions HardwareAutofocusSupportPointsModeOptions
        {
            get { return Setup.HardwareAutofocusSupportPointsModeOptions; }
        }

        /// <summary>
        /// Bound controls re-read this value when RefreshFocusZStackModeCommand raises its
        /// notification.
        /// </summary>
        public FocusZStackMode FocusZStackMode
        {
            get { return Setup.FocusZStackMode; }
            set { Setup.FocusZStackMode = value; }
        }

        public FocusWaitPositionMode WaitPositionMode
        {
            get { return Setup.WaitPositionMode; }
            set { Setup.WaitPositionMode = value; }
        }

        public double WaitPositionX
        {
            get { return Setup.WaitPositionX; }
            set { Setup.WaitPositionX = value; }
        }

        public double WaitPositionY
        {
            get { return Setup.WaitPositionY; }
            set { Setup.WaitPositionY = value; }
        }

        public double WaitPositionZ
        {
            get { return Setup.WaitPositionZ; }
            set { Setup.WaitPositionZ = value; }
        }

        public bool IsUpdatePositionedRegionsToClientEnabled
        {
            get { return Setup.IsUpdatePositionedRegionsToClientEnabled; }
            set { Setup.IsUpdatePositionedRegionsToClientEnabled = value; }
        }

        /// <summary>
        /// Compares references, so assigning a freshly built collection always notifies, even if
        /// its content is unchanged. IsSetAsReferenceChannelVisible is raised as well, because it
        /// depends on the channel count.
        /// </summary>
        public ObservableCollection<TrackChannelContainer> FocusTrackChannels
        {
            get { return this.focusTrackChannels; }
            private set
            {
                if (focusTrackChannels != value)
                {
                    focusTrackChannels = value;
                    OnPropertyChanged("FocusTrackChannels");
                    OnPropertyChanged("IsSetAsReferenceChannelVisible");
                }
            }
        }

        /// <summary>
        /// UpdateFocusStrategyModes always assigns a new collection, so this setter always notifies
        /// and the view rebinds the whole list rather than tracking individual items.
        /// </summary>
        public MetadataListItemCollection StrategyModes
        {
            get { return strategyModes; }
            private set
            {
                if (strategyModes != value)
                {
                    strategyModes = value;
                    this.OnPropertyChanged("StrategyModes");
                }
            }
        }

        public MetadataListItemCollection SupportPointsModes
        {
            get { return this.supportPointsModes; }
            private set
            {
                if (this.supportPointsModes != value)
                {
                    this.supportPointsModes = value;
                    this.OnPropertyChanged("SupportPointsModes");
                }
            }
        }

        /// <summary>
        /// The bool setters from here on raise PropertyChanged only when the value really changes,
        /// so recomputing identical flags causes no redundant UI updates.
        /// </summary>
        public bool IsTimeSeriesLoopFocussingRequired
        {
            get { return this.isTimeSeriesLoopFocussingRequired; }
            private set
            {
                if (this.isTimeSeriesLoopFocussingRequired != value)
                {
                    this.isTimeSeriesLoopFocussingRequired = value;
                    this.OnPropertyChanged("IsTimeSeriesLoopFocussingRequired");
                }
            }
        }

        public bool IsRegionsLoopFocussingRequired
        {
            get { return this.isRegionsLoopFocussingRequired; }
            private set
            {
                if (this.isRegionsLoopFocussingRequired != value)
                {
                    this.isRegionsLoopFocussingRequired = value;
                    this.OnPropertyChanged("IsRegionsLoopFocussingRequired");
                }
            }
        }

        public bool IsTilesLoopFocussingRequired
        {
            get { return this.isTilesLoopFocussingRequired; }
            private set
            {
                if (this.isTilesLoopFocussingRequired != value)
                {
                    this.isTilesLoopFocussingRequired = value;
                    this.OnPropertyChanged("IsTilesLoopFocussingRequired");
                }
            }
        }

        /// <summary>
        /// Mirrors activationState.IsTilesActivated, which UpdateFocusStrategyModes takes from the
        /// activation of the regions setup.
        /// </summary>
        public bool IsTilesActivated
        {
            get { return this.isTilesActivated; }
            private set
            {
                if (this.isTilesActivated != value)
                {
                    this.isTilesActivated = value;
                    this.OnPropertyChanged("IsTilesActivated");
                }
            }
        }

        /// <summary>
        /// False only for software autofocus across all tracks; e.g. SoftwareAutofocus with
        /// IsFocussingOnAllTracks true gives false, the same mode on one track gives true, and
        /// every other mode, None included, gives true.
        /// </summary>
        public bool IsReferenceChannelRequired
        {
            get
            {
                return StrategyMode != FocusStrategyMode.SoftwareAutofocus || !IsFocussingOnAllTracks;
            }
        }

        /// <summary>
        /// Computed on every read rather than stored; Setup_PropertyChanged raises its notification
        /// whenever StrategyMode or IsFocussingOnAllTracks changes.
        /// </summary>
        public bool IsFocussingBeforeAcquisitionRequired
        {
            get
            {
                switch (StrategyMode)
                {
                    // Plain software autofocus needs this only when it focuses on a single track,
                    // matching the rule in IsReferenceChannelRequired.
                    case FocusStrategyMode.SoftwareAutofocus:
                        return !IsFocussingOnAllTracks;
                    case FocusStrategyMode.SoftwareAutofocusAsReferenceForDefiniteFocus:
                    case FocusStrategyMode.DefiniteFocusAsStartForSoftwareAutofocus:
                    case FocusStrategyMode.LocalFocusSurfaceAsStartForSoftwareAutofocus:
                    case FocusStrategyMode.GlobalFocusSurfaceAsStartForSoftwareAutofocus:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// True only while tiles are active and the strategy has a focus surface mode, as worked
        /// out in UpdateFocussingRequiredStates.
        /// </summary>
        public bool AreFocusSurfaceSettingsRequired
        {
            get { return this.areFocusSurfaceSettingsRequired; }
            private set
            {
                if (this.areFocusSurfaceSettingsRequired != value)
                {
                    this.areFocusSurfaceSettingsRequired = value;
                    this.OnPropertyChanged("AreFocusSurfaceSettingsRequired");
                }
            }
        }

        /// <summary>
        /// True only for the two combined definite-focus and software-autofocus modes, whatever
        /// dimensions are active.
        /// </summary>
        public bool IsSubIntervalRequired
        {
            get { return this.isSubIntervalRequired; }
            private set
            {
                if (this.isSubIntervalRequired != value)
                {
                    this.isSubIntervalRequired = value;
                    this.OnPropertyChanged("IsSubIntervalRequired");
                }
            }
        }

        public FocusActionEntity MainFocusAction
        {
            get { return this.mainFocusAction; }
            private set
            {
                if (this.mainFocusAction != value)
                {
                    this.mainFocusAction = value;
                    this.OnPropertyChanged("MainFocusAction");
                }
            }
        }

        public FocusActionEntity SubFocusAction
        {
            get { return this.subFocusAction; }
            private set
            {
                if (this.subFocusAction != value)
                {
                    this.subFocusAction = value;
                    this.OnPropertyChanged("SubFocusAction");
                }
            }
        }

        /// <summary>
        /// The command ignores its parameter and only raises FocusZStackMode again, so bound
        /// controls read the current value back from the setup.
        /// </summary>
        public ICommand RefreshFocusZStackModeCommand
        {
            get
            {
                if (refreshFocusZStackModeCommand == null)
                    refreshFocusZStackModeCommand = new RelayCommand(
                        param =>
                        {
                            OnPropertyChanged("FocusZStackMode");
                        });
                
                return refreshFocusZStackModeCommand;
            }
        }

        /// <summary>
        /// With exactly one channel, UpdateFocusChannels has already made it the reference, so the
        /// selection control is offered only when there are at least two.
        /// </summary>
        public bool IsSetAsReferenceChannelVisible
        {
            get { return FocusTrackChannels != null && FocusTrackChannels.Count > 1; }
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Does nothing when no microscope exists, it is not initialized or no Focus device sits at
        /// the "MTBFocus" location; otherwise it copies one reading of the focus position into the
        /// setup.
        /// </summary>
        public void SetCurrentZAsFixedPosition()
        {
            if (Microscope.Instance != null && DeviceManager.Instance.IsMicroscopeInitialized)
            {
                Focus focus = Microscope.Instance.GetDeviceByLocation("MTBFocus") as Focus;
                if (focus != null)
                {
                    FixedZPosition = focus.ActualPosition;
                }
            }
        }

        /// <summary>
        /// Stage and focus are handled separately: a missing stage leaves X and Y untouched while Z
        /// is still taken from the focus drive, and a missing focus device leaves Z untouched.
        /// </summary>
        public void SetCurrentPositionAsWaitPosition()
        {
            if (Microscope.Instance != null && DeviceManager.Instance.IsMicroscopeInitialized)
            {
                Stage stage = Microscope.Instance.GetDeviceByLocation("MTBStage") as Stage;
                if (stage != null)
                {
                    WaitPositionX = stage.ActualPositionX;
                    WaitPositionY = stage.ActualPositionY;
                }

                Focus focus = Microscope.Instance.GetDeviceByLocation("MTBFocus") as Focus;
                if (focus != null)
                {
                    WaitPositionZ = focus.ActualPosition;
                }
            }
        }

        /// <summary>
        /// Updates the focus track channels.
        /// </summary>
        public void UpdateFocusChannels()
        {
            // Each early return leaves FocusTrackChannels and ReferenceChannelId exactly as they
            // were.
            if (HardwareExperiment == null)
            {
                return;
            }

            AcquisitionBlock acquisitionBlock = HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (acquisitionBlock == null)
            {
                return;
            }

            MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
            if (multiTrackSetup == null)
            {
                return;
            }

            bool isReferenceChannelValid = false;

            // Captured before the list is rebuilt, so the loop can check whether the stored
            // reference still matches one of the current channels.
            long oldReferenceChannelId = this.ReferenceChannelId;

            ObservableCollection<TrackChannelContainer> channelContainers = new ObservableCollection<TrackChannelContainer>();
            // Channels of all tracks go into one flat list, ordered track by track and then
            // channel by channel, so index 0 is the first channel of the first track.
            foreach (TrackSetup trackSetup in multiTrackSetup.Tracks)
            {
                foreach (ChannelSetup channelSetup in trackSetup.Channels)
                {
                    channelContainers.Add(new TrackChannelContainer(trackSetup, channelSetup));

                    if (channelSetup.ChannelSetupId == oldReferenceChannelId)
                    {
                        isReferenceChannelValid = true;
                    }
                }
            }
            // Assigned before the reference fix-up, which reads the new list through this
            // property.
            this.FocusTrackChannels = channelContainers;

            //If the old reference channel is not valid.
            if (!isReferenceChannelValid)
            {
                //If the count is greater than zero, then the first channel is the new reference channel.
                if (this.FocusTrackChannels.Count > 0)
                {
                    // Example: stored ID 7 no longer exists and the channels have IDs 3 and 5, so
                    // the reference becomes 3.
                    this.ReferenceChannelId = this.FocusTrackChannels[0].Channel.ChannelSetupId;
                }
                else
                {
                    // With no channels left, 0 marks that there is no reference channel.
                    this.ReferenceChannelId = 0;
                }
            }
        }

        /// <summary>
        /// Sets as focus reference channel.
        /// </summary>
        /// <param name="trackChannel">The track channel.</param>
        public void SetAsFocusReferenceChannel(TrackChannelContainer trackChannel)
        {
            // Ignores a null container or a container without a channel; the channel's track, when
            // present, has its FocusOffset set to 0.0, and when Track is null only the ID changes.
            if (trackChannel != null && trackChannel.Channel != null)
            {
                this.ReferenceChannelId = trackChannel.Channel.ChannelSetupId;

                if (trackChannel.Track != null)
                {
                    trackChannel.Track.FocusOffset = 0.0;
                }
            }
        }

        #endregion
        #region event handler

        /// <summary>
        /// On ActiveExperiment the experiment is taken from the static ActiveExperiment, with a
        /// cast that throws for any other type, and the strategy list is rebuilt; on IsInitialized
        /// both lists are rebuilt, because both depend on whether the owner is initialized.
        /// </summary>
        protected override void OwnerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ActiveExperiment":
                    this.HardwareExperiment = (HardwareExperiment)TransactedExperimentViewModel.ActiveExperiment;
                    UpdateFocusStrategyModes();
                    break;
                case "IsInitialized":
                    UpdateFocusStrategyModes();
                    UpdateSupportPointsModes();
                    break;
            }
        }

        /// <summary>
        /// Adopts the strategy stored in the current acquisition block's FocusSetup helper, then
        /// rebuilds modes and channels. The setup has to be swapped first, because
        /// AdaptCurrentStrategyMode writes into it. With no acquisition block or no FocusSetup, the
        /// previous Setup stays in place.
        /// </summary>
        protected override void OnHardwareExperimentChanged()
        {
            if (HardwareExperiment != null)
            {
                AcquisitionBlock acquisitionBlock = HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (acquisitionBlock != null)
                {
                    // A null helper passes the cast and is skipped below; any object that is not a
                    // FocusSetup makes the cast throw.
                    FocusSetup focusSetup = (FocusSetup)acquisitionBlock.GetHelperSetup(typeof(FocusSetup));
                    if (focusSetup != null)
                    {
                        Setup = focusSetup.FocusStrategy;
                    }
                }

                UpdateFocusStrategyModes();
                UpdateFocusChannels();
            }
        }

        /// <summary>
        /// A new block or strategy gets the same refresh as a replaced experiment. IsActivated only
        /// rebuilds the strategy list, which re-reads dimension activation, and the channel list is
        /// not rebuilt for it.
        /// </summary>
        protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentExperimentBlock":
                case "FocusStrategy":
                    AcquisitionBlock acquisitionBlock = HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                    if (acquisitionBlock != null)
                    {
                        FocusSetup focusSetup = (FocusSetup)acquisitionBlock.GetHelperSetup(typeof(FocusSetup));
                        if (focusSetup != null)
                        {
                            Setup = focusSetup.FocusStrategy;
                        }
                    }
                    UpdateFocusStrategyModes();
                    UpdateFocusChannels();

                    break;
                case "IsActivated":
                    UpdateFocusStrategyModes();
                    break;
            }
        }

        /// <summary>
        /// The base handling runs first. A new strategy mode also needs the loop flags and focus
        /// actions recomputed, while the all-tracks flag affects only the two computed requirement
        /// properties.
        /// </summary>
        protected override void Setup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Setup_PropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "StrategyMode":
                    UpdateFocussingRequiredStates();
                    OnPropertyChanged("IsReferenceChannelRequired");
                    OnPropertyChanged("IsFocussingBeforeAcquisitionRequired");
                    break;
                case "IsFocussingOnAllTracks":
                    OnPropertyChanged("IsReferenceChannelRequired");
                    OnPropertyChanged("IsFocussingBeforeAcquisitionRequired");
                    break;
            }
        }

        /// <summary>
        /// Two entries, whose order is the order the panel lists them in.
        /// </summary>
        private static MetadataListItemCollection GetWaitPositionModes()
        {
            MetadataListItemCollection result = new MetadataListItemCollection();

            result.Add(new MetadataListItem(FocusWaitPositionMode.CenterOfFirstRegion, "Center of First Tile Region/Position",
                       "FocusStrategyViewModel_FocusWaitPositionMode.CenterOfFirstRegion"));

            result.Add(new MetadataListItem(FocusWaitPositionMode.SpecifiedWaitPosition, "Specified X/Y/Z Position",
                       "FocusStrategyViewModel_FocusWaitPositionMode.SpecifiedWaitPosition"));

            return result;
        }

        #endregion

        #region Private help method

        /// <summary>
        /// Rebuilds the offered strategies from scratch on every call and then runs
        /// AdaptCurrentStrategyMode and UpdateFocussingRequiredStates in that order. Without an
        /// experiment or with a current block that is not an AcquisitionBlock it returns early,
        /// leaving the list, the activation snapshot and the flags unchanged.
        /// </summary>
        private void UpdateFocusStrategyModes()
        {
            if (HardwareExperiment == null)
            {
                return;
            }

            AcquisitionBlock acquisitionBlock = HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (acquisitionBlock == null)
            {
                return;
            }

            TimeSeriesSetup timeSeriesSetup = acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;
            ZStackSetup zStackSetup = acquisitionBlock.GetDimensionSetup(typeof(ZStackSetup)) as ZStackSetup;
            RegionsSetup regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;

            // A missing dimension setup counts as inactive, and the tiles flag is taken from the
            // activation of the regions setup; the z-stack flag is recorded as well.
            activationState = new DimensionActivationState(
                                    timeSeriesSetup != null && timeSeriesSetup.IsActivated,
                                    zStackSetup != null && zStackSetup.IsActivated,
                                    regionsSetup != null && regionsSetup.IsActivated);

            IsTilesActivated = activationState.IsTilesActivated;

            #region items

            // The owner's initialization state and its device-availability flags decide which
            // modes are added below.
            TransactedExperimentViewModel transactedExperimentViewModel = OwnerViewModel as TransactedExperimentViewModel;

            // create strategy mode items collection.
            MetadataListItemCollection items = new MetadataListItemCollection();
            // None is always the first entry, so AdaptCurrentStrategyMode falls back to None
            // whenever the stored mode is not offered.
            items.Add(StrategyItemNone);

            // Before the owner is initialized every mode is offered, whatever the hardware,
            // licences or dimensions, so a stored mode is never replaced in that state.
            if (!transactedExperimentViewModel.IsInitialized)
            {
                items.Add(StrategyItemFixedPosition);
                items.Add(StrategyItemSoftwareAutofocus);
                items.Add(StrategyItemHardwareAutofocus);
                items.Add(StrategyItemDefiniteFocus);
                items.Add(StrategyItemSoftwareAutofocusAsReferenceForDefiniteFocus);
                items.Add(StrategyItemDefiniteFocusAsStartForSoftwareAutofocus);

                items.Add(StrategyItemLocalFocusSurface);
                items.Add(StrategyItemLocalFocusSurfaceAsStartForSoftwareAutofocus);
                items.Add(StrategyItemLocalFocusSurfaceUpdatedBySoftwareAutofocus);
                items.Add(StrategyItemLocalFocusSurfaceAsStartForHardwareAutofocus);
                items.Add(StrategyItemLocalFocusSurfaceUpdatedByHardwareAutofocus);
                items.Add(StrategyItemLocalFocusSurfaceUpdatedByDefiniteFocus);
                items.Add(StrategyItemGlobalFocusSurface);
                items.Add(StrategyItemGlobalFocusSurfaceAsStartForSoftwareAutofocus);
                items.Add(StrategyItemGlobalFocusSurfaceUpdatedBySoftwareAutofocus);
                items.Add(StrategyItemGlobalFocusSurfaceAsStartForHardwareAutofocus);
                items.Add(StrategyItemGlobalFocusSurfaceUpdatedByHardwareAutofocus);
                items.Add(StrategyItemGlobalFocusSurfaceUpdatedByDefiniteFocus);
            }
            else if (transactedExperimentViewModel.IsFocusAvailable)
            {
                // Reached only when the owner is initialized and focus is available; an
                // initialized owner without focus is offered only None, and the stored mode falls
                // back to it. Software autofocus needs both the device and the autofocus licence.
                bool isSoftwareAutofocusAvailable = transactedExperimentViewModel.IsSoftwareAutofocusAvailable
                                                    && ZENLicensor.Instance.IsEnabledAutofocus;
                bool isHardwareAutofocusAvailable = transactedExperimentViewModel.IsHardwareAutofocusAvailable;
                bool isDefiniteFocusAvailable = transactedExperimentViewModel.IsDefiniteFocusAvailable;
                // This is the tiles licence from the licensor, distinct from the owner's
                // IsTilesAvailable, which is checked together with regions activation below.
                bool isTilesAvailable = ZENLicensor.Instance.IsEnabledTiles;


                // Fixed position needs no autofocus device or licence, so every initialized owner
                // with focus offers it.
                items.Add(StrategyItemFixedPosition);
                
                if (isSoftwareAutofocusAvailable)
                {
                    items.Add(StrategyItemSoftwareAutofocus);
                }

                if (isHardwareAutofocusAvailable)
                {
                    items.Add(StrategyItemHardwareAutofocus);
                }

                if (isDefiniteFocusAvailable)
                {
                    items.Add(StrategyItemDefiniteFocus);
                }
                
                // Example: with software autofocus and its licence, definite focus, the tiles
                // licence, active regions and time series but no hardware autofocus, the list
                // becomes None, Fixed, Software, Definite, the two combined modes, Local, Local
                // start Software, Local updated Software, Local updated Definite, Global, Global
                // start Software, Global updated Software and Global updated Definite, fourteen
                // entries.
                if (activationState.IsTilesActivated && transactedExperimentViewModel.IsTilesAvailable)
                {
                    // The two combined modes need both software autofocus and definite focus
                    // available.
                    if (isSoftwareAutofocusAvailable)
                    {
                        if (isDefiniteFocusAvailable)
                        {
                            items.Add(StrategyItemSoftwareAutofocusAsReferenceForDefiniteFocus);
                            items.Add(StrategyItemDefiniteFocusAsStartForSoftwareAutofocus);
                        }
                    }
                    // All local and global surface modes need the tiles licence in addition to
                    // active regions and the owner's IsTilesAvailable.
                    if (isTilesAvailable)
                    {
                        items.Add(StrategyItemLocalFocusSurface);

                        if (isSoftwareAutofocusAvailable)
                        {
                            items.Add(StrategyItemLocalFocusSurfaceAsStartForSoftwareAutofocus);
                        }

                        // Each "updated by" variant needs its focus device and an active time
                        // series; the flag is kept because the matching global variant uses the
                        // same condition.
                        bool isLocalFocusSurfaceUpdatedBySoftwareAutofocus = isSoftwareAutofocusAvailable &&
                                                                             this.activationState.IsTimeSeriesActivated;
                        if (isLocalFocusSurfaceUpdatedBySoftwareAutofocus)
                        {
                            items.Add(StrategyItemLocalFocusSurfaceUpdatedBySoftwareAutofocus);
                        }

                        if (isHardwareAutofocusAvailable)
                        {
                            items.Add(StrategyItemLocalFocusSurfaceAsStartForHardwareAutofocus);
                        }

                        bool isLocalFocusSurfaceUpdatedByHardwareAutofocus = isHardwareAutofocusAvailable &&
                                                                             this.activationState.IsTimeSeriesActivated;
                        if (isLocalFocusSurfaceUpdatedByHardwareAutofocus)
                        {
                            items.Add(StrategyItemLocalFocusSurfaceUpdatedByHardwareAutofocus);
                        }

                        bool isLocalFocusSurfaceUpdatedByDefiniteFocus = isDefiniteFocusAvailable &&
                                                                         this.activationState.IsTimeSeriesActivated;
                        if (isLocalFocusSurfaceUpdatedByDefiniteFocus)
                        {
                            items.Add(StrategyItemLocalFocusSurfaceUpdatedByDefiniteFocus);
                        }
                        

                        // The global variants reuse the local conditions, so each one is offered
                        // exactly when its local counterpart is.
                        items.Add(StrategyItemGlobalFocusSurface);

                        if (isSoftwareAutofocusAvailable)
                        {
                            items.Add(StrategyItemGlobalFocusSurfaceAsStartForSoftwareAutofocus);
                        }

                        if (isLocalFocusSurfaceUpdatedBySoftwareAutofocus)
                        {
                            items.Add(StrategyItemGlobalFocusSurfaceUpdatedBySoftwareAutofocus);
                        }

                        if (isHardwareAutofocusAvailable)
                        {
                            items.Add(StrategyItemGlobalFocusSurfaceAsStartForHardwareAutofocus);
                        }

                        if (isLocalFocusSurfaceUpdatedByHardwareAutofocus)
                        {
                            items.Add(StrategyItemGlobalFocusSurfaceUpdatedByHardwareAutofocus);
                        }

                        if (isLocalFocusSurfaceUpdatedByDefiniteFocus)
                        {
                            items.Add(StrategyItemGlobalFocusSurfaceUpdatedByDefiniteFocus);
                        }
                    }
                }
                else if (activationState.IsTimeSeriesActivated)
                {
                    // Without tiles, the combined modes are offered only when a time series is
                    // active, and no surface mode is offered at all.
                    if (isSoftwareAutofocusAvailable)
                    {
                        if (isDefiniteFocusAvailable)
                        {
                            items.Add(StrategyItemSoftwareAutofocusAsReferenceForDefiniteFocus);
                            items.Add(StrategyItemDefiniteFocusAsStartForSoftwareAutofocus);
                        }
                    }
                }
            }

            // The list is assigned before adaptation so that AdaptCurrentStrategyMode checks
            // against the new entries, and adaptation runs before UpdateFocussingRequiredStates so
            // the flags reflect the final mode.
            StrategyModes = items;
            AdaptCurrentStrategyMode();

            #endregion

            UpdateFocussingRequiredStates();
        }

        /// <summary>
        /// Keeps the stored mode when the list contains it, otherwise writes the first entry into
        /// the setup. Example: stored HardwareAutofocus after the hardware autofocus disappears
        /// becomes None, because None always comes first. The unboxing cast relies on every item
        /// holding a FocusStrategyMode.
        /// </summary>
        private void AdaptCurrentStrategyMode()
        {
            FocusStrategyMode currentMode = StrategyMode;

            foreach (MetadataListItem metadataListItem in StrategyModes)
            {
                if ((FocusStrategyMode)metadataListItem.Value == currentMode)
                {
                    //No adaptation neccessary, because current value is valid.
                    return;
                }
            }

            //Valid value not found. Use first value.
            if (this.StrategyModes.Count > 0)
            {
                StrategyMode = (FocusStrategyMode)this.StrategyModes[0].Value;
            }
            else
            {
                StrategyMode = FocusStrategyMode.None;
            }
        }

        /// <summary>
        /// Fixed Z-position is always offered and always first, so it is the fallback. Unlike the
        /// strategy list, this one does not depend on IsFocusAvailable, on the experiment or on
        /// dimension activation, only on initialization, the autofocus devices and the autofocus
        /// licence.
        /// </summary>
        private void UpdateSupportPointsModes()
        {
            // create support points modes items collection
            MetadataListItemCollection items = new MetadataListItemCollection();
            items.Add(SupportPointsModeFixedZPosition);

            TransactedExperimentViewModel transactedExperimentViewModel = this.OwnerViewModel as TransactedExperimentViewModel;
            if (!transactedExperimentViewModel.IsInitialized)
            {
                items.Add(SupportPointsModeSoftwareAutofocus);
                items.Add(SupportPointsModeHardwareAutofocus);
            }
            else
            {
                // Software autofocus again needs both the device and the licence, matching the
                // rule for the strategy list.
                bool isSoftwareAutofocusAvailable = transactedExperimentViewModel.IsSoftwareAutofocusAvailable
                                                    && ZENLicensor.Instance.IsEnabledAutofocus;
                bool isHardwareAutofocusAvailable = transactedExperimentViewModel.IsHardwareAutofocusAvailable;

                if (isSoftwareAutofocusAvailable)
                {
                    items.Add(SupportPointsModeSoftwareAutofocus);
                }

                if (isHardwareAutofocusAvailable)
                {
                    items.Add(SupportPointsModeHardwareAutofocus);
                }
            }

            // The list is assigned before AdaptCurrentSupportPointsMode, which checks the stored
            // mode against it.
            this.SupportPointsModes = items;
            this.AdaptCurrentSupportPointsMode();
        }

        /// <summary>
        /// Same rule as AdaptCurrentStrategyMode: the stored mode is kept if it is offered; e.g. a
        /// stored SoftwareAutofocus after the licence is withdrawn becomes FixedZPosition, the
        /// first entry.
        /// </summary>
        private void AdaptCurrentSupportPointsMode()
        {
            FocusSurfaceSupportPointsMode currentMode = this.SupportPointsMode;

            foreach (MetadataListItem metadataListItem in this.SupportPointsModes)
            {
                if ((FocusSurfaceSupportPointsMode)metadataListItem.Value == currentMode)
                {
                    //No adaptation neccessary, because current value is valid.
                    return;
                }
            }

            //Valid value not found. Use first value.
            if (this.SupportPointsModes.Count > 0)
            {
                this.SupportPointsMode = (FocusSurfaceSupportPointsMode)(this.SupportPointsModes[0].Value);
            }
            else
            {
                this.SupportPointsMode = FocusSurfaceSupportPointsMode.FixedZPosition;
            }
        }

        /// <summary>
        /// Recomputes every flag from scratch, using the last activation snapshot and FocusHelper's
        /// classification of StrategyMode. With neither tiles nor time series active, all flags end
        /// up false; the sub-interval flag and the focus actions depend on the mode alone.
        /// </summary>
        private void UpdateFocussingRequiredStates()
        {
            bool isTimeSeriesLoopFocussingRequired = false;
            bool isRegionsLoopFocussingRequired = false;
            bool isTilesLoopFocussingRequired = false;
            bool areFocusSurfaceSettingsRequired = false;

            bool isFocusActionStrategy = FocusHelper.IsFocusActionStrategy(this.StrategyMode);
            bool doesSurfaceHaveToBeUpdated = FocusHelper.GetFocusSurfaceUpdateAction(this.StrategyMode)
                                              != FocusSurfaceUpdateAction.None;
            bool isFocusSurfaceStrategy = FocusHelper.GetFocusSurfaceMode(this.StrategyMode)
                                          != FocusSurfaceMode.NoSurface;

            if (activationState.IsTilesActivated)
            {
                // Regions and tiles intervals apply only to a focus action strategy that does not
                // update a surface; a surface update strategy gets no per-region or per-tile
                // interval.
                if (isFocusActionStrategy && !doesSurfaceHaveToBeUpdated)
                {
                    isRegionsLoopFocussingRequired = true;
                    isTilesLoopFocussingRequired = true;
                }

                if (isFocusSurfaceStrategy)
                {
                    areFocusSurfaceSettingsRequired = true;
                }
            }

            // The time series interval applies to any focus action strategy while a time series is
            // active, whether or not tiles are active.
            if (activationState.IsTimeSeriesActivated)
            {
                if (isFocusActionStrategy)
                {
                    isTimeSeriesLoopFocussingRequired = true;
                }
            }

            // All four values are computed into locals first and only then published, so each
            // notification fires once, with the final value.
            this.IsTimeSeriesLoopFocussingRequired = isTimeSeriesLoopFocussingRequired;
            this.IsRegionsLoopFocussingRequired = isRegionsLoopFocussingRequired;
            this.IsTilesLoopFocussingRequired = isTilesLoopFocussingRequired;
            this.AreFocusSurfaceSettingsRequired = areFocusSurfaceSettingsRequired;
            this.IsSubIntervalRequired = this.IsSubIntervalStrategy();

            // Runs last, so the main and sub focus actions always match the StrategyMode the flags
            // were computed for.
            this.UpdateMainAndSubFocusAction();
        }

        private bool IsSubIntervalStrategy()
        {
            return StrategyMode == FocusStrategyMode.DefiniteFocusAsStartForSoftwareAutofocus ||
                   StrategyMode == FocusStrategyMode.SoftwareAutofocusAsReferenceForDefiniteFocus;
        }

        /// <summary>
        /// Example: DefiniteFocusAsStartForSoftwareAutofocus gives main DefiniteFocus and sub
        /// SoftwareFocus. None, FixedPosition and the plain LocalFocusSurface and
        /// GlobalFocusSurface modes match no case and leave both actions None.
        /// </summary>
        private void UpdateMainAndSubFocusAction()
        {
            FocusActionEntity mainFocusAction = FocusActionEntity.None;
            FocusActionEntity subFocusAction = FocusActionEntity.None;

            switch (this.StrategyMode)
            {
                case FocusStrategyMode.SoftwareAutofocus:
                case FocusStrategyMode.LocalFocusSurfaceAsStartForSoftwareAutofocus:
                case FocusStrategyMode.LocalFocusSurfaceUpdatedBySoftwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceAsStartForSoftwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceUpdatedBySoftwareAutofocus:
                    mainFocusAction = FocusActionEntity.SoftwareAutofocus;
                    break;
                case FocusStrategyMode.HardwareAutofocus:
                case FocusStrategyMode.LocalFocusSurfaceAsStartForHardwareAutofocus:
                case FocusStrategyMode.LocalFocusSurfaceUpdatedByHardwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceAsStartForHardwareAutofocus:
                case FocusStrategyMode.GlobalFocusSurfaceUpdatedByHardwareAutofocus:
                    mainFocusAction = FocusActionEntity.HardwareAutofocus;
                    break;
                case FocusStrategyMode.DefiniteFocus:
                case FocusStrategyMode.LocalFocusSurfaceUpdatedByDefiniteFocus:
                case FocusStrategyMode.GlobalFocusSurfaceUpdatedByDefiniteFocus:
                    mainFocusAction = FocusActionEntity.DefiniteFocus;
                    break;
                case FocusStrategyMode.SoftwareAutofocusAsReferenceForDefiniteFocus:
                    mainFocusAction = FocusActionEntity.SoftwareAutofocus;
                    subFocusAction = FocusActionEntity.DefiniteFocus;
                    break;
                case FocusStrategyMode.DefiniteFocusAsStartForSoftwareAutofocus:
                    mainFocusAction = FocusActionEntity.DefiniteFocus;
                    subFocusAction = FocusActionEntity.SoftwareAutofocus;
                    break;
            }

            this.MainFocusAction = mainFocusAction;
            this.SubFocusAction = subFocusAction;
        }
        #endregion


        #region Private help classes


        /// <summary>
        /// A value type that UpdateFocusStrategyModes replaces as a whole on each run, so a
        /// snapshot never changes in place while it is being read.
        /// </summary>
        private struct DimensionActivationState
        {
            private bool isTimeSeriesActivated;
            private bool isZStackActivated;
            private bool isTilesActivated;
            

            public DimensionActivationState(
                                bool isTimeSeriesActivated,
                                bool isZStackActivated,
                                bool isTilesActivated)
            {
                this.isTimeSeriesActivated = isTimeSeriesActivated;
                this.isZStackActivated = isZStackActivated;
                this.isTilesActivated = isTilesActivated;
            }


            public bool IsTimeSeriesActivated
            {
                get { return this.isTimeSeriesActivated; }
                set { this.isTimeSeriesActivated = value; }
            }

            public bool IsZStackActivated
            {
                get { return this.isZStackActivated; }
                set { this.isZStackActivated = value; }
            }

            public bool IsTilesActivated
            {
                get { return this.isTilesActivated; }
                set { this.isTilesActivated = value; }
            }

            /// <summary>
            /// Two states are equal only when all three flags match, field by field.
            /// </summary>
            public static bool Equals(DimensionActivationState activationState1, DimensionActivationState activationState2)
            {
                return activationState1.isTimeSeriesActivated == activationState2.isTimeSeriesActivated &&
                       activationState1.isZStackActivated == activationState2.isZStackActivated &&
                       activationState1.isTilesActivated == activationState2.isTilesActivated;
            }

            public bool Equals(DimensionActivationState activationState)
            {
                return Equals(this, activationState);
            }

            public override bool Equals(object obj)
            {
                // Rejects null and any other type before unboxing, so the cast below cannot fail.
                if (obj == null || !(obj is DimensionActivationState))
                {
                    return false;
                }

                return Equals(this, (DimensionActivationState)obj);
            }

            /// <summary>
            /// XORs the three bool hashes, so equal states always give equal hash codes, as Equals
            /// requires.
            /// </summary>
            public override int GetHashCode()
            {
                return (isTimeSeriesActivated.GetHashCode() ^
                       isZStackActivated.GetHashCode() ^
                       isTilesActivated.GetHashCode());
            }

            /// <summary>
            /// Produces text such as "Time Series: True, Z-Stack: False, Tiles: True".
            /// </summary>
            public override string ToString()
            {
                return string.Format("Time Series: {0}, Z-Stack: {1}, Tiles: {2}", 
                                     isTimeSeriesActivated, isZStackActivated, isTilesActivated);
            }
        }

        #endregion

        /// <summary>
        /// The tiles licence affects only the strategy list, whereas the autofocus licence affects
        /// both lists; any other licensor property is ignored.
        /// </summary>
        private void Licensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsEnabledTiles":
                    this.UpdateFocusStrategyModes();
                    break;

                case "IsEnabledAutofocus":
                    this.UpdateFocusStrategyModes();
                    this.UpdateSupportPointsModes();
                    break;
            }
        }
    }
}
