/*
 * Edits the focus search range for a focus map or line scan and moves the microscope into the
 * experiment's configured state before autofocus runs. First, Last and Interval live in Setup,
 * while Center, Range and SliceCount are fields; every setter passes through a SetOthersFrom...
 * helper so the six values stay consistent. Assigning Experiment first writes the current values
 * back into the old experiment, then loads the new one and drives the changers, shutter and lamp.
 * When the objective settles, the condenser moves, and its settle sets AllConfigurationsSettled;
 * RunAutoFocus clears that flag until autofocus completes. CleanUp restores the captured changer
 * positions and releases the devices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;

using ICSharpCode.AvalonEdit.Editing;

using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Compounds.ViewModels;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Properties;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
  [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  public class FocusMapViewModel : SetupViewModelBase
  {

    #region Private Members
    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(FocusMapViewModel));
    private static string informationSlice = Localizer.Instance.GetGroupedString("ZStackControl", "InformationSlice", " Slice");
    private static string informationSlices = Localizer.Instance.GetGroupedString("ZStackControl", "InformationSlices", " Slices");
    /// <summary>
    /// OptimalDistanceText shows this when optimalDistance is infinite, which UpdateOptimalDistance
    /// uses to mean no distance could be computed.
    /// </summary>
    private static string optimalDistanceNoObjective = Localizer.Instance.GetGroupedString("ZStackControl", "OptimalDistanceNoObjective", "No Obj.");
    private static string autoConfigurationMessage = Localizer.Instance.GetGroupedString("ZStackControl", "AutoConfigurationMessage", "Please make sure that the specimen is within autofocus search range and that the range is obstacle free!");
    private static string autoConfigurationTitle = Localizer.Instance.GetGroupedString("ZStackControl", "AutoConfigurationTitle", "Auto Z-Stack Configuration");
    private static string autoConfigurationWarningNotPossible = Localizer.Instance.GetGroupedString("ZStackControl", "AutoConfigurationWarning", "Auto configuration of Z-Stack is not possible because there is no acquisition channel available!");
    private static string autoConfigurationWarningNoFocusScores = Localizer.Instance.GetGroupedString("ZStackControl", "AutoConfigurationWarningNoFocusScores", "No focus scores per position found!");
    private bool isInitialized;
    /// <summary>
    /// Start values for the fields half of the z-range. Interval lives in Setup and is not derived
    /// from these until one of the setters runs a recompute.
    /// </summary>
    private double range = 4;
    private int sliceCount = 5;
    /// <summary>
    /// Floor for Range and AutoFocusRange. It is also the step by which the opposite end is pushed
    /// away when First and Last collide.
    /// </summary>
    private double minRange = 0.01;
    /// <summary>
    /// Floor applied to SliceCount in its setter and in every recompute, so a stack always has at
    /// least two slices.
    /// </summary>
    private int minSliceCount = 2;
    /// <summary>
    /// Floor for Interval and AutoFocusInterval. Focus_ConfigurationChanged raises it to the focus
    /// step width, and the MinInterval setter never lets it drop below 0.01.
    /// </summary>
    private double minInterval = 0.01;
    /// <summary>
    /// Used instead of Range and Interval by RunAutoFocus when IsScanFocusDefinition is set;
    /// changing these triggers no recompute of the z-stack values.
    /// </summary>
    private double autoFocusRange = 4;
    private double autoFocusInterval = 1;
    /// <summary>
    /// Set only by UpdateOptimalDistance. PositiveInfinity marks an uninitialized microscope or a
    /// provider failure, and SetOptimalZDistance then leaves Interval unchanged.
    /// </summary>
    private double optimalDistance;
    private double focusSpeedMagnitude;
    /// <summary>
    /// Start values for the lamp and trigger timings. SetupViewModel overwrites them from the
    /// experiment's trigger channel storage when that is present.
    /// </summary>
    private double scanFrameRate = 10;
    private double transmittedLightFlashIntensity = 250;
    private int pulseGeneratorCameraPulseDuration = 199;
    private int exposureTriggerDuration = 20;
    private int lampPulseDuration = 2;
    private int lampDelay = 11;

    /// <summary>
    /// Focus device owned by this instance. InitializeDevices subscribes and connects it, and
    /// CleanUp unsubscribes and disconnects it.
    /// </summary>
    private Focus focus;
    /// <summary>
    /// One-based index of the slice nearest the actual focus position, kept by SetCurrentSliceIndex
    /// without moving the focus.
    /// </summary>
    private int currentSliceIndex;
    private bool isMicroscopeInverted;
    private bool useRAC;
    /// <summary>
    /// False while an experiment is being loaded or an autofocus runs. Set true by the contrast
    /// changer settle handler, by autofocus completion, or when Experiment is set to null.
    /// </summary>
    private bool allConfigurationsSettled;
    /// <summary>
    /// Default cap on focus points. RemoveFocusPointStrategy restores 24 when a Density strategy is
    /// removed.
    /// </summary>
    private int maxNumberOfFocusPoints = 24;
    private double center;

    private bool isRelativeMode;
    private ExperimentOptimalDistanceProvider optimalDistanceProvider;
    /// <summary>
    /// Zero means no value was stored; the LastUsedFocusValue getter then falls back to Center.
    /// </summary>
    private double lastUsedFocusValue;
    /// <summary>
    /// Becomes true on any write to FocusPosition. Until then the contrast changer settle handler
    /// moves the focus to LastUsedFocusValue.
    /// </summary>
    private bool focusInitiallySet;

    #region Device Members
    private bool isScanFocusDefinition;

    /// <summary>
    /// Positions requested by the loaded experiment. They are recorded before the corresponding
    /// changer is told to move.
    /// </summary>
    private int configuredObjectivePosition;
    private int configuredCondenserPosition;
    private int configuredReflectorPosition;
    private int configuredEmissionFilterPosition;
    private int configuredExcitationFilterPosition;
    private int configuredBeamSplitterPosition;
    private int configuredPortChangerPosition;

    /// <summary>
    /// Positions snapshotted in InitializeDevices, before any experiment moves the changers;
    /// RestorePreviousSettings writes them back.
    /// </summary>
    private int currentObjectivePosition;
    private int currentCondensorPosition;
    private int currentReflectorPosition;
    private int currentEmissionFilterPosition;
    private int currentExcitationFilterPosition;
    private int currentBeamSplitterPosition;

    /// <summary>
    /// Created on first use in offline mode, so all devices connected while offline share this one
    /// manager.
    /// </summary>
    private HardwareSetting settingDeviceManager;
    private ObjectiveChanger objectiveChanger;
    private ObjectiveViewModel objectiveViewModel;
    private ReflectorChanger reflectorChanger;
    private ReflectorViewModel reflectorViewModel;
    private EmissionFilterChanger emissionFilterChanger;
    private ExcitationFilterChanger excitationFilterChanger;
    private BeamsplitterChanger beamsplitterChanger;
    private EmissionFilterChangerViewModel emissionFilterChangerViewModel;
    private ExcitationFilterChangerViewModel excitationFilterChangerViewModel;
    private BeamsplitterChangerViewModel beamsplitterChangerViewModel;
    private CondenserViewModel condenserViewModel;
    private TransmittedLightLampViewModel transmittedLightScanLampViewModel;
    private TransmittedLightShutterViewModel transmittedLightShutterViewModel;
    private CameraPortChangerViewModel cameraPortChangerViewModel;

    /// <summary>
    /// Maps objective magnification and UseRAC to the condenser position used by the objective
    /// settle handler.
    /// </summary>
    private CondensorApertureHelper condensorApertureHelper = new CondensorApertureHelper();
    #endregion

    #region AddFocusStrategies
    /// <summary>
    /// Holds at most one helper per strategy type, because AddNewFocusPointStrategy removes an
    /// existing helper of the same type. SaveCurrentAdjustments turns each helper into a key and
    /// value pair.
    /// </summary>
    private ObservableCollection<FocusPointStrategyHelper> focusStrategiesList = new ObservableCollection<FocusPointStrategyHelper>();
    private FocusPointStrategyTypes focusPointStrategyType;
    /// <summary>
    /// Raw user input. ValidateStrategyParameter may replace it with a parsed Size or double.
    /// </summary>
    private object focusPointStrategyParameter;
    private bool isAddingMode;
    private bool isStrategyParamenterValid;
    /// <summary>
    /// Name of the sharpness measure set. It is written back into the FocusMapSetup only when it
    /// differs and the configurator resolves it.
    /// </summary>
    private string focusSharpnessMeasureSet;
    #endregion

    #region Autofocus Members
    /// <summary>
    /// Resolves sharpness measure set names for both saving and starting autofocus.
    /// </summary>
    private AutofocusConfigurator autoFocusConfigurator = new AutofocusConfigurator();
    /// <summary>
    /// Located lazily by the AutoFocus getter and may stay null when no device is found at that
    /// location.
    /// </summary>
    private Autofocus autoFocus;
    #endregion

    /// <summary>
    /// Passed to autofocus as the active camera.
    /// </summary>
    private ComponentId cameraScanComponentId;
    private HardwareExperiment experiment;
    private ScanProfile scanProfile;
    #endregion

    #region Constructor
    /// <summary>
    /// Online constructor. Unlike the bool overload, it also registers the instance with
    /// ObjectObserver.
    /// </summary>
    public FocusMapViewModel()
      : this(false)
    {
      ObjectObserver.Instance.Register(this);
    }

    public FocusMapViewModel(bool isOfflineMode)
    {
      focus = new Focus();
      IsOfflineMode = isOfflineMode;
      // Removing before adding keeps the handler from being attached twice. The handler also
      // detaches itself, so devices are initialized once per subscription.
      DeviceManager.Instance.MicroscopeInitializationStateChanged -= this.DeviceManager_MicroscopeInitializationStateChanged;
      DeviceManager.Instance.MicroscopeInitializationStateChanged += this.DeviceManager_MicroscopeInitializationStateChanged;
      // When the microscope is already up, devices are set up now; otherwise the state change
      // event does it later.
      if (DeviceManager.Instance.IsMicroscopeInitialized)
      {
        this.InitializeDevices();
      }
    }
    #endregion

    #region Public Properties
    public bool IsInitialized
    {
      get { return this.isInitialized; }
      set
      {
        this.isInitialized = value;
        this.OnPropertyChanged("IsInitialized");
      }
    }

    /// <summary>
    /// Chooses which trigger channel pair is read and written: Chan3 and Chan4 when true, Chan1 and
    /// Chan2 when false. SetupViewModel sets it from the kinds of activated setups.
    /// </summary>
    public bool IsFocusMapSetup
    {
      get { return this.isFocusMapSetup; }
      set
      {
        this.isFocusMapSetup = value;
        this.OnPropertyChanged("IsFocusMapSetup");
      }
    }

    private bool isFocusMapSetup = true;

    /// <summary>
    /// When true, load and save replace the strategy list with a single EveryTile entry. The setter
    /// raises no change notification.
    /// </summary>
    public bool IsPrescanSetup
    {
      get { return this.isPrescanSetup; }
      set
      {
        this.isPrescanSetup = value;
      }
    }

    private bool isPrescanSetup = false;
    private bool isOfflineMode = false;

    public bool IsOfflineMode
    {
      get { return this.isOfflineMode; }
      set
      {
        if (value != this.isOfflineMode)
        {
          this.isOfflineMode = value;
        }
      }
    }

    /// <summary>
    /// While true, StartAutofocus does not attach the completion handler, so
    /// AllConfigurationsSettled is left for the smart focus run to set.
    /// </summary>
    public bool IsSmartFocusRunning
    {
      get { return this.isSmartFocusRunning; }
      set
      {
        this.isSmartFocusRunning = value;
      }
    }

    private bool isSmartFocusRunning = false;

    /// <summary>
    /// Read from the stand configuration in InitializeDevices and refreshed when the microscope
    /// configuration changes.
    /// </summary>
    public bool IsMicroscopeInverted
    {
      get { return this.isMicroscopeInverted; }
    }

    public bool UseRAC
    {
      get { return this.useRAC; }
      set { this.useRAC = value; }
    }

    /// <summary>
    /// Setting the index moves the focus to that slice. For example, with First 10, Last 14 and
    /// Interval 1, index 3 gives 10 + 2 × 1 = 12.
    /// </summary>
    public int CurrentSliceIndex
    {
      get { return this.currentSliceIndex; }
      set
      {
        this.currentSliceIndex = value;
        this.OnPropertyChanged("CurrentSliceIndex");

        this.FocusPosition = this.GetSlicePositionByIndex(this.currentSliceIndex);
      }
    }

    public double FocusSpeedMagnitude
    {
      get { return this.focusSpeedMagnitude; }
      set
      {
        this.focusSpeedMagnitude = value;
        // The commanded speed scales the magnitude by the focus's depth-of-field speed and 50. For
        // example, magnitude 0.5 and a device factor of 2 give 50. It is sent only when the device
        // is connected.
        this.focus.Speed = this.focusSpeedMagnitude * this.focus.DepthOfFieldDependentSpeed * 50;
        if (this.focus.IsConnected)
        {
          this.focus.Apply();
        }
      }
    }

    /// <summary>
    /// The getter reads the commanded position, not the actual one. The setter always stores the
    /// value and marks focus as set, but sends it to hardware only when connected and the value is
    /// positive; zero or negative values stay local.
    /// </summary>
    public double FocusPosition
    {
      get { return this.focus.Position; }
      set
      {
        this.focus.Position = value;
        if (this.focus.IsConnected && value > 0)
        {
          //Application to Hardware Direclty only if device is connected
          this.focus.Apply();
        }
        focusInitiallySet = true;
        this.OnPropertyChanged("FocusPosition");
      }
    }

    public double FocusActualPosition
    {
      get { return this.focus.ActualPosition; }
    }

    public double FocusMinPosition
    {
      get { return this.focus.Configuration.MinPosition; }
    }

    public double FocusMaxPosition
    {
      get { return this.focus.Configuration.MaxPosition; }
    }

    public double FocusPositionSmallChange
    {
      // Half the interval, rounded to two places, but at least MinInterval. For example, Interval
      // 1 gives 0.5, and Interval 0.01 gives 0.01 because the rounded half is below the floor.
      get { return Math.Max(Math.Round((this.Interval / 2), 2, MidpointRounding.AwayFromZero), this.MinInterval); }
    }

    public double FocusPositionLargeChange
    {
      get { return Math.Max(Math.Round(this.Interval, 2, MidpointRounding.AwayFromZero), this.MinInterval); }
    }

    /// <summary>
    /// Returns 0 until the focus configuration has arrived. The setter rounds to two places before
    /// comparing, so 10.004 against a stored 10 changes nothing and triggers no recompute.
    /// </summary>
    public double First
    {
      get
      {
        if (!this.IsInitialized)
        {
          return 0.0;
        }

        return this.Setup.First;
      }
      set
      {
        double roundedValue = Math.Round(value, 2);
        if (roundedValue != this.First)
        {
          double oldFirst = this.First;
          this.Setup.First = roundedValue;
          this.OnPropertyChanged("First");
          // The old value is passed so that, if First lands on Last, the recompute knows which
          // side to push Last to.
          this.SetOthersFromFirst(this.First, oldFirst);
        }
      }
    }

    public double Last
    {
      get
      {
        if (!this.IsInitialized)
        {
          return 0.0;
        }

        return this.Setup.Last;
      }
      set
      {
        double roundedValue = Math.Round(value, 2);
        if (roundedValue != this.Last)
        {
          double oldLast = this.Last;
          this.Setup.Last = roundedValue;
          this.OnPropertyChanged("Last");
          this.SetOthersFromLast(this.Last, oldLast);
        }
      }
    }

    /// <summary>
    /// Values below 2 are raised to 2, so typing 1 when the count is already 2 is ignored. A real
    /// change recomputes Range or Interval depending on IsIntervalKept.
    /// </summary>
    public int SliceCount
    {
      get { return this.sliceCount; }
      set
      {
        int candidateValue = Math.Max(value, this.minSliceCount);
        if (candidateValue != this.SliceCount)
        {
          this.sliceCount = Math.Max(value, this.minSliceCount);
          this.OnPropertyChanged("SliceCount");
          this.OnPropertyChanged("Information");
          this.SetOthersFromSliceCount(this.SliceCount);
        }
      }
    }

    public int MinSliceCount
    {
      get { return this.minSliceCount; }
    }

    public int MaxSliceCount
    {
      get { return int.MaxValue; }
    }

    /// <summary>
    /// Returns MinInterval before initialization. The setter rounds and floors at MinInterval and
    /// notifies even when nothing changed, so a binding that entered a value below the floor reads
    /// back the clamped value.
    /// </summary>
    public double Interval
    {
      get
      {
        if (!this.IsInitialized)
        {
          return this.MinInterval;
        }

        return this.Setup.Interval;
      }
      set
      {
        double roundedValue = Math.Round(value, 2);
        if (Math.Max(roundedValue, this.MinInterval) != this.Interval)
        {
          this.Setup.Interval = Math.Max(roundedValue, this.MinInterval);
          this.SetOthersFromInterval(this.Interval);
        }
        this.OnPropertyChanged("Interval");
      }
    }

    /// <summary>
    /// Rounded and floored the same way as Interval, but it raises no notification and triggers no
    /// recompute.
    /// </summary>
    public double AutoFocusInterval
    {
      get
      {
        if (!this.IsInitialized)
        {
          return this.MinInterval;
        }

        return this.autoFocusInterval;
      }
      set
      {
        double roundedValue = Math.Round(value, 2);
        if (Math.Max(roundedValue, this.MinInterval) != this.AutoFocusInterval)
        {
          this.autoFocusInterval = Math.Max(roundedValue, this.MinInterval);
        }
      }
    }

    public bool IsScanFocusDefinition
    {
      get { return this.isScanFocusDefinition; }
      set
      {
        this.isScanFocusDefinition = value;
      }
    }

    /// <summary>
    /// Floored at 0.01. Raising it above the current Interval pushes Interval up through its public
    /// setter, which recomputes SliceCount or Range and then First and Last.
    /// </summary>
    public double MinInterval
    {
      get { return this.minInterval; }
      private set
      {
        if (Math.Max(value, 0.01) != this.minInterval)
        {
          this.minInterval = Math.Max(value, 0.01);
          if (this.Interval < this.minInterval)
          {
            this.Interval = this.minInterval;
          }
        }
        this.OnPropertyChanged("MinInterval");
      }
    }

    /// <summary>
    /// The full travel of the focus. The same value bounds Range below.
    /// </summary>
    public double MaxInterval
    {
      get { return Math.Abs(this.FocusMaxPosition - this.FocusMinPosition); }
    }

    /// <summary>
    /// Hides the base Setup, creating a ZStackSetup on first access so callers get an instance. A
    /// base Setup of another type would make the cast throw.
    /// </summary>
    public new ZStackSetup Setup
    {
      get
      {
        if (base.Setup == null)
        {
          base.Setup = new ZStackSetup();
        }

        return (ZStackSetup)base.Setup;
      }
    }

    /// <summary>
    /// Rounded to two places. A changed centre moves First and Last around it while Range, Interval
    /// and SliceCount stay as they are.
    /// </summary>
    public double Center
    {
      get { return this.center; }
      set
      {
        if (Math.Round(value, 2) != this.Center)
        {
          this.center = Math.Round(value, 2);
          this.SetOthersFromCenter();
        }
        this.OnPropertyChanged("Center");
      }
    }

    /// <summary>
    /// Rounded and floored at 0.01. A change re-centres First and Last and then updates either
    /// SliceCount or Interval.
    /// </summary>
    public double Range
    {
      get { return this.range; }
      set
      {
        if (Math.Max(Math.Round(value, 2), this.minRange) != this.Range)
        {
          this.range = Math.Max(Math.Round(value, 2), this.minRange);
          this.SetOthersFromRange(this.Range);
        }
        this.OnPropertyChanged("Range");
      }
    }

    /// <summary>
    /// Floored like Range, but independent of the z-stack, with no recompute and no notification.
    /// </summary>
    public double AutoFocusRange
    {
      get { return this.autoFocusRange; }
      set
      {
        if (Math.Max(Math.Round(value, 2), this.minRange) != this.autoFocusRange)
        {
          this.autoFocusRange = Math.Max(Math.Round(value, 2), this.minRange);
        }
      }
    }

    public double MinRange
    {
      get { return this.minRange; }
    }

    public double MaxRange
    {
      get { return Math.Abs(this.FocusMaxPosition - this.FocusMinPosition); }
    }

    /// <summary>
    /// Every recompute asks this: when true, Interval is fixed and SliceCount follows; when false,
    /// SliceCount is fixed and Interval follows.
    /// </summary>
    public bool IsIntervalKept
    {
      get
      {
        return this.Setup.IsIntervalKept;
      }
      set
      {
        this.Setup.IsIntervalKept = value;
        this.OnPropertyChanged("IsIntervalKept");
      }
    }

    public bool IsCenterMode
    {
      get
      {
        return this.Setup.IsCenterMode;
      }
      set
      {
        this.Setup.IsCenterMode = value;
        this.OnPropertyChanged("IsCenterMode");
      }
    }

    /// <summary>
    /// Infinity marks that no value is available; OptimalDistanceText turns that into a fixed
    /// label.
    /// </summary>
    public double OptimalDistance
    {
      get { return this.optimalDistance; }
    }

    public string OptimalDistanceText
    {
      get
      {
        if (double.IsInfinity(this.optimalDistance))
        {
          return optimalDistanceNoObjective;
        }

        return string.Format("{0} µm", PropertyConverter.GetInvariantStringFromDouble(this.optimalDistance));
      }
    }

    public bool IsRelativeMode
    {
      get { return isRelativeMode; }
      set
      {
        this.isRelativeMode = value;
        this.OnPropertyChanged("IsRelativeMode");
      }
    }

    /// <summary>
    /// The order matters: the old experiment receives the current values before it is replaced.
    /// AllConfigurationsSettled stays false through a load and becomes true later from the device
    /// settle or autofocus handlers. Clearing to null sets it true at once.
    /// </summary>
    public HardwareExperiment Experiment
    {
      get
      {
        return this.experiment;
      }

      set
      {
        this.AllConfigurationsSettled = false;
        if (this.experiment != null)
        {
          this.SaveCurrentAdjustments();
        }
        this.experiment = value;
        if (this.experiment != null)
        {
          this.SetupViewModel();
        }
        else
        {
          this.AllConfigurationsSettled = true;
        }
      }
    }

    /// <summary>
    /// Write-only. A new profile is loaded only for transmitted light; the limits come from the
    /// first block's FocusMapSetup. Exceptions are logged and the profile is still kept. GoCenter
    /// runs for every profile that reaches it inside the try.
    /// </summary>
    public ScanProfile ScanProfile
    {
      set
      {
        if (this.scanProfile != value)
        {
          this.scanProfile = value;
          try
          {
            if (!this.scanProfile.IsFluorescense)
            {
              AcquisitionBlock acBlock = this.scanProfile.FocusMapExperiment.ExperimentBlocks[0] as AcquisitionBlock;
              FocusMapSetup fmSetup = acBlock.GetDimensionSetup(typeof(FocusMapSetup)) as FocusMapSetup;
              this.IsRelativeMode = fmSetup.IsRelativ;
              this.IsCenterMode = fmSetup.IsRelativ;

              if (this.IsRelativeMode)
              {
                // In relative mode the limits are offsets from the last used focus. For example,
                // with focus 100 and limits -2 and +3, First is 98 and Last is 103.
                this.Center = this.LastUsedFocusValue;

                // Writing Setup directly skips the First and Last recompute. The Range assignment
                // that follows re-centres on Center when the span differs from the stored Range: a
                // span of 5 around 100 gives 97.5 to 102.5. An equal span leaves 98 and 103.
                this.Setup.First = this.Center + fmSetup.LowerLimit;
                this.Setup.Last = this.Center + fmSetup.UpperLimit;
                this.Range = this.Last - this.First;
                this.Interval = fmSetup.StepSize;
              }
              else
              {
                // In absolute mode the public setters run, so each assignment recomputes Center
                // and Range from the values set so far.
                this.First = fmSetup.LowerLimit;
                this.Last = fmSetup.UpperLimit;
                this.Interval = fmSetup.StepSize;
              }
            }
            this.GoCenter();
          }
          catch (Exception ex)
          {
            log.ErrorFormat("FocusMapViewModel: exception occured during read scan profile: {0}", ex.Message);
          }
        }
      }
    }
    #endregion

    #region Device Properties
    /// <summary>
    /// Offline, all devices share one lazily created HardwareSetting; online, they use the global
    /// device manager. The mode is read at each call, so devices keep the manager they were
    /// connected to.
    /// </summary>
    public IDeviceManager ActiveDeviceManager
    {
      get
      {
        if (this.IsOfflineMode)
        {
          if (this.settingDeviceManager == null)
          {
            settingDeviceManager = new HardwareSetting();
          }

          return this.settingDeviceManager;
        }

        return DeviceManager.Instance;
      }
    }

    public ComponentId CameraScanComponentId
    {
      get
      {
        return this.cameraScanComponentId;
      }

      set
      {
        this.cameraScanComponentId = value;
      }
    }
    #region Changer

    /// <summary>
    /// Created and connected on first access even when the microscope has no such device. The view
    /// model getters below check for the device before using it.
    /// </summary>
    public ObjectiveChanger ObjectiveChanger
    {
      get
      {
        if (this.objectiveChanger == null)
        {
          this.objectiveChanger = new ObjectiveChanger();
          this.ConnectDevice(this.objectiveChanger);
        }

        return this.objectiveChanger;
      }
    }

    /// <summary>
    /// Null when the microscope has no objective changer. On creation it subscribes to the settle
    /// event that drives the condenser step; CleanUp removes that subscription.
    /// </summary>
    public ObjectiveViewModel ObjectiveViewModel
    {
      get
      {
        if (this.objectiveViewModel == null && Microscope.Instance.HasDevice("MTBObjectiveChanger"))
        {
          this.objectiveViewModel = new ObjectiveViewModel { Device = this.ObjectiveChanger };
          this.ObjectiveViewModel.Device.ActualPositionSettled +=
            this.ObjectiveChangerDevice_ActualPositionSettled;
        }
        return this.objectiveViewModel;
      }
    }

    public ReflectorChanger ReflectorChanger
    {
      get
      {
        if (this.reflectorChanger == null)
        {
          this.reflectorChanger = new ReflectorChanger();
          this.ConnectDevice(this.reflectorChanger);
        }

        return this.reflectorChanger;
      }
    }

    public ReflectorViewModel ReflectorViewModel
    {
      get
      {
        if (this.reflectorViewModel == null && Microscope.Instance.HasDevice("MTBReflectorChanger"))
        {
          this.reflectorViewModel = new ReflectorViewModel { Device = this.ReflectorChanger };
        }
        return this.reflectorViewModel;
      }
    }

    public EmissionFilterChanger EmissionFilterChanger
    {
      get
      {
        if (this.emissionFilterChanger == null)
        {
          this.emissionFilterChanger = new EmissionFilterChanger();
          this.ConnectDevice(this.emissionFilterChanger);
        }

        return this.emissionFilterChanger;
      }
    }

    public EmissionFilterChangerViewModel EmissionFilterChangerViewModel
    {
      get
      {
        if (this.emissionFilterChangerViewModel == null && Microscope.Instance.HasDevice("MTBEmissionFilterChanger"))
        {
          this.emissionFilterChangerViewModel = new EmissionFilterChangerViewModel { Device = this.EmissionFilterChanger };
        }
        return this.emissionFilterChangerViewModel;
      }
    }

    public ExcitationFilterChanger ExcitationFilterChanger
    {
      get
      {
        if (this.excitationFilterChanger == null)
        {
          this.excitationFilterChanger = new ExcitationFilterChanger();
          this.ConnectDevice(this.excitationFilterChanger);
        }

        return this.excitationFilterChanger;
      }
    }

    public ExcitationFilterChangerViewModel ExcitationFilterChangerViewModel
    {
      get
      {
        if (this.excitationFilterChangerViewModel == null && Microscope.Instance.HasDevice("MTBExcitationFilterChanger"))
        {
          this.excitationFilterChangerViewModel = new ExcitationFilterChangerViewModel { Device = this.ExcitationFilterChanger };
        }
        return this.excitationFilterChangerViewModel;
      }
    }

    public BeamsplitterChanger BeamsplitterChanger
    {
      get
      {
        if (this.beamsplitterChanger == null)
        {
          this.beamsplitterChanger = new BeamsplitterChanger();
          this.ConnectDevice(this.beamsplitterChanger);
        }

        return this.beamsplitterChanger;
      }
    }

    public BeamsplitterChangerViewModel BeamsplitterChangerViewModel
    {
      get
      {
        if (this.beamsplitterChangerViewModel == null && Microscope.Instance.HasDevice("MTBBeamsplitterChanger"))
        {
          this.beamsplitterChangerViewModel = new BeamsplitterChangerViewModel { Device = this.BeamsplitterChanger };
        }
        return this.beamsplitterChangerViewModel;
      }
    }
    #endregion

    #region Condenser
    /// <summary>
    /// Creates and connects its own Condenser. The contrast changer settle event it subscribes to
    /// is the last step that sets AllConfigurationsSettled during a load.
    /// </summary>
    public CondenserViewModel CondenserViewModel
    {
      get
      {
        if (this.condenserViewModel == null && Microscope.Instance.HasDevice("Condenser"))
        {
          this.condenserViewModel = new CondenserViewModel();
          var condenser = new Condenser();
          this.ConnectDevice(condenser);
          this.condenserViewModel.Device = condenser;
          this.condenserViewModel.Device.ContrastChangerActualPositionSettled +=
            this.ContrastChangerDevice_ActualPositionSettled;
        }
        return this.condenserViewModel;
      }
    }
    #endregion

    #region TransmittedLightScanLampViewModel
    public TransmittedLightLampViewModel TransmittedLightScanLampViewModel
    {
      get
      {
        if (this.transmittedLightScanLampViewModel == null && Microscope.Instance.HasDevice("MTBTLHalogenLamp"))
        {
          this.transmittedLightScanLampViewModel = new TransmittedLightLampViewModel();
          var lamp = new TransmittedLightLamp();
          this.ConnectDevice(lamp);
          this.transmittedLightScanLampViewModel.Device = lamp;
        }
        return this.transmittedLightScanLampViewModel;
      }
    }
    #endregion

    #region TransmittedLightScanShutterViewModel
    public TransmittedLightShutterViewModel TransmittedLightShutterViewModel
    {
      get
      {
        if (this.transmittedLightShutterViewModel == null && Microscope.Instance.HasDevice("MTBTLShutter"))
        {
          this.transmittedLightShutterViewModel = new TransmittedLightShutterViewModel();
          var shutter = new TransmittedLightShutter();
          this.ConnectDevice(shutter);
          this.transmittedLightShutterViewModel.Device = shutter;
        }
        return this.transmittedLightShutterViewModel;
      }
    }
    #endregion

    #region CameraPortChangerViewModel
    /// <summary>
    /// The only device view model built without a device check, so load and save can always read
    /// its Device.
    /// </summary>
    public CameraPortChangerViewModel CameraPortChangerViewModel
    {
      get
      {
        if (this.cameraPortChangerViewModel == null)
        {
          this.cameraPortChangerViewModel = new CameraPortChangerViewModel();
          var cameraPortChanger = new CameraPortChanger();
          this.ConnectDevice(cameraPortChanger);
          this.cameraPortChangerViewModel.Device = cameraPortChanger;
        }
        return this.cameraPortChangerViewModel;
      }
    }

    #endregion CameraPortChangerViewModel

    #region LampProperties

    /// <summary>
    /// Pushed to the trigger helper only when online; offline it is just stored for saving.
    /// </summary>
    public double TLFlashIntensity
    {
      get { return this.transmittedLightFlashIntensity; }
      set
      {
        this.transmittedLightFlashIntensity = value;
        if (!this.isOfflineMode)
        {
          ScanManager.Instance.TriggerHelper.SetLampIntensity(this.transmittedLightFlashIntensity);
        }
        this.OnPropertyChanged("TLFlashIntensity");
      }
    }

    public double ScanFrameRate
    {
      get { return this.scanFrameRate; }
      set
      {
        this.scanFrameRate = value;
      }
    }
    #endregion

    /// <summary>
    /// Raises notification on every set, including repeated values.
    /// </summary>
    public bool AllConfigurationsSettled
    {
      get { return this.allConfigurationsSettled; }
      set
      {
        this.allConfigurationsSettled = value;
        this.OnPropertyChanged("AllConfigurationsSettled");
      }
    }

    #endregion

    #region Settings Getter- and Setter-Methods

    /// <summary>
    /// When the objective is already in place, no settle event will come, so the handler is called
    /// directly. This keeps the condenser step and AllConfigurationsSettled working either way.
    /// </summary>
    private void SetConfiguredObjectivePosition(string positionName, int position)
    {
      this.configuredObjectivePosition = position;
      if (this.configuredObjectivePosition != this.ObjectiveViewModel.Device.Position)
      {
        this.ObjectiveViewModel.Device.PositionName = positionName;
        this.ObjectiveViewModel.Device.Position = position;
        this.ObjectiveViewModel.Device.Apply();
      }
      else
      {
        this.ObjectiveChangerDevice_ActualPositionSettled(this, new EventArgs());
      }
    }

    /// <summary>
    /// Same pattern for the contrast changer: either move and wait for its settle event, or call
    /// the settle handler at once so AllConfigurationsSettled is still set.
    /// </summary>
    private void SetConfiguredCondenserPosition(string positionName, int position)
    {
      this.configuredCondenserPosition = position;
      if (this.configuredCondenserPosition != this.CondenserViewModel.Device.ContrastChangerPosition)
      {
        this.CondenserViewModel.Device.ContrastChangerPositionName = positionName;
        this.CondenserViewModel.Device.ContrastChangerPosition = position;
        this.CondenserViewModel.Device.Apply();
      }
      else
      {
        this.ContrastChangerDevice_ActualPositionSettled(this, new EventArgs());
      }
    }

    /// <summary>
    /// The remaining changers only move; no follow-up depends on their settle events.
    /// </summary>
    private void SetConfiguredReflectorPosition(string positionName, int position)
    {
      this.configuredReflectorPosition = position;
      if (this.configuredReflectorPosition != this.ReflectorViewModel.Device.Position)
      {
        this.ReflectorViewModel.Device.PositionName = positionName;
        this.ReflectorViewModel.Device.Position = position;
        this.ReflectorViewModel.Device.Apply();
      }
    }

    private void SetConfiguredEmissionFilterChangerPosition(string positionName, int position)
    {
      this.configuredEmissionFilterPosition = position;
      if (this.configuredEmissionFilterPosition != this.EmissionFilterChangerViewModel.Device.Position)
      {
        this.EmissionFilterChangerViewModel.Device.PositionName = positionName;
        this.EmissionFilterChangerViewModel.Device.Position = position;
        this.EmissionFilterChangerViewModel.Device.Apply();
      }
    }

    private void SetConfiguredeExcitationFilterChangerPosition(string positionName, int position)
    {
      this.configuredExcitationFilterPosition = position;
      if (this.configuredExcitationFilterPosition != this.ExcitationFilterChangerViewModel.Device.Position)
      {
        this.ExcitationFilterChangerViewModel.Device.PositionName = positionName;
        this.ExcitationFilterChangerViewModel.Device.Position = position;
        this.ExcitationFilterChangerViewModel.Device.Apply();
      }
    }

    private void SetConfiguredBeamSplitterChangerPosition(string positionName, int position)
    {
      this.configuredBeamSplitterPosition = position;
      if (this.configuredBeamSplitterPosition != this.BeamsplitterChangerViewModel.Device.Position)
      {
        this.BeamsplitterChangerViewModel.Device.PositionName = positionName;
        this.BeamsplitterChangerViewModel.Device.Position = position;
        this.BeamsplitterChangerViewModel.Device.Apply();
      }
    }

    /// <summary>
    /// Public, unlike the other position setters; SetupViewModel also uses it for the camera port
    /// collection.
    /// </summary>
    public void SetConfiguredCameraPortChangerPosition(string positionName, int position)
    {
      this.configuredPortChangerPosition = position;
      if (this.configuredPortChangerPosition != this.CameraPortChangerViewModel.Device.Position)
      {
        this.CameraPortChangerViewModel.Device.PositionName = positionName;
        this.CameraPortChangerViewModel.Device.Position = position;
        this.CameraPortChangerViewModel.Device.Apply();
      }
    }

    public int PulseGeneratorCameraPulseDuration
    {
      get { return this.pulseGeneratorCameraPulseDuration; }
      set
      {
        this.pulseGeneratorCameraPulseDuration = value;
        this.OnPropertyChanged("PulseGeneratorCameraPulseDuration");
      }
    }

    public int ExposureTriggerDuration
    {
      get { return this.exposureTriggerDuration; }
      set
      {
        this.exposureTriggerDuration = value;
      }
    }

    /// <summary>
    /// Duration and delay are always sent together, so changing either one pushes the current value
    /// of the other.
    /// </summary>
    public int LampPulseDuration
    {
      get { return this.lampPulseDuration; }
      set
      {
        this.lampPulseDuration = value;
        if (!this.isOfflineMode)
        {
          ScanManager.Instance.TriggerHelper.SetLampPulseDuration(this.LampPulseDuration, this.LampDelay);
        }
        this.OnPropertyChanged("LampPulseDuration");
      }
    }

    public int LampDelay
    {
      get { return this.lampDelay; }
      set
      {
        this.lampDelay = value;
        if (!this.isOfflineMode)
        {
          ScanManager.Instance.TriggerHelper.SetLampPulseDuration(this.LampPulseDuration, this.LampDelay);
        }
        this.OnPropertyChanged("LampDelay");
      }
    }

    /// <summary>
    /// Bound list of strategy helpers; load, add and remove all change this same instance.
    /// </summary>
    public ObservableCollection<FocusPointStrategyHelper> FocusStrategiesList
    {
      get { return focusStrategiesList; }
    }

    /// <summary>
    /// Also notifies the parameter and its necessity, because both depend on which strategy is
    /// selected.
    /// </summary>
    public FocusPointStrategyTypes FocusPointStrategy
    {
      get { return focusPointStrategyType; }
      set
      {
        focusPointStrategyType = value;
        this.OnPropertyChanged("FocusPointStrategy");
        this.OnPropertyChanged("FocusPointStrategyParameter");
        this.OnPropertyChanged("IsParameterNeccessary");
      }
    }

    public int MaxNumberOfFocusPoints
    {
      get { return maxNumberOfFocusPoints; }
      set
      {
        maxNumberOfFocusPoints = value;
        this.OnPropertyChanged("MaxNumberOfFocusPoints");
      }
    }

    /// <summary>
    /// Validity is cleared first. ValidateStrategyParameter may then swap the stored value for its
    /// parsed form before the notification, so bindings read the normalized value.
    /// </summary>
    public object FocusPointStrategyParameter
    {
      get { return focusPointStrategyParameter; }
      set
      {
        this.IsStrategyParamenterValid = false;
        this.focusPointStrategyParameter = value;
        this.ValidateStrategyParameter();
        this.OnPropertyChanged("FocusPointStrategyParameter");
      }
    }

    /// <summary>
    /// Visible when any helper is Density or Onionskins, the two types whose add path may derive
    /// MaxNumberOfFocusPoints.
    /// </summary>
    public System.Windows.Visibility MaxFocusPointFieldsVisibility
    {
      get
      {
        Visibility result = Visibility.Collapsed;

        if (this.FocusStrategiesList != null)
        {
          foreach (FocusPointStrategyHelper helper in FocusStrategiesList)
          {
            if (helper.FocusPointStrategyType.ToString().Equals(FocusPointStrategyTypes.FocusPointDensityStrategy.ToString())
              || helper.FocusPointStrategyType.ToString().Equals(FocusPointStrategyTypes.OnionSkinFocusPointStrategy.ToString()))
            {
              result = Visibility.Visible;
            }
          }
        }
        return result;
      }
    }

    public string FocusSharpnessMeasureSet
    {
      get
      {
        return this.focusSharpnessMeasureSet;
      }

      set
      {
        this.focusSharpnessMeasureSet = value;
        this.OnPropertyChanged("FocusSharpnessMeasureSet");
      }
    }

    /// <summary>
    /// A stored 0 counts as unset and falls back to Center cast to int, which drops the fraction:
    /// Center 12.7 gives 12.
    /// </summary>
    public double LastUsedFocusValue
    {
      get
      {
        if (this.lastUsedFocusValue == 0)
        {
          return (int)this.Center;
        }
        return this.lastUsedFocusValue;
      }
      set
      {
        this.lastUsedFocusValue = value;
      }
    }

    public bool IsAddingMode
    {
      get { return this.isAddingMode; }
      set
      {
        this.isAddingMode = value;
        this.OnPropertyChanged("IsAddingMode");
      }
    }

    public bool IsStrategyParamenterValid
    {
      get { return isStrategyParamenterValid; }
      set
      {
        this.isStrategyParamenterValid = value;
        this.OnPropertyChanged("IsStrategyParamenterValid");
      }
    }

    /// <summary>
    /// True for the types whose helper is built with a parameter in AddNewFocusPointStrategy;
    /// EveryTile and CenterOfGravity need none.
    /// </summary>
    public bool IsParameterNeccessary
    {
      get
      {
        switch (this.FocusPointStrategy)
        {
          case FocusPointStrategyTypes.OnionSkinFocusPointStrategy:
          case FocusPointStrategyTypes.EveryNthRowAndColumnFocusPointStrategy:
          case FocusPointStrategyTypes.FixedNumberOfPointsFocusPointStrategy:
          case FocusPointStrategyTypes.FocusPointDensityStrategy:
          case FocusPointStrategyTypes.GridFocusPointStrategy:
            return true;
          default:
            return false;
        }
      }
    }
    #endregion

    #region Autofocus Members
    /// <summary>
    /// Looked up by location and cast with as, so it stays null when nothing matches, and the
    /// lookup repeats on every access while null.
    /// </summary>
    public Autofocus AutoFocus
    {
      get
      {
        if (this.autoFocus == null)
        {
          this.autoFocus = Microscope.Instance.GetDeviceByLocation("Autofocus") as Autofocus;
        }
        return this.autoFocus;
      }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Connects through whichever manager ActiveDeviceManager picks at the time of the call.
    /// </summary>
    public void ConnectDevice(LightPathDevice device)
    {
      device.ConnectComplete(this.ActiveDeviceManager);
    }

    #region Settings and Devices
    /// <summary>
    /// Run once on construction or on the first initialization event. Handlers are removed before
    /// being added so repeated calls don't stack them. Reading the view model getters here creates
    /// and connects the devices, and the snapshot taken then is what RestorePreviousSettings
    /// returns to.
    /// </summary>
    private void InitializeDevices()
    {
      //Avoid MicroAppExceptions
      if (Microscope.Instance != null)
      {
        Microscope.Instance.PropertyChanged -= this.Microscope_PropertyChanged;
        Microscope.Instance.PropertyChanged += this.Microscope_PropertyChanged;
        this.isMicroscopeInverted = Microscope.Instance.Configuration.Stand.HasFlag(StandCharacteristic.Inverted);
        this.OnPropertyChanged("IsMicroscopeInverted");
      }

      this.focus.PropertyChanged -= this.Focus_PropertyChanged;
      this.focus.PropertyChanged += this.Focus_PropertyChanged;
      this.focus.ConfigurationChanged -= this.Focus_ConfigurationChanged;
      this.focus.ConfigurationChanged += this.Focus_ConfigurationChanged;
      this.focus.ActualParameterStatusChanged -= this.Focus_ActualParameterStatusChanged;
      this.focus.ActualParameterStatusChanged += this.Focus_ActualParameterStatusChanged;
      this.ConnectDevice(this.focus);

      if (this.ObjectiveViewModel != null)
      {
        this.currentObjectivePosition = this.ObjectiveViewModel.Device.ActualPosition;
      }
      if (this.CondenserViewModel != null)
      {
        // The condenser snapshot uses the commanded contrast position, while the other changers
        // use their actual position.
        this.currentCondensorPosition = this.CondenserViewModel.Device.ContrastChangerPosition;
      }
      if (this.ReflectorViewModel != null)
      {
        this.currentReflectorPosition = this.ReflectorViewModel.Device.ActualPosition;
      }
      if (this.EmissionFilterChangerViewModel != null)
      {
        this.currentEmissionFilterPosition = this.EmissionFilterChangerViewModel.Device.ActualPosition;
      }
      if (this.ExcitationFilterChangerViewModel != null)
      {
        this.currentExcitationFilterPosition = this.ExcitationFilterChangerViewModel.Device.ActualPosition;
      }
      if (this.BeamsplitterChangerViewModel != null)
      {
        this.currentBeamSplitterPosition = this.BeamsplitterChangerViewModel.Device.ActualPosition;
      }

      //init focus
      this.focus.ContinualSpeed = this.focus.Configuration.MaxContinualSpeed;
      this.focus.Apply();
    }

    /// <summary>
    /// Writes back the snapshot from InitializeDevices, skipping devices the microscope lacks.
    /// CleanUp calls it before disconnecting anything.
    /// </summary>
    public void RestorePreviousSettings()
    {
      if (this.ObjectiveViewModel != null)
      {
        this.ObjectiveViewModel.Device.Position = this.currentObjectivePosition;
        this.ObjectiveViewModel.Device.Apply();
      }
      if (this.CondenserViewModel != null)
      {
        this.CondenserViewModel.Device.ContrastChangerPosition = this.currentCondensorPosition;
        this.CondenserViewModel.Device.Apply();
      }
      if (this.ReflectorViewModel != null)
      {
        this.ReflectorViewModel.Device.Position = this.currentReflectorPosition;
        this.ReflectorViewModel.Device.Apply();
      }
      if (this.EmissionFilterChangerViewModel != null)
      {
        this.EmissionFilterChangerViewModel.Device.Position = this.currentEmissionFilterPosition;
        this.EmissionFilterChangerViewModel.Device.Apply();
      }
      if (this.ExcitationFilterChangerViewModel != null)
      {
        this.ExcitationFilterChangerViewModel.Device.Position = this.currentExcitationFilterPosition;
        this.ExcitationFilterChangerViewModel.Device.Apply();
      }
      if (this.BeamsplitterChangerViewModel != null)
      {
        this.BeamsplitterChangerViewModel.Device.Position = this.currentBeamSplitterPosition;
        this.BeamsplitterChangerViewModel.Device.Apply();
      }
    }
    #endregion



    #region Private Methods
    /// <summary>
    /// Slices are numbered from 1 starting at the lower end, whatever the order of First and Last.
    /// For example, with First 14, Last 10 and Interval 2, index 2 gives 12.
    /// </summary>
    private double GetSlicePositionByIndex(int sliceIndex)
    {
      if (this.Setup == null)
      {
        return 0.0;
      }

      return Math.Min(this.First, this.Last) + ((sliceIndex - 1) * this.Interval);
    }

    /// <summary>
    /// The inverse of GetSlicePositionByIndex, rounded to the nearest slice and clamped at 1 below
    /// the stack. For example, lower end 10, Interval 0.5 and focus 11.2 give 2.4, rounded to 2, so
    /// index 3. It writes the field so the focus does not move.
    /// </summary>
    private void SetCurrentSliceIndex()
    {
      if (this.focus == null || this.Setup == null)
      {
        return;
      }

      this.currentSliceIndex = (int)Math.Round(Math.Max(this.FocusPosition - Math.Min(this.First, this.Last), 0) / this.Interval, 0) + 1;
      this.OnPropertyChanged("CurrentSliceIndex");
    }

    /// <summary>
    /// Recomputes Center and Range from the new First, then SliceCount or Interval, writing fields
    /// directly so no other setter runs. If First lands on Last, the stack collapses to two slices
    /// and Last is pushed 0.01 away from where First came from: First 10 to 12 with Last 12 gives
    /// Last 11.99.
    /// </summary>
    private void SetOthersFromFirst(double newFirst, double oldFirst)
    {
      if (this.Setup == null)
      {
        return;
      }

      this.center = ZStackCalculations.GetCenter(newFirst, this.Last);
      this.OnPropertyChanged("Center");
      this.range = Math.Max(ZStackCalculations.GetRange(newFirst, this.Last), minRange);
      this.OnPropertyChanged("Range");
      if (this.IsIntervalKept)
      {
        this.sliceCount = Math.Max(ZStackCalculations.GetSliceCount(this.range, this.Interval), this.minSliceCount);
        this.OnPropertyChanged("SliceCount");
        this.OnPropertyChanged("Information");
      }
      else
      {
        this.Setup.Interval = Math.Max(ZStackCalculations.GetInterval(this.range, this.sliceCount, this.minSliceCount), this.minInterval);
      }
      if (Math.Abs(newFirst - this.Last) < 0.001)
      {
        this.sliceCount = this.minSliceCount;
        this.OnPropertyChanged("SliceCount");
        this.OnPropertyChanged("Information");
        this.Setup.Interval = this.minRange;
        this.range = this.minRange;
        this.OnPropertyChanged("Range");
        if (oldFirst <= this.Last)
        {
          // The Last setter runs its own recompute against the new First before Center is
          // recomputed here.
          this.Last -= this.minRange;
        }
        else
        {
          this.Last += this.minRange;
        }
        this.center = ZStackCalculations.GetCenter(newFirst, this.Last);
        this.OnPropertyChanged("Center");
      }
    }

    /// <summary>
    /// Mirror of SetOthersFromFirst: when Last meets First, First is moved 0.01 away from the side
    /// Last came from, through the First setter and its own recompute.
    /// </summary>
    private void SetOthersFromLast(double newLast, double oldLast)
    {
      if (this.Setup == null)
      {
        return;
      }

      this.center = ZStackCalculations.GetCenter(this.First, newLast);
      this.OnPropertyChanged("Center");
      this.range = Math.Max(ZStackCalculations.GetRange(this.First, newLast), minRange);
      this.OnPropertyChanged("Range");
      if (this.IsIntervalKept)
      {
        this.sliceCount = Math.Max(ZStackCalculations.GetSliceCount(this.range, this.Interval), this.minSliceCount);
        this.OnPropertyChanged("SliceCount");
        this.OnPropertyChanged("Information");
      }
      else
      {
        this.Setup.Interval = Math.Max(ZStackCalculations.GetInterval(this.range, this.sliceCount, this.minSliceCount), this.MinInterval);
      }
      if (Math.Abs(this.First - newLast) < 0.001)
      {
        this.sliceCount = this.minSliceCount;
        this.OnPropertyChanged("SliceCount");
        this.OnPropertyChanged("Information");
        this.Setup.Interval = this.minRange;
        this.range = this.minRange;
        this.OnPropertyChanged("Range");
        if (oldLast <= this.First)
        {
          this.First -= this.minRange;
        }
        else
        {
          this.First += this.minRange;
        }
        this.center = ZStackCalculations.GetCenter(this.First, newLast);
        this.OnPropertyChanged("Center");
      }
    }

    /// <summary>
    /// Centre stays fixed and First and Last are spread around it first. Then either SliceCount
    /// follows from the new range and the kept interval, or Interval follows from the kept count.
    /// </summary>
    private void SetOthersFromRange(double newRange)
    {
      if (this.Setup == null)
      {
        return;
      }

      this.SetFirstLastFromCenterRange();

      if (this.IsIntervalKept)
      {
        this.sliceCount = Math.Max(ZStackCalculations.GetSliceCount(newRange, this.Interval), this.minSliceCount);
        this.OnPropertyChanged("SliceCount");
        this.OnPropertyChanged("Information");
      }
      else
      {
        this.Setup.Interval = Math.Max(ZStackCalculations.GetInterval(newRange, this.sliceCount, this.minSliceCount), this.MinInterval);
      }
    }

    /// <summary>
    /// Only First and Last move; Range, Interval and SliceCount keep their values.
    /// </summary>
    private void SetOthersFromCenter()
    {
      if (this.Setup == null)
      {
        return;
      }

      this.SetFirstLastFromCenterRange();
    }

    /// <summary>
    /// With the interval kept, the range grows or shrinks to fit the count and is re-centred;
    /// otherwise the interval is re-derived and First and Last stay where they are.
    /// </summary>
    private void SetOthersFromSliceCount(int newSliceCount)
    {
      if (this.Setup == null)
      {
        return;
      }

      if (this.IsIntervalKept)
      {
        this.range = Math.Max(ZStackCalculations.GetRangeFromSliceCount(newSliceCount, this.Interval), minRange);
        this.OnPropertyChanged("Range");
        this.SetFirstLastFromCenterRange();
      }
      else
      {
        this.Setup.Interval = Math.Max(ZStackCalculations.GetInterval(this.range, newSliceCount, this.minSliceCount), this.MinInterval);
      }
    }

    /// <summary>
    /// Updates SliceCount or Range from the new interval, then always re-centres First and Last on
    /// Center.
    /// </summary>
    private void SetOthersFromInterval(double newInterval)
    {
      if (this.Setup == null)
      {
        return;
      }

      if (this.IsIntervalKept)
      {
        this.sliceCount = Math.Max(ZStackCalculations.GetSliceCount(this.range, newInterval), this.minSliceCount);
        this.OnPropertyChanged("SliceCount");
        this.OnPropertyChanged("Information");
      }
      else
      {
        this.range = Math.Max(ZStackCalculations.GetRangeFromSliceCount(this.sliceCount, newInterval), this.minRange);
        this.OnPropertyChanged("Range");
      }
      this.SetFirstLastFromCenterRange();
    }

    /// <summary>
    /// Keeps the current orientation: when First is at or below Last, First takes the lower end,
    /// otherwise Last does. After rounding both ends to two places, if the span measured by
    /// ZStackCalculations.GetRange is more than 0.001 off Range, the second end is adjusted by that
    /// difference, with the sign taken from that end's value.
    /// </summary>
    private void SetFirstLastFromCenterRange()
    {
      if (this.Setup == null)
      {
        return;
      }

      if (this.First <= this.Last)
      {
        this.Setup.First = Math.Round(this.Center - (this.Range / 2.0), 2);
        double last = Math.Round(this.Center + (this.Range / 2.0), 2);
        double currentRange = ZStackCalculations.GetRange(this.First, last);
        if (Math.Abs(currentRange - this.Range) > 0.001)
        {
          last = Math.Round(last - Math.Sign(last) * (currentRange - this.Range), 2);
        }
        this.Setup.Last = last;
      }
      else
      {
        this.Setup.Last = Math.Round(this.Center - (this.Range / 2.0), 2);
        double first = Math.Round(this.Center + (this.Range / 2.0), 2);
        double currentRange = ZStackCalculations.GetRange(first, this.Last);
        if (Math.Abs(currentRange - this.Range) > 0.001)
        {
          first = Math.Round(first - Math.Sign(first) * (currentRange - this.Range), 2);
        }
        this.Setup.First = first;
      }
    }

    //Device Methods
    private void SaveCurrentAdjustments()
    {
      if (this.Experiment == null)
      {
        return;
      }

      AcquisitionBlock acBlock = this.Experiment.ExperimentBlocks[0] as AcquisitionBlock;
      int activatedSetups = 0;
      foreach (var setup in acBlock.SubDimensionSetups)
      {
        if (setup != null && setup.IsActivated)
        {
          activatedSetups++;
        }
      }

      // With fewer than two activated sub-setups, only the strategy list and sharpness set go into
      // the block's FocusMapSetup, and the method returns before any hardware parameters are
      // written.
      if (activatedSetups < 2)
      {
        FocusMapSetup fmSetup = acBlock.GetDimensionSetup(typeof(FocusMapSetup)) as FocusMapSetup;
        if (fmSetup != null)
        {
          fmSetup.FocusPointStrategy.FocusPointStrategyList.Clear();
          if (this.IsPrescanSetup)
          {
            fmSetup.FocusPointStrategy.FocusPointStrategyList
              .Add(new KeyValuePair<string, string>(FocusPointStrategyTypes.EveryTileFocusPointStrategy.ToString(), "1"));
          }
          else
          {
            fmSetup.FocusPointStrategy.MaxNumberOfPoints = this.MaxNumberOfFocusPoints;
            foreach (FocusPointStrategyHelper helper in FocusStrategiesList)
            {
              string key = helper.FocusPointStrategyType.ToString();
              string value = helper.GetParameterString();
              fmSetup.FocusPointStrategy.FocusPointStrategyList.Add(new KeyValuePair<string, string>(key, value));
            }
          }
        }
        // The sharpness set is replaced only when its name differs and the configurator resolves
        // the new name; an unknown name leaves the old set in place.
        if (fmSetup != null && fmSetup.SharpnessMeasureSet.Name != null && !fmSetup.SharpnessMeasureSet.Name.Equals(this.FocusSharpnessMeasureSet))
        {
          var sharpnessMeasureSet = this.autoFocusConfigurator.GetSharpnessMeasureSetOrNull(this.FocusSharpnessMeasureSet);
          if (sharpnessMeasureSet != null)
          {
            fmSetup.SharpnessMeasureSet = sharpnessMeasureSet;
          }
        }
        return;
      }
      else
      {
        // Each activated LineScanSetup before the first activated FocusMapSetup gets the flash
        // intensity; the break after that FocusMapSetup ends the loop.
        foreach (var setup in acBlock.SubDimensionSetups)
        {
          if (setup != null && setup.IsActivated)
          {
            if (setup is FocusMapSetup)
            {
              FocusMapSetup fmSetup = setup as FocusMapSetup;
              fmSetup.IsRelativ = this.IsRelativeMode;
              // Relative limits are stored as offsets from Center. For example, Center 100, First
              // 98 and Last 103 store -2 and +3, the inverse of the relative load path.
              if (fmSetup.IsRelativ)
              {
                fmSetup.LowerLimit = this.First - this.Center;
                fmSetup.UpperLimit = this.Last - this.Center;
                fmSetup.StepSize = this.Interval;
              }
              else
              {
                fmSetup.LowerLimit = this.First;
                fmSetup.UpperLimit = this.Last;
                fmSetup.StepSize = this.Interval;
              }
              fmSetup.StoreImageAtFocus = this.IsPrescanSetup;

              fmSetup.TlFlashIntensity = this.TLFlashIntensity;
              fmSetup.FocusPointStrategy.FocusPointStrategyList.Clear();
              if (this.IsPrescanSetup)
              {
                fmSetup.FocusPointStrategy.FocusPointStrategyList
                  .Add(new KeyValuePair<string, string>(FocusPointStrategyTypes.EveryTileFocusPointStrategy.ToString(), "1"));
              }
              else
              {
                fmSetup.FocusPointStrategy.MaxNumberOfPoints = this.MaxNumberOfFocusPoints;
                foreach (FocusPointStrategyHelper helper in FocusStrategiesList)
                {
                  string key = helper.FocusPointStrategyType.ToString();
                  string value = helper.GetParameterString();
                  fmSetup.FocusPointStrategy.FocusPointStrategyList.Add(new KeyValuePair<string, string>(key, value));
                }
              }
              if (fmSetup.SharpnessMeasureSet.Name != null && !fmSetup.SharpnessMeasureSet.Name.Equals(this.FocusSharpnessMeasureSet))
              {
                var sharpnessMeasureSet = this.autoFocusConfigurator.GetSharpnessMeasureSetOrNull(this.FocusSharpnessMeasureSet);
                if (sharpnessMeasureSet != null)
                {
                  fmSetup.SharpnessMeasureSet = sharpnessMeasureSet;
                }
              }

              break;//no line scan setup!
            }
            else if (setup is LineScanSetup)
            {
              LineScanSetup lsSetup = setup as LineScanSetup;
              lsSetup.TlFlashIntensity = this.TLFlashIntensity;
            }
          }
        }
      }
      // Only the pool entry named HardwareBefore is changed. Each device collection receives the
      // actual position and position name, and a missing Position parameter is created and added
      // first.
      foreach (var current in this.Experiment.HardwareSettingsPool)
      {
        if (current.Name.Equals("HardwareBefore"))
        {
          foreach (var parameterCollection in current.ParameterCollections)
          {
            switch (parameterCollection.Id.ToString())
            {
              case "MTBCameraPortChanger":
                Parameter cameraPortChangerPositionParameter = parameterCollection.Find("Position");
                if (cameraPortChangerPositionParameter == null)
                {
                  cameraPortChangerPositionParameter = new Parameter("Position");
                  parameterCollection.Add(cameraPortChangerPositionParameter);
                }
                cameraPortChangerPositionParameter.Value = this.CameraPortChangerViewModel.Device.ActualPosition.ToString();

                Parameter cameraPortChangerPositionNameParameter = parameterCollection.Find("PositionName");
                if (cameraPortChangerPositionNameParameter == null)
                {
                  cameraPortChangerPositionNameParameter = new Parameter("PositionName");
                  parameterCollection.Add(cameraPortChangerPositionNameParameter);
                }
                cameraPortChangerPositionNameParameter.Value = this.CameraPortChangerViewModel.Device.ActualPositionName;
                break;

              case "MTBObjectiveChanger":
                Parameter objectiveChangerPositionParameter = parameterCollection.Find("Position");
                if (objectiveChangerPositionParameter == null)
                {
                  objectiveChangerPositionParameter = new Parameter("Position");
                  parameterCollection.Add(objectiveChangerPositionParameter);
                }
                objectiveChangerPositionParameter.Value = this.ObjectiveViewModel.Device.ActualPosition.ToString();

                Parameter objectiveChangerPositionNameParameter = parameterCollection.Find("PositionName");
                if (objectiveChangerPositionNameParameter == null)
                {
                  objectiveChangerPositionNameParameter = new Parameter("PositionName");
                  parameterCollection.Add(objectiveChangerPositionNameParameter);
                }
                objectiveChangerPositionNameParameter.Value = this.ObjectiveViewModel.Device.ActualPositionName;
                break;

              case "MTBReflectorChanger":
                Parameter reflectorChangerPositionParameter = parameterCollection.Find("Position");
                if (reflectorChangerPositionParameter == null)
                {
                  reflectorChangerPositionParameter = new Parameter("Position");
                  parameterCollection.Add(reflectorChangerPositionParameter);
                }
                reflectorChangerPositionParameter.Value =
                  this.ReflectorViewModel.Device.ActualPosition.ToString();

                Parameter reflectorChangerPositionNameParameter = parameterCollection.Find("PositionName");
                if (reflectorChangerPositionNameParameter == null)
                {
                  reflectorChangerPositionNameParameter = new Parameter("PositionName");
                  parameterCollection.Add(reflectorChangerPositionNameParameter);
                }
                reflectorChangerPositionNameParameter.Value = this.ReflectorViewModel.Device.ActualPositionName;
                break;

              case "MTBBeamsplitterChanger":
                Parameter beamsplitterChangerPositionParameter = parameterCollection.Find("Position");
                if (beamsplitterChangerPositionParameter == null)
                {
                  beamsplitterChangerPositionParameter = new Parameter("Position");
                  parameterCollection.Add(beamsplitterChangerPositionParameter);
                }
                beamsplitterChangerPositionParameter.Value =
                  this.BeamsplitterChangerViewModel.Device.ActualPosition.ToString();

                Parameter beamsplitterChangerPositionNameParameter = parameterCollection.Find("PositionName");
                if (beamsplitterChangerPositionNameParameter == null)
                {
                  beamsplitterChangerPositionNameParameter = new Parameter("PositionName");
                  parameterCollection.Add(beamsplitterChangerPositionNameParameter);
                }
                beamsplitterChangerPositionNameParameter.Value = this.BeamsplitterChangerViewModel.Device.ActualPositionName;
                break;

              case "MTBEmissionFilterChanger":
                Parameter emissionFilterChangerPositionParameter = parameterCollection.Find("Position");
                if (emissionFilterChangerPositionParameter == null)
                {
                  emissionFilterChangerPositionParameter = new Parameter("Position");
                  parameterCollection.Add(emissionFilterChangerPositionParameter);
                }
                emissionFilterChangerPositionParameter.Value =
                  this.EmissionFilterChangerViewModel.Device.ActualPosition.ToString();

                Parameter emissionFilterChangerPositionNameParameter = parameterCollection.Find("PositionName");
                if (emissionFilterChangerPositionNameParameter == null)
                {
                  emissionFilterChangerPositionNameParameter = new Parameter("PositionName");
                  parameterCollection.Add(emissionFilterChangerPositionNameParameter);
                }
                emissionFilterChangerPositionNameParameter.Value =
                  this.EmissionFilterChangerViewModel.Device.ActualPositionName;
                break;

              case "MTBExcitationFilterChanger":
                Parameter excitationFilterChangerPositionParameter = parameterCollection.Find("Position");
                if (excitationFilterChangerPositionParameter == null)
                {
                  excitationFilterChangerPositionParameter = new Parameter("Position");
                  parameterCollection.Add(excitationFilterChangerPositionParameter);
                }
                excitationFilterChangerPositionParameter.Value =
                  this.ExcitationFilterChangerViewModel.Device.ActualPosition.ToString();

                Parameter excitationFilterChangerPositionNameParameter = parameterCollection.Find("PositionName");
                if (excitationFilterChangerPositionNameParameter == null)
                {
                  excitationFilterChangerPositionNameParameter = new Parameter("PositionName");
                  parameterCollection.Add(excitationFilterChangerPositionNameParameter);
                }
                excitationFilterChangerPositionNameParameter.Value =
                  this.ExcitationFilterChangerViewModel.Device.ActualPositionName;
                break;

              case "MTBCondenserContrastChanger":
                Parameter contrastChangerPositionParameter = parameterCollection.Find("Position");
                if (contrastChangerPositionParameter == null)
                {
                  contrastChangerPositionParameter = new Parameter("Position");
                  parameterCollection.Add(contrastChangerPositionParameter);
                }
                // The condenser values come from the selected contrast item of the view model
                // rather than from the device.
                contrastChangerPositionParameter.Value = this.CondenserViewModel.SelectedContrastChangerItem.Position.ToString();

                Parameter contrastChangerPositionNameParameter = parameterCollection.Find("PositionName");
                if (contrastChangerPositionNameParameter == null)
                {
                  contrastChangerPositionNameParameter = new Parameter("PositionName");
                  parameterCollection.Add(contrastChangerPositionNameParameter);
                }
                contrastChangerPositionNameParameter.Value = this.CondenserViewModel.SelectedContrastChangerItem.UniqueName;
                break;

              // Pulse timings are written into the XML stored in the channel parameters, using the
              // channel pair chosen by IsFocusMapSetup, so load and save must agree on that flag.
              case "MTBTrigger":
                Parameter trigger1StorageParameter = parameterCollection.Find(this.IsFocusMapSetup ? "Chan3" : "Chan1");
                if (trigger1StorageParameter != null)
                {
                  IXStorage cameraPortStorage = XStorage.Parse(trigger1StorageParameter.Value);
                  if (cameraPortStorage != null)
                  {
                    cameraPortStorage.SetElementValue("PulseDuration", this.PulseGeneratorCameraPulseDuration);
                    trigger1StorageParameter.Value = cameraPortStorage.Xml;
                  }
                }

                Parameter trigger2StorageParameter = parameterCollection.Find(this.IsFocusMapSetup ? "Chan4" : "Chan2");
                if (trigger2StorageParameter != null)
                {
                  IXStorage transmittedLigthStorage = XStorage.Parse(trigger2StorageParameter.Value);
                  if (transmittedLigthStorage != null)
                  {
                    transmittedLigthStorage.SetElementValue("PulseDuration", this.LampPulseDuration);
                    transmittedLigthStorage.SetElementValue("PulseDelay", this.LampDelay);
                    trigger2StorageParameter.Value = transmittedLigthStorage.Xml;
                  }
                }
                break;
              case "MTBTLShutter":
                break;
              default:
                break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Does nothing when the collection has no Position. The position is parsed with 1 passed as
    /// its fallback, and the name comes from the PositionName parameter or else from the changer's
    /// own lookup. The setter callback then moves the device.
    /// </summary>
    private void SetupViewModelDevicesHelper(Changer changerDevice, ParameterCollection collection, Action<string, int> setConfiguredDevice)
    {
      Parameter positionNameParameter = collection.Find("PositionName");
      Parameter positionParameter = collection.Find("Position");
      if (positionParameter != null)
      {
        int position = positionParameter.ToInt32Value(1);
        string positionName = String.Empty;
        if (positionNameParameter == null)
        {
          positionName = changerDevice.GetPositionName(position);
        }
        else
        {
          positionName = positionNameParameter.ToStringValue();
        }

        setConfiguredDevice.Invoke(positionName, position);
      }
    }

    /// <summary>
    /// Loads the first acquisition block into the view model, mirroring SaveCurrentAdjustments.
    /// Strategies are cleared first so reloading doesn't pile up helpers.
    /// </summary>
    private void SetupViewModel()
    {
      this.FocusStrategiesList.Clear();
      AcquisitionBlock acBlock = this.Experiment.ExperimentBlocks[0] as AcquisitionBlock;
      int activatedSetups = 0;
      foreach (var setup in acBlock.SubDimensionSetups)
      {
        if (setup != null && setup.IsActivated)
        {
          activatedSetups++;
        }
      }
      // With fewer than two activated sub-setups, the range comes from the FocusSetup's software
      // autofocus parameters, and Interval comes from their depth of focus.
      if (activatedSetups < 2)
      {
        IsFocusMapSetup = false;
        FocusSetup focusSetup = acBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;
        if (focusSetup != null)
        {
          this.IsRelativeMode = (focusSetup.SoftwareAutofocusParameters.SearchRangeType == SearchRangeType.Relative);
          this.IsCenterMode = this.IsRelativeMode;
          if (this.IsRelativeMode)
          {
            this.Center = this.LastUsedFocusValue;
            this.Setup.First = this.Center + focusSetup.SoftwareAutofocusParameters.LowerLimit;
            this.Setup.Last = this.Center + focusSetup.SoftwareAutofocusParameters.UpperLimit;
            this.Range = this.Last - this.First;
          }
          else
          {
            this.First = focusSetup.SoftwareAutofocusParameters.LowerLimit;
            this.Last = focusSetup.SoftwareAutofocusParameters.UpperLimit;
          }
          this.Interval = focusSetup.SoftwareAutofocusParameters.DepthOfFocus;
        }
        FocusMapSetup fmSetup = acBlock.GetDimensionSetup(typeof(FocusMapSetup)) as FocusMapSetup;
        if (fmSetup != null)
        {
          if (this.IsPrescanSetup)
          {
            EveryTileFocusPointStrategy etiFocusStrategie = new EveryTileFocusPointStrategy();
            this.SetupFocusStrategyParameters(etiFocusStrategie);
          }
          else
          {
            this.MaxNumberOfFocusPoints = fmSetup.FocusPointStrategy.MaxNumberOfPoints;
            IFocusPointStrategy currentFocusStrategy = fmSetup.FocusPointStrategy.GetFocusPointStrategyFromList();
            if (currentFocusStrategy != null)
            {
              if (currentFocusStrategy is CompositeFocusPointStrategy)
              {
                CompositeFocusPointStrategy composite = currentFocusStrategy as CompositeFocusPointStrategy;
                foreach (IFocusPointStrategy strategy in composite.ComponentStrategies)
                {
                  this.SetupFocusStrategyParameters(strategy);
                }
              }
              else if (currentFocusStrategy != null)
              {
                this.SetupFocusStrategyParameters(currentFocusStrategy);
              }
            }
          }
          this.FocusSharpnessMeasureSet = fmSetup.SharpnessMeasureSet.Name;
        }
      }
      else
      {
        // Every activated setup is visited with no break, so a LineScanSetup listed after a
        // FocusMapSetup sets IsFocusMapSetup back to false.
        foreach (var setup in acBlock.SubDimensionSetups)
        {
          if (setup != null && setup.IsActivated)
          {
            if (setup is FocusMapSetup)
            {
              this.IsFocusMapSetup = true;
              FocusMapSetup fmSetup = setup as FocusMapSetup;
              this.IsRelativeMode = fmSetup.IsRelativ;
              this.IsCenterMode = fmSetup.IsRelativ;
              if (this.IsRelativeMode)
              {
                this.Center = this.LastUsedFocusValue;
                this.Setup.First = this.Center + fmSetup.LowerLimit;
                this.Setup.Last = this.Center + fmSetup.UpperLimit;
                this.Range = this.Last - this.First;
                this.Interval = fmSetup.StepSize;
              }
              else
              {
                this.First = fmSetup.LowerLimit;
                this.Last = fmSetup.UpperLimit;
                this.Interval = fmSetup.StepSize;
              }
              // Goes through the property, so when online the intensity is also sent to the
              // trigger helper.
              this.TLFlashIntensity = fmSetup.TlFlashIntensity;

              //set settings of focus strategie
              if (this.IsPrescanSetup)
              {
                EveryTileFocusPointStrategy etiFocusStrategie = new EveryTileFocusPointStrategy();
                this.SetupFocusStrategyParameters(etiFocusStrategie);
              }
              else
              {
                this.MaxNumberOfFocusPoints = fmSetup.FocusPointStrategy.MaxNumberOfPoints;
                IFocusPointStrategy currentFocusStrategy = fmSetup.FocusPointStrategy.GetFocusPointStrategyFromList();
                if (currentFocusStrategy != null)
                {
                  if (currentFocusStrategy is CompositeFocusPointStrategy)
                  {
                    CompositeFocusPointStrategy composite = currentFocusStrategy as CompositeFocusPointStrategy;
                    foreach (IFocusPointStrategy strategy in composite.ComponentStrategies)
                    {
                      this.SetupFocusStrategyParameters(strategy);
                    }
                  }
                  else if (currentFocusStrategy != null)
                  {
                    this.SetupFocusStrategyParameters(currentFocusStrategy);
                  }
                }
              }
              this.FocusSharpnessMeasureSet = fmSetup.SharpnessMeasureSet.Name;
            }
            else if (setup is LineScanSetup)
            {
              this.IsFocusMapSetup = false;
              LineScanSetup lsSetup = setup as LineScanSetup;
              this.TLFlashIntensity = lsSetup.TlFlashIntensity;
            }
          }
        }
      }

      // Reads the before-hardware entry, found by the experiment's own name for it. Changer
      // collections move devices, and an objective move starts the condenser step that ends with
      // AllConfigurationsSettled.
      foreach (var current in this.Experiment.HardwareSettingsPool)
      {
        current.ShortenThisInstance();
        if (current.Name.Equals(this.Experiment.BeforeHardwareSettingName))
        {
          foreach (var parameterCollection in current.ParameterCollections)
          {
            switch (parameterCollection.Id.ToString())
            {
              case "MTBCameraPortChanger":
                SetupViewModelDevicesHelper(this.CameraPortChangerViewModel.Device, parameterCollection, SetConfiguredCameraPortChangerPosition);
                break;

              case "MTBObjectiveChanger":
                SetupViewModelDevicesHelper(this.objectiveChanger, parameterCollection, SetConfiguredObjectivePosition);
                break;

              case "MTBReflectorChanger":
                SetupViewModelDevicesHelper(this.reflectorChanger, parameterCollection, SetConfiguredReflectorPosition);
                break;

              case "MTBBeamsplitterChanger":
                SetupViewModelDevicesHelper(this.beamsplitterChanger, parameterCollection, SetConfiguredBeamSplitterChangerPosition);
                break;

              case "MTBEmissionFilterChanger":
                SetupViewModelDevicesHelper(this.emissionFilterChanger, parameterCollection, SetConfiguredEmissionFilterChangerPosition);
                break;

              case "MTBExcitationFilterChanger":
                SetupViewModelDevicesHelper(this.excitationFilterChanger, parameterCollection, SetConfiguredeExcitationFilterChangerPosition);
                break;

              // Uses the channel pair for the IsFocusMapSetup value just set above. The lamp
              // setters also push the timings to the trigger helper when online.
              case "MTBTrigger":
                Parameter trigger1StorageParameter = parameterCollection.Find(this.IsFocusMapSetup ? "Chan3" : "Chan1");
                if (trigger1StorageParameter != null)
                {
                  IXStorage cameraPortStorage = XStorage.Parse(trigger1StorageParameter.Value);
                  if (cameraPortStorage != null)
                  {
                    this.PulseGeneratorCameraPulseDuration = cameraPortStorage.GetElementValue("PulseDuration", 200);
                  }
                }

                Parameter trigger2StorageParameter = parameterCollection.Find(this.IsFocusMapSetup ? "Chan4" : "Chan2");
                if (trigger2StorageParameter == null)
                {
                  break;
                }
                IXStorage transmittedLigthStorage = XStorage.Parse(trigger2StorageParameter.Value);
                if (transmittedLigthStorage != null)
                {
                  this.LampPulseDuration = transmittedLigthStorage.GetElementValue("PulseDuration", 3);
                  this.LampDelay = transmittedLigthStorage.GetElementValue("PulseDelay", 10);
                }
                break;

              // The shutter state is applied to hardware right away.
              case "MTBTLShutter":
                Parameter isClosedParameter = parameterCollection.Find("IsClosed");
                if (isClosedParameter != null)
                {
                  this.TransmittedLightShutterViewModel.Device.IsClosed = isClosedParameter.ToBooleanValue(false);
                  this.TransmittedLightShutterViewModel.Device.Apply();
                }
                break;

              // Intensity and mode are set and applied in one call, and apply runs even when
              // neither parameter exists.
              case "MTBTLHalogenLamp":
                Parameter intensityParameter = parameterCollection.Find("Intensity");
                if (intensityParameter != null)
                {
                  this.TransmittedLightScanLampViewModel.Device.Intensity = intensityParameter.ToInt32Value(0);
                }

                Parameter lampModeParameter = parameterCollection.Find("LampMode");
                if (lampModeParameter != null)
                {
                  this.TransmittedLightScanLampViewModel.Device.LampMode = PropertyConverter.GetEnumFromString(lampModeParameter.Value, LampMode.On);
                }

                this.TransmittedLightScanLampViewModel.Device.Apply();

                break;

              default:
                break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Turns a stored strategy object into a list helper, carrying over its parameter. Types not
    /// mapped here are dropped without an entry.
    /// </summary>
    private void SetupFocusStrategyParameters(IFocusPointStrategy strategy)
    {
      FocusPointStrategyHelper helper = null;
      if (strategy is CenterOfGravityFocusPointStrategy)
      {
        helper = new FocusPointStrategyHelper(FocusPointStrategyTypes.CenterOfGravityFocusPointStrategy);
      }
      else if (strategy is EveryNthRowAndColumnFocusPointStrategy)
      {
        helper = new FocusPointStrategyHelper(FocusPointStrategyTypes.EveryNthRowAndColumnFocusPointStrategy, (strategy as EveryNthRowAndColumnFocusPointStrategy).N);
      }
      else if (strategy is EveryTileFocusPointStrategy)
      {
        helper = new FocusPointStrategyHelper(FocusPointStrategyTypes.EveryTileFocusPointStrategy);
      }
      else if (strategy is FixedNumberOfPointsFocusPointStrategy)
      {
        helper = new FocusPointStrategyHelper(FocusPointStrategyTypes.FixedNumberOfPointsFocusPointStrategy, (strategy as FixedNumberOfPointsFocusPointStrategy).NumberOfPoints);
      }
      else if (strategy is FocusPointDensityStrategy)
      {
        helper = new FocusPointStrategyHelper(FocusPointStrategyTypes.FocusPointDensityStrategy, (strategy as FocusPointDensityStrategy).Density);
      }
      else if (strategy is GridFocusPointStrategy)
      {
        helper = new FocusPointStrategyHelper(FocusPointStrategyTypes.GridFocusPointStrategy, (strategy as GridFocusPointStrategy).GridCellSize);
      }
      else if (strategy is OnionSkinFocusPointStrategy)
      {
        helper = new FocusPointStrategyHelper(FocusPointStrategyTypes.OnionSkinFocusPointStrategy, (strategy as OnionSkinFocusPointStrategy).Density);
      }

      if (helper != null)
      {
        this.FocusStrategiesList.Add(helper);
        this.OnPropertyChanged("MaxFocusPointFieldsVisibility");
      }
    }

    /// <summary>
    /// Add acquisition block related focus points strategy parameters to the model for visualization and future serialization;
    /// current implementation restricts number of strategies to one per selected acquisition block
    /// </summary>
    public void AddNewFocusPointStrategy()
    {
      foreach (FocusPointStrategyHelper helper in FocusStrategiesList)
      {
        if (helper.FocusPointStrategyType.ToString().Equals(FocusPointStrategy.ToString()))
        {
          this.FocusStrategiesList.Remove(helper);
          break;
        }
      }
      switch (this.FocusPointStrategy)
      {
        case FocusPointStrategyTypes.EveryTileFocusPointStrategy:
        case FocusPointStrategyTypes.CenterOfGravityFocusPointStrategy:
          this.FocusStrategiesList.Add(new FocusPointStrategyHelper(this.FocusPointStrategy));
          break;
        case FocusPointStrategyTypes.EveryNthRowAndColumnFocusPointStrategy:
        case FocusPointStrategyTypes.FixedNumberOfPointsFocusPointStrategy:
        case FocusPointStrategyTypes.GridFocusPointStrategy:
          this.FocusStrategiesList.Add(new FocusPointStrategyHelper(this.FocusPointStrategy, this.FocusPointStrategyParameter));
          break;
        case FocusPointStrategyTypes.FocusPointDensityStrategy:
        case FocusPointStrategyTypes.OnionSkinFocusPointStrategy:
          this.FocusStrategiesList.Add(new FocusPointStrategyHelper(this.FocusPointStrategy, this.FocusPointStrategyParameter));
          if (this.MaxNumberOfFocusPoints == 0)
          {
            double density = ObjectToConverters.ObjectToDouble(this.focusPointStrategyParameter, Double.NaN, true);
            this.MaxNumberOfFocusPoints = (int)(density * 100 + 0.5);
          }
          break;
        default:
          break;
      }
      this.OnPropertyChanged("MaxFocusPointFieldsVisibility");
    }

    /// <summary>
    /// Remove available acquisition block related focus points strategy parameters to the model and stop future serialization
    /// </summary>
    public void RemoveFocusPointStrategy(FocusPointStrategyHelper item)
    {
      this.FocusStrategiesList.Remove(item);
      if (item.FocusPointStrategyType.Equals(FocusPointStrategyTypes.FocusPointDensityStrategy))
      {
        this.MaxNumberOfFocusPoints = 24;
      }
      this.OnPropertyChanged("MaxFocusPointFieldsVisibility");
      this.OnPropertyChanged("FocusStrategiesList");
    }

    /// <summary>
    /// Check if the focus strategy parameter is valid for the current selected Focus point strategy;
    /// ValidationRule is not triggered on comboBox visual part, so no logic can be applied;
    /// Disable the strategy add button, if the focus strategy parameter is not valid
    /// </summary>
    public void ValidateStrategyParameter()
    {
      switch (this.focusPointStrategyType)
      {
        case FocusPointStrategyTypes.CenterOfGravityFocusPointStrategy:
        case FocusPointStrategyTypes.FixedNumberOfPointsFocusPointStrategy:
        case FocusPointStrategyTypes.EveryTileFocusPointStrategy:
        case FocusPointStrategyTypes.EveryNthRowAndColumnFocusPointStrategy:
          this.IsStrategyParamenterValid = true;
          break;
        case FocusPointStrategyTypes.GridFocusPointStrategy:
          string text = ObjectToConverters.ObjectToString(this.focusPointStrategyParameter, String.Empty);
          string stringValueSeparatedByNonDigits = text.Replace(";", " ");
          text = stringValueSeparatedByNonDigits;
          this.focusPointStrategyParameter = PropertyConverter.GetSizeFromString(text, new Size(1000, 1000));
          this.IsStrategyParamenterValid = true;
          break;
        case FocusPointStrategyTypes.OnionSkinFocusPointStrategy:
        case FocusPointStrategyTypes.FocusPointDensityStrategy:
          this.focusPointStrategyParameter = ObjectToConverters.ObjectToDouble(this.focusPointStrategyParameter, 0.5, true);
          if (Double.IsNaN((double)this.focusPointStrategyParameter) ||
            (double)this.focusPointStrategyParameter < 0.0f ||
            (double)this.focusPointStrategyParameter > 1.0d)
          {
            this.IsStrategyParamenterValid = false;
          }
          else
          {
            this.IsStrategyParamenterValid = true;
          }
          break;
      }
    }

    /// <summary>
    /// Return the strategy parameter like stored in Helper-Collection
    /// Returns NULL by default
    /// </summary>
    public object GetCurrentStrategyParameter()
    {
      object parameterToReturn;
      foreach (FocusPointStrategyHelper helper in FocusStrategiesList)
      {
        if (helper.FocusPointStrategyType.ToString().Equals(this.FocusPointStrategy.ToString()))
        {
          parameterToReturn = helper.FocusPointStrategyParameter;
          return parameterToReturn;
        }
      }
      return null;
    }

    /// <summary>
    /// Stores the commanded position, not the actual one. A stored 0 later reads as unset.
    /// </summary>
    public void StoreCurrentFocusValue()
    {
      this.LastUsedFocusValue = this.FocusPosition;
    }

    public void GoFocus()
    {
      this.FocusPosition = this.LastUsedFocusValue;
    }

    #endregion

    /// <summary>
    /// Built from the base class's HardwareExperiment on first use and subscribed once; CleanUp
    /// removes the subscription.
    /// </summary>
    private ExperimentOptimalDistanceProvider OptimalDistanceProvider
    {
      get
      {
        if (optimalDistanceProvider == null)
        {
          optimalDistanceProvider = new ExperimentOptimalDistanceProvider(this.HardwareExperiment);
          optimalDistanceProvider.OptimalDistanceChanged += OptimalDistanceProvider_OptimalDistanceChanged;
        }
        return optimalDistanceProvider;
      }
    }

    public void GoLast()
    {
      this.FocusPosition = this.Last;
    }

    public void GoCenter()
    {
      this.FocusPosition = this.Center;
    }

    public void GoFirst()
    {
      this.FocusPosition = this.First;
    }

    /// <summary>
    /// The Set methods take the commanded focus position and pass it through the public setters, so
    /// the usual rounding and recompute apply.
    /// </summary>
    public void SetLast()
    {
      this.Last = this.focus.Position;
    }

    public void SetCenter()
    {
      this.Center = this.focus.Position;
    }

    public void SetFirst()
    {
      this.First = this.focus.Position;
    }

    /// <summary>
    /// Only a finite distance is used as the interval, and it then goes through the Interval
    /// setter's floor and recompute.
    /// </summary>
    public void SetOptimalZDistance()
    {
      this.UpdateOptimalDistance();
      if (!double.IsInfinity(this.optimalDistance) && !double.IsNaN(this.optimalDistance))
      {
        this.Interval = this.optimalDistance;
      }
    }

    /// <summary>
    /// Without an initialized microscope, or when the provider throws OptimalDistanceException, the
    /// distance becomes infinite. Both properties are notified either way.
    /// </summary>
    public void UpdateOptimalDistance()
    {
      if (!DeviceManager.Instance.IsMicroscopeInitialized)
      {
        optimalDistance = double.PositiveInfinity;
      }
      else
      {
        try
        {
          this.optimalDistance = this.OptimalDistanceProvider.GetOptimalDistance();
        }
        catch (OptimalDistanceException)
        {
          optimalDistance = double.PositiveInfinity;
        }
      }
      this.OnPropertyChanged("OptimalDistance");
      this.OnPropertyChanged("OptimalDistanceText");
    }

    /// <summary>
    /// Positions are restored first, while devices are still connected. Handlers are detached next,
    /// then devices are disconnected and their view models disposed and cleared, so a later getter
    /// call would build fresh ones.
    /// </summary>
    public void CleanUp()
    {
      this.RestorePreviousSettings();
      this.FocusStrategiesList.Clear();
      this.Setup.Dispose();

      DeviceManager.Instance.MicroscopeInitializationStateChanged -= this.DeviceManager_MicroscopeInitializationStateChanged;
      if (ObjectiveViewModel != null)
        this.ObjectiveViewModel.Device.ActualPositionSettled -= this.ObjectiveChangerDevice_ActualPositionSettled;
      if (CondenserViewModel != null)
        this.CondenserViewModel.Device.ContrastChangerActualPositionSettled -= this.ContrastChangerDevice_ActualPositionSettled;
      if (this.optimalDistanceProvider != null)
      {
        this.optimalDistanceProvider.OptimalDistanceChanged -= OptimalDistanceProvider_OptimalDistanceChanged;
      }
      this.focus.PropertyChanged -= this.Focus_PropertyChanged;
      this.focus.ConfigurationChanged -= this.Focus_ConfigurationChanged;
      this.focus.ActualParameterStatusChanged -= this.Focus_ActualParameterStatusChanged;

      if (this.autoFocus != null)
      {
        this.autoFocus.Completed -= this.OnAutoFocusCompleted;
      }

      if (Microscope.Instance != null)
      {
        Microscope.Instance.PropertyChanged -= this.Microscope_PropertyChanged;
      }

      DisconnectDevice(this.focus);
      DisconnectDevice(this.autoFocus);
      DisconnectDevice(this.objectiveChanger);
      DisconnectDevice(this.reflectorChanger);
      DisconnectDevice(this.emissionFilterChanger);
      DisconnectDevice(this.excitationFilterChanger);
      DisconnectDevice(this.beamsplitterChanger);
      if (this.condenserViewModel != null)
      {
        DisconnectDevice(this.condenserViewModel.Device);
      }
      if (this.transmittedLightScanLampViewModel != null)
      {
        DisconnectDevice(this.transmittedLightScanLampViewModel.Device);
      }
      if (this.transmittedLightShutterViewModel != null)
      {
        DisconnectDevice(this.transmittedLightShutterViewModel.Device);
      }
      if (this.cameraPortChangerViewModel != null)
      {
        DisconnectDevice(this.cameraPortChangerViewModel.Device);
      }

      DisposeDeviceViewModel(this.objectiveViewModel);
      DisposeDeviceViewModel(this.reflectorViewModel);
      DisposeDeviceViewModel(this.emissionFilterChangerViewModel);
      DisposeDeviceViewModel(this.excitationFilterChangerViewModel);
      DisposeDeviceViewModel(this.beamsplitterChangerViewModel);
      DisposeDeviceViewModel(this.condenserViewModel);
      DisposeDeviceViewModel(this.transmittedLightScanLampViewModel);
      DisposeDeviceViewModel(this.transmittedLightShutterViewModel);
      DisposeDeviceViewModel(this.cameraPortChangerViewModel);

      this.objectiveViewModel = null;
      this.reflectorViewModel = null;
      this.emissionFilterChangerViewModel = null;
      this.excitationFilterChangerViewModel = null;
      this.beamsplitterChangerViewModel = null;
      this.condenserViewModel = null;
      this.transmittedLightScanLampViewModel = null;
      this.transmittedLightShutterViewModel = null;
      this.cameraPortChangerViewModel = null;
    }

    /// <summary>
    /// Detaches itself so each autofocus start reports once. It resynchronizes the focus because
    /// autofocus moved the stage outside this view model.
    /// </summary>
    private void OnAutoFocusCompleted(object sender, AutofocusFinishedEventArgs e)
    {
      this.autoFocus.Completed -= this.OnAutoFocusCompleted;

      this.focus.ResynchronizeActualParameters();

      //If SmartFocus is running, do not set AllConfigurationsSettled to true. This will be set by SmartFocus when it is complete.
      if (!IsSmartFocusRunning)
      {
        this.AllConfigurationsSettled = true;
      }
    }

    /// <summary>
    /// Run AutoFocus on current scanPosition and update corresponding settings in Hardware;
    /// Define interval and range for autoFocus depending on Hardware configuration:
    /// Max and Min for RelativeRange if Hardware is inverted;
    /// other ways Min and Max for RelativeRange if Hardware is not inverted
    /// </summary>
    public void RunAutoFocus()
    {
      this.AllConfigurationsSettled = false;
      AcquisitionBlock acBlock = this.Experiment.ExperimentBlocks[0] as AcquisitionBlock;
      FocusMapSetup fmSetup = acBlock.GetDimensionSetup(typeof(FocusMapSetup)) as FocusMapSetup;

      this.StartAutofocus(SearchingMode.Autofocus, this.IsRelativeMode ?
        SearchRangeType.Relative : SearchRangeType.Fixed,
        SearchStrategy.InternalMaximizer,
        this.IsScanFocusDefinition ? this.AutoFocusRange : this.Range,
        this.IsScanFocusDefinition ? this.AutoFocusInterval : this.Interval,
        fmSetup, this.IsSmartFocusRunning);
    }


    /// <summary>
    /// run AutoFocus on current scanPosition and update corresponding settings in Hardware
    /// </summary>
    /// <param name="mode"></param>
    /// <param name="rangeType"></param>
    /// <param name="strategy"></param>
    /// <param name="range"></param>
    /// <param name="focusMapSetup"></param>
    /// <returns></returns>
    internal bool StartAutofocus(
      SearchingMode mode,
      SearchRangeType rangeType,
      SearchStrategy strategy,
      double range, double interval,
      FocusMapSetup focusMapSetup,
      bool isSmartFocus)
    {
      this.AutoFocus.ResetParameters();
      this.AutoFocus.SoftwareAutofocusParameters.SharpnessMeasureSet = this.autoFocusConfigurator.GetSharpnessMeasureSetOrNull(focusMapSetup.SharpnessMeasureSet.Name);
      this.AutoFocus.SoftwareAutofocusParameters.ActiveCamera = this.CameraScanComponentId;
      this.AutoFocus.SoftwareAutofocusParameters.SearchingMode = mode;
      this.AutoFocus.SoftwareAutofocusParameters.SearchStrategy = strategy;
      this.AutoFocus.SoftwareAutofocusParameters.IsAutomaticRange = false;
      this.AutoFocus.SoftwareAutofocusParameters.InitialDirection = 1; //start in direction of nearer border
      this.AutoFocus.SoftwareAutofocusParameters.IsDebugModeEnabled = false;
      this.AutoFocus.SoftwareAutofocusParameters.SearchRangeType = rangeType;
      this.AutoFocus.SoftwareAutofocusParameters.DepthOfFocus = interval;
      if (rangeType == SearchRangeType.Fixed)
      {
        this.AutoFocus.SoftwareAutofocusParameters.UpperLimit = this.Last;
        this.AutoFocus.SoftwareAutofocusParameters.LowerLimit = this.First;
      }
      else
      {
        this.AutoFocus.SoftwareAutofocusParameters.RelativeSearchRange = range;
      }

      double minimumRelativePeakHeight = 1.005; //"InternalMaximizerRelativeThreshold"
      double minimumSignalToNoiseRatio = 0;
      double minimumSignalToBackgroundRatio = 1; //"InternalMaximizerPsfThreshold"
      // Numbers are formatted with the invariant culture, so 1.005 stays 1.005 in the XML even
      // under a culture that writes decimals with a comma.
      IXStorage internalMaxParamsStorage = XStorage.Parse(string.Format(@"<ConfigurationSetEntry Key=""InternalMaximizerParameters"">
                      <Value>
                        <InternalMaximizerParametersSet>
                          <MaximizerParameters SearchStrategy=""{0}"">
                            <MinimumRelativePeakHeight>{1}</MinimumRelativePeakHeight>
                            <MinimumSignalToNoiseRatio>{2}</MinimumSignalToNoiseRatio>
                             <MinimumSignalToBackgroundRatio>{3}</MinimumSignalToBackgroundRatio>
                          </MaximizerParameters>
                        </InternalMaximizerParametersSet>
                      </Value>
                    </ConfigurationSetEntry>",
                       strategy.ToString(),
                       minimumRelativePeakHeight.ToString(CultureInfo.InvariantCulture),
                       minimumSignalToNoiseRatio.ToString(CultureInfo.InvariantCulture),
                       minimumSignalToBackgroundRatio.ToString(CultureInfo.InvariantCulture)));

      this.AutoFocus.SoftwareAutofocusParameters.InternalMaximizerParameters = internalMaxParamsStorage.LoadElementData<ConfigurationSetEntry>(null);
      // Removing before adding guards against a double subscription when starts repeat before
      // completion.
      if (!isSmartFocus)
      {
        this.AutoFocus.Completed -= this.OnAutoFocusCompleted;
        this.AutoFocus.Completed += this.OnAutoFocusCompleted;
      }
      this.AutoFocus.Start();
      return true;
    }

    #endregion

    #region Event Handler
    /// <summary>
    /// Detaches itself, so only the first state change initializes devices.
    /// </summary>
    private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs e)
    {
      DeviceManager.Instance.MicroscopeInitializationStateChanged -= this.DeviceManager_MicroscopeInitializationStateChanged;
      this.InitializeDevices();
    }

    private void Microscope_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Configuration")
      {
        this.isMicroscopeInverted = Microscope.Instance.Configuration.Stand.HasFlag(StandCharacteristic.Inverted);
        this.OnPropertyChanged("IsMicroscopeInverted");
      }
    }

    /// <summary>
    /// Once the objective is in place, the condenser position is chosen from its magnification and
    /// UseRAC. That step ends in the contrast changer settle handler, whether the condenser moves
    /// or not.
    /// </summary>
    private void ObjectiveChangerDevice_ActualPositionSettled(object sender, EventArgs e)
    {
      ObjectiveConfiguration actualObjectiveChanger = this.ObjectiveViewModel.Device.CurrentChangerItem as ObjectiveConfiguration;
      if (actualObjectiveChanger != null)
      {
        int newPositionForAperture = this.condensorApertureHelper.GetNeededCondensorPosition4Aperture(actualObjectiveChanger.Magnification, this.UseRAC);
        string name = this.CondenserViewModel.Device.GetContrastPositionName(newPositionForAperture);
        SetConfiguredCondenserPosition(name, newPositionForAperture);
      }
    }

    /// <summary>
    /// The last step of a load: if nothing has set the focus yet, it goes to the last used value,
    /// then the configuration is marked settled.
    /// </summary>
    private void ContrastChangerDevice_ActualPositionSettled(object sender, EventArgs e)
    {
      if (!focusInitiallySet)
      {
        GoFocus();
      }
      this.AllConfigurationsSettled = true;
    }

    /// <summary>
    /// A change of actual position triggers a resynchronization when the in-use position has data,
    /// the other position parameter has a non-default status and the device is connected. The slice
    /// index is updated either way.
    /// </summary>
    private void Focus_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName.Equals("Position", StringComparison.Ordinal))
      {
        this.OnPropertyChanged("FocusPosition");
      }
      else if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
      {
        this.OnPropertyChanged("FocusActualPosition");
        Parameter isInUsePosition = this.focus.FindParameter(ComponentIds.Focus, "Position", false);
        Parameter notInUsePosition = this.focus.FindParameter(ComponentIds.Focus, "Position", true);
        if (isInUsePosition != null && (isInUsePosition.Status == ParameterStatus.Valid) &&
          notInUsePosition != null && (notInUsePosition.Status != default(ParameterStatus)) && this.focus.IsConnected)
        {
          this.focus.ResynchronizeInternal();
        }
        this.SetCurrentSliceIndex();
      }
    }

    /// <summary>
    /// The first configuration marks the view model initialized, so First, Last and Interval stop
    /// returning their fallbacks. Limits derived from the configuration are re-notified. The step
    /// width becomes MinInterval, which can push Interval up.
    /// </summary>
    private void Focus_ConfigurationChanged(object sender, EventArgs e)
    {
      this.IsInitialized = true;

      this.OnPropertyChanged("IsFeatureAvailable");
      this.OnPropertyChanged("IsToolWindowAvailable");

      this.OnPropertyChanged("FocusPosition");
      this.OnPropertyChanged("FocusActualPosition");
      this.OnPropertyChanged("FocusMinPosition");
      this.OnPropertyChanged("FocusMaxPosition");
      this.OnPropertyChanged("MaxRange");
      this.OnPropertyChanged("MaxInterval");
      this.OnPropertyChanged("MaxSliceCount");

      this.RaiseAllPropertiesChanged();

      if (this.Setup != null)
      {
        this.MinInterval = this.focus.Configuration.StepWidth;
      }
    }

    /// <summary>
    /// When the other position parameter reports data while connected, the focus resynchronizes
    /// with it.
    /// </summary>
    private void Focus_ActualParameterStatusChanged(object sender, RoutedPropertyChangedEventArgs e)
    {
      Parameter notInUsePosition = this.focus.FindParameter(ComponentIds.Focus, "Position", true);
      if (notInUsePosition != null && notInUsePosition.Status == ParameterStatus.Valid && this.focus.IsConnected)
      {
        this.focus.ResynchronizeInternal();
      }
    }

    private void OptimalDistanceProvider_OptimalDistanceChanged(object sender, EventArgs e)
    {
      this.UpdateOptimalDistance();
    }

    /// <summary>
    /// Disposes only view models that implement IDisposable; a null argument is ignored.
    /// </summary>
    private static void DisposeDeviceViewModel(object deviceViewModel)
    {
      if (deviceViewModel != null)
      {
        IDisposable disposableViewModel = deviceViewModel as IDisposable;
        if (disposableViewModel != null)
        {
          disposableViewModel.Dispose();
        }
      }
    }

    /// <summary>
    /// A null device is ignored, so CleanUp can pass devices that were never created.
    /// </summary>
    private static void DisconnectDevice(LightPathDevice device)
    {
      if (device != null)
      {
        device.Disconnect();
        device = null;
      }
    }
    #endregion
  }
}
