/*
 * Drives the acquisition panel for whichever experiment is current in the application's experiment
 * document category. It creates a helper view model for each experiment feature (channels, tiles,
 * panorama, z-stack, time series, bleaching, focus, storage and others) on first use, and passes
 * each one this instance so they all share its experiment and state. Availability, licence and
 * running flags are exposed as bindable properties. Many of their getters combine backing fields
 * with global singletons, so they can change without this class raising a notification. The
 * constructor's order matters: it sets up global services and event subscriptions, loads the
 * experiment, initializes the hardware if the microscope is already ready, builds the summary, and
 * creates the hardware context last.
 */
using Zenlelio.Micro.Processing;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.ApoTome;
using Zenlelio.Micro.Devices.ApoTome.ViewModels;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.SmartSetup.ViewModels;
using Zenlelio.Micro.Utilities;
using ApoTomeProcessing = Zenlelio.Micro.Devices.ApoTome.ApoTomeProcessing;

namespace Zenlelio.Micro.Acquisition.ViewModels
{

    [DataContextEntry("TransactedExperimentViewModel")]
    public partial class TransactedExperimentViewModel : ExtendedViewModelBase, IHardwareContextDelegate, ICloseable
    {

        #region fields
        /// <summary>
        /// Passed as the owner argument of the constructor's timing section.
        /// </summary>
        private const string DocumentLockOwnerId = "TransactedExperimentViewModel";

        /// <summary>
        /// Returned by HardwareExperiment. That property's setter never writes this field; it
        /// changes ActiveExperiment instead. Reading HardwareExperiment right after setting it can
        /// therefore still return the previous experiment until this field is reassigned.
        /// </summary>
        private HardwareExperiment hardwareExperiment;

        /// <summary>
        /// The sub view model fields below that have a public getter are created on first read,
        /// each constructed with this instance. When the getter is first touched therefore decides
        /// when the object is built and, for some of them, when event handlers are attached.
        /// </summary>
        private AcquisitionDevicesViewModel acquisitionDevicesViewModel;
        private AcquisitionRoisViewModel acquisitionRoisViewModel;
        private AcquisitionModeViewModel acquisitionModeViewModel;
        private ApoTomePhaseAcquisitionViewModel apoTomePhaseViewModel;
        private BleachingViewModel bleachingViewModel;
        private RatioViewModel ratioViewModel;
        private PhysiologyROIViewModel physiologyROIViewModel;
        private ExperimentViewModel experimentViewModel;
        private TilesViewModel tilesViewModel;
        private PanoramaViewModel panoramaViewModel;
        private MultiTrackViewModel multiTrackViewModel;
        private TimeSeriesViewModel timeSeriesViewModel;
        private ZStackViewModel zstackViewModel;
        private SmartSetupViewModel smartSetupViewModel;
        private FocusStrategyViewModel focusStrategyViewModel;
        private ExperimentAutomationViewModel experimentAutomationViewModel;
        private ExperimentDesignerViewModel experimentDesignerViewModel;
        private ApoTomeProcessingViewModel apoTomeProcessingViewModel;
        private ExperimentAutofocusViewModel autofocusViewModel;
        private ExperimentDefiniteFocusViewModel definiteFocusViewModel;
        private StorageViewModel storageViewModel;

        private AutofocusParameters autofocusParameters;
        private HardwareAutofocusParameters hardwareAutofocusParameters;
        private SoftwareAutofocusParameters softwareAutofocusParameters;
        /// <summary>
        /// Text shown by BleachingInfo until the private setter assigns another value.
        /// </summary>
        private string bleachingInfo = "NA";

        /// <summary>
        /// Instance list exposed through DimensionOrders. The constructor calls
        /// SetAllPossibleDimensionOrders before loading the experiment, so the list can be prepared
        /// before the experiment is available.
        /// </summary>
        private MetadataListItemCollection dimensionOrders = new MetadataListItemCollection();

        private bool isTempFile;
        private bool isInitialized;
        private bool isAcquisitionSettingsAreaEnabled;
        private bool isMultiColored;
        /// <summary>
        /// Summary texts shown by TilesInfo, PanoramaInfo, TimeSeriesInfo and ZStackInfo. Each
        /// private setter raises a notification only when the string actually changes.
        /// </summary>
        private string tilesInfo, panoramaInfo, timeSeriesInfo, zstackInfo;
        /// <summary>
        /// RequiredDiskSpace formats this value and treats NaN and infinity as special cases rather
        /// than numbers.
        /// </summary>
        private double requiredDiskSpace;
        private bool isDiskSpaceSufficient;
        /// <summary>
        /// IsExperimentSegmented reads this flag, but only while the experiment designer exists and
        /// is licensed.
        /// </summary>
        private bool isExperimentSegmented;
        /// <summary>
        /// Holds the experiment's IsSegmented value while manual tools are hidden, so showing them
        /// again can restore it.
        /// </summary>
        private bool isExperimentSegmentedBuffer;

