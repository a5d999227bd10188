/*
 * Coordinates a slide scanner. A lazily created singleton mirrors the tray changer's configuration
 * as tray and slide items. It turns user actions, hardware soft keys and wizard requests into
 * events for a control state machine that runs preview and full scans. Slide selection goes
 * through GetNextSlide2Process, which also drives one shared progress job whose percentage is
 * recomputed from slide counts and per-slide state changes. Door, LED, scanner position and
 * working-state events update bindable properties. Experiment validation adjusts camera, frame
 * rate, trigger, port changer and focus settings, and a file watcher reloads edited scan profiles
 * onto slides that have not started.
 */
namespace Zenlelio.Micro.Acquisition
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Threading;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Devices.Cameras;
    using Zenlelio.Micro.Devices.Mtb;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Reflection;

    #endregion
     

    /// <summary>
    /// Class managing all information about the scanner and all data about current scans.
    /// </summary>
    public class ScanManager : BindableObject
    {
        #region Private Static Fields

        /// <summary>
        /// Lazy creation means the private constructor runs on the first read of Instance. The
        /// Instance getter then decides whether Initialize runs at once or waits for the microscope
        /// initialization event.
        /// </summary>
        private static readonly Lazy<ScanManager> Lazy = new Lazy<ScanManager>(() => new ScanManager());
        /// <summary>
        /// Static logger filled on the first read of the Log property. Code that uses this field
        /// directly relies on Log having been read earlier in the same call chain.
        /// </summary>
        private static ILog2 log;

        #endregion

        #region Private Fields

        /// <summary>
        /// The device references are resolved by location name in Initialize and stay null when the
        /// microscope reports no such device.
        /// </summary>
        private TrayChanger trayChanger;
        private SlideScanner slideScanner;
        private LoaderDoor loaderDoor;
        private TrayItemsCollection trayItems;

        private bool isInitialized;
        private bool isTrayInitializing;
        /// <summary>
        /// Holds the changer's MaxPosition as read in Initialize. TrayChanger_ConfigurationChanged
        /// refreshes trays only while the new MaxPosition still equals this value.
        /// </summary>
        private int trayFrameCount;
        /// <summary>
        /// Follows the slot number reported by the loaded-tray event. loadedTray is instead
        /// recomputed from the tray LED states, so the two fields are updated by different
        /// handlers.
        /// </summary>
        private int trayLoaded;

        /// <summary>
        /// Exposed as TriggerHelper; ValidateExperimentData uses it to build trigger card reset
        /// collections.
        /// </summary>
        private ScanHelpers helper;
        private LabelOrientationCollection labelOrientationCollection;

        /// <summary>
        /// Progress on a percent scale, read by the progress job through a delegate.
        /// SetScanProgressJob keeps running values between 1 and 99, and only ResetScanProgressJob
        /// sets 100.
        /// </summary>
        private double totalScanProgress = 1.0;
        /// <summary>
        /// Created on first read by PreviewCalibrationData.
        /// </summary>
        private PrescanCalibrationData prescanCalibrationData;

        /// <summary>
        /// The timestamps for the scan timing log
        /// </summary>
        private List<Tuple<DateTime, string>> timestampLogs = new List<Tuple<DateTime, string>>();

        /// <summary>
        /// Both flags are caches that are refreshed only when the IsPreviewScanRunning or
        /// IsScanRunning getter reads the control FSM.
        /// </summary>
        private bool previewScanRunning; // indicator for PreviewScan control script runs
        private bool scanRunning; // indicator for Scan control script runs and scan stop hardware request active
        private bool doorClosed; // indicator for closed loader door
        private bool doorIsLocked; // indicator for locked loader door
        private bool isPreviewProgress;
        private ProgressJob totalScanProgressJob;
        /// <summary>
        /// The completed count is advanced from outside through CompletedSlideItemsCount. The total
        /// is counted lazily by CalculateScanProgressJob and adjusted by
        /// TrayItems_CollectionItemPropertyChanged. CreateScanProgressJob zeroes both.
        /// </summary>
        private int completedSlideItemsCount;
        private int totalSlideItemsCount;
        private int loadedTray;
        private NamingRule selectedNamingFormat;
        private string selectedPolluxStorageLocation;

        private ControlFsm<FsmData> controlFsm;
        private bool wizardRequestRunning; // indicator for wizard request in scan state
        private ScanProfile wizardProfile; // the profile do use for the wizard request scan
        private ScanProfile originalProfile; // the profile of the selected slide for backup reasons during a wizard request
        private string resultLocation; // the file path of the needed wizard image result
        private string requestType; // the current wizard request type

        private int frameOfInterest; // the column/frame of interest, which is expected to be selected 

        /// <summary>
        /// Toggled by OnFileChanged so that change events are handled alternately. True means the
        /// next event is processed; false means it is skipped and the flag flips back.
        /// </summary>
        private bool firstCall = true; // filled it to avoid double scan data updates

        private bool isImportRunning; // indicator if import of scanData is running

        /// <summary>
        /// Created once by InstallFileWatcher on the folder of the current scan profile.
        /// OnFileChanged turns its events off while refreshing and back on afterwards.
        /// </summary>
        private System.IO.FileSystemWatcher fileWatcher;

        #endregion

        #region Constructors and Destructors

        private ScanManager()
        {
            // Without a microscope the constructor returns at once and leaves trayItems, helper,
            // the label orientations and the naming rule unset, so members that touch them later
            // find null.
            if (Microscope.Instance == null)
            {
                return;
            }

            // IsInitialized stays false until Initialize has built the trays and the control FSM.
            // IsIdle depends on this order because it reads ControlFsm only after IsInitialized is
            // true.
            this.IsInitialized = false;

            this.previewScanRunning = false;
            this.scanRunning = false;
            // The door counts as closed until Initialize reads the loader door's position.
            this.doorClosed = true;
            this.OpenDoorDuringScanRequested = false;

            this.trayItems = new TrayItemsCollection();
            // Item property changes inside the tray collection feed the scan progress calculation.
            // The handler ignores them unless a preview or scan is running.
            this.trayItems.CollectionItemPropertyChanged += TrayItems_CollectionItemPropertyChanged;
            this.helper = new ScanHelpers();
            this.labelOrientationCollection = new LabelOrientationCollection();
            // Starts at -1 until a caller sets FrameOfInterest.
            this.frameOfInterest = -1;

            //// Restore last used naming rule
            var lastUsedNamecollToFind = InitializationSettings.Instance.GetValue(
                "PolluxScanViewModel",
                "SelectedNamingFormat",
                string.Empty);
            // The naming rule is restored in three steps: the rule whose file name was saved last,
            // else the first rule in the category, else an error entry in the local event log. In
            // the last case SelectedNamingFormat stays null, and CreateName then falls back to
            // tray-slide names.
            var namingRuleCollection = ApplicationDocumentManager.Instance.Categories["NamingRule"];
            var foundnamingCollItem = namingRuleCollection.TryFindItemByFileName(lastUsedNamecollToFind) as NamingRule;
            if (foundnamingCollItem != null)
            {
                this.SelectedNamingFormat = foundnamingCollItem;
            }
            else if (namingRuleCollection.Count > 0)
            {
                this.SelectedNamingFormat = namingRuleCollection[0] as NamingRule;
            }
            else
            {
                LocalEventLog.Instance.Add(new UserInformation(
                                               UserInformationType.Error,
                                               "The last used naming rule is not available!\nPlease create a new one or select another one!"));
            }

            // Falls back to the common local folder when no storage location was saved.
            this.SelectedPolluxStorageLocation = InitializationSettings.Instance.GetValue(
                "DocumentManager",
                "StorageLocation",
                ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.WorkgroupLocal));

            // Makes sure at least one tissue detection setting exists. LoadTissueDetectionSettings
            // saves and adds a default one when the category is empty.
            this.LoadTissueDetectionSettings();
            Zenlelio.Micro.Acquisition.Processing.BaseUtils.LoadIppInBackground();
        }

        #endregion

        #region Public Static Properties

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static ScanManager Instance
        {
            get
            {
                // Initialization is decided only on the first access. If the microscope is ready,
                // Initialize runs now. Otherwise the instance is created and its handler
                // subscribed; that handler unsubscribes itself and calls Initialize later.
                // Lazy.Value has been created in both branches, so later reads skip this block and
                // the handler is never subscribed twice.
                if (!Lazy.IsValueCreated)
                {
                    if (DeviceManager.Instance.IsMicroscopeInitialized)
                    {
                        ScanManager scanManager = Lazy.Value;
                        scanManager.Initialize();
                    }
                    else
                    {
                        DeviceManager.Instance.MicroscopeInitializationStateChanged += Lazy.Value.DeviceManagerMicroscopeInitializationStateChanged;
                    }
                }

                return Lazy.Value;
            }
        }

        #endregion

        #region Private Properties

        [NotNull]
        private ILog2 Log
        {
            get
            {
                // Created on first use and cached in the static field shared by the whole class.
                if (log == null)
                {
                    log = Log4NetWrapper.GetLogger(typeof(ScanManager));
                }

                return log;
            }
        }

        #endregion

        #region Public Properties

        public TrayItemsCollection TrayItems
        {
            get
            {
                return this.trayItems;
            }

            set
            {
                // Replacing the collection raises no change notification. It also leaves the
                // CollectionItemPropertyChanged subscription made in the constructor on the old
                // collection.
                if (this.trayItems != value)
                {
                    this.trayItems = value;
                }
            }
        }

        /// <summary>
        /// Read once from the changer's MaxPosition during Initialize.
        /// </summary>
        public int TrayFrameCount => this.trayFrameCount;

        /// <summary>
        /// Position of the tray whose LED reports ActuallyLoaded, or 0 when there is none. It is
        /// set from the loaded slot in Initialize and recomputed on every LED state change.
        /// </summary>
        public int LoadedTray => this.loadedTray;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value><c>true</c> if this instance is initialized; otherwise, <c>false</c>.</value>
        public bool IsInitialized
        {
            get
            {
                return this.isInitialized;
            }

            set
            {
                if (this.isInitialized != value)
                {
                    this.isInitialized = value;
                    this.OnPropertyChanged("IsInitialized");
                    // IsIdle is computed from IsInitialized, so its notification is raised
                    // together with this one.
                    this.OnPropertyChanged("IsIdle");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a tray is initializing.
        /// </summary>
        /// <value><c>true</c> if a tray is initializing; otherwise, <c>false</c>.</value>
        public bool IsTrayInitializing
        {
            get
            {
                return this.isTrayInitializing;
            }

            set
            {
                if (this.isTrayInitializing != value)
                {
                    this.isTrayInitializing = value;
                    this.OnPropertyChanged("IsTrayInitializing");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the preview scan is running.
        /// </summary>
        /// <value>
        /// <c>true</c> if a preview scan is running; otherwise, <c>false</c>.
        /// </value>
        public bool IsPreviewScanRunning
        {
            get
            {
                // The getter is the only place the cached field is refreshed from the FSM. Before
                // the FSM exists it reports false.
                this.previewScanRunning = this.ControlFsm != null ? this.ControlFsm.IsPreviewScanRunning : false;
                
                return this.previewScanRunning;
            }

            set
            {
                    // The setter ignores the assigned value and only raises notifications, so
                    // assigning anything makes bindings re-read the FSM-backed getter and IsIdle.
                    this.OnPropertyChanged("IsPreviewScanRunning");
                    this.OnPropertyChanged("IsIdle");
            }
            
        }

        /// <summary>
        /// Gets or sets a value indicating whether the actual scan is running.
        /// </summary>
        /// <value>
        /// <c>true</c> if the actual scan is running; otherwise, <c>false</c>.
        /// </value>
        public bool IsScanRunning
        {
            get
            {
                // Same pattern as IsPreviewScanRunning: the FSM decides the value and the field
                // only caches the last reading.
                this.scanRunning = this.ControlFsm != null ? this.ControlFsm.IsScanRunning : false;
                
                return this.scanRunning;
            }

            set
            {
                // Assigning any value only raises notifications for this property and for IsIdle.
                this.OnPropertyChanged("IsScanRunning");
                this.OnPropertyChanged("IsIdle");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the loader door is closed. 
        /// </summary>
        /// <value>
        /// <c>true</c> if the loader door is closed; otherwise, <c>false</c>.
        /// If value is changed an OnPropertyChanged event is raised, so data bindings can be updated. 
        /// </value>
        public bool IsDoorClosed
        {
            get
            {
                return this.doorClosed;
            }

            private set
            {
                if (this.doorClosed != value)
                {
                    // The door state is part of IsIdle, so both names are raised.
                    this.doorClosed = value;
                    this.OnPropertyChanged("IsDoorClosed");
                    this.OnPropertyChanged("IsIdle");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the loader door is requested open during a running scan.
        /// </summary>
        /// <value>
        /// <c>true</c> if the loader door has been requested to be opened during a running scan; otherwise, <c>false</c>.
        /// </value>
        public bool OpenDoorDuringScanRequested { get; set; }
        
        /// <summary>
        /// Gets a value indicating whether nothing (scan, door movement..) is running at Pollux.
        /// Scan component must be idle and the loader door closed.
        /// </summary>
        /// <value>
        /// <c>true</c> if Pollux is idle; otherwise, <c>false</c>.
        /// </value>
        public bool IsIdle
        {       
            get
            {
                // Short-circuit order matters here. ControlFsm is created before IsInitialized
                // becomes true, so reading IsInitialized first keeps this getter from touching a
                // null FSM before Initialize.
                return this.IsInitialized && this.ControlFsm.IsIdle && this.IsDoorClosed;
            }
        }  

        /// <summary>
        /// Gets or sets the frame of interest.
        /// </summary>
        public int FrameOfInterest
        {
            get
            {
                return this.frameOfInterest;
            }

            set
            {
                if (this.frameOfInterest != value)
                {
                    this.frameOfInterest = value;
                    this.OnPropertyChanged("FrameOfInterest");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected naming format.
        /// </summary>
        public NamingRule SelectedNamingFormat
        {
            get
            {
                return this.selectedNamingFormat;
            }

            set
            {
                // Null is ignored, so once a rule has been set this setter cannot clear it.
                if (value != null && this.selectedNamingFormat != value)
                {
                    this.selectedNamingFormat = value;
                    this.OnPropertyChanged("SelectedNamingFormat");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected Pollux Storage Location.
        /// </summary>
        /// <value>The selected Pollux Storage Location (e.g CommonLocal).</value>
        public string SelectedPolluxStorageLocation
        {
            get
            {
                return this.selectedPolluxStorageLocation;
            }

            set
            {
                if (this.selectedPolluxStorageLocation != value)
                {
                    this.selectedPolluxStorageLocation = value;
                    this.OnPropertyChanged("SelectedPolluxStorageLocation");
                }
            }
        }

        public SlideScanner SlideScanner => this.slideScanner;

        /// <summary>
        /// Null until Initialize has found a tray changer and created the FSM.
        /// </summary>
        public ControlFsm<FsmData> ControlFsm => this.controlFsm;

        /// <summary>
        /// Gets or sets the wizard profile defining a scan request.
        /// </summary>
        /// <value>wizard profile defining a scan request.</value>
        public ScanProfile WizardProfile
        {
            get
            {
                return this.wizardProfile;
            }

            set
            {
                this.wizardProfile = value;
            }
        }

        /// <summary>
        /// Gets or sets fileLocation of the wizard result.
        /// </summary>
        /// <value>fileLocation of the wizard result.</value>
        public string ResultLocation
        {
            get
            {
                return this.resultLocation;
            }

            set
            {
                this.resultLocation = value;
            }
        }

        /// <summary>
        /// Gets or sets request type wizard result (label, preview...).
        /// </summary>
        /// <value>request type of the wizard result.</value>
        public string RequestType
        {
            get
            {
                return this.requestType;
            }

            set
            {
                this.requestType = value;
            }
        }

        /// <summary>
        /// Gets the trigger helper.
        /// </summary>
        /// <value>The trigger helper.</value>
        public ScanHelpers TriggerHelper => this.helper;

        public LabelOrientationCollection LabelOrientations => this.labelOrientationCollection;

        /// <summary>
        /// CalculateScanProgressJob divides this count by totalSlideItemsCount. For example, 3 of 6
        /// gives 0.5, which is shown as 50 percent.
        /// </summary>
        public int CompletedSlideItemsCount
        {
            get
            {
                return this.completedSlideItemsCount;
            }

            set
            {
                this.completedSlideItemsCount = value;
            }
        }

        public PrescanCalibrationData PreviewCalibrationData
        {
            get
            {
                // Created on first read so callers never get null. Assigning null makes the next
                // read create a fresh instance.
                if (this.prescanCalibrationData == null)
                {
                    this.prescanCalibrationData = new PrescanCalibrationData();
                }

                return this.prescanCalibrationData;
            }

            set
            {
                this.prescanCalibrationData = value;
            }
        }

        /// <summary>
        /// Read from the document manager on every access. It is null when that category is not a
        /// PreScanSettingCollection.
        /// </summary>
        public PreScanSettingCollection TissueDetectionSettings => ApplicationDocumentManager.Instance.Categories["PreScanSetting"] as PreScanSettingCollection;

       /// <summary>
        /// Gets a value indicating whether import of scanData is running.
        /// </summary>
        /// <value>
        /// <c>true</c> if import of scanData is running; otherwise, <c>false</c>.
        /// </value>
        public bool IsImportRunning
        {
            // Plain flag, true while ImportScanData runs. It raises no change notification.
            get { return this.isImportRunning; }
            set { this.isImportRunning = value; }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Starts the stop preview scan.
        /// </summary>
        public void StartStopPolluxPreviewScan(bool wizardRequest = false)
        {
            // One method toggles the preview: a running preview gets a stop event, otherwise a
            // start event is sent. For wizard requests the result file and request type are copied
            // into the FSM data for both stop and start.
            if (this.IsPreviewScanRunning)
            {
                FsmData fsmStopPreviewScanData = new FsmData("PreviewScanStop");
                fsmStopPreviewScanData.CurrentEvent = Events.FsmEvents["eventStop"];
                fsmStopPreviewScanData.Parent = this.controlFsm;
                fsmStopPreviewScanData.WizardRequest = wizardRequest;

                if (wizardRequest)
                {
                    fsmStopPreviewScanData.ResultFile4Wizard = this.ResultLocation;
                    fsmStopPreviewScanData.RequestType = this.RequestType;
                }

                this.controlFsm.Trigger(fsmStopPreviewScanData.CurrentEvent, fsmStopPreviewScanData);
                if (this.Log.IsDebugEnabled)
                {
                    this.Log.Debug("StartStopPolluxPreviewScan(): ControlFSM triggered: eventStop(PreviewScan)");
                }

                Log.Info("Stop PreviewScan");
            }
            else
            {
                // isPreviewProgress must be set before SetScanProgressJob, because a newly created
                // job takes its message from it. A value of 0.01 is shown as 1 percent.
                this.isPreviewProgress = true;
                this.SetScanProgressJob(0.01);

                FsmData fsmStartPreviewScanData = new FsmData("PreviewScan");
                fsmStartPreviewScanData.CurrentEvent = Events.FsmEvents["eventStartPreviewScan"];
                fsmStartPreviewScanData.Parent = this.controlFsm;
                fsmStartPreviewScanData.WizardRequest = wizardRequest;

                if (wizardRequest)
                {
                    fsmStartPreviewScanData.ResultFile4Wizard = this.ResultLocation;
                    fsmStartPreviewScanData.RequestType = this.RequestType;
                }

                // The FSM is triggered only after the loader door has been locked. If the door
                // device is missing or not alive nothing starts, although the progress job already
                // exists and the start is still logged.
                if (this.LockUnlockLoaderDoor(true))
                {
                    this.controlFsm.Trigger(fsmStartPreviewScanData.CurrentEvent, fsmStartPreviewScanData);
                    if (this.Log.IsDebugEnabled)
                    {
                        this.Log.Debug("StartStopPolluxPreviewScan(): ControlFSM triggered: eventStartPreviewScan");
                    }
                }

                Log.InfoFormat("Start PreviewScan ({0}).", wizardRequest ? "wizard" : "GUI button");
            }
        }

        /// <summary>
        /// Starts stop the polluxScan.
        /// </summary>
        public void StartStopPolluxScan()
        {
            // A running scan is always stopped. A new scan starts only when the FSM is idle, so a
            // start request during a preview or an interactive task has no effect.
            if (this.IsScanRunning)
            {
                FsmData fsmStopScanData = new FsmData("ScanStop");
                fsmStopScanData.CurrentEvent = Events.FsmEvents["eventStop"];
                fsmStopScanData.Parent = this.controlFsm;

                this.controlFsm.Trigger(fsmStopScanData.CurrentEvent, fsmStopScanData);
                if (this.Log.IsDebugEnabled)
                {
                    this.Log.Debug("StartStopPolluxScan(): ControlFSM triggered: eventStop(Scan)");
                }

                Log.Info("Stop Scan");
            }
            else
            {
                if (this.ControlFsm.IsIdle)
                {
                    this.isPreviewProgress = false;
                    this.SetScanProgressJob(0.01);

                    // Clears the timing list so TimeStampLog reports only the steps of this scan,
                    // beginning with the prepare stamp.
                    this.timestampLogs = new List<Tuple<DateTime, string>>();
                    this.AddTimeStampLog("Start (prepare)");

                    FsmData fsmStartScanData = new FsmData("Scan");
                    fsmStartScanData.CurrentEvent = Events.FsmEvents["eventStartScan"];
                    fsmStartScanData.Parent = this.controlFsm;

                    if (this.LockUnlockLoaderDoor(true))
                    {
                        this.controlFsm.Trigger(fsmStartScanData.CurrentEvent, fsmStartScanData);
                        if (this.Log.IsDebugEnabled)
                        {
                            this.Log.Debug("StartStopPolluxScan(): ControlFSM triggered: eventStartScan");
                        }
                    }

                    Log.Info("Start Scan.");
                }
            }
        }

        public void AddTimeStampLog(string step)
        {
            // Timestamps are taken in UTC, so the step durations computed in TimeStampLog do not
            // shift with local clock changes.
            this.timestampLogs.Add(new Tuple<DateTime, string>(DateTime.UtcNow, step));
        }

        public void TimeStampLog(SlideItem slItem)
        {
            // Writes one log entry that lists every recorded step with its time, the duration
            // between consecutive steps and a total, then empties the list. The first step has no
            // duration, so the sum spans the first to the last stamp. For example, stamps at 0, 40
            // and 100 seconds give steps of 40 and 60 and a total of 100.
            double area = slItem.GetScanArea();
            string fileName = slItem.ImageFile(ScanImages.Scan);
            string sb = "Timestamps:";
            sb += "\n\n" + $"File: {fileName}, Szenes: {slItem.GetNumberOfScenes()}" + "\n";
            string durationLog = " ";
            string newLine = " ";
            DateTime last = DateTime.UtcNow;
            int counter = 0;
            double sum = 0;
            foreach (Tuple<DateTime, string> okvp in this.timestampLogs)
            {
                sb += "\n" + $"#### {okvp.Item2,-30}: {okvp.Item1.ToLongTimeString()}";
                if (counter > 0)
                {
                    TimeSpan duration = okvp.Item1 - last;
                    sum += duration.TotalSeconds;
                    durationLog += "\n" + $"#### Step {counter,-30}: {duration.TotalSeconds:F3} sec";
                    // Collects the same step durations as a single tab-separated row, printed
                    // after the readable list.
                    newLine += $"{duration.TotalSeconds:F3}\t";
                }

                last = okvp.Item1;
                counter++;
            }

            // Area is in µm² and 1 cm² is 1e8 µm², so sum * 1e8 / area gives seconds per cm². For
            // example, 100 seconds over 2e8 µm² prints 50.000. A zero area gives a non-finite
            // double rather than an exception.
            durationLog += "\n" + $"#### Total: \t{sum:F3} sec for {area:F1} µm². (sec per cm²: {sum * 1e8 / area:F3})";

            sb += "\n" + durationLog;
            sb += "\n\n" + newLine;
            Log.Info(sb);
            this.timestampLogs.Clear();
        }

        public void PolluxOpenCloseDoor()
        {
            // The request flag is cleared on every call and set again only when a pause is issued
            // below, so it reflects the latest door request.
            this.OpenDoorDuringScanRequested = false;
            var manager = Microscope.Instance.GetDeviceByLocation("MTBMicroscopeManager") as MicroscopeManager;
            if (manager != null && (this.loaderDoor != null && this.loaderDoor.IsAlive))
            {
                // While the door is locked and a scan or preview runs unpaused, the door is not
                // opened; the FSM is paused instead and the request is flagged. In every other
                // state the door is unlocked if needed and the open/close virtual key is applied
                // to the microscope manager. Unlike the start methods, the pause data takes this
                // manager as Parent.
                if (this.doorIsLocked && !this.ControlFsm.IsIdle && !this.ControlFsm.IsPaused)
                {
                    this.OpenDoorDuringScanRequested = true;
                    var fsmData = new FsmData("Pause");
                    fsmData.CurrentEvent = Events.FsmEvents["eventPause"];
                    fsmData.Parent = this;
                    this.controlFsm.Trigger(fsmData.CurrentEvent, fsmData);
                    if (this.Log.IsDebugEnabled)
                    {
                        this.Log.Debug("DeviceManager_SoftKeyPressed(): ControlFSM triggered: eventPause");
                    }

                    Log.Info("Pause Scan/Preview.");
                }
                else
                {
                    if (this.doorIsLocked)
                    {
                        this.LockUnlockLoaderDoor(false);
                    }

                    // The key value is set only for the Apply call and returned to -1 right after
                    // it.
                    manager.ExecuteVirtualKey = 0;
                    manager.Apply();
                    manager.ExecuteVirtualKey = -1;
                    Log.Info("Open/close door.");
                }
            }
        }

        public void InteractiveMoveToPreview(int trayPos, int slidePos)
        {
            // All interactive tasks share the single eventInteractiveTask. The concrete step, here
            // moving to the prescan, travels in Data together with the tray and slide position.
            var fsmInteractivePreviewData = new FsmData("InteractivePreview", trayPos, slidePos, "eventFinished");
            fsmInteractivePreviewData.CurrentEvent = Events.FsmEvents["eventInteractiveTask"];
            fsmInteractivePreviewData.Data = Events.FsmEvents["eventMoveToPrescan"];
            fsmInteractivePreviewData.Parent = this.controlFsm;
            this.controlFsm.Trigger(fsmInteractivePreviewData.CurrentEvent, fsmInteractivePreviewData);
            if (this.Log.IsDebugEnabled)
            {
                this.Log.DebugFormat(
                    "InteractiveMoveToPreview(): ControlFSM triggered: eventInteractiveTask, eventMoveToPrescan, Slide: {0} of Tray: {1}",
                    slidePos,
                    trayPos);
            }

            // Raised so that bindings re-read IsIdle after the FSM has received the task.
            this.OnPropertyChanged("IsIdle");
        }

        public void InteractiveMoveToScan(int trayPos, int slidePos)
        {
            var fsmInteractiveStopScanData = new FsmData("InteractiveScan", trayPos, slidePos, "eventFinished");
            fsmInteractiveStopScanData.CurrentEvent = Events.FsmEvents["eventInteractiveTask"];
            fsmInteractiveStopScanData.Data = Events.FsmEvents["eventMoveToScan"];
            fsmInteractiveStopScanData.Parent = this.controlFsm;
            this.controlFsm.Trigger(fsmInteractiveStopScanData.CurrentEvent, fsmInteractiveStopScanData);
            if (this.Log.IsDebugEnabled)
            {
                this.Log.DebugFormat(
                    "InteractiveMoveToScan(): ControlFSM triggered: eventInteractiveTask, eventMoveToScan, Slide: {0}  of Tray: {1}",
                    slidePos,
                    trayPos);
            }

            this.OnPropertyChanged("IsIdle");
        }

        public void InteractiveLoadUnload(int trayPos)
        {
            // Loading a tray involves no slide, so -1 is passed as the slide position, and the
            // data name is the same as in InteractiveMoveToScan. No IsIdle notification is raised
            // here.
            var fsmInteractiveLoadTrayData = new FsmData("InteractiveScan", trayPos, -1, "eventFinished");
            fsmInteractiveLoadTrayData.CurrentEvent = Events.FsmEvents["eventInteractiveTask"];
            fsmInteractiveLoadTrayData.Data = Events.FsmEvents["eventLoadTray"];
            fsmInteractiveLoadTrayData.Parent = this.controlFsm;
            this.controlFsm.Trigger(fsmInteractiveLoadTrayData.CurrentEvent, fsmInteractiveLoadTrayData);
            if (this.Log.IsDebugEnabled)
            {
                this.Log.DebugFormat(
                    "InteractiveLoadUnload(): ControlFSM triggered: eventInteractiveTask, eventLoadTray, Tray: {0}",
                    trayPos);
            }
        }

        /// <summary>
        /// Starts a stop preview scanwizard request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="fileLocation">The file location for the result.</param>
        /// <param name="tempProfile">The scan profile.</param>
        public void StartWizardRequest(string request, ScanProfile tempProfile, string fileLocation)
        {
            // Reads the IsPreviewScanRunning and IsScanRunning getters, which query the FSM and
            // refresh the cached fields.
            if (!this.IsPreviewScanRunning && !this.IsScanRunning)
            {
                this.RequestType = request;
                this.WizardProfile = tempProfile;
                this.ResultLocation = fileLocation;

                // The selected slide is derived from the scanner: the slot number of the loaded
                // tray, and the scanner position minus 16 plus 1. So a position value of 16 maps
                // to slide 1 and 19 maps to slide 4. GetNextSlide2Process and EndWizardRequest use
                // the same mapping, so all three address the same slide.
                this.wizardRequestRunning = true;

                // backup original profile of selected slide during wizard request
                // and assign the wizard profile
                SlideItem selectedSlideItem = this.GetSlideItem(
                    this.SlideScanner.ActualSlotNumberOfLoadedTray,
                    (int)this.SlideScanner.ActualSlideScannerPosition - 16 + 1);

                if (selectedSlideItem != null)
                {
                    // The slide's own adapted profile is kept in originalProfile and replaced by
                    // the wizard profile for the length of the request. EndWizardRequest puts the
                    // original back.
                    this.originalProfile = selectedSlideItem.AdaptedProfile2Use;
                    selectedSlideItem.AdaptedProfile2Use = this.WizardProfile;

                    // handle type specifics
                    switch (request)
                    {
                        // A label capture clears the old barcode and label image and removes the
                        // block at index 1, leaving block 0. A preview request removes block 0
                        // instead. Any other request string sets the wizard state but starts no
                        // scan.
                        case "Label":
                            selectedSlideItem.RecognizedBarcode = string.Empty;
                            selectedSlideItem.LabelImage = null;
                            selectedSlideItem.AdaptedProfile2Use.PreScanExperiment.ExperimentBlocks.RemoveAt(1); // remove acquisition block
                            this.StartStopPolluxPreviewScan(true);
                            break;
                        case "Preview":
                            selectedSlideItem.AdaptedProfile2Use.PreScanExperiment.ExperimentBlocks.RemoveAt(0); // remove preview block
                            this.StartStopPolluxPreviewScan(true);
                            break;
                    }
                }
                else
                {
                    // If there is no slide at the scanner position, the request ends at once: the
                    // finished notification is raised and the wizard state is reset.
                    this.EndWizardRequest();
                }
            }
        }

        /// <summary>
        /// Ends the running wizard request.
        /// </summary>
        public void EndWizardRequest()
        {
            if (this.wizardRequestRunning)
            {
                // Observers learn of completion through a property-changed name chosen by request
                // type: Label raises the label name, and every other type raises the preview name.
                this.OnPropertyChanged(this.RequestType.Equals("Label") ? "WizardRequestLabelFinished" : "WizardRequestPreviewFinished");

                SlideItem selectedSlideItem = this.GetSlideItem(
                    this.SlideScanner.ActualSlotNumberOfLoadedTray,
                    (int)this.SlideScanner.ActualSlideScannerPosition - 16 + 1);
                
                // restore original profile of selected slide
                if (selectedSlideItem != null)
                {
                    selectedSlideItem.AdaptedProfile2Use = this.originalProfile;
                }

                // Only label requests delete their result file here, and only when the file
                // exists. Preview result files are left in place.
                if (this.RequestType.Equals("Label") && File.Exists(this.ResultLocation))
                {
                    File.Delete(this.ResultLocation);
                }

                // Clearing the flag returns GetNextSlide2Process to normal slide selection.
                this.wizardRequestRunning = false;
                this.originalProfile = null;
                this.RequestType = string.Empty;
                this.WizardProfile = null;
            }
        }
        
        /// <summary>
        /// Locks or unlock the Pollux door.
        /// </summary>
        /// <param name="lockDoor">
        /// <c>true</c> to lock the door; 
        /// <c>false</c> to unlock the door.
        /// </param>
        /// <returns>
        /// true: if the lock/unlock was executed successfull
        /// false: e.g. door is not ready for execution
        /// </returns>
        public bool LockUnlockLoaderDoor(bool lockDoor)
        {
            // The lock is sent only when the door device exists and is alive. doorIsLocked then
            // records the requested state without reading the door back, and the method returns
            // true. A false result means nothing was sent.
            if (this.loaderDoor != null && this.loaderDoor.IsAlive)
            {
                HardwareFunction lockFunction = this.loaderDoor.Lock(lockDoor);
                lockFunction.Timeout = 1;
                lockFunction.Execute();

                if (this.Log.IsDebugEnabled)
                {
                    this.Log.DebugFormat("ScanManager: LockUnlockLoaderDoor: loader door {0}!", lockDoor ? "locked" : "unlocked");
                }

                this.doorIsLocked = lockDoor;
                return true;
            }

            this.Log.Debug("ScanManager: LockUnlockLoaderDoor: error: door not ready!");
            return false;
        }

        /// <summary>
        /// Gets the next slide to process.
        /// </summary>
        /// <param name="preview">if set to <c>true</c> [preview].</param>
        /// <param name="trayPos">tray Position.</param>
        /// <param name="trayPosNext">The tray position next.</param>
        /// <param name="slidePosNext">The slide position next.</param>
        /// <returns>
        /// a valid SlideItem 
        /// or null if no next Slide could be found
        /// </returns>
        public SlideItem GetNextSlide2Process(bool preview, int trayPos, out int trayPosNext, out int slidePosNext)
        {
            // Both out values stay 0 when no slide is found.
            trayPosNext = 0;
            slidePosNext = 0;

            // During a wizard request only the slide under the scanner is processed. The first
            // call, with trayPos 0, resolves that slide from the scanner. Every later call keeps
            // tray and slide at 0 and looks up position 0 instead.
            if (this.wizardRequestRunning)
            {
                if (trayPos == 0)
                {
                    // tray/slot info is only delivered on the fist slide request
                    trayPosNext = this.SlideScanner.ActualSlotNumberOfLoadedTray;
                    slidePosNext = (int)this.SlideScanner.ActualSlideScannerPosition - 16 + 1;
                }

                return this.GetSlideItem(trayPosNext, slidePosNext);
            }

            // A preview processes slides up to Slide_New and a scan processes slides up to
            // Slide_Previewed; the <= comparisons rely on the numeric order of SlideState. Slides
            // in Slide_InputRequired are skipped for scans.
            SlideState targetState = SlideState.Slide_Previewed;
            if (preview)
            {
                targetState = SlideState.Slide_New;
            }

            // A non-positive tray position searches all trays in collection order and returns the
            // first matching slide. A positive position searches only the tray at that position
            // and returns null when that tray has nothing left, without moving on to the next
            // tray.
            if (trayPos <= 0)
            {
                foreach (TrayItem tI in this.TrayItems)
                {
                    foreach (SlideItem sI in tI.SlideItems)
                    {
                        if (sI.IsSelectedforProcessing && sI.SlideProcessingState <= targetState)
                        {
                            if (targetState == SlideState.Slide_Previewed &&
                                sI.SlideProcessingState == SlideState.Slide_InputRequired)
                            {
                                continue;
                            }

                            trayPosNext = tI.Position;
                            slidePosNext = sI.SlideOnFramePos;

                            // Choosing a slide also refreshes the total progress and resets the
                            // slide's own progress. The preview flag passed here comes from the
                            // FSM, not from the preview argument.
                            this.SetScanProgressJob(this.CalculateScanProgressJob());

                            // initialize scan progress of slide
                            sI.InitializeProgress(this.IsPreviewScanRunning);

                            return sI;
                        }
                    }
                }
            }
            else
            {
                // Looks the tray up by position, so the order of TrayItems does not matter.
                var nextTrayItem = this.GetTrayItem(trayPos);
                if (nextTrayItem == null)
                {
                    return null;
                }

                foreach (SlideItem sI in nextTrayItem.SlideItems)
                {
                    if (sI.IsSelectedforProcessing && sI.SlideProcessingState <= targetState)
                    {
                        if (targetState == SlideState.Slide_Previewed &&
                            sI.SlideProcessingState == SlideState.Slide_InputRequired)
                        {
                            continue;
                        }

                        trayPosNext = nextTrayItem.Position;
                        slidePosNext = sI.SlideOnFramePos;

                        this.SetScanProgressJob(this.CalculateScanProgressJob());

                        // initialize scan progress of slide
                        sI.InitializeProgress(this.IsPreviewScanRunning);

                        return sI;
                    }
                }
            }

            return null;
        }

        public string CreateName(SlideItem slide)
        {
            var name = string.Empty;

            // Convention naming hands the placeholder to the naming rule. Without a rule, the name
            // becomes tray-slide, for example 2-5 for slide 5 on tray 2. Manual naming with an
            // empty name also yields tray-slide, while manual naming with an existing name returns
            // an empty string.
            if (slide.Naming == NamingConvention.Automatic)
            {
                name = "RecognizedCode"; // used to identify where scan manager need to merge recognized code.
                var naming = SelectedNamingFormat;
                if (naming != null)
                {
                    name = naming.CreateNewName(string.Empty, name);
                }
                else
                {
                    var tray = slide.FrameOnTrayPos;
                    name = tray + "-" + slide.SlideOnFramePos;
                    this.Log.Error("CreateName(): NamingRule not available! Default name created");
                }
            }
            else if (string.IsNullOrEmpty(slide.Name))
            {
                var tray = slide.FrameOnTrayPos;
                name = tray + "-" + slide.SlideOnFramePos;
            }

            if (this.Log.IsDebugEnabled)
            {
                this.Log.DebugFormat("CreateName(): for Slide {0}-{1} : {2}!", slide.FrameOnTrayPos, slide.SlideOnFramePos, name);
            }

            return name;
        }

        public bool IsPreviewAvailable(int trayPos, int slidePos)
        {
            var ret = false;
            SlideState previewedState = SlideState.Slide_Previewed;

            // Both positions are 1-based. Zero or negative values are logged as errors and return
            // false before any lookup.
            if (trayPos <= 0)
            {
                this.Log.ErrorFormat("IsPreviewAvailable(): Tray position parameter is wrong! {0}", trayPos);
                return false;
            }

            if (slidePos <= 0)
            {
                this.Log.ErrorFormat("IsPreviewAvailable(): Slide position parameter is wrong! {0}", slidePos);
                return false;
            }

            var selectedSlide = this.GetSlideItem(trayPos, slidePos);

            // A preview counts as available only for selected slides whose state is
            // Slide_Previewed or later in SlideState order.
            if (selectedSlide != null && selectedSlide.IsSelectedforProcessing && selectedSlide.SlideProcessingState >= previewedState)
            {
                ret = true;
            }

            return ret;
        }

        public void SetNewDefaultProfile(ScanProfile newDefaultProfile)
        {
            var sw = new StopwatchTracer();

            // Only slides still in Slide_New receive the new profile; previewed or scanned slides
            // keep the profile they ran with. Assigning null first means the final assignment is
            // always a change, even when the same profile instance is passed again.
            foreach (TrayItem tI in this.TrayItems)
            {
                foreach (SlideItem sI in tI.SlideItems)
                {
                    if (sI.SlideProcessingState == SlideState.Slide_New)
                    {
                        sI.Profile2Use = null;
                        sI.Profile2Use = newDefaultProfile;
                    }
                }
            }

            if (this.Log.IsDebugEnabled)
            {
                this.Log.DebugFormat("SetNewDefaultProfile(): assigning {0} to all runs {1} sec!", newDefaultProfile.Name, sw.GetElapsedSeconds());
            }
        }

        public TrayItem GetTrayItem(int position)
        {
            return this.TrayItems.Find(position);
        }

        public SlideItem GetSlideItem(int trayPos, int slidePos)
        {
            // Exceptions from the tray and slide lookups are logged and turned into a null result,
            // so callers only need a null check.
            try
            {
                var tempTray = this.GetTrayItem(trayPos);
                if (tempTray != null)
                {
                    return tempTray.GetSlideItem(slidePos);
                }
            }
            catch (Exception e)
            {
                this.Log.ErrorFormat("GetSlideItem(): Exception: {0}", e);
            }

            return null;
        }

        public void SetSlideProcessingState(int trayPos, int slidePos, SlideState slState)
        {
            try
            {
                var tempTray = this.GetTrayItem(trayPos);
                if (tempTray != null)
                {
                    var tempSlide = tempTray.GetSlideItem(slidePos);
                    if (tempSlide != null)
                    {
                        tempSlide.SlideProcessingState = slState;
                    }

                    // The tray's working state is recomputed from its slides and sent to the tray
                    // changer asynchronously, even when the slide itself was not found.
                    this.trayChanger.SetWorkingState(trayPos, tempTray.UpdateAndGetTrayItemWorkingState())
                        .ExecuteAsync();
                }
            }
            catch (Exception e)
            {
                this.Log.ErrorFormat("SetSlideProcessingState(): Exception: {0}", e);
            }
        }

        public void SetSlideScannerWorkingState(SlideScannerWorkingStates slState)
        {
            // Exceptions from the scanner are logged and swallowed, so callers get no failure
            // signal.
            try
            {
                this.SlideScanner.SlideScannerWorkingState = slState;
                this.SlideScanner.Apply();
            }
            catch (Exception e)
            {
                this.Log.ErrorFormat("SetSlideScannerWorkingState(): Exception: {0}", e);
            }
        }

        public ScanProfile GetScanProfile(int trayPos, int slidePos)
        {
            try
            {
                var tempTray = this.GetTrayItem(trayPos);
                if (tempTray != null)
                {
                    var tempSlide = tempTray.GetSlideItem(slidePos);
                    if (tempSlide != null)
                    {
                        // AdaptProfile runs only when no adapted profile exists yet; later calls
                        // return the stored one.
                        if (tempSlide.AdaptedProfile2Use == null)
                        {
                            tempSlide.AdaptProfile();
                        }

                        return tempSlide.AdaptedProfile2Use;
                    }
                }
            }
            catch (Exception e)
            {
                this.Log.ErrorFormat("GetScanProfile(): Exception: {0}", e);
            }

            return null;
        }

        public void UpdateTrayItemState(int trayPos)
        {
            // No null check is made, so trayPos must name an existing tray.
            this.trayChanger.SetWorkingState(trayPos, this.GetTrayItem(trayPos).UpdateAndGetTrayItemWorkingState())
                .ExecuteAsync();
        }

        public void RestoreDefaultTrayOrder()
        {
            this.TrayItems.RestoreDefaultOrder();
            // Raised by name so that bindings on FilteredTrayItems re-read the reordered
            // collection.
            this.OnPropertyChanged("FilteredTrayItems");
        }

        /// <summary>
        /// Stops the fluorescense illumination.
        /// </summary>
        public void StopFluorescenseIllumination()
        {
            if (this.Log.IsDebugEnabled)
            {
                this.Log.Debug("ScanManager: StopFluorescenseIllumination");
            }

            // All shutdown parameters go into one group and are applied in a single synchronous
            // call. Devices that are absent or not alive are left out, and if neither device is
            // alive nothing is sent.
            ParameterCollectionGroup lightSource = null;

            var colibri = DeviceManager.Instance.FindDevice(ComponentIds.Colibri);
            if (colibri != null && colibri.IsAlive)
            {
                if (lightSource == null)
                {
                    lightSource = new ParameterCollectionGroup();
                }

                // One activated IsEnabled=false parameter instance is shared by all four LED
                // collections.
                Parameter lightSourceParameterOff = new Parameter("IsEnabled", false);
                lightSourceParameterOff.IsActivated = true;
                ParameterCollection pc1 = new ParameterCollection(ComponentIds.LED1)
                                              {
                                                  IsEventRoutingEnabled = true,
                                                  Name = "LED1"
                                              };

                pc1.Add(lightSourceParameterOff);
                lightSource.Add(pc1);

                ParameterCollection pc2 = new ParameterCollection(ComponentIds.LED2)
                                              {
                                                  IsEventRoutingEnabled = true,
                                                  Name = "LED2"
                                              };

                pc2.Add(lightSourceParameterOff);
                lightSource.Add(pc2);

                ParameterCollection pc3 = new ParameterCollection(ComponentIds.LED3)
                                              {
                                                  IsEventRoutingEnabled = true,
                                                  Name = "LED3"
                                              };

                pc3.Add(lightSourceParameterOff);
                lightSource.Add(pc3);

                ParameterCollection pc4 = new ParameterCollection(ComponentIds.LED4)
                                              {
                                                  IsEventRoutingEnabled = true,
                                                  Name = "LED4"
                                              };

                pc4.Add(lightSourceParameterOff);
                lightSource.Add(pc4);
            }

            var shutter = DeviceManager.Instance.FindDevice(ComponentIds.HXP120Shutter);
            if (shutter != null && shutter.IsAlive)
            {
                if (lightSource == null)
                {
                    lightSource = new ParameterCollectionGroup();
                }

                var shutterParameterClosed = new ParameterCollection(ComponentIds.HXP120Shutter)
                                                 {
                                                     IsEventRoutingEnabled = true,
                                                     Name = "HXP120Shutter"
                                                 };

                var shutterParam = new Parameter("IsClosed", true);
                shutterParam.IsActivated = true;
                shutterParameterClosed.Add(shutterParam);

                lightSource.Add(shutterParameterClosed);
            }

            if (lightSource != null)
            {
                var stopIllu = new HardwareSetting(lightSource);
                stopIllu.ApplyToServiceSync(500);
            }
        }

        /// <summary>
        /// Validates and creates any other device parameter required for executing the experiment.
        /// Methods uses scanProfile.ScanProfileCommonData data to check hardware. 
        /// On succeed validation 'cameraAdapterComponentId' is filled and method return value is true.
        /// </summary>
        public bool ValidateExperimentData(ScanProfile scanProfile, ScanExperiments type, bool isHardwareStateValid, out string cameraAdapterComponentId)
        {
            // Works on the first block of the chosen experiment, which must be an
            // AcquisitionBlock. It returns false when the experiment or block is missing, when
            // channels use different cameras, when camera parameters are missing or when the
            // camera is not connected. Otherwise it edits the profile in place and returns true.
            cameraAdapterComponentId = string.Empty;
            HardwareExperiment experiment = scanProfile.GetExperiment(type);
            ScanProfileCommonData dac = scanProfile.ScanProfileCommonData;

            if (experiment != null)
            {
                AcquisitionBlock actualAcquisition = experiment.ExperimentBlocks[0] as AcquisitionBlock;
                if (actualAcquisition != null)
                {
                    AcquisitionModeSetup amSetup =
                        actualAcquisition.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
                    FocusSetup focusSetup = actualAcquisition.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;

                    // The multi-track setup is dereferenced without a null check, so it must
                    // exist. The focus map and line scan setups may be absent.
                    DimensionSetup track = actualAcquisition.GetDimensionSetup(typeof(MultiTrackSetup));
                    DimensionSetup focus = actualAcquisition.GetDimensionSetup(typeof(FocusMapSetup));
                    DimensionSetup lineScan = actualAcquisition.GetDimensionSetup(typeof(LineScanSetup));

                    CameraFrameSetup imSetup = null;
                    ComponentId camId = null;
                    Camera camera = null;
                    ParameterCollection camParams = null;

                    // Every later check and adjustment runs only when multi-track is activated.
                    // Otherwise the method returns true without touching the profile.
                    if (track.IsActivated)
                    {
                        var multiTrackSetup = track as MultiTrackSetup;

                        // check if all tracks us the same camera for data aquisition
                        if (multiTrackSetup != null && multiTrackSetup.Tracks.Count > 0 && multiTrackSetup.Tracks[0].Channels.Count > 0)
                        {
                            CameraFrameSetup cImSetup = null;
                            bool wrongCam = false;

                            foreach (TrackSetup t in multiTrackSetup.Tracks)
                            {
                                foreach (ChannelSetup c in t.Channels)
                                {
                                    cImSetup = c.DataGrabberSetup as CameraFrameSetup;

                                    if (camId == null)
                                    {
                                        if (cImSetup != null)
                                        {
                                            camId = cImSetup.SelectedImagingDevice;
                                            imSetup = cImSetup;
                                        }

                                        continue;
                                    }

                                    if (cImSetup != null)
                                    {
                                        wrongCam |= (cImSetup == null || camId != cImSetup.SelectedImagingDevice);
                                    }
                                }

                                if (wrongCam)
                                {
                                    break;
                                }
                            }

                            if (wrongCam)
                            {
                                this.Log.Error("ValidateExperimentData(): Channels contain different cameras!!");
                                return false;
                            }
                        }

                        // set parameters
                        if (amSetup != null && camId != null)
                        {
                            // Camera parameters come from the detector group of the acquisition
                            // mode setup, keyed by camId. Without them validation fails.
                            camParams = amSetup.DetectorsParameterGroup.Find(camId);
                        }

                        if (camParams == null)
                        {
                            this.Log.Error("ValidateExperimentData(): Camera parameter of selected camera not found!");
                            return false;
                        }

                        // A selected device that differs from the tracks' camera is corrected to
                        // that camera instead of failing validation.
                        if (amSetup.SelectedImagingDevice != camId)
                        {
                            this.Log.Warn("ValidateExperimentData(): Configured camera not selected!");
                            amSetup.SelectedImagingDevice = camId;
                        }

                        // get camera
                        ObservableCollection<Camera> devices = new ObservableCollection<Camera>();
                        // Without a microscope the device list stays empty, and validation fails
                        // below as camera not connected.
                        if (Microscope.Instance != null)
                        {
                            devices = new ObservableCollection<Camera>(AcquisitionDeviceManager.Instance.ImagingDevices.OfType<Camera>());
                        }

                        foreach (Camera cam in devices)
                        {
                            if (cam.ComponentId.Equals(camId))
                            {
                                camera = cam;

                                try
                                {
                                    // The adapter is the predecessor of the camera in its
                                    // observation path. If that chain cannot be resolved, only a
                                    // warning is logged and the id stays empty, which later leaves
                                    // the port changer at position 0.
                                    cameraAdapterComponentId = camera.ObservationPath.Predecessor.ComponentId.Id;
                                }
                                catch (Exception ex)
                                {
                                    this.Log.WarnFormat("ValidateExperimentData(): No camera adapter found. Exception: {0}", ex);
                                }

                                break;
                            }
                        }

                        if (camera != null)
                        {
                            // grayscale shading corretion depends on preference!
                            if (type != ScanExperiments.ScanTL || !scanProfile.IsFluorescense)
                            {
                                // Shading reference is handled for every experiment except the TL
                                // experiment of a fluorescence profile, and only while the
                                // hardware state is valid. If the ShadingReference parameter is
                                // true but the camera reports shading reference as not enabled,
                                // the camera, the parameter and the frame setup are all switched
                                // off so that they agree.
                                if (imSetup != null)
                                {
                                    if (isHardwareStateValid)
                                    {
                                        var sr = camParams.Find("ShadingReference");
                                        bool setting = false;
                                        if (sr != null)
                                        {
                                            setting = sr.ToBooleanValue(false);
                                        }

                                        if (setting)
                                        {
                                            if (camera.IsShadingReferenceEnabled)
                                            {
                                                imSetup.IsShadingReferenceUsed = true;
                                            }
                                            else
                                            {
                                                camera.IsShadingReference = false;
                                                sr.SetValue(false);
                                                imSetup.IsShadingReferenceUsed = false;
                                            }
                                        }
                                        else
                                        {
                                            imSetup.IsShadingReferenceUsed = false;
                                        }
                                    }
                                }
                            }

                            // Max trigger rate with safety margin
                            if ((focus != null && focus.IsActivated) ||
                                (lineScan != null && lineScan.IsActivated))
                            {
                                // the calculated maxFrameRate might be larger than maxFrameRate of the camera.
                                var maxFr = camera.TargetParameterGroup.Find(
                                    camera.ComponentId,
                                    "MaxTriggerFrameRate");

                                // The maximum trigger rate comes from the camera's
                                // MaxTriggerFrameRate parameter, with 10 used if the value cannot
                                // be converted. Failing that, two camera names matched by
                                // substring get fixed rates. Any other camera leaves 0, which
                                // skips rate limiting and only logs an error.
                                double maxFrameRate = 0;
                                // The profile factors are percentages, so 80 becomes 0.8.
                                double focusRatePerCent = dac.FrameRateFactorFocusMapInPercent / 100.0;
                                double scanRatePerCent = dac.FrameRateFactorLineScanInPercent / 100.0;

                                if (maxFr != null)
                                {
                                    maxFrameRate = maxFr.ToDoubleValue(10.0);
                                }
                                else if (camera.Configuration.UniqueName.Contains("CydaViaMR"))
                                {
                                    maxFrameRate = 12.0;
                                }
                                else if (camera.Configuration.UniqueName.Contains("C11440"))
                                {
                                    maxFrameRate = 100.0;
                                }

                                // Exposure times below the camera minimum are raised to that
                                // minimum in both the frame setup and the camera parameter, so the
                                // rate formulas below never use a smaller exposure.
                                imSetup.ExposureTime = imSetup.ExposureTime < camera.MinExposureTime ? camera.MinExposureTime : imSetup.ExposureTime;
                                var expTimePar = camParams.Find("ExposureTime");
                                if (expTimePar.ToDoubleValue() < camera.MinExposureTime)
                                {
                                    expTimePar.SetValue(camera.MinExposureTime);
                                }

                                if (maxFrameRate > 0)
                                {
                                    // safeOffset is the part of the frame period left after the
                                    // minimum exposure. Each rate gets two caps: maxFrameRate
                                    // times the factor, and 1000 / (exposure + safeOffset).
                                    // Example: a rate of 100 and a minimum exposure of 1 give
                                    // safeOffset 9. With an 80 percent factor the first cap is 80,
                                    // and an exposure of 20 caps at 1000 / 29, about 34.5, so a
                                    // requested 50 ends at 34.5.
                                    double safeOffset = 1000.0 / maxFrameRate - camera.MinExposureTime;

                                    if (focus != null && focus.IsActivated)
                                    {
                                        FocusMapSetup fmSetup = focus as FocusMapSetup;

                                        if (fmSetup.ScanFrameRate > maxFrameRate * focusRatePerCent)
                                        {
                                            fmSetup.ScanFrameRate = maxFrameRate * focusRatePerCent;
                                            this.Log.WarnFormat("ValidateExperimentData(): MaxFrameRate in focusMapSetup reduced to {0} because of FrameRateFactor!", fmSetup.ScanFrameRate);
                                        }

                                        if (fmSetup.ScanFrameRate > 1000 / (expTimePar.ToDoubleValue() + safeOffset))
                                        {
                                            fmSetup.ScanFrameRate = 1000 / (expTimePar.ToDoubleValue() + safeOffset);
                                            this.Log.WarnFormat("ValidateExperimentData(): MaxFrameRate in focusMapSetup reduced to {0} because of exposure time!", fmSetup.ScanFrameRate);
                                        }
                                   }

                                    // Line scan gets the same two caps, using its own percentage
                                    // factor.
                                    if (lineScan != null && lineScan.IsActivated)
                                    {
                                        LineScanSetup lineScanSetup = lineScan as LineScanSetup;

                                        if (lineScanSetup.ScanFrameRate > maxFrameRate * scanRatePerCent)
                                        {
                                            lineScanSetup.ScanFrameRate = maxFrameRate * scanRatePerCent;
                                            this.Log.WarnFormat("ValidateExperimentData(): MaxFrameRate in lineScanSetup reduced to {0} because of FrameRateFactor!", lineScanSetup.ScanFrameRate);
                                        }

                                        if (lineScanSetup.ScanFrameRate > 1000 / (expTimePar.ToDoubleValue() + safeOffset))
                                        {
                                            lineScanSetup.ScanFrameRate = 1000 / (expTimePar.ToDoubleValue() + safeOffset);
                                            this.Log.WarnFormat("ValidateExperimentData(): MaxFrameRate in focusMapSetup reduced to {0} because of exposure time!", lineScanSetup.ScanFrameRate);
                                        }
                                    }
                                }
                                else
                                {
                                    this.Log.Error("ValidateExperimentData(): Cannot determine maxFrameRate!");
                                }
                                
                                // Hardware triggering is switched on whenever a focus map or line
                                // scan is active, and a missing Trigger or TriggerMode parameter
                                // is added. The mode number is chosen by camera model substring. A
                                // camera that matches none keeps its existing mode, or 0 if the
                                // parameter was just added.
                                var trigg = camParams.Find("Trigger");
                                var triggmode = camParams.Find("TriggerMode");

                                if (trigg == null)
                                {
                                    trigg = new Parameter("Trigger", true);
                                    camParams.Add(trigg);
                                }
                                else
                                {
                                    trigg.SetValue(true);
                                }

                                if (triggmode == null)
                                {
                                    triggmode = new Parameter("TriggerMode", 0);
                                    camParams.Add(triggmode);
                                }

                                if (camera.Configuration.Model.Contains("Hitachi"))
                                {
                                    triggmode.SetValue(2);
                                }
                                else if (camera.Configuration.Model.Contains("CydaViaMR"))
                                {
                                    triggmode.SetValue(1);
                                }
                                else if (camera.Configuration.Model.Contains("CydaViaIC"))
                                {
                                    triggmode.SetValue(0);
                                }
                                else if (camera.Configuration.Model.Contains("C11440"))
                                {
                                    triggmode.SetValue(3);
                                }
                            }
                        }
                        else
                        {
                            this.Log.Error("ValidateExperimentData(): Selected camera not connected on this system!");
                            return false;
                        }

                        // assign camera adapter to "before" hardware setting
                        foreach (HardwareSetting hS in experiment.HardwareSettingsPool)
                        {
                            // Every hardware setting in the pool is shortened. The one named as
                            // the experiment's before setting then gets the port changer position
                            // whose mirror configuration has the camera adapter as successor.
                            hS.ShortenThisInstance();
                            if (hS.Name.Equals(experiment.BeforeHardwareSettingName))
                            {
                                var camPortChanger = hS.ParameterCollections.Find(ComponentIds.CameraPortChanger);
                                int pos = 0;
                                string positionName = string.Empty;
                                var camPortCh =
                                    Microscope.Instance.GetDeviceByLocation("MTBCameraPortChanger") as CameraPortChanger;
                                // If no mirror successor matches the adapter id, position 0 and an
                                // empty name are written.
                                foreach (ChangerElementConfiguration camConfig in camPortCh.Configuration.ChangerElements)
                                {
                                    MirrorConfiguration camAd = camConfig as MirrorConfiguration;
                                    if (camAd != null && camAd.SuccessorId.Equals(cameraAdapterComponentId, StringComparison.Ordinal))
                                    {
                                        pos = camAd.Position;
                                        positionName = camAd.UniqueName;
                                        break;
                                    }
                                }

                                // The port changer collection and its Position and PositionName
                                // parameters are created and activated when absent. Existing ones
                                // are only updated.
                                if (camPortChanger == null)
                                {
                                    var pc = new ParameterCollection(ComponentIds.CameraPortChanger)
                                                 {
                                                     IsEventRoutingEnabled = true
                                                 };

                                    camPortChanger = pc;
                                    hS.ParameterCollections.Add(camPortChanger);
                                }

                                var positionParam = camPortChanger.Find("Position");
                                if (positionParam != null)
                                {
                                    if (positionParam.ToInt32Value() != pos)
                                    {
                                        positionParam.SetValue(pos);
                                    }
                                }
                                else
                                {
                                    positionParam = new Parameter("Position", pos);
                                    positionParam.IsActivated = true;
                                    camPortChanger.Add(positionParam);
                                }

                                var positionNameParam = camPortChanger.Find("PositionName");
                                if (positionNameParam != null)
                                {
                                    if (!Equals(positionNameParam, positionName))
                                    {
                                        positionNameParam.SetValue(positionName);
                                    }
                                }
                                else
                                {
                                    positionNameParam = new Parameter("PositionName", positionName);
                                    positionNameParam.IsActivated = true;
                                    camPortChanger.Add(positionNameParam);
                                }
                            }
                            else if (hS.Name.Equals("HardwareAfter"))
                            {
                                // raise exposure end event at acquisition end - not at executing after acq settings
                                ParameterCollection exposureEndEvent = hS.ParameterCollections.Find(ComponentIds.TriggerCard);
                                // HardwareAfter receives a trigger card reset collection only when
                                // it has no trigger card collection yet. An existing one stays in
                                // the setting as it is.
                                if (exposureEndEvent == null)
                                {
                                    hS.ParameterCollections.Add(this.TriggerHelper.CreateTriggerCardResetCollection());
                                }
                                else
                                {
                                    exposureEndEvent = this.TriggerHelper.CreateTriggerCardResetCollection();
                                }
                            }
                        }

                        // For every experiment except the preview, the sample holder's allowed
                        // scan area is the profile's current software limit shrunk horizontally by
                        // the line scan forerun. Example: a forerun of 300 inflates by -300, so a
                        // rectangle spanning 0 to 60000 becomes 300 to 59700. A zero-size result
                        // becomes Rect.Empty.
                        if (type != ScanExperiments.PreScan)
                        {
                            double forerun = 0.0;
                            if (lineScan != null && lineScan.IsActivated)
                            {
                                LineScanSetup lineScanSetup = lineScan as LineScanSetup;
                                forerun = -1.0 * Math.Abs(lineScanSetup.PositioningForerun);
                            }

                            var regions = actualAcquisition.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;
                            if (regions != null && regions.SampleHolder != null)
                            {
                                var clippingRect = scanProfile.SwLimitCurrent;

                                clippingRect.Inflate(forerun, 0);
                                if (clippingRect.Size.Equals(new Size(0, 0)))
                                {
                                    clippingRect = Rect.Empty;
                                }

                                regions.SampleHolder.TileRegionAllowedScanArea = clippingRect;

                                this.Log.DebugFormat("ValidateExperimentData(): Set region clipping rectangle: {0}", clippingRect);
                            }
                        }

                        // Focus map passes adjust the software autofocus region. With the FFT
                        // sharpness measure, a region narrower than 10 is widened to 512 by 512;
                        // any other measure gets a 1 by 1 region.
                        if (type == ScanExperiments.FocusMap || type == ScanExperiments.FocusMapFine)
                        {
                            if (focus != null && focus.IsActivated)
                            {
                                FocusMapSetup fmSetup = focus as FocusMapSetup;

                                if (focusSetup != null)
                                {
                                    if (fmSetup.SharpnessMeasureSet.Name.Equals("FFT"))
                                    {
                                        // adjust autofocus region size to prevent focus from running in FFT window
                                        if (focusSetup.SoftwareAutofocusParameters.AutofocusRegion.Size.Width < 10.0)
                                        {
                                            focusSetup.SoftwareAutofocusParameters.AutofocusRegion = new Rect(0, 0, 512, 512);
                                        }
                                    }
                                    else
                                    {
                                        focusSetup.SoftwareAutofocusParameters.AutofocusRegion = new Rect(0, 0, 1, 1);
                                    }
                                }
                            }

                            // no result updates required for TL fluorescence pre- and final scan 
                            if (scanProfile.IsFluorescense && focusSetup != null)
                            {
                                // For fluorescence profiles that do not use the RAC option for
                                // this pass, single positioned regions are sent to the client. The
                                // fine pass, or a coarse pass without a prescan preview, stops
                                // after the support points are determined. With the RAC option on,
                                // cumulated positions are used and nothing is sent to the client.
                                if ((type == ScanExperiments.FocusMap && (!scanProfile.UseRACCoarse)) ||
                                    (type == ScanExperiments.FocusMapFine && (!scanProfile.UseRACFine)))
                                {
                                    focusSetup.FocusStrategy.IsUpdatePositionedRegionsToClientEnabled = true;
                                    focusSetup.FocusStrategy.PositionedRegionsUpdateMode = PositionedRegionsUpdateMode.SinglePositions;
                                    focusSetup.FocusStrategy.BreakAfterSupportPointsDetermination = false;

                                    // short cut of prescan experiment because coarse autofocus scan is 
                                    // executed only to accurately determine autofocus regions min/max Z values used by fine autofocus scan
                                    if (type == ScanExperiments.FocusMapFine || !scanProfile.MakePrescanPreview)
                                    {
                                        focusSetup.FocusStrategy.BreakAfterSupportPointsDetermination = true;
                                    }
                                }
                                else
                                {
                                    focusSetup.FocusStrategy.IsUpdatePositionedRegionsToClientEnabled = false;
                                    focusSetup.FocusStrategy.PositionedRegionsUpdateMode = PositionedRegionsUpdateMode.CumulatedPositions;
                                    focusSetup.FocusStrategy.BreakAfterSupportPointsDetermination = false;
                                }
                            }

                            // Autofocus notifications are suppressed for both focus map passes
                            // regardless of fluorescence, when focusSetup is present.
                            if (focusSetup != null)
                            {
                                focusSetup.FocusStrategy.ErrorNotificationHints = FocusErrorNotificationHints.PreventAutofocusNotifications;
                            }
                        }
                    }
                }
                else
                {
                    this.Log.Error("ValidateExperimentData(): experiment doesn't contain an AcquisitionBlock!!!");
                    return false;
                }
            }
            else
            {
                this.Log.Error("ValidateExperimentData(): experiment is missing!!!");
                return false;
            }

            return true;
        }

        public void ImportScanData(string fileName)
        {
            // Each configuration entry holds the tray position, slide position, slide name,
            // profile file name and scene names as Item1 to Item5. Only slides still in Slide_New
            // take imported values. A missing slide, a started slide or a missing profile file
            // each add a line to a summary, which goes to the local event log as a warning if any
            // line was added.
            this.IsImportRunning = true;
            this.Log.InfoFormat("ImportScanData(): ScanManager import function called for file: {0}", fileName);
            var informationLog = new System.Text.StringBuilder();
            string configMessage = string.Empty;
            bool warningOccured = false;

            ImportScanData impScData = new ImportScanData(fileName);
            impScData.ImportData();

            // Getting ScanProfiles
            var scanProfilesPath = System.IO.Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonApplicationData), ScanProfileCollection.SubFolder);
            var scanProfileCol = ApplicationDocumentManager.Instance.Categories["ScanProfile"];

            foreach (Tuple<int, int, string, string, Collection<string>> inputImage in impScData.Configuration)
            {
                var foundSlideItem = this.GetSlideItem(inputImage.Item1, inputImage.Item2);
                if (foundSlideItem != null)
                {
                    if (foundSlideItem.SlideProcessingState == SlideState.Slide_New)
                    {
                        if (!inputImage.Item4.Equals(string.Empty))
                        {
                            // The profile name is resolved inside the scan profile subfolder of
                            // the common application folder and given the scan profile extension,
                            // so any extension written in the import data is replaced.
                            var tempPath = System.IO.Path.Combine(scanProfilesPath, inputImage.Item4);
                            tempPath = System.IO.Path.ChangeExtension(tempPath, ScanProfile.Extension);
                            if (System.IO.File.Exists(tempPath))
                            {
                                ScanProfile sP = scanProfileCol.Open(tempPath) as ScanProfile;
                                foundSlideItem.Profile2Use = sP;
                            }
                            else
                            {
                                configMessage = "Slide on tray position: " + inputImage.Item1 + ", slide position: " + inputImage.Item2 + ":  configured profile not found: " + tempPath + "!";
                                informationLog.AppendLine(configMessage);
                                log.Warn(configMessage);
                                warningOccured = true;
                            }
                        }

                        // A non-empty imported name switches the slide to manual naming, so
                        // CreateName no longer builds a convention name for it.
                        if (!inputImage.Item3.Equals(string.Empty))
                        {
                            foundSlideItem.Name = inputImage.Item3;
                            foundSlideItem.Naming = NamingConvention.Manually;
                        }

                        if (inputImage.Item5 != null && inputImage.Item5.Count > 0)
                        {
                            // The scene names go into the adapted profile produced by
                            // AdaptProfile, which is called after the profile assignment above.
                            foundSlideItem.AdaptProfile();
                            foundSlideItem.AdaptedProfile2Use.ScanProfileCommonData.UseImportedSceneNames = true;
                            foundSlideItem.AdaptedProfile2Use.ScanProfileCommonData.SceneNames = inputImage.Item5;
                        }
                    }
                    else
                    {
                        configMessage = "Slide on tray position: " + inputImage.Item1 + ", slide position: " + inputImage.Item2 + " is not in state New, import of configuration skipped!";
                        informationLog.AppendLine(configMessage);
                        log.Warn(configMessage);
                        warningOccured = true;
                    }
                }
                else
                {
                    configMessage = "No slide on tray position: " + inputImage.Item1 + ", slide position: " + inputImage.Item2 + " found, import of configuration skipped!";
                    informationLog.AppendLine(configMessage);
                    log.Warn(configMessage);
                    warningOccured = true;
                }
            }

            informationLog.AppendLine("Scan data import finished");

            log.Info("Scan configuration based on import data finished");
            LocalEventLog.Instance.Add(
                new UserInformation(
                    warningOccured ? UserInformationType.Warning : UserInformationType.Info,
                    informationLog.ToString()));

            this.IsImportRunning = false;
        }

        #endregion

        #region Methods

        private void CreateScanProgressJob()
        {
            // Replaces any previous job in the application job manager, zeroes both slide counters
            // and starts at 1 percent. The job reads totalScanProgress through a delegate, so
            // later SetScanProgressJob calls show up without touching the job. The error delegate
            // always returns null, and cancelling calls CancelScan.
            if (this.totalScanProgressJob != null)
            {
                ApplicationJobManager.Instance.Remove(this.totalScanProgressJob);
            }

            Exception error = null;
            this.completedSlideItemsCount = 0;
            this.totalSlideItemsCount = 0;
            this.totalScanProgress = 1;

            this.totalScanProgressJob = ProgressJob.Create(() => this.totalScanProgress, () => error, this.CancelScan);
            this.totalScanProgressJob.Name = Localizer.Instance.GetGroupedString("PolluxSlidesViewControl", "ProgressScanTitle", "Scan");
            // The message is fixed when the job is created. SetScanProgressJob creates a job only
            // when none exists, and only ResetScanProgressJob removes it, so a job that is not
            // reset keeps its text and counters into the next run.
            this.totalScanProgressJob.Message = Localizer.Instance.GetGroupedString("PolluxSlidesViewControl", "ProgressScanCompletion", this.isPreviewProgress ? "Preview completion..." : "Scan completion...");
            ApplicationJobManager.Instance.Add(this.totalScanProgressJob);
        }

        private void CancelScan()
        {
            // Cancelling reuses the toggle methods, which stop whatever is running.
            if (this.IsPreviewScanRunning)
            {
                this.StartStopPolluxPreviewScan(false);
            }

            if (this.IsScanRunning)
            {
                this.StartStopPolluxScan();
            }
        }

        private double CalculateScanProgressJob()
        {
            // The total of selected slides still to process is counted once, on the first call
            // after the counters were zeroed, using the same state limit as GetNextSlide2Process.
            // The result is completed divided by total; for example, 3 completed of 8 gives 0.375.
            // With no matching slides it returns 0.01.
            var progress = 0.01;
            SlideState targetState = SlideState.Slide_Previewed;
            if (this.IsPreviewScanRunning)
            {
                targetState = SlideState.Slide_New;
            }

            if (this.totalSlideItemsCount == 0)
            {
                foreach (TrayItem tI in this.TrayItems)
                {
                    foreach (SlideItem sI in tI.SlideItems)
                    {
                        if (sI.IsSelectedforProcessing && sI.SlideProcessingState <= targetState)
                        {
                            this.totalSlideItemsCount++;
                        }
                    }
                }
            }

            if (this.totalSlideItemsCount != 0)
            {
                progress = (double)this.completedSlideItemsCount / this.totalSlideItemsCount;
            }

            return progress;
        }

        private void SetScanProgressJob(double progress)
        {
            if (this.totalScanProgressJob == null)
            {
                this.CreateScanProgressJob();
            }

            // The fraction is converted to percent and clamped to 1..99, so 0.375 shows as 37.5, 0
            // as 1 and 1.0 as 99.
            this.totalScanProgress = Math.Min(Math.Max(1.0, progress * 100.0), 99.0);
        }

        public void ResetScanProgressJob()
        {
            // Shows 100 percent and removes the job, so the next SetScanProgressJob creates a
            // fresh job with zeroed counters.
            this.completedSlideItemsCount = 0;
            this.totalScanProgress = 100.0;

            if (this.totalScanProgressJob != null)
            {
                ApplicationJobManager.Instance.Remove(this.totalScanProgressJob);
                this.totalScanProgressJob = null;
            }
        }

        private void TrayItems_CollectionItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Progress reacts to slide changes only during a preview or scan, and only after the
            // total has been counted.
            if (!this.IsPreviewScanRunning && !this.IsScanRunning)
            {
                return;
            }

            // Selecting or deselecting a slide that is still within the run's state limit changes
            // the total by one, and progress is then recomputed.
            if (e.PropertyName == "IsSelectedforProcessing" && this.totalSlideItemsCount != 0)
            {
                RoutedPropertyChangedEventArgs routedArgs = e as RoutedPropertyChangedEventArgs;
                if (routedArgs != null)
                {
                    SlideItem sI = routedArgs.OriginalSource as SlideItem;
                    if (sI != null)
                    {
                        SlideState targetState = SlideState.Slide_Previewed;
                        if (this.IsPreviewScanRunning)
                        {
                            targetState = SlideState.Slide_New;
                        }

                        if (sI.SlideProcessingState <= targetState)
                        {
                            if (sI.IsSelectedforProcessing)
                            {
                                this.totalSlideItemsCount++;
                            }
                            else
                            {
                                this.totalSlideItemsCount--;
                            }

                            this.SetScanProgressJob(this.CalculateScanProgressJob());
                        }
                    }
                }
            }
            else if (e.PropertyName == "SlideProcessingStateValue" && this.totalSlideItemsCount != 0)
            {
                RoutedPropertyChangedEventArgs routedArgs = e as RoutedPropertyChangedEventArgs;
                if (routedArgs != null)
                {
                    SlideItem sI = routedArgs.OriginalSource as SlideItem;
                    if (sI != null)
                    {
                        // A processing-state change adds the slide's partial share: completed /
                        // total plus (1 / total) * value / 100. Example: 1 of 4 completed with
                        // SlideProcessingStateValue 60 gives 0.25 + 0.25 * 0.6 = 0.40, shown as
                        // 40.
                        double completedSlides = this.CalculateScanProgressJob();
                        double slideProgress = completedSlides + 1.0 / this.totalSlideItemsCount * (sI.SlideProcessingStateValue / 100.0);
                        this.SetScanProgressJob(slideProgress);
                    }
                }
            }
        }

        private void LoadTissueDetectionSettings()
        {
            // Nothing happens when the category already holds settings. Otherwise a default
            // setting is saved to the pre-scan settings subfolder and added to the category.
            if (this.TissueDetectionSettings != null && this.TissueDetectionSettings.Count > 0)
            {
                return;
            }

            var tissueDetectionSettings = new PreScanSetting("DefaultTissueDetectionSettings");
            var filePath = System.IO.Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonApplicationData), PreScanSettingCollection.SubFolder, tissueDetectionSettings.FileName + PreScanSetting.Extension);
            tissueDetectionSettings.SaveAs(filePath);
            this.TissueDetectionSettings.Add(tissueDetectionSettings);
        }

        private void Initialize()
        {
            // Each handler is removed before it is added, so a repeated Initialize does not
            // subscribe twice.
            Microscope.Instance.PropertyChanged -= this.Microscope_PropertyChanged;
            Microscope.Instance.PropertyChanged += this.Microscope_PropertyChanged;
            DeviceManager.Instance.ServiceResponseAvailable -= this.DeviceManager_SoftKeyPressed;
            DeviceManager.Instance.ServiceResponseAvailable += this.DeviceManager_SoftKeyPressed;

            if (this.trayChanger != null)
            {
                this.trayChanger.ConfigurationChanged -= this.TrayChanger_ConfigurationChanged;
            }

            // Scanner events update tray LEDs, position, working state and the loaded tray. Both
            // loaded-tray fields start from the scanner's current slot.
            this.slideScanner = Microscope.Instance.GetDeviceByLocation("MTBSlideScanner") as SlideScanner;
            if (this.slideScanner != null)
            {
                this.slideScanner.ActualLEDStateSettled += this.SlideScannerLEDState_Changed;
                this.slideScanner.ActualSlideScannerPositionSettled += this.SlideScannerPosition_Changed;
                this.slideScanner.ActualSlideScannerWorkingStateSettled += this.SlideScannerWorkingState_Changed;
                this.slideScanner.ActualSlotNumberOfLoadedTraySettled += this.SlideScannerLoadedTray_Changed;

                this.trayLoaded = this.slideScanner.ActualSlotNumberOfLoadedTray;
                this.loadedTray = this.slideScanner.ActualSlotNumberOfLoadedTray;
            }

            this.trayChanger = Microscope.Instance.GetDeviceByLocation("MTBTrayChanger") as TrayChanger;
            // Tray items, slide items, the control FSM and IsInitialized all depend on the tray
            // changer. Without it the instance stays uninitialized and IsIdle stays false.
            if (this.trayChanger != null)
            {
                this.trayChanger.ConfigurationChanged += this.TrayChanger_ConfigurationChanged;
                this.trayFrameCount = this.trayChanger.Configuration.MaxPosition;
                StringBuilder informationLog = null;
                if (this.Log.IsDebugEnabled)
                {
                    informationLog = new StringBuilder(2048);
                    informationLog.AppendLine("Initialize.\n");
                }

                foreach (ChangerElementConfiguration trayConfig in this.trayChanger.Configuration.ChangerElements)
                {
                    // Every changer element is cast to the slide scanner tray configuration, so
                    // all elements must be of that type. Slide occupancy is copied per slot, and
                    // the tray LED is read from the scanner, which must exist at this point.
                    SlideScannerTrayConfiguration trayConfigSS = (SlideScannerTrayConfiguration)trayConfig;

                    // Tray
                    TrayItem tmpTrayItem = new TrayItem(trayConfig.Name, trayConfig.Position);
                    tmpTrayItem.Type = trayConfigSS.TrayType;
                    tmpTrayItem.TrayWorkingState = trayConfigSS.TrayWorkingState;

                    // SlideItems
                    tmpTrayItem.MaxSlideCount = trayConfigSS.MaxNumOfSlides;
                    tmpTrayItem.NumOfMountedSlides = trayConfigSS.NumOfSlides;
                    foreach (bool occ in trayConfigSS.SlidesAvailable)
                    {
                        tmpTrayItem.SlideOccupancy.Add(occ);
                    }

                    // LED state
                    tmpTrayItem.LEDState = this.slideScanner.ActualSlotLEDState(trayConfig.Position);

                    this.trayItems.Add(tmpTrayItem);
                    if (this.Log.IsDebugEnabled)
                    {
                        informationLog.AppendFormat(" TrayItem {0} found type: {1} with {2} slide(s) and item working state {3}, LEDState {4}\n", tmpTrayItem.Position, tmpTrayItem.Type.ToString(), trayConfigSS.NumOfSlides, tmpTrayItem.TrayWorkingState, tmpTrayItem.LEDState);
                    }
                }

                if (this.Log.IsDebugEnabled)
                {
                    log.Debug(informationLog);
                }

                this.InitializeSlideCollection();

                // The FSM is created only once, so running Initialize again keeps its state.
                if (this.controlFsm == null)
                {
                    this.controlFsm = new ControlFsm<FsmData>(new FsmData("ControlFSM"));
                    if (this.Log.IsDebugEnabled)
                    {
                        this.Log.Debug("Initialize(): ControlFSM created");
                    }
                }

                // Set last, after the FSM exists, which IsIdle relies on.
                this.IsInitialized = true;
            }

            // door lock indicator
            this.loaderDoor = Microscope.Instance.GetDeviceByLocation("MTBLoaderDoor") as LoaderDoor;
            if (this.loaderDoor != null)
            {
                // The position handler is called directly once, so IsDoorClosed reflects the door
                // before the first change event arrives.
                this.LoaderDoorActualPositionSettled(this, null);
                this.loaderDoor.ActualPositionSettled += this.LoaderDoorActualPositionSettled;
                this.loaderDoor.ActualParameterStatusChanged += this.loaderDoorActualParameterStatusChanged;
            }

            // Installed last and on the thread running Initialize, whose dispatcher receives all
            // later file events.
            this.InstallFileWatcher();
        }

        private void InitializeSlideCollection()
        {
            StringBuilder informationLog = null;
            if (this.Log.IsDebugEnabled)
            {
                informationLog = new StringBuilder(256);
                informationLog.AppendLine("InitializeSlideCollection.\n");
                informationLog.AppendLine("  Initialization of SlideItems of all TrayItems started!");
            }

            var sw = new StopwatchTracer();
            foreach (TrayItem tI in this.trayItems)
            {
                this.InitializeSlideCollection(tI, ref informationLog);
            }

            if (this.Log.IsDebugEnabled)
            {
                informationLog.AppendFormat("InitializeSlideCollection(): Initialization of SlideItems of allTrayItems completed successfully in {0} sec!", sw.GetElapsedSeconds());
                log.Debug(informationLog);
            }
        }

        private void InitializeSlideCollection(TrayItem tI, ref StringBuilder informationLog)
        {
            var sw = new StopwatchTracer();

            ScanProfile defaultSP = null;
            ScanProfileCollection defaultScanProfiles = ApplicationDocumentManager.Instance.Categories["ScanProfile"] as ScanProfileCollection;
            if (defaultScanProfiles != null)
            {
                defaultSP = defaultScanProfiles.CurrentItem;
            }

            // Slots are 0-based in SlideOccupancy, but slides are numbered from 1, and only
            // occupied slots get a slide. For example, occupancy true, false, true creates slides
            // 1 and 3. Each new slide starts selected, in Slide_New, with the current default
            // profile.
            for (int i = 0; i < tI.MaxSlideCount; i++)
            {
                if (tI.SlideOccupancy != null && tI.SlideOccupancy.Count > i && tI.SlideOccupancy[i])
                {
                    SlideItem tmpSlideItem = new SlideItem(tI.Type);
                    tmpSlideItem.FrameOnTrayPos = tI.Position;
                    tmpSlideItem.SlideOnFramePos = i + 1;
                    tmpSlideItem.SlideProcessingState = SlideState.Slide_New;
                    tmpSlideItem.IsSelectedforProcessing = true;
                    tmpSlideItem.Profile2Use = defaultSP;
                    tI.SlideItems.Add(tmpSlideItem);
                    tI.SetSlideAvailability(i, true);
                }
            }

            // Raised by name so that bindings on these names re-read the trays after slides were
            // added.
            this.OnPropertyChanged("FilteredTrayItems");
            this.OnPropertyChanged("SlideItems");

            if (informationLog != null)
            {
                informationLog.AppendFormat("  Initialization of SlideItems for tray {0} completed successfully in {1} ms!\n", tI.Position, sw.GetElapsedMillisecondsAndRestart());
            }
        }

        private void InstallFileWatcher()
        {
            if (this.fileWatcher == null)
            {
                // The dispatcher of the calling thread is captured and every watcher event is
                // posted to it, so OnFileChanged runs on that thread rather than on the watcher's
                // thread.
                Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                FileSystemEventHandler fsHandler = CreateDispatcherHandler(this.OnFileChanged, dispatcher);

                ScanProfileCollection SPCollection = ApplicationDocumentManager.Instance.Categories["ScanProfile"] as ScanProfileCollection;

                string path = string.Empty;

                if (SPCollection != null)
                {
                    // Watches the folder of the current scan profile for *.czspf files and reacts
                    // only to Changed events for file name or last-write changes. Without a
                    // profile collection the path stays empty and no watcher is created.
                    path = SPCollection.CurrentItem.FileInfo.DirectoryName;
                }

                if (!path.Equals(string.Empty))
                {
                    this.fileWatcher = new FileSystemWatcher { Path = path, Filter = "*.czspf", NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite, EnableRaisingEvents = true };
                    this.fileWatcher.Changed += fsHandler;

                    if (this.Log.IsDebugEnabled)
                    {
                        this.Log.DebugFormat("InstallFileWatcher(): Watcher was installed on {0}!", path);
                    }
                }
            }
        }

        private void OnFileChanged(object source, FileSystemEventArgs e)
        {
            // Events are handled alternately: a handled event sets firstCall to false, and the
            // next event only flips it back. So two events in a row are processed once, and three
            // are processed twice.
            if (this.firstCall != true)
            {
                this.firstCall = true;
                return;
            }

            this.firstCall = false;
            // Events are switched off so the refresh receives no further events, and switched back
            // on at the end.
            this.fileWatcher.EnableRaisingEvents = false;

            if (this.Log.IsDebugEnabled)
            {
                this.Log.DebugFormat("OnFileChanged(): Watcher reports a change: {0}!", e.FullPath);
            }

            ScanProfileCollection scCollection = ApplicationDocumentManager.Instance.Categories["ScanProfile"] as ScanProfileCollection;
            IDocumentCollection documents = scCollection;

            ScanProfile tempCurrItem = scCollection.CurrentItem;
            // Whether the changed file is the current default is decided before the refresh
            // changes the collection.
            bool currItemChanged = tempCurrItem.FileInfo.FullName.Equals(e.FullPath);
            if (documents != null)
            {
                DocumentInfoCollection docsToUpdate = new DocumentInfoCollection();

                // Every document's file info is collected, the changed document is removed, and
                // the collection is refreshed from all infos. Walking backwards keeps the indices
                // valid while removing. Every item must be a DocumentBase.
                for (int i = documents.Count - 1; i >= 0; i--)
                {
                    DocumentBase tempDB = documents[i] as DocumentBase;
                    DocumentInfo dI = new DocumentInfo(tempDB.FileInfo, SpecialFolder.CommonDocuments);
                    if (dI != null)
                    {
                        docsToUpdate.Add(dI);
                    }

                    if (tempDB.FileInfo.FullName.Equals(e.FullPath))
                    {
                        documents.RemoveAt(i);
                    }
                }

                documents.RefreshFromFileInfos(docsToUpdate);

                // If the default profile changed, the reloaded copy becomes current again and is
                // applied to all Slide_New slides. Otherwise only Slide_New slides without a
                // modified profile that point at the changed file get the reloaded profile.
                if (currItemChanged)
                {
                    scCollection.CurrentItem = scCollection.TryFindItemByFileName(tempCurrItem.FileInfo.FullName);
                    this.SetNewDefaultProfile(scCollection.CurrentItem);
                }
                else
                {
                    var refreshedProfile = scCollection.TryFindItemByFileName(e.FullPath);

                    if (refreshedProfile != null)
                    {
                        foreach (TrayItem tI in this.TrayItems)
                        {
                            foreach (SlideItem sI in tI.SlideItems)
                            {
                                if (sI.SlideProcessingState == SlideState.Slide_New && sI.HasModifiedProfile != true && sI.Profile2Use.FileInfo.FullName.Equals(e.FullPath))
                                {
                                    sI.SetProfile2UseNewly(refreshedProfile);
                                }
                            }
                        }
                    }
                }
            }

            this.fileWatcher.EnableRaisingEvents = true;
        }

        [NotNull]
        private static FileSystemEventHandler CreateDispatcherHandler([NotNull] FileSystemEventHandler handler, [NotNull] Dispatcher dispatcher)
        {
            return
               (s, e) =>
                   {
                       // BeginInvoke queues the call and returns at once, so the watcher's thread
                       // does not wait for the handler.
                       dispatcher.BeginInvoke(
                           new Action(() => handler.Invoke(s, e)),
                           DispatcherPriority.Normal);
                   };
        }

        private void DeviceManagerMicroscopeInitializationStateChanged(object sender, EventArgs e)
        {
            // Unsubscribes first so that Initialize runs only once for this event.
            DeviceManager.Instance.MicroscopeInitializationStateChanged -= this.DeviceManagerMicroscopeInitializationStateChanged;
            this.Initialize();
        }

        private void Microscope_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void DeviceManager_SoftKeyPressed(object sender, ServiceResponseAvailableEventArgs e)
        {
            // Only soft key responses are handled. A missing or unconvertible payload becomes -1
            // and is only logged. Key 0 handles the loader door and key 1 toggles the scan.
            if (e.Response.Id != "SoftKeyEvent")
            {
                return;
            }

            var p = e.Response.GetPayload<Parameter>();
            int softKeyId = -1;
            if (p != null)
            {
                softKeyId = p.ToInt32Value(-1);
            }

            switch (softKeyId)
            {
                case 0:
                    if (this.Log.IsDebugEnabled)
                    {
                        this.Log.Debug("DeviceManager_SoftKeyPressed(): Open/close loader door requested!");
                    }

                    if (this.loaderDoor != null && this.loaderDoor.IsAlive)
                    {
                        // Unlike PolluxOpenCloseDoor, this key only pauses a running, unpaused
                        // scan while the door is locked and flags the door request. In every other
                        // state it does nothing.
                        if (this.doorIsLocked && !this.ControlFsm.IsIdle && !this.ControlFsm.IsPaused)
                        {
                            this.OpenDoorDuringScanRequested = true;
                            var fsmData = new FsmData("Pause");
                            fsmData.CurrentEvent = Events.FsmEvents["eventPause"];
                            fsmData.Parent = this;
                            this.controlFsm.Trigger(fsmData.CurrentEvent, fsmData);
                            if (this.Log.IsDebugEnabled)
                            {
                                this.Log.Debug("DeviceManager_SoftKeyPressed(): ControlFSM triggered: eventPause");
                            }
                        }
                    }

                    break;
                case 1:
                    if (this.Log.IsDebugEnabled)
                    {
                        this.Log.Debug("DeviceManager_SoftKeyPressed(): Start/stop scan");
                    }

                    // Goes through the same toggle as the scan button, so a start is accepted only
                    // while the FSM is idle.
                    this.StartStopPolluxScan();
                    break;
                default:
                    if (this.Log.IsDebugEnabled)
                    {
                        this.Log.DebugFormat("DeviceManager_SoftKeyPressed(): {0}", softKeyId.ToString());
                    }
                    break;
            }
        }

        private void SlideScannerLEDState_Changed(object sender, EventArgs e)
        {
            if (this.Log.IsDebugEnabled)
            {
                this.Log.Debug("SlideScannerLEDState_Changed()");
            }

            // loadedTray is recomputed from scratch: 0 unless a tray reports ActuallyLoaded, and
            // the last such tray wins. The debug line prints the collection index, not the tray
            // position.
            this.loadedTray = 0;
            for (int i = 0; i < this.trayItems.Count; i++)
            {
                this.trayItems[i].LEDState = this.slideScanner.ActualSlotLEDState(this.trayItems[i].Position);

                if (this.trayItems[i].LEDState == SlideScannerSlotLEDState.ActuallyLoaded)
                {
                    this.loadedTray = this.trayItems[i].Position;
                }

                if (this.Log.IsDebugEnabled)
                {
                    this.Log.DebugFormat("SlideScannerLEDState_Changed(): tray {0}, LEDState: {1}", i, this.trayItems[i].LEDState);
                }
            }
        }

        private void SlideScannerPosition_Changed(object sender, EventArgs e)
        {
            if (this.Log.IsDebugEnabled)
            {
                this.Log.DebugFormat("SlideScannerPosition_Changed(): State: {0}", this.SlideScanner.ActualSlideScannerPosition.ToString());
            }

            this.OnPropertyChanged("SlideScannerPosition");
        }

        private void SlideScannerWorkingState_Changed(object sender, EventArgs e)
        {
            if (this.Log.IsDebugEnabled)
            {
                this.Log.DebugFormat("SlideScannerWorkingState_Changed(): State: {0}", this.SlideScanner.ActualSlideScannerWorkingState.ToString());
            }

            switch (this.SlideScanner.ActualSlideScannerWorkingState)
            {
                // Every listed state other than Initializing clears IsTrayInitializing, and
                // unlisted states leave it as it is. Initializing sets the flag and stops the FSM
                // unless a pause is active.
                case SlideScannerWorkingStates.SlideWorkingState_Idle:
                case SlideScannerWorkingStates.SlideWorkingState_Loading:
                case SlideScannerWorkingStates.SlideWorkingState_Homing:
                case SlideScannerWorkingStates.SlideWorkingState_Unloading:
                case SlideScannerWorkingStates.SlideWorkingState_Moving:
                case SlideScannerWorkingStates.SlideWorkingState_Autofocus:
                case SlideScannerWorkingStates.SlideWorkingState_Scanning:
                    this.IsTrayInitializing = false;
                    break;
                case SlideScannerWorkingStates.SlideWorkingState_Initializing:
                    this.IsTrayInitializing = true;

                    if (!this.ControlFsm.IsPaused)
                    {
                        FsmData fsmStopScanData = new FsmData("Stop");
                        fsmStopScanData.CurrentEvent = Events.FsmEvents["eventStop"];
                        fsmStopScanData.Parent = this;
                        this.controlFsm.Trigger(fsmStopScanData.CurrentEvent, fsmStopScanData);
                        this.Log.Info("ScanManager: SlideScannerWorkingState_Changed to 'Initializing': ControlFSM triggered with eventStop");
                    }

                    break;
            }

            this.OnPropertyChanged("SlideScannerWorkingState");
        }

        private void SlideScannerLoadedTray_Changed(object sender, EventArgs e)
        {
            TrayItem tempTI = null;
            // The Position change is raised on the previously loaded tray and then on the newly
            // loaded one, so bindings on both trays re-evaluate. A slot of 0 or less means no
            // tray.
            if (this.trayLoaded > 0)
            {
                tempTI = this.GetTrayItem(this.trayLoaded);
                if (tempTI != null)
                {
                    tempTI.RaisePropertyChanged("Position");
                }
            }

            if (this.Log.IsDebugEnabled)
            {
                this.Log.DebugFormat("SlideScannerLoadedTray_Changed(): old {0}, new {1}", this.trayLoaded, this.slideScanner.ActualSlotNumberOfLoadedTray);
            }

            this.trayLoaded = this.slideScanner.ActualSlotNumberOfLoadedTray;
            if (this.trayLoaded > 0)
            {
                tempTI = this.GetTrayItem(this.trayLoaded);
                if (tempTI != null)
                {
                    tempTI.RaisePropertyChanged("Position");
                }
            }

            // trigger UI update of freetext
            this.OnPropertyChanged("LoadedTrayInfo");
        }

        private void TrayChanger_ConfigurationChanged(object sender, EventArgs e)
        {
            var informationLog = new StringBuilder(2048);
            informationLog.AppendLine("TrayChanger_ConfigurationChanged()");

            // Trays are refreshed only while the changer's MaxPosition still equals the count read
            // in Initialize, and only for positions up to the current number of tray items. New
            // positions are not added.
            if (this.trayFrameCount == this.trayChanger.Configuration.MaxPosition)
            {
                foreach (ChangerElementConfiguration trayConfig in this.trayChanger.Configuration.ChangerElements)
                {
                    SlideScannerTrayConfiguration trayConfigSS = (SlideScannerTrayConfiguration)trayConfig;

                    // existing tray
                    if (trayConfig.Position <= this.trayItems.Count)
                    {
                        var tmpTrayItem = this.GetTrayItem(trayConfig.Position);
                        if (tmpTrayItem != null)
                        {
                            // A tray is rebuilt only when its type or mounted slide count changed.
                            // Its slides are recreated as new and selected with the default
                            // profile, so earlier states, names and profile choices on that tray
                            // are dropped.
                            if (tmpTrayItem.Type != trayConfigSS.TrayType ||
                                tmpTrayItem.NumOfMountedSlides != trayConfigSS.NumOfSlides)
                            {
                                // While the FSM is busy, the tray is removed and appended again so
                                // the collection reports a change. This moves the tray to the end
                                // of TrayItems.
                                if (!this.ControlFsm.IsIdle)
                                {
                                    // refresh GUI trigger by remove and append
                                    this.TrayItems.Remove(tmpTrayItem);
                                    this.TrayItems.Add(tmpTrayItem);
                                }

                                // refresh tray
                                tmpTrayItem.Type = trayConfigSS.TrayType;
                                tmpTrayItem.TrayWorkingState = trayConfigSS.TrayWorkingState;
                                tmpTrayItem.MaxSlideCount = trayConfigSS.MaxNumOfSlides;
                                tmpTrayItem.NumOfMountedSlides = trayConfigSS.NumOfSlides;

                                // SlideItems
                                tmpTrayItem.SlideItems.Clear();
                                tmpTrayItem.SlideOccupancy.Clear();
                                foreach (bool occ in trayConfigSS.SlidesAvailable)
                                {
                                    tmpTrayItem.SlideOccupancy.Add(occ);
                                }

                                // refresh related slides
                                this.InitializeSlideCollection(tmpTrayItem, ref informationLog);
                            }
                        }
                    }
                }
            }

            log.Info(informationLog);
        }

        private void LoaderDoorActualPositionSettled(object sender, EventArgs e)
        {
            // If the current changer item is not a shutter state configuration, IsDoorClosed is
            // left unchanged.
            ShutterStateConfiguration con = this.loaderDoor.GetCurrentChangerItem() as ShutterStateConfiguration;
            if (con != null)
            {
                this.IsDoorClosed = !con.IsOpen;
            }
        }

        private void loaderDoorActualParameterStatusChanged(object sender, RoutedPropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
            {
                Changer loaderDoorChanger = this.loaderDoor;
                if (loaderDoorChanger != null)
                {
                    // Only ActualPosition 2 counts as closed; every other position marks the door
                    // as open.
                    this.IsDoorClosed = loaderDoorChanger.ActualPosition == 2;
                }
            }
        }
        #endregion
    }
}
