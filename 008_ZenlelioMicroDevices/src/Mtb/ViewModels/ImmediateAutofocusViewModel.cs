/*
 * Edits the software autofocus settings held by whichever autofocus device is found, and uses
 * locally created parameter objects when no such device exists. The constructor picks the device,
 * wires handlers for the focus drive, the active camera, the setup object and application exit,
 * and loads stored values; on exit the same keys are written back. Search limits are either fixed
 * stored values or a window centred on the live focus position, whose width can scale with a depth
 * of focus that the nested helper computes lazily. Most values are computed on read, so setters
 * raise change notifications by hand for every property that depends on them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    public class ImmediateAutofocusViewModel : LightPathDeviceViewModel
    {
        /// <summary>
        /// Created last in the constructor, so it is null while settings load; DepthOfFocus then
        /// reads 0.0, and UpdateOptimalDistance and SetOptimalZDistance do nothing.
        /// </summary>
        readonly DepthOfFocusHelper depthOfFocusHelper;
        readonly Focus focus;
        readonly MetadataListItemCollection sharpnessMeasureSets = new MetadataListItemCollection();
        /// <summary>
        /// Each fallback is built on first use and then reused, so values edited on a fallback stay
        /// in place for the life of this view model while no device is assigned.
        /// </summary>
        readonly Lazy<AutofocusParameters> fallbackAutofocusParameters = new Lazy<AutofocusParameters>();
        readonly Lazy<HardwareAutofocusParameters> fallbackHardwareAutofocusParameters = new Lazy<HardwareAutofocusParameters>();
        readonly Lazy<SoftwareAutofocusParameters> fallbackSoftwareAutofocusParameters = new Lazy<SoftwareAutofocusParameters>();
        AutofocusConfigurator autofocusConfigurator;
        Camera camera;
        string depthOfFocusError;
        /// <summary>
        /// Only the factor the user chose; the speed sent to the drive is derived from it in
        /// FocusSpeedMagnitude.
        /// </summary>
        double focusSpeedMagnitude;
        bool isInitialized;
        bool isMicroscopeInverted;
        bool isPreviewMode;
        bool showRangeTypeSelection = true;
        bool showAutomaticRange = true;
        bool showAutoFocusROIControls = true;
        ViewModelBase ownerViewModel;
        /// <summary>
        /// Default score type; the property below reads and writes this field only.
        /// </summary>
        ScoreType scoreType = ScoreType.SharpnessBest;
        static readonly Diagnostics.ILog2 Log = Log4NetWrapper.GetLogger(typeof(ImmediateAutofocusViewModel));

        /// <summary>
        /// Order matters: Device is assigned before SoftwareAutofocusSetup is first touched,
        /// because that getter chooses its parameter object from Device and otherwise returns the
        /// fallback.
        /// </summary>
        public ImmediateAutofocusViewModel(ViewModelBase owner)
        {
            ownerViewModel = owner;

            // With no microscope instance, Device stays null and every setup read below goes to
            // the fallback parameters and logs a warning.
            if (Microscope.Instance != null)
            {
                DeviceManager.Instance.MicroscopeInitializationStateChanged += DeviceManagerMicroscopeInitializationStateChanged;
                // The stand is read only if the microscope is already initialized; otherwise the
                // handler subscribed above sets IsMicroscopeInverted once initialization changes.
                if (DeviceManager.Instance.IsMicroscopeInitialized)
                    IsMicroscopeInverted = Microscope.Instance.Configuration.Stand.HasFlag(StandCharacteristic.Inverted);
                // The cast yields null for any other device type, and the Device setter also turns
                // every type other than Autofocus or SoftwareAutofocus into null.
                Device = Microscope.Instance.GetDeviceByLocation("Autofocus") as Autofocus;

                if (AcquisitionDeviceManager.Instance.ActiveImagingDevice != null)
                {
                    // Writes into the setup of the device just assigned, so the depth-of-focus
                    // provider can later read the camera id from it.
                    SoftwareAutofocusSetup.ActiveCamera = AcquisitionDeviceManager.Instance.ActiveImagingDevice.ComponentId;
                    Camera = AcquisitionDeviceManager.Instance.CameraOnly;
                }
            }
            focus = new Focus();
            // Removing the handler before adding it keeps at most one subscription of this handler
            // on the drive.
            focus.PropertyChanged -= FocusDevicePropertyChanged;
            focus.PropertyChanged += FocusDevicePropertyChanged;
            focus.ConfigurationChanged += FocusConfigurationChanged;
            // The handlers are attached before this call, so change events raised while connecting
            // reach this view model.
            focus.ConnectComplete();

            SoftwareAutofocusSetup.UseChannelInformation = false;

            SoftwareAutofocusSetup.PropertyChanged -= SetupPropertyChanged;
            SoftwareAutofocusSetup.PropertyChanged += SetupPropertyChanged;
            // Forces a set named "Best" or "Basic"; the stored set loaded next can then replace
            // it.
            CheckActiveSharpnessMeasureSet();

            Application.ApplicationContext.Current.BeginExit += ApplicationBeginExit;

            var initializationSettings = InitializationSettings.Instance;
            // Runs before depthOfFocusHelper exists. If the stored AutomaticRange switches the
            // flag on, the relative range is computed as factor × 0.0, which is 0.
            LoadFromInitializationSettings(initializationSettings);

            if (Microscope.Instance != null)
            {
                AcquisitionDeviceManager.Instance.ActiveImagingDeviceChanged -= MicroscopeActiveCameraChanged;
                AcquisitionDeviceManager.Instance.ActiveImagingDeviceChanged += MicroscopeActiveCameraChanged;
            }

            if (Camera != null)
            {
                Camera.PropertyChanged -= CameraPropertyChanged;
                Camera.PropertyChanged += CameraPropertyChanged;
            }

            // The helper's constructor seeds the setup's depth of focus with 1.0; the real value
            // is computed on first read.
            depthOfFocusHelper = new DepthOfFocusHelper(this);
        }

        /// <summary>
        /// Plain difference, not clamped: limits 40 and 100 give 60, and an upper limit below the
        /// lower one gives a negative width.
        /// </summary>
        public double AbsoluteSearchRange
        {
            get { return FixedUpperLimit - FixedLowerLimit; }
        }

        /// <summary>
        /// The setter looks the name up in the configurator; an unknown name leaves the current set
        /// in place without any error.
        /// </summary>
        public string ActiveSharpnessMeasureSet
        {
            get { return SharpnessMeasureSet.Name; }
            set
            {
                if (ActiveSharpnessMeasureSet != value)
                {
                    var sharpnessMeasureSet = AutofocusConfigurator.GetSharpnessMeasureSetOrNull(value);
                    if (sharpnessMeasureSet != null)
                        SharpnessMeasureSet = sharpnessMeasureSet;
                }
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards; the sharpness-set lookups, the step size
        /// and the relative range factor all come from this one instance.
        /// </summary>
        public AutofocusConfigurator AutofocusConfigurator
        {
            get
            {
                if (autofocusConfigurator == null)
                    autofocusConfigurator = new AutofocusConfigurator();
                return autofocusConfigurator;
            }
        }

        /// <summary>
        /// Stored in the setup rather than in this class; MaximizeFrame writes the unit rectangle
        /// 0,0,1,1 here.
        /// </summary>
        public Rect AutofocusRegion
        {
            get { return SoftwareAutofocusSetup.AutofocusRegion; }
            set
            {
                if (SoftwareAutofocusSetup.AutofocusRegion != value)
                {
                    SoftwareAutofocusSetup.AutofocusRegion = value;
                    OnPropertyChanged(nameof(AutofocusRegion));
                }
            }
        }

        public Camera Camera
        {
            get { return camera; }
            set
            {
                if (camera != value)
                {
                    camera = value;
                    OnPropertyChanged(nameof(Camera));
                }
            }
        }

        /// <summary>
        /// Reading this can start a depth-of-focus calculation in the helper when its cached value
        /// has been invalidated.
        /// </summary>
        public double DepthOfFocus
        {
            get { return depthOfFocusHelper != null ? depthOfFocusHelper.DepthOfFocus : 0.0; }
        }


        /// <summary>
        /// Hides the base property so that the type check and the handler swap below run on every
        /// assignment.
        /// </summary>
        new public Device Device
        {
            get { return base.Device; }
            set
            {
                // Any other device type is stored as null, so the setup getters fall back to the
                // local parameter objects.
                if (!(value is Autofocus || value is SoftwareAutofocus))
                    value = null;

                // The handler moves from the old device to the new one, so run-state changes are
                // only heard from the current device.
                var oldDevice = base.Device;
                if (oldDevice != null)
                    oldDevice.PropertyChanged -= Device_PropertyChanged;

                base.Device = value;
                // Invalidated after base.Device changes, so the next depth-of-focus read uses the
                // new device's setup; during construction the helper is still null and this call
                // does nothing.
                UpdateOptimalDistance();

                var newDevice = base.Device;
                if (newDevice != null)
                    newDevice.PropertyChanged += Device_PropertyChanged;
            }
        }

        public bool DoBacklashCorrection
        {
            // Direction.Unknown means off; either real direction means on.
            get { return SoftwareAutofocusSetup.DoBacklashCorrection == Direction.Unknown ? false : true; }
            set
            {
                // The correction direction follows the stand: inverted gives PositiveDirection,
                // upright gives NegativeDirection. A later change of IsMicroscopeInverted does not
                // touch a direction already stored.
                if (value)
                {
                    if (IsMicroscopeInverted)
                        SoftwareAutofocusSetup.DoBacklashCorrection = Direction.PositiveDirection;
                    else
                        SoftwareAutofocusSetup.DoBacklashCorrection = Direction.NegativeDirection;
                }
                else
                {
                    SoftwareAutofocusSetup.DoBacklashCorrection = Direction.Unknown;
                }
                // Raised on every set, even when the value did not change.
                OnPropertyChanged(nameof(DoBacklashCorrection));
            }
        }

        public bool DoBleachingCorrection
        {
            get { return SoftwareAutofocusSetup.DoBleachingCorrection; }
            set { SoftwareAutofocusSetup.DoBleachingCorrection = value; }
        }

        /// <summary>
        /// Also notifies AbsoluteSearchRange and LowerLimit because both are derived from this
        /// value.
        /// </summary>
        public double FixedLowerLimit
        {
            get { return SoftwareAutofocusSetup.LowerLimit; }
            set
            {
                if (SoftwareAutofocusSetup.LowerLimit != value)
                {
                    SoftwareAutofocusSetup.LowerLimit = value;
                    OnPropertyChanged(nameof(AbsoluteSearchRange));
                    OnPropertyChanged(nameof(LowerLimit));
                    OnPropertyChanged(nameof(FixedLowerLimit));
                }
            }
        }

        /// <summary>
        /// Mirrors FixedLowerLimit for the top of the fixed range.
        /// </summary>
        public double FixedUpperLimit
        {
            get { return SoftwareAutofocusSetup.UpperLimit; }
            set
            {
                if (SoftwareAutofocusSetup.UpperLimit != value)
                {
                    SoftwareAutofocusSetup.UpperLimit = value;
                    OnPropertyChanged(nameof(AbsoluteSearchRange));
                    OnPropertyChanged(nameof(UpperLimit));
                    OnPropertyChanged(nameof(FixedUpperLimit));
                }
            }
        }

        public double FocusActualPosition
        {
            // Measured position of the drive, unlike FocusPosition, which is the target.
            get { return focus.ActualPosition; }
        }

        public double FocusMaxPosition
        {
            get { return focus.Configuration.MaxPosition; }
        }

        public double FocusMinPosition
        {
            get { return focus.Configuration.MinPosition; }
        }

        /// <summary>
        /// A new target is sent with Apply only while the drive is connected; otherwise it is just
        /// stored on the focus object.
        /// </summary>
        public double FocusPosition
        {
            get { return focus.Position; }
            set
            {
                if (focus.Position != value)
                {
                    focus.Position = value;
                    if (focus.IsConnected)
                        focus.Apply();
                }
            }
        }

        /// <summary>
        /// The stored factor is turned into a drive speed before it is applied.
        /// </summary>
        public double FocusSpeedMagnitude
        {
            get { return focusSpeedMagnitude; }
            set
            {
                if (focusSpeedMagnitude != value)
                {
                    focusSpeedMagnitude = value;
                    // Speed = factor × depth-of-field speed × 50; for example 2 × 0.1 × 50 gives
                    // 10.
                    focus.Speed = (focusSpeedMagnitude * focus.DepthOfFieldDependentSpeed * 50.0);
                    if (focus.IsConnected)
                        focus.Apply();
                }
            }
        }

        /// <summary>
        /// Switching on rescales the relative range from the configurator factor and the current
        /// depth of focus, for example 10 × 2.5 = 25. Switching off keeps the range as it is.
        /// </summary>
        public bool IsAutomaticRange
        {
            get { return SoftwareAutofocusSetup.IsAutomaticRange; }
            set
            {
                if (SoftwareAutofocusSetup.IsAutomaticRange != value)
                {
                    if (value)
                        RelativeSearchRange = AutofocusConfigurator.RelativeSearchRangeSize * DepthOfFocus;
                    SoftwareAutofocusSetup.IsAutomaticRange = value;
                    OnPropertyChanged(nameof(IsAutomaticRange));
                }
            }
        }

        /// <summary>
        /// Becomes true the first time the focus drive reports a configuration change, and is never
        /// reset here.
        /// </summary>
        public bool IsInitialized
        {
            get { return isInitialized; }
            private set
            {
                if (isInitialized != value)
                {
                    isInitialized = value;
                    OnPropertyChanged(nameof(IsInitialized));
                }
            }
        }

        /// <summary>
        /// Chooses the direction DoBacklashCorrection stores when it is switched on.
        /// </summary>
        public bool IsMicroscopeInverted
        {
            get { return isMicroscopeInverted; }
            set
            {
                if (isMicroscopeInverted != value)
                {
                    isMicroscopeInverted = value;
                    OnPropertyChanged(nameof(IsMicroscopeInverted));
                }
            }
        }

        /// <summary>
        /// While true, moves of the focus drive no longer re-notify the relative limits (see
        /// FocusDevicePropertyChanged).
        /// </summary>
        public bool IsPreviewMode
        {
            get { return isPreviewMode; }
            set
            {
                if (isPreviewMode != value)
                {
                    isPreviewMode = value;
                    OnPropertyChanged(nameof(IsPreviewMode));
                }
            }
        }

        /// <summary>
        /// Initializes or gets the value of the ShowRangeTypeSelection property.
        /// </summary>
        public bool ShowRangeTypeSelection
        {
            get { return showRangeTypeSelection; }
            set
            {
                if (showRangeTypeSelection != value)
                {
                    showRangeTypeSelection = value;
                    OnPropertyChanged(nameof(ShowRangeTypeSelection));
                }
            }
        }

        /// <summary>
        /// Initializes or gets the value of the ShowAutomaticRange property.
        /// </summary>
        public bool ShowAutomaticRange
        {
            get { return showAutomaticRange; }
            set
            {
                if (showAutomaticRange != value)
                {
                    showAutomaticRange = value;
                    OnPropertyChanged(nameof(ShowAutomaticRange));
                }
            }
        }

        public bool ShowAutoFocusROIControls
        {
            get { return showAutoFocusROIControls; }
            set
            {
                if (showAutoFocusROIControls != value)
                {
                    showAutoFocusROIControls = value;
                    OnPropertyChanged(nameof(ShowAutoFocusROIControls));
                }
            }
        }

        public double LowerLimit
        {
            // Every range type except Relative uses the fixed limits.
            get { return (SearchRangeType != SearchRangeType.Relative) ? FixedLowerLimit : RelativeLowerLimit; }
        }

        public Size MaxFrameSize
        {
            // An empty Size when no camera is attached.
            get { return Camera == null ? new Size() : Camera.MaxFrameSize; }

        }

        public BitmapSource OverviewBitmapSource
        {
            get
            {
                // With no camera a 1×1 black-and-white bitmap is returned. It is built anew on
                // each read and frozen, so WPF treats it as read-only and lets other threads use
                // it.
                if (Camera == null)
                {
                    var bitmapSource = BitmapSource.Create(1, 1, 96, 96, PixelFormats.BlackWhite, null, new byte[1], 1);
                    bitmapSource.Freeze();
                    return bitmapSource;
                }

                return Camera.OverviewBitmapSource;
            }
        }

        public ViewModelBase OwnerViewModel
        {
            get { return ownerViewModel; }
        }

        public ObservableCollection<string> PredefinedFrameSizes
        {
            get
            {
                // A new collection is built on every read, so a binding gets a fresh instance each
                // time it reads.
                return new ObservableCollection<string>
                {
                    "Full image",
                    "Center half",
                    "Center quarter"
                };
            }
        }

        public PredefinedStepsizes PredefinedStepsize
        {
            get { return SoftwareAutofocusSetup.PredefinedStepsize; }
            set
            {
                if (SoftwareAutofocusSetup.PredefinedStepsize != value)
                {
                    SoftwareAutofocusSetup.PredefinedStepsize = value;
                    OnPropertyChanged(nameof(PredefinedStepsize));
                    // Stepsize is derived from this preset, so it is notified as well.
                    OnPropertyChanged(nameof(Stepsize));
                }
            }
        }

        public SharpnessMeasureMethod SelectedSharpnessMeasureMethod
        {
            get { return SoftwareAutofocusSetup.SelectedSharpnessMeasureMethod; }
            set
            {
                if (SoftwareAutofocusSetup.SelectedSharpnessMeasureMethod != value)
                {
                    SoftwareAutofocusSetup.SelectedSharpnessMeasureMethod = value;
                    OnPropertyChanged(nameof(SelectedSharpnessMeasureMethod));
                }
            }
        }

        public double RelativeLowerLimit
        {
            // Window centred on the measured position: at 500 with a range of 40 this gives 480,
            // and RelativeUpperLimit gives 520.
            get { return FocusActualPosition - (RelativeSearchRange / 2.0); }
        }

        public double RelativeSearchRange
        {
            get
            {
                // Reading the helper's DepthOfFocus first can recompute it, and in automatic mode
                // that rewrites the setup's relative range, so the value returned below reflects a
                // fresh depth of focus.
                if (depthOfFocusHelper != null)
                {
                    var depthOfFocus = depthOfFocusHelper.DepthOfFocus;
                }

                return SoftwareAutofocusSetup.RelativeSearchRange;
            }
            set
            {
                // Every limit that is derived from the range is re-notified as well.
                if (SoftwareAutofocusSetup.RelativeSearchRange != value)
                {
                    SoftwareAutofocusSetup.RelativeSearchRange = value;
                    OnPropertyChanged(nameof(RelativeSearchRange));
                    OnPropertyChanged(nameof(RelativeLowerLimit));
                    OnPropertyChanged(nameof(RelativeUpperLimit));
                    OnPropertyChanged(nameof(LowerLimit));
                    OnPropertyChanged(nameof(UpperLimit));
                }
            }
        }

        public double RelativeUpperLimit
        {
            get { return FocusActualPosition + (RelativeSearchRange / 2.0); }
        }

        public ScoreType ScoreType
        {
            get { return scoreType; }
            set {scoreType = value;}
        }

        public SearchRangeType SearchRangeType
        {
            // Switching type changes the source of LowerLimit and UpperLimit, so both are
            // notified.
            get { return SoftwareAutofocusSetup.SearchRangeType; }
            set
            {
                if (SoftwareAutofocusSetup.SearchRangeType != value)
                {
                    SoftwareAutofocusSetup.SearchRangeType = value;
                    OnPropertyChanged(nameof(SearchRangeType));
                    OnPropertyChanged(nameof(LowerLimit));
                    OnPropertyChanged(nameof(UpperLimit));
                }
            }
        }

        public SearchStrategy SearchStrategy
        {
            get { return SoftwareAutofocusSetup.SearchStrategy; }
            set
            {
                if (SoftwareAutofocusSetup.SearchStrategy != value)
                {
                    SoftwareAutofocusSetup.SearchStrategy = value;
                    OnPropertyChanged(nameof(SearchStrategy));
                }
            }
        }

        public AutofocusParameters AutofocusSetup
        {
            get
            {
                // Only an Autofocus device carries these parameters; in every other case a warning
                // is logged on each read and the shared fallback is returned.
                Autofocus autofocus = Device as Autofocus;
                if (autofocus != null)
                    return autofocus.AutofocusParameters;

                Log.Warn("AutofocusSetup-get: Using autofocus fallback setup.");
                return fallbackAutofocusParameters.Value;
            }
        }

        public HardwareAutofocusParameters HardwareAutofocusSetup
        {
            get
            {
                var hardwareAutofocus = Device as Autofocus;
                if (hardwareAutofocus != null)
                    return hardwareAutofocus.HardwareAutofocusParameters;

                Log.Warn("AutofocusSetup-get: Using hardware autofocus fallback setup.");
                return fallbackHardwareAutofocusParameters.Value;
            }
        }

        /// <summary>
        /// Every software setting in this class is read and written through this getter, so the
        /// device assigned at that moment decides which object receives the change.
        /// </summary>
        public SoftwareAutofocusParameters SoftwareAutofocusSetup
        {
            get
            {
                // A combined Autofocus device exposes its software part; a SoftwareAutofocus
                // device exposes its own parameters; otherwise the fallback is used and a warning
                // is logged on every read.
                Autofocus autofocus = Device as Autofocus;
                if (autofocus != null)
                    return autofocus.SoftwareAutofocusParameters;

                var softwareAutofocus = Device as SoftwareAutofocus;
                if (softwareAutofocus != null)
                    return softwareAutofocus.AutofocusParameters;

                Log.Warn("AutofocusSetup-get: Using software autofocus fallback setup.");
                return fallbackSoftwareAutofocusParameters.Value;
            }
        }

        public AutofocusSharpnessMeasureSet SharpnessMeasureSet
        {
            get { return SoftwareAutofocusSetup.SharpnessMeasureSet; }
            set
            {
                // Null is rejected; to deselect, assign another set.
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                var oldSharpnessMeasureSet = SharpnessMeasureSet;
                var newSharpnessMeasureSet = value;

                if (oldSharpnessMeasureSet != newSharpnessMeasureSet)
                {
                    // A different instance is stored only if its name or its measure-list
                    // reference differs. No notification is raised here; SetupPropertyChanged
                    // relays the setup's own change event.
                    if (oldSharpnessMeasureSet.Name != newSharpnessMeasureSet.Name
                        || oldSharpnessMeasureSet.SharpnessMeasureList != newSharpnessMeasureSet.SharpnessMeasureList)
                    {
                        SoftwareAutofocusSetup.SharpnessMeasureSet = newSharpnessMeasureSet;
                    }
                }
            }
        }

        public MetadataListItemCollection SharpnessMeasureSets
        {
            get { return sharpnessMeasureSets; }
        }

        public double Stepsize
        {
            // Computed by the configurator from the chosen preset and the current depth of focus,
            // so it changes whenever either of them changes.
            get { return AutofocusConfigurator.GetStepSize(PredefinedStepsize, DepthOfFocus); }
        }

        /// <summary>
        /// Set only by the depth-of-focus helper: null after a successful calculation, otherwise a
        /// caption followed by the failure text.
        /// </summary>
        public string StepsizeErrorMessage
        {
            get { return depthOfFocusError; }
            private set
            {
                var oldValue = StepsizeErrorMessage;
                var newValue = value;

                if (oldValue != newValue)
                {
                    depthOfFocusError = newValue;
                    OnPropertyChanged(nameof(StepsizeErrorMessage));
                }
            }
        }

        public double UpperLimit
        {
            get { return (SearchRangeType != SearchRangeType.Relative) ? FixedUpperLimit : RelativeUpperLimit; }
        }

        public bool UseAcquisitionROI
        {
            get { return SoftwareAutofocusSetup.UseAcquisitionROI; }
            set
            {
                if (SoftwareAutofocusSetup.UseAcquisitionROI != value)
                {
                    SoftwareAutofocusSetup.UseAcquisitionROI = value;
                    OnPropertyChanged(nameof(UseAcquisitionROI));
                }
            }
        }

        public AutofocusMethodSelection CurrentAutofocusMethodSelection
        {
            get { return AutofocusMethodSelection.Instance; }
        }


        bool _IsAutofocusRunning
        {
            // False when no device is assigned, because neither cast succeeds.
            get
            {
                var autofocus = Device as Autofocus;
                if (autofocus != null)
                    return autofocus.ActualIsRunning;

                var softwareAutofocus = Device as SoftwareAutofocus;
                return softwareAutofocus != null && softwareAutofocus.ActualIsRunning;
            }
        }
        public void GoCenter()
        {
            // Midpoint of the active limits in both range types: with 480 and 520 it is (520 −
            // 480) / 2 + 480 = 500.
            FocusPosition = (UpperLimit - LowerLimit) / 2 + LowerLimit;
        }

        public void GoFirst()
        {
            // Acts only in fixed mode; in relative mode the call does nothing.
            if (SearchRangeType == SearchRangeType.Fixed)
                FocusPosition = LowerLimit;
        }

        public void GoFirstPreviewStart()
        {
        }

        public void GoFirstPreviewStop()
        {
        }

        public void GoLast()
        {
            // Like GoFirst, this acts only in fixed mode.
            if (SearchRangeType == SearchRangeType.Fixed)
                FocusPosition = UpperLimit;
        }

        public void GoLastPreviewStart()
        {
        }

        public void GoLastPreviewStop()
        {
        }

        public void MaximizeFrame()
        {
            AutofocusRegion = new Rect(0.0, 0.0, 1.0, 1.0);
        }

        public void RefreshOverviewFrame()
        {
            // The camera function is started without waiting; the new image reaches bindings when
            // the camera raises its OverviewBitmapSource change, which CameraPropertyChanged
            // relays.
            if (Camera != null)
            {
                CameraFunction cf = Camera.RefreshOverviewFrame();
                cf.ExecuteAsync();
            }
        }

        public void SetFirst()
        {
            // Takes the measured position, not the target, so a move still in progress stores
            // where the drive is now.
            FixedLowerLimit = focus.ActualPosition;
        }

        public void SetLast()
        {
            FixedUpperLimit = focus.ActualPosition;
        }

        public void SetOptimalZDistance()
        {
            // Only marks the depth of focus stale; the new value is computed when something next
            // reads it.
            if (depthOfFocusHelper != null)
                depthOfFocusHelper.InvalidateDepthOfFocus();
        }

        public void UpdateOptimalDistance()
        {
            if (depthOfFocusHelper != null)
                depthOfFocusHelper.InvalidateDepthOfFocus();
        }

        internal void ToggleDebugMode()
        {
            // Flips the setup flag and records the new state as a warning in the local event log,
            // so the user sees it.
            SoftwareAutofocusSetup.IsDebugModeEnabled = !SoftwareAutofocusSetup.IsDebugModeEnabled;

            string message = "The debug mode for the locate autofocus is now: " + (SoftwareAutofocusSetup.IsDebugModeEnabled ? "On" : "Off");
            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, message));
        }

        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);
            // Only run-state changes matter here; every other property is handled by the base
            // class alone.
            if (!e.PropertyName.Equals("ActualIsRunning"))
                return;

            // While a run is active, focus moves do not refresh the relative window, so it is
            // re-notified once the run stops.
            if (!_IsAutofocusRunning)
            {
                AdjustRelativeRangeLimits();
            }
        }

        /// <summary>
        /// Raises notifications only; the limits themselves are computed from the current position
        /// on read.
        /// </summary>
        void AdjustRelativeRangeLimits()
        {
            OnPropertyChanged(nameof(RelativeLowerLimit));
            OnPropertyChanged(nameof(RelativeUpperLimit));
            OnPropertyChanged(nameof(LowerLimit));
            OnPropertyChanged(nameof(UpperLimit));
        }

        void ApplicationBeginExit(object sender, EventArgs e)
        {
            // Saving on exit pairs with the load in the constructor, which reads the same keys.
            var initializationSettings = InitializationSettings.Instance;
            SaveToInitializationSettings(initializationSettings);
        }

        void CameraPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the overview image is relayed; other camera changes are ignored.
            if (e.PropertyName.Equals("OverviewBitmapSource", System.StringComparison.Ordinal))
            {
                OnPropertyChanged("OverviewBitmapSource");
                return;
            }
        }

        void CheckActiveSharpnessMeasureSet()
        {
            // Any other name is replaced with "Best"; if no set of that name exists, the setter
            // keeps the current set.
            if (ActiveSharpnessMeasureSet != "Best" && ActiveSharpnessMeasureSet != "Basic")
                ActiveSharpnessMeasureSet = "Best";
        }

        void DeviceManagerMicroscopeInitializationStateChanged(object sender, EventArgs e)
        {
            // Recomputed on each state change, and false when no microscope instance exists.
            IsMicroscopeInverted = Microscope.Instance != null && Microscope.Instance.Configuration.Stand.HasFlag(StandCharacteristic.Inverted);
        }

        void FocusConfigurationChanged(object sender, EventArgs e)
        {
            // The first configuration event marks the view as ready and refreshes all
            // position-based values.
            IsInitialized = true;
            OnPropertyChanged(nameof(FocusPosition));
            OnPropertyChanged(nameof(FocusActualPosition));
            OnPropertyChanged(nameof(FocusMinPosition));
            OnPropertyChanged(nameof(FocusMaxPosition));
            OnPropertyChanged("LowerHardLimit");
            OnPropertyChanged("UpperHardLimit");
        }

        void FocusDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
            {
                // The relative window follows the drive only in relative mode, outside preview and
                // while no autofocus run is active.
                if (SearchRangeType == SearchRangeType.Relative && IsPreviewMode == false &&_IsAutofocusRunning == false)
                {
                    AdjustRelativeRangeLimits();
                }

                OnPropertyChanged(nameof(FocusActualPosition));
            }
        }

        void LoadFromInitializationSettings(IInitializationSettingsService initializationSettings)
        {
            // Loaded first because when the flag is true its setter computes the range, and the
            // stored RelativeSearchRange below is only read when it is false.
            IsAutomaticRange = initializationSettings.GetValue("Autofocus", "AutomaticRange", true);
            // Each enum falls back to the setup's current value, so a missing or unreadable entry
            // leaves that setting as it was.
            PredefinedStepsize = PropertyConverter.GetEnumFromString(
                initializationSettings.GetValue("Autofocus", "PredefinedStepsize", String.Empty),
                SoftwareAutofocusSetup.PredefinedStepsize);
            SelectedSharpnessMeasureMethod = PropertyConverter.GetEnumFromString(
                initializationSettings.GetValue("Autofocus", "SharpnessMeasureMethod", String.Empty),
                SoftwareAutofocusSetup.SelectedSharpnessMeasureMethod);
            if (!IsAutomaticRange)
                RelativeSearchRange = initializationSettings.GetValue("Autofocus", "RelativeSearchRange", SoftwareAutofocusSetup.RelativeSearchRange);
            SearchRangeType = PropertyConverter.GetEnumFromString(
                initializationSettings.GetValue("Autofocus", "SearchRangeType", String.Empty),
                SoftwareAutofocusSetup.SearchRangeType);
            SearchStrategy = PropertyConverter.GetEnumFromString(
                initializationSettings.GetValue("Autofocus", "SearchStrategy", String.Empty),
                SoftwareAutofocusSetup.SearchStrategy);
            string setName = initializationSettings.GetValue("Autofocus", "ActiveSharpnessMeasureSet", String.Empty);
            // An empty name selects the first configured set, and GetSharpnessMeasureSetOrFirst
            // also returns the first set for an unknown name.
            SharpnessMeasureSet = String.IsNullOrEmpty(setName)
                ? AutofocusConfigurator.SharpnessMeasureSets[0]
                : AutofocusConfigurator.GetSharpnessMeasureSetOrFirst(setName);
            // The limits are written to the setup directly, not through the Fixed…Limit setters,
            // so only the notifications raised here fire.
            SoftwareAutofocusSetup.LowerLimit = initializationSettings.GetValue("Autofocus", "LowerLimit", SoftwareAutofocusSetup.LowerLimit);
            OnPropertyChanged(nameof(LowerLimit));
            OnPropertyChanged(nameof(FixedLowerLimit));
            SoftwareAutofocusSetup.UpperLimit = initializationSettings.GetValue("Autofocus", "UpperLimit", SoftwareAutofocusSetup.UpperLimit);
            OnPropertyChanged(nameof(UpperLimit));
            OnPropertyChanged(nameof(FixedUpperLimit));
            OnPropertyChanged(nameof(AbsoluteSearchRange));
        }

        void MicroscopeActiveCameraChanged(object sender, EventArgs e)
        {
            // The setup's camera becomes null when no imaging device is active.
            SoftwareAutofocusSetup.ActiveCamera = AcquisitionDeviceManager.Instance.ActiveImagingDevice == null
                ? null
                : AcquisitionDeviceManager.Instance.ActiveImagingDevice.ComponentId;

            var localDepthOfFocusHelper = depthOfFocusHelper;
            // The helper is told about the new camera only when one exists; its setter forwards it
            // only once the provider has been created, and otherwise the provider takes the camera
            // from the setup when it is first built.
            if (localDepthOfFocusHelper != null && SoftwareAutofocusSetup.ActiveCamera != null)
                localDepthOfFocusHelper.ActiveCamera = SoftwareAutofocusSetup.ActiveCamera.Id;

            // The handler moves from the old camera to the new one, so overview updates come only
            // from the current camera.
            if (Camera != null)
                Camera.PropertyChanged -= CameraPropertyChanged;
            Camera = AcquisitionDeviceManager.Instance.CameraOnly;

            if (Camera != null)
                Camera.PropertyChanged += CameraPropertyChanged;
        }

        void SaveToInitializationSettings(IInitializationSettingsService initializationSettings)
        {
            // Writes the same keys LoadFromInitializationSettings reads, with booleans and enums
            // turned into invariant strings.
            var automaticRangeValue = PropertyConverter.GetInvariantStringFromBoolean(IsAutomaticRange);
            initializationSettings.SetValue("Autofocus", "AutomaticRange", automaticRangeValue);
            var stepSizeValue = PropertyConverter.GetInvariantStringFromEnum(PredefinedStepsize);
            initializationSettings.SetValue("Autofocus", "PredefinedStepsize", stepSizeValue);
            var selectedSharpnessMeasureMethodValue = PropertyConverter.GetInvariantStringFromEnum(SelectedSharpnessMeasureMethod);
            initializationSettings.SetValue("Autofocus", "SharpnessMeasureMethod", selectedSharpnessMeasureMethodValue);
            // Reading RelativeSearchRange here can first recompute the depth of focus and, in
            // automatic mode, the range itself.
            initializationSettings.SetValue("Autofocus", "RelativeSearchRange", RelativeSearchRange);
            var searchRangeTypeValue = PropertyConverter.GetInvariantStringFromEnum(SearchRangeType);
            initializationSettings.SetValue("Autofocus", "SearchRangeType", searchRangeTypeValue);
            var searchStrategyValue = PropertyConverter.GetInvariantStringFromEnum(SearchStrategy);
            initializationSettings.SetValue("Autofocus", "SearchStrategy", searchStrategyValue);
            initializationSettings.SetValue("Autofocus", "ActiveSharpnessMeasureSet", ActiveSharpnessMeasureSet);
            // The fixed limits are saved from the setup whatever the current range type is.
            initializationSettings.SetValue("Autofocus", "LowerLimit", SoftwareAutofocusSetup.LowerLimit);
            initializationSettings.SetValue("Autofocus", "UpperLimit", SoftwareAutofocusSetup.UpperLimit);
        }

        void SetupPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two setup properties are relayed, because views bind to them through this
            // class.
            switch (e.PropertyName)
            {
                case nameof(SoftwareAutofocusParameters.UseAcquisitionROI):
                    OnPropertyChanged(nameof(UseAcquisitionROI));
                    break;
                case nameof(SoftwareAutofocusParameters.SharpnessMeasureSet):
                    OnPropertyChanged(nameof(SharpnessMeasureSet));
                    OnPropertyChanged(nameof(ActiveSharpnessMeasureSet));
                    break;
            }
        }

        /// <summary>
        /// Helper class to update the depth of focus.
        /// </summary>
        private class DepthOfFocusHelper
        {
            /// <summary>
            /// The view model whose setup, configurator and notifications this helper uses.
            /// </summary>
            readonly ImmediateAutofocusViewModel owner;

            /// <summary>
            /// Starts false, so the first read of DepthOfFocus runs a calculation.
            /// </summary>
            bool isDepthOfFocusValid;
            /// <summary>
            /// Created on first access through OptimalDistanceProvider; until then the ActiveCamera
            /// setter does nothing.
            /// </summary>
            ImmediateOptimalDistanceProvider optimalDistanceProvider;

            public DepthOfFocusHelper(ImmediateAutofocusViewModel owner)
            {
                this.owner = owner;

                // Seeds the setup value; a calculated value that differs from the stored one is
                // what triggers the range rescale.
                Setup.DepthOfFocus = 1.0;
            }

            public string ActiveCamera
            {
                get { return OptimalDistanceProvider.ActiveCamera; }
                // Forwarded only to an existing provider; a new provider reads the camera from the
                // setup when it is created.
                set { if (optimalDistanceProvider != null) optimalDistanceProvider.ActiveCamera = value; }
            }

            public double DepthOfFocus
            {
                get
                {
                    // The stale value is recalculated lazily here, so invalidations that follow
                    // each other cost only one calculation.
                    if (isDepthOfFocusValid == false)
                    {
                        UpdateDepthOfFocus();
                    }

                    // After a failed calculation the last stored value is returned.
                    return owner.SoftwareAutofocusSetup.DepthOfFocus;
                }
            }

            ImmediateOptimalDistanceProvider OptimalDistanceProvider
            {
                get
                {
                    if (optimalDistanceProvider == null)
                    {
                        // Requires Setup.ActiveCamera to be set by the time of first use, because
                        // its Id is read here.
                        optimalDistanceProvider = new ImmediateOptimalDistanceProvider(Setup.ActiveCamera.Id);
                        optimalDistanceProvider.OptimalDistanceChanged += OptimalDistanceProviderOptimalDistanceChanged;
                    }

                    return optimalDistanceProvider;
                }
            }

            SoftwareAutofocusParameters Setup
            {
                get { return owner.SoftwareAutofocusSetup; }
            }

            /// <summary>
            /// Call when the depth of focus should be recalculated.
            /// </summary>
            internal void InvalidateDepthOfFocus()
            {
                // Only marks the value stale; the notifications make bound views read it again,
                // and that read recomputes it.
                isDepthOfFocusValid = false;

                OnPropertyChanged("DepthOfFocus");
                OnPropertyChanged("Stepsize");
                OnPropertyChanged("RelativeSearchRange");
                OnPropertyChanged("RelativeLowerLimit");
                OnPropertyChanged("RelativeUpperLimit");
                OnPropertyChanged("LowerLimit");
                OnPropertyChanged("UpperLimit");
            }

            void OnPropertyChanged(string propertyName)
            {
                owner.OnPropertyChanged(propertyName);
            }

            void OptimalDistanceProviderOptimalDistanceChanged(object sender, EventArgs e)
            {
                // A new optimal distance from the provider makes the cached depth of focus stale.
                InvalidateDepthOfFocus();
            }

            /// <summary>
            /// Call this method to trigger the calculation of the depth of focus. It shouldn't be called from the Setup.
            /// </summary>
            void UpdateDepthOfFocus()
            {
                // Without an active camera nothing is computed; the stored value stays and the
                // next read tries again.
                if (Setup.ActiveCamera == null)
                    return;

                OptimalDistanceException exception = null;
                double newDof = 0.0;
                
                //Try to get the new depth of focus.
                try
                {
                    // Marked valid before the provider call, so a failed calculation is not
                    // retried on every read; only the next invalidation retries it.
                    isDepthOfFocusValid = true;
                    newDof = OptimalDistanceProvider.GetOptimalDistance();

                    //If the depth of focus changed set the new value to the setup and update the relative range accordingly.
                    if (Setup.DepthOfFocus != newDof)
                    {
                        // In automatic mode the range is rescaled before the new depth is stored,
                        // for example factor 10 with depth 2 gives 20.
                        if (owner.IsAutomaticRange)
                            Setup.RelativeSearchRange = owner.AutofocusConfigurator.RelativeSearchRangeSize * newDof;
                        Setup.DepthOfFocus = newDof;
                    }
                }
                catch (OptimalDistanceException ex)
                {
                    exception = ex;
                }

                //Remove the message if nothing went wrong. Otherwise set a message what went wrong and log the message.
                if (exception == null)
                {
                    // Success also clears a message left by an earlier failure.
                    owner.StepsizeErrorMessage = null;
                    return;
                }

                //Something went wrong.
                string captionMessage = Localizer.Instance.GetString("Autofocus_FailedToCalculateStepsize", "Failed to calculate the autofocus step size:");
                // The log gets the exception id; the user sees the localized caption and the
                // message.
                ImmediateAutofocusViewModel.Log.WarnFormat("UpdateDepthOfFocus(): Failed to update DepthOfFocus: {0}", exception.Id);

                string newValue = captionMessage + "\n" + exception.Message;

                // An event-log entry is added only when the text changes, so repeated identical
                // failures produce a single entry.
                if (owner.StepsizeErrorMessage != newValue)
                {
                    owner.StepsizeErrorMessage = newValue;

                    var ui = new UserInformation(UserInformationType.Warning, exception.Message);
                    ui.Title = captionMessage;
                    LocalEventLog.Instance.Add(ui);
                }
            }
        }
    }
}