        private ApoTomeProcessing apoTomeProcessing;
        private Autofocus autoFocus;
        private DefiniteFocus definiteFocus;
        private bool isAutoExposureRunning;

        private bool isApoTomeAvailable;
        private bool isSoftwareAutofocusAvailable;
        private bool isHardwareAutofocusAvailable;
        private bool isDefiniteFocusAvailable;
        private bool isFocusAvailable;
        private TrackSetup autofocusTrackSetup;

        private TrackSetup liveTrackSetup;
        private ChannelViewModel liveChannelViewModel;
        private bool isStopStartLiveTriggered;
        private HardwareSetting stopLiveHardwareSettingBuffer;

        private bool isStartExperimentClicked;
        private bool isExperimentRunning;
        /// <summary>
        /// Starts as true, so IsExperimentNotRunningOrPaused can be true before anything sets this
        /// field.
        /// </summary>
        private bool isExperimentLiveInteractionPossible = true;
        private bool isExperimentActive;
        private bool isExperimentPaused;
        private bool isSmartSetupActive;
        private bool isTilesSnap;
        private bool isPhysiologySnap;
        private bool isMultiTrackActivated;

        private bool isTilesAvailable;
        private bool isPanoramaAvailable;
        private bool isPanoramaRunning;

        private HardwareContext hardwareContext;

        private AcquisitionBlock timeSeriesIntervalValidationSafe;

        private ProgressJob acquisitionBlockProgressJob;
        private double acquisitionBlockProgress = 1.0;

        private ProgressJob totalExperimentProgressJob;
        private double totalExperimentProgress = 1.0;

        #region LiveUpdate

        /// <summary>
        /// A WPF DispatcherTimer raises Tick on the dispatcher thread, so its handlers can touch
        /// bound properties directly.
        /// </summary>
        private DispatcherTimer updateLiveTimer;

        private object lockUpdateLiveParametersGroup = new object();

        private ParameterCollectionGroup updateLiveParametersGroup = new ParameterCollectionGroup();

        private ParameterCollectionGroup hardwareStateOnPause;

        #endregion

        #region ContinuousImaging

        private DispatcherTimer updateContinuousTimer;

        /// <summary>
        /// Separates the two run kinds that share isExperimentRunning. IsExperimentRunning requires
        /// Experiment, and IsContinuousRunning requires Continuous.
        /// </summary>
        private TransactedExperimentViewModel.ExperimentType experimentType;

        private ImageDocument currentImageDocument;

        /// <summary>
        /// Both helpers are created once per view model, together with the instance.
        /// </summary>
        private ExperimentImageDocumentHelper imageDocumentHelper = new ExperimentImageDocumentHelper();

        private ObservableCollection<ImageDocument> experimentImageDocuments;

        private ExperimentImageDisplaySettingsHelper displaySettingsHelper = new ExperimentImageDisplaySettingsHelper();

        private ServiceRequest stopLiveAutomatismRequest;

        private FramesPerSecondCalculator continuousFPSCounter;

        private IDataSource statusBarFrameRate;

        private bool timelineEditorSnapping;

        private bool preventLiveImageContainer;

        private bool isExperimentModifiedDuringPause;

        #endregion

        #region Events

        /// <summary>
        /// Raised so listeners can react when an experiment image document is opened again.
        /// </summary>
        public event EventHandler<EventArgs> ExperimentImageDocumentReopened;

        public event EventHandler<AutofocusFinishedEventArgs> AutofocusFinished;

        #endregion

        #endregion

        #region static fields and properties

        /// <summary>
        /// Static, so it is shared by every instance of this view model, unlike the per-instance
        /// dimensionOrders.
        /// </summary>
        private static MetadataListItemCollection allPossibleDimensionOrders;

        private static HardwareSetting postponedAfterSettings;

        /// <summary>
        /// Static, so every instance sees the same camera. IsLiveRunning returns false while it is
        /// null.
        /// </summary>
        private static Camera liveCamera;

        /// <summary>
        /// Reads and writes the current item of the application's experiments category. Setting it
        /// switches the current experiment for the whole application, not just for this view model.
        /// </summary>
        public static Zenlelio.Micro.Document.DocumentBase ActiveExperiment
        {
            get
            {
                return ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments].CurrentItem;
            }
            set
            {
                ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments].CurrentItem = value;
            }
        }

        /// <summary>
        /// An explicit cast. It throws InvalidCastException if the experiments category is not a
        /// HardwareExperimentCollection.
        /// </summary>
        public static HardwareExperimentCollection Experiments
        {
            get
            {
                return (HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments];
            }
        }

        /// <summary>
        /// A static flag shared by all instances. The setter only stores the value, so bindings to
        /// HardwareControlsVisibility are not told when it changes.
        /// </summary>
        public static bool IsHardwareUsageAllowed
        {
            get
            {
                return TransactedExperimentViewModel.isHardwareUsageAllowed;
            }
            set
            {
                TransactedExperimentViewModel.isHardwareUsageAllowed = value;
            }
        }

        /// <summary>
        /// Uses Collapsed rather than Hidden, so disallowed hardware controls also give up their
        /// layout space.
        /// </summary>
        public static Visibility HardwareControlsVisibility
        {
            get
            {
                if (!TransactedExperimentViewModel.isHardwareUsageAllowed)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the current hardware allocation context.
        /// </summary>
        public HardwareContext HardwareContext
        {
            // Stays null until the last steps of the constructor, so code that runs during
            // construction sees no context.
            get
            {
                return this.hardwareContext;
            }
        }

        /// <summary>
        /// Gets or sets the hardware experiment.
        /// </summary>
        /// <value>
        /// The hardware experiment.
        /// </value>
        public HardwareExperiment HardwareExperiment
        {
            get
            {
                return this.hardwareExperiment;
            }
            // Routes the change through the document category; the backing field is not assigned
            // here.
            set
            {
                TransactedExperimentViewModel.ActiveExperiment = value;
            }
        }

        public bool IsExperimentAvailable
        {
            get
            {
                // True whenever an experiment is present, whatever its state.
                return !(this.hardwareExperiment == null);
            }
        }

        public bool IsActive
        {
            get
            {
                // Copies the field to a local first, so a close that nulls the field between the
                // null check and reading Active cannot throw.
                HardwareContext localContext = this.hardwareContext; // if we have no hardware or the view was closed, we are NOT running!
                return localContext != null && localContext.Active;
            }
        }

        private Predicate<string> imageDocumentToDocumentContainerArea;

        public Predicate<string> ImageDocumentToDocumentContainerArea
        {
            // The predicate is stored as given; null is accepted.
            get { return this.imageDocumentToDocumentContainerArea; }
            set { this.imageDocumentToDocumentContainerArea = value; }
        }

        public bool IsMultiTrackActivated
        {
            get
            {
                // Returns false without a multi-channel licence even when the stored flag is true.
                return this.isMultiTrackActivated && this.IsMultiTrackLicenseAvailable;
            }

            private set
            {
                // The setter stores the value and raises a notification even if the value is
                // unchanged. It then passes the current experiment to CheckAndAdaptExperiment. The
                // constructor sets this before LoadExperiment, so that first call gets whatever
                // the field holds at that moment.
                this.isMultiTrackActivated = value;

                this.OnPropertyChanged("IsMultiTrackActivated");

                HardwareExperimentFactory.CheckAndAdaptExperiment(this.hardwareExperiment, null);
            }
        }

        public bool IsMultiTrackLicenseAvailable
        {
            get
            {
                return ZENLicensor.Instance.IsEnabledMultiChannel;
            }
        }

        public bool IsSoftwareAutofocusLicenseAvailable
        {
            get
            {
                return ZENLicensor.Instance.IsEnabledAutofocus;
            }
        }

        public bool IsSoftwareAutofocusVisible
        {
            get
            {
                // Needs both the licence and a detected software autofocus device. Either one
                // alone leaves the control hidden.
                return this.IsSoftwareAutofocusLicenseAvailable && this.IsSoftwareAutofocusAvailable;
            }
        }

        public bool IsAutofocusVisible
        {
            get
            {
                // True if software autofocus is visible or a hardware autofocus device is
                // available.
                return this.IsSoftwareAutofocusVisible || this.IsHardwareAutofocusAvailable;
            }
        }

        public bool IsShuttleAndFindVisible
        {
            get
            {
                return ZENLicensor.Instance.IsEnabledShuttleFind;
            }
        }

        public MetadataListItemCollection DimensionOrders
        {
            get
            {
                return this.dimensionOrders;
            }
        }

        public AcquisitionBlockDimensionTreeHelper.DimensionOrder SelectedDimensionOrder
        {
            get
            {
                // Reading ExperimentDesignerViewModel creates the designer if needed. If the
                // current block is not an acquisition block, the getter returns the default order
                // and the setter does nothing.
                AcquisitionBlockViewModel aqbViewModel = this.ExperimentDesignerViewModel.CurrentExperimentBlockViewModel as AcquisitionBlockViewModel;

                if (aqbViewModel != null)
                {
                    return aqbViewModel.SelectedDimensionOrder;
                }

                return default(AcquisitionBlockDimensionTreeHelper.DimensionOrder);
            }
            set
            {
                AcquisitionBlockViewModel aqbViewModel = this.ExperimentDesignerViewModel.CurrentExperimentBlockViewModel as AcquisitionBlockViewModel;

                if (aqbViewModel != null)
                {
                    aqbViewModel.SelectedDimensionOrder = value;
                }
            }
        }

        public bool IsAnyDimensionActivated
        {
            get
            {
                // True when the current acquisition block is activated and at least one of
                // z-stack, tiles, panorama or time series is set up, activated and licensed. For
                // example, an activated block whose only active dimension is an unlicensed z-stack
                // falls through to the segmented check.
                AcquisitionBlockViewModel aqbViewModel = this.ExperimentDesignerViewModel.CurrentExperimentBlockViewModel as AcquisitionBlockViewModel;
                if(aqbViewModel != null)
                {
                    if (aqbViewModel.IsActivated &&
                        (
                         (aqbViewModel.ZStackSetup != null && aqbViewModel.ZStackSetup.IsActivated && this.ZStackViewModel.IsLicenseAvailable) ||
                         (aqbViewModel.RegionsSetup != null && aqbViewModel.RegionsSetup.IsActivated && this.TilesViewModel.IsLicenseAvailable) ||
                         (aqbViewModel.PanoramaSetup != null && aqbViewModel.PanoramaSetup.IsActivated && this.PanoramaViewModel.IsLicenseAvailable) ||
                         (aqbViewModel.TimeSeriesSetup != null && aqbViewModel.TimeSeriesSetup.IsActivated && this.TimeSeriesViewModel.IsLicenseAvailable)))
                    {
                        return true;
                    }
                    else if (this.hardwareExperiment.IsSegmented && this.hardwareExperiment.ExperimentBlocks.Count > 1 && this.ExperimentDesignerViewModel.IsLicenseAvailable)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsMultiColored
        {
            get { return this.isMultiColored; }
        }

        public bool IsApoTomeAvailable
        {
            get
            {
                return this.isApoTomeAvailable;
            }
            private set
            {
                // Notifies only on a real change, so assigning the same detection result again
                // causes no UI refresh.
                if (this.isApoTomeAvailable != value)
                {
                    this.isApoTomeAvailable = value;
                    this.OnPropertyChanged("IsApoTomeAvailable");
                }
            }
        }

        public bool IsSoftwareAutofocusAvailable
        {
            get
            {
                return this.isSoftwareAutofocusAvailable;
            }
            private set
            {
                if (this.isSoftwareAutofocusAvailable != value)
                {
                    // Software autofocus availability feeds three computed properties, so each of
                    // them is raised here as well.
                    this.isSoftwareAutofocusAvailable = value;
                    this.OnPropertyChanged("IsSoftwareAutofocusAvailable");
                    this.OnPropertyChanged("IsAnyFocusDeviceAvailable");
                    this.OnPropertyChanged("IsSoftwareAutofocusVisible");
                    this.OnPropertyChanged("IsAutofocusVisible");
                }
            }
        }

        public bool IsHardwareAutofocusAvailable
        {
            get
            {
                return this.isHardwareAutofocusAvailable;
            }
            private set
            {
                if (this.isHardwareAutofocusAvailable != value)
                {
                    // Hardware autofocus feeds IsAnyFocusDeviceAvailable and IsAutofocusVisible,
                    // but not IsSoftwareAutofocusVisible.
                    this.isHardwareAutofocusAvailable = value;
                    this.OnPropertyChanged("IsHardwareAutofocusAvailable");
                    this.OnPropertyChanged("IsAnyFocusDeviceAvailable");
                    this.OnPropertyChanged("IsAutofocusVisible");
                }
            }
        }

        public bool IsDefiniteFocusAvailable
        {
            get
            {
                return this.isDefiniteFocusAvailable;
            }
            private set
            {
                if (this.isDefiniteFocusAvailable != value)
                {
                    this.isDefiniteFocusAvailable = value;
                    this.OnPropertyChanged("IsDefiniteFocusAvailable");
                    this.OnPropertyChanged("IsAnyFocusDeviceAvailable");
                }
            }
        }

        public bool IsAnyFocusDeviceAvailable
        {
            get
            {
                // Computed on every read. The focus device setters raise its notification.
                return this.IsAutofocusVisible || this.IsDefiniteFocusAvailable;
            }
        }

        public bool IsFocusAvailable
        {
            get
            {
                return this.isFocusAvailable;
            }
            private set
            {
                if (this.isFocusAvailable != value)
                {
                    this.isFocusAvailable = value;
                    this.OnPropertyChanged("IsFocusAvailable");
                }
            }
        }

        public bool IsAcquisitionSettingsAreaEnabled
        {
            get
            {
                // The stored value matters only while running, paused or not yet initialized;
                // otherwise the area is always enabled. For example, with the stored value false
                // and nothing running, the getter returns true.
                if (this.isExperimentRunning || this.isExperimentPaused || !this.isInitialized)
                {
                    return this.isAcquisitionSettingsAreaEnabled;
                }
                else
                {
                    return true;
                }
            }
            set
            {
                // Compares against the stored field, not the getter. When the run state changes,
                // the returned value can change without a notification from here.
                if (isAcquisitionSettingsAreaEnabled != value)
                {
                    isAcquisitionSettingsAreaEnabled = value;
                    this.OnPropertyChanged("IsAcquisitionSettingsAreaEnabled");
                }
            }
        }

        public bool IsInitialized
        {
            get
            {
                return isInitialized;
            }
            private set
            {
                if (isInitialized != value)
                {
                    isInitialized = value;
                    this.OnPropertyChanged("IsInitialized");
                }
            }
        }

        public bool AreManualToolsShown
        {
            get
            {
                // Persisted in initialization settings and false when nothing is stored. The
                // getter and setter must keep using the same section and key strings to read back
                // the stored value.
                return InitializationSettings.Instance.GetValue("TransactedExperimentViewmodel", "AreManualToolsShown", false);
            }
            set
            {
                InitializationSettings.Instance.SetValue("TransactedExperimentViewmodel", "AreManualToolsShown", value);

                this.OnPropertyChanged("AreManualToolsShown");

                // Notifies IsDimensionOrderShown too, because that property depends on this
                // setting.
                this.OnPropertyChanged("IsDimensionOrderShown");

                if (this.hardwareExperiment != null)
                {
                    if (!value)
                    {
                        // Hiding saves IsSegmented and forces it to false; showing restores the
                        // saved value. Example: segmented true, hide gives buffer true and
                        // IsSegmented false, then show gives true. Hiding twice in a row stores
                        // the already-forced false, so a later show restores false.
                        isExperimentSegmentedBuffer = this.hardwareExperiment.IsSegmented;
                        this.hardwareExperiment.IsSegmented = value;
                    }
                    else
                    {
                        this.hardwareExperiment.IsSegmented = isExperimentSegmentedBuffer;
                    }
                }

                if (this.experimentDesignerViewModel != null)
                {
                    // Reads back through the getter, that is, the value just stored in settings.
                    this.experimentDesignerViewModel.IsActivated = AreManualToolsShown;
                }

            }
        }

        public AcquisitionDevicesViewModel AcquisitionDevicesViewModel
        {
            get
            {
                if (acquisitionDevicesViewModel == null)
                {
                    acquisitionDevicesViewModel = new AcquisitionDevicesViewModel(this);
                }

                return acquisitionDevicesViewModel;
            }
        }

        public StorageViewModel StorageViewModel
        {
            get
            {
                if (storageViewModel == null)
                {
                    storageViewModel = new StorageViewModel(this);
                    // The handler is attached only once, when the instance is created, so it is
                    // never doubled.
                    storageViewModel.PropertyChanged += this.StorageViewModel_PropertyChanged;
                }

                return storageViewModel;
            }
        }

        public AcquisitionModeViewModel AcquisitionModeViewModel
        {
            get
            {
                if (acquisitionModeViewModel == null)
                {
                    acquisitionModeViewModel = new AcquisitionModeViewModel(this);
                    acquisitionModeViewModel.PropertyChanged += AcquisitionModeViewModel_PropertyChanged;
                    // Disk space is recomputed as soon as the acquisition mode helper exists, so
                    // the estimate reflects its initial settings.
                    SetRequiredDiskSpace();
                }

                return acquisitionModeViewModel;
            }
        }

        public AcquisitionRoisViewModel AcquisitionRoisViewModel
        {
            get
            {
                if (acquisitionRoisViewModel == null)
                {
                    acquisitionRoisViewModel = new AcquisitionRoisViewModel(this);
                }

                return acquisitionRoisViewModel;
            }
        }

        public ApoTomePhaseAcquisitionViewModel ApoTomePhaseViewModel
        {
            get
            {
                if (apoTomePhaseViewModel == null)
                {
                    apoTomePhaseViewModel = new ApoTomePhaseAcquisitionViewModel(this);
                }

                return apoTomePhaseViewModel;
            }
        }

        public BleachingViewModel BleachingViewModel
        {
            get
            {
                if (bleachingViewModel == null)
                {
                    bleachingViewModel = new BleachingViewModel(this);
                }

                return bleachingViewModel;
            }
        }

        public RatioViewModel RatioViewModel
        {
            get
            {
                if (ratioViewModel == null)
                {
                    ratioViewModel = new RatioViewModel(this);
                }

                return ratioViewModel;
            }
        }

        public string BleachingInfo
        {
            get
            {
                return bleachingInfo;
            }
            private set
            {
                if (bleachingInfo != value)
                {
                    bleachingInfo = value;
                    OnPropertyChanged("BleachingInfo");
                }
            }
        }

        public PhysiologyROIViewModel PhysiologyROIViewModel
        {
            get
            {
                if (physiologyROIViewModel == null)
                {
                    physiologyROIViewModel = new PhysiologyROIViewModel(this);
                }

                return physiologyROIViewModel;
            }
        }

        public ExperimentViewModel ExperimentViewModel
        {
            get
            {
                if (experimentViewModel == null)
                {
                    experimentViewModel = new ExperimentViewModel(this);
                }

                return experimentViewModel;
            }
        }

        public TilesViewModel TilesViewModel
        {
            get
            {
                if (tilesViewModel == null)
                {
                    tilesViewModel = new TilesViewModel(this);
                }

                return tilesViewModel;
            }
        }

        public string TilesInfo
        {
            get
            {
                return tilesInfo;
            }
            private set
            {
                if (tilesInfo != value)
                {
                    tilesInfo = value;
                    OnPropertyChanged("TilesInfo");
                }
            }
        }

        public PanoramaViewModel PanoramaViewModel
        {
            get
            {
                if (panoramaViewModel == null)
                {
                    panoramaViewModel = new PanoramaViewModel(this);
                }

                return panoramaViewModel;
            }
        }

        public string PanoramaInfo
        {
            get
            {
                return panoramaInfo;
            }
            private set
            {
                if (panoramaInfo != value)
                {
                    panoramaInfo = value;
                    OnPropertyChanged("PanoramaInfo");
                }
            }
        }

        public MultiTrackViewModel MultiTrackViewModel
        {
            get
            {
                if (multiTrackViewModel == null)
                {
                    multiTrackViewModel = new MultiTrackViewModel(this);
                }

                return multiTrackViewModel;
            }
        }

        public TimeSeriesViewModel TimeSeriesViewModel
        {
            get
            {
                if (timeSeriesViewModel == null)
                {
                    timeSeriesViewModel = new TimeSeriesViewModel(this);
                }

                return timeSeriesViewModel;
            }
        }

        public string TimeSeriesInfo
        {
            get
            {
                return timeSeriesInfo;
            }
            private set
            {
                if (timeSeriesInfo != value)
                {
                    timeSeriesInfo = value;
                    OnPropertyChanged("TimeSeriesInfo");
                }
            }
        }

        public string ZStackInfo
        {
            get
            {
                return zstackInfo;
            }
            private set
            {
                if (zstackInfo != value)
                {
                    zstackInfo = value;
                    OnPropertyChanged("ZStackInfo");
                }
            }
        }

        public ZStackViewModel ZStackViewModel
        {
            get
            {
                if (zstackViewModel == null)
                {
                    zstackViewModel = new ZStackViewModel(this);
                    // Z-stack property changes are forwarded to this instance's handler from the
                    // moment the helper is created.
                    zstackViewModel.PropertyChanged += this.ZStackViewModel_PropertyChanged;
                }

                return zstackViewModel;
            }
        }

        public SmartSetupViewModel SmartSetupViewModel
        {
            get
            {
                if (smartSetupViewModel == null)
                {
                    smartSetupViewModel = new SmartSetupViewModel(this);
                }

                return smartSetupViewModel;
            }
        }

        public FocusStrategyViewModel FocusStrategyViewModel
        {
            get
            {
                if (focusStrategyViewModel == null)
                {
                    focusStrategyViewModel = new FocusStrategyViewModel(this);
                }

                return focusStrategyViewModel;
            }
        }

        public ExperimentAutomationViewModel ExperimentAutomationViewModel
        {
            get
            {
                if (experimentAutomationViewModel == null)
                {
                    experimentAutomationViewModel = new ExperimentAutomationViewModel(this);
                }

                return experimentAutomationViewModel;
            }
        }

        public ExperimentDesignerViewModel ExperimentDesignerViewModel
        {
            get
            {
                if (experimentDesignerViewModel == null)
                {
                    experimentDesignerViewModel = new ExperimentDesignerViewModel(this);
                    // The designer's changes reach this instance from the moment it is created.
                    // Getters that use the field instead, such as IsExperimentSegmented, never
                    // create it themselves.
                    experimentDesignerViewModel.PropertyChanged += this.ExperimentDesignerViewModel_PropertyChanged;
                }

                return experimentDesignerViewModel;
            }
        }

        public ApoTomeProcessingViewModel ApoTomeProcessingViewModel
        {
            get
            {
                // Unlike the lazily created helpers, this one stays null until the private setter
                // assigns it.
                return apoTomeProcessingViewModel;
            }
            private set
            {
                if (this.apoTomeProcessingViewModel != value)
                {
                    this.apoTomeProcessingViewModel = value;
                    this.OnPropertyChanged("ApoTomeProcessingViewModel");
                }
            }
        }

        public ExperimentAutofocusViewModel AutofocusViewModel
        {
            get
            {
                // Null until assigned through the private setter, and then notified once per
                // distinct instance.
                return autofocusViewModel;
            }
            private set
            {
                if (autofocusViewModel != value)
                {
                    autofocusViewModel = value;
                    OnPropertyChanged("AutofocusViewModel");
                }
            }
        }

        public ExperimentDefiniteFocusViewModel DefiniteFocusViewModel
        {
            get
            {
                return definiteFocusViewModel;
            }
            private set
            {
                if (definiteFocusViewModel != value)
                {
                    definiteFocusViewModel = value;
                    OnPropertyChanged("DefiniteFocusViewModel");
                }
            }
        }
        #endregion

        public string RequiredDiskSpace
        {
            get
            {
                // NaN means the size could not be computed, and the getter shows a question mark
                // instead of a number.
                if (double.IsNaN(requiredDiskSpace))
                {
                    return "? MB";
                }

                if (double.IsInfinity(requiredDiskSpace))
                {
                    return "∞ MB";
                }
                // Rounds to one decimal place, with midpoint values rounded away from zero before
                // formatting. For example, 12.25 becomes 12.3.
                return ObjectToConverters.ObjectToBytesString(Math.Round(requiredDiskSpace, 1, MidpointRounding.AwayFromZero), true);
            }
        }

        public bool IsDiskSpaceSufficient
        {
            get
            {
                return isDiskSpaceSufficient;
            }
            private set
            {
                // Notifies only when sufficiency actually flips.
                if (value != isDiskSpaceSufficient)
                {
                    isDiskSpaceSufficient = value;
                    OnPropertyChanged("IsDiskSpaceSufficient");
                }
            }
        }

        public bool IsExperimentSegmented
        {
            get
            {
                // Reads the designer field directly, so it returns false until something has
                // created the designer, even if the experiment is segmented.
                return this.isExperimentSegmented && this.experimentDesignerViewModel != null && this.experimentDesignerViewModel.IsLicenseAvailable;
            }
        }

        public bool IsStartExperimentClicked
        {
            get
            {
                return isStartExperimentClicked;
            }
            private set
            {
                if (isStartExperimentClicked != value)
                {
                    isStartExperimentClicked = value;
                    OnPropertyChanged("IsStartExperimentClicked");
                }
            }
        }

        public bool IsExperimentRunning
        {
            get
            {
                // All three must hold: the manager reports a run, the run type is Experiment, and
                // this instance's own flag is set. A continuous run therefore reports false here.
                return ExperimentManager.Instance.IsExperimentRunning && this.experimentType == TransactedExperimentViewModel.ExperimentType.Standard && isExperimentRunning;
            }
            private set
            {
                if (isExperimentRunning != value)
                {
                    // The running flag feeds several computed state properties, so they are raised
                    // together with it.
                    isExperimentRunning = value;
                    OnPropertyChanged("IsExperimentRunning");
                    OnPropertyChanged("IsExperimentNotRunningOrPaused");
                    OnPropertyChanged("IsContinuousRunning");
                    OnPropertyChanged("IsSnapRunning");
                    OnPropertyChanged("IsPreviewScanRunning");
                    OnPropertyChanged("IsIntervalValidationRunning");
                }
            }
        }

        public bool IsExperimentNotRunningOrPaused
        {
            get
            {
                // For example, running and paused with live interaction possible gives true;
                // running and not paused gives false.
                return (!IsExperimentRunning || IsExperimentPaused) && isExperimentLiveInteractionPossible;
            }
        }

        public bool IsAutofocusRunning
        {
            get
            {
                if (this.autoFocus == null)
                {
                    return false;
                }
                // Without an autofocus object, every autofocus-running property returns false.
                return this.autoFocus.ActualIsRunning;
            }
        }

        public bool IsSoftwareAutofocusRunning
        {
            get
            {
                if (this.autoFocus == null)
                {
                    return false;
                }
                return this.autoFocus.ActualIsSoftwareAutofocusRunning;
            }
        }

        public bool IsHardwareAutofocusRunning
        {
            get
            {
                if (this.autoFocus == null)
                {
                    return false;
                }
                return this.autoFocus.ActualIsHardwareAutofocusRunning;
            }
        }

        public DefiniteFocusStatus DefiniteFocusStatus
        {
            get
            {
                if (this.definiteFocus == null)
                {
                    // Without a definite focus object, this returns the enum's default value
                    // rather than a device status.
                    return default(DefiniteFocusStatus);
                }
                return this.definiteFocus.ActualStatus;
            }
        }

        public bool IsAutoExposureRunning
        {
            get
            {
                return isAutoExposureRunning;
            }
            private set
            {
                if (isAutoExposureRunning != value)
                {
                    isAutoExposureRunning = value;
                    OnPropertyChanged("IsAutoExposureRunning");
                }
            }
        }

        public bool IsLiveRunning
        {
            get
            {
                if (liveCamera == null)
                {
                    return false;
                }
                return liveCamera.IsLiveRunning;
            }
        }

        public bool IsContinuousRunning
        {
            get
            {
                // Uses the same manager flag and instance flag as IsExperimentRunning, but
                // requires the Continuous type.
                return ExperimentManager.Instance.IsExperimentRunning && this.experimentType == TransactedExperimentViewModel.ExperimentType.Continuous && this.isExperimentRunning;
            }
        }

        #region ctor

        public TransactedExperimentViewModel()
        {
            this.continuousFPSCounter = new FramesPerSecondCalculator();
            // Uses the as operator, so the frame-rate source is null if the named entry is missing
            // or has another type.
            this.statusBarFrameRate = ObjectNamespaceDictionary.Instance["StatusBar.FrameRate"] as IDataSource;

            // Times the construction and is stopped at the end of the constructor.
            TimingSection section = new TimingSection(this, 1, "Constructor", DocumentLockOwnerId);

            HardwareAllocator.Instance.Activate((HardwareContext)null);

            HardwareInitializationProgress.Instance.EnsureProgress();

            // Prepares the dimension orders before the experiment is loaded.
            SetAllPossibleDimensionOrders();

            // These singletons keep a reference to this instance for as long as the handlers stay
            // attached.
            ZENLicensor.Instance.PropertyChanged += Licensor_PropertyChanged;

            Options.Instance.PropertyChanged += new PropertyChangedEventHandler(this.Options_PropertyChanged);

            DeviceManager.Instance.ServiceResponseAvailable += this.ServiceRequest_StateChanged;

            ApplicationContext.Current.OnClosing += this.Application_OnClosing;

            // Set before LoadExperiment, so channel support is decided before the experiment is
            // loaded.
            this.IsMultiTrackActivated = !AcquisitionOptions.IsChannelSupportDeactivated;

            this.LoadExperiment();

            // Subscribing before checking IsMicroscopeInitialized means an initialization that
            // completes after the check still reaches the handler. If it is already initialized,
            // the hardware is set up right away.
            DeviceManager.Instance.MicroscopeInitializationStateChanged += new EventHandler<EventArgs<bool>>(DeviceManager_MicroscopeInitializationStateChanged);

            if (DeviceManager.Instance.IsMicroscopeInitialized)
            {
                this.InitializeHardwareAndDependencies();
            }
            // Runs after loading and possible hardware setup, so the summary sees both.
            this.EstablishExperimentSummary();

            this.isSmartSetupActive = false;

            // Created last, so IsActive is false during all earlier steps. The second argument
            // registers this instance as the context delegate.
            this.hardwareContext = new HardwareContext(false, this);
            this.hardwareContext.Id = "Acquisition";
            // Runs only after the context exists and has its identifier, so the update can include
            // it.
            HardwareContextViewModel.Instance.UpdateActiveContext();

            section.Stop();
        }

        #endregion
    }
}
