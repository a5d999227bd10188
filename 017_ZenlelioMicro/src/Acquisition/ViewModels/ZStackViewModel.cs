/*
 * Keeps the settings of a stack of images taken at several focus depths consistent and moves the
 * focus drive along it. A write to first, last, center, range, interval or slice count goes
 * through a matching SetOthersFrom method, which recomputes the other values. Some results go into
 * the shared setup and the rest into local fields, and the setup is written directly so that the
 * public setters are not entered again. Focus device events drive initialization, step-width
 * clipping and the current slice index. Auto configuration connects a software autofocus, may run
 * "Before" hardware settings first, then does a linear scan and turns its per-position focus
 * scores into new first and last positions, with the optimal slice distance as the interval.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// The view model of the z-stack.
    /// </summary>
    public class ZStackViewModel : SetupViewModelBase
    {
        #region Local Fields

        /// <summary>
        /// Localized texts are looked up once, when the type is first used; the third argument is
        /// the fallback text used by the localizer.
        /// </summary>
        private static string informationSlice = Localizer.Instance.GetGroupedString("ZStackControl", "InformationSlice", " Slice");
        private static string informationSlices = Localizer.Instance.GetGroupedString("ZStackControl", "InformationSlices", " Slices");
        private static string optimalDistanceNoObjective = Localizer.Instance.GetGroupedString("ZStackControl", "OptimalDistanceNoObjective", "No Obj.");
        private static string autoConfigurationMessage = Localizer.Instance.GetGroupedString("ZStackControl", "AutoConfigurationMessage", "Please make sure that the specimen is within autofocus search range and that the range is obstacle free!");
        private static string autoConfigurationTitle = Localizer.Instance.GetGroupedString("ZStackControl", "AutoConfigurationTitle", "Auto Z-Stack Configuration");
        private static string autoConfigurationWarningNotPossible = Localizer.Instance.GetGroupedString("ZStackControl", "AutoConfigurationWarning", "Auto configuration of Z-Stack is not possible because there is no acquisition channel available!");
        private static string autoConfigurationWarningNoFocusScores = Localizer.Instance.GetGroupedString("ZStackControl", "AutoConfigurationWarningNoFocusScores", "No focus scores per position found!");

        /// <summary>
        /// Set only by Focus_ConfigurationChanged. Until then First and Last return 0 and Interval
        /// returns MinInterval, and none of them reads the setup.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Decides whether slice 1 is the lowest or the highest position of the stack. It is set in
        /// InitializeDevices from the stand characteristics, and both GetSlicePositionByIndex and
        /// SetCurrentSliceIndex depend on it.
        /// </summary>
        private bool isSliceIndexCountingUpwards = true;
        private double focusSpeedMagnitude;
        private ExperimentOptimalDistanceProvider optimalDistanceProvider;
        private Focus focus;
        /// <summary>
        /// Range, slice count and center live here rather than in the setup. OnSetupChanged
        /// recomputes them from the setup's First, Last and Interval whenever the setup is
        /// replaced.
        /// </summary>
        private double range = 4;
        private int sliceCount = 5;
        /// <summary>
        /// Lower bounds kept by every setter and recalculation below: range never drops under 0.01
        /// and slice count never under 2.
        /// </summary>
        private double minRange = 0.01;
        private int minSliceCount = 2;
        /// <summary>
        /// Positive infinity marks that no usable value exists, either because the microscope is
        /// not initialized or because the provider failed; OptimalDistanceText then shows the
        /// no-objective text.
        /// </summary>
        private double optimalDistance;
        private int currentSliceIndex;
        private bool isMicroscopeInverted;
        private SoftwareAutofocus autofocus;
        private SoftwareAutofocusParameters autofocusParameters;
        /// <summary>
        /// Bounds of the auto configuration scan: the actual focus position at start, minus and
        /// plus half the search range. SetZStackFromAutoConfiguration clamps the new first and last
        /// to them.
        /// </summary>
        private double autofocusLowerLimit;
        private double autofocusUpperLimit;
        /// <summary>
        /// Track of the reference channel, kept across the asynchronous autofocus run so that
        /// Autofocus_Completed can build or postpone the "After" settings for it.
        /// </summary>
        private TrackViewModel trackViewModel;
        private bool isZStackAutoConfigurationRunning = false;
        /// <summary>
        /// Raised to the focus step width once the focus configuration is known. The MinInterval
        /// setter never lets it go below 0.01.
        /// </summary>
        private double minInterval = 0.01;
        private double center = 0;
        /// <summary>
        /// Limits the focus calibration warning to a single appearance per view model instance.
        /// </summary>
        private bool isCalibrationWarningShown = false;

        #endregion Local Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ZStackViewModel" /> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public ZStackViewModel(TransactedExperimentViewModel owner)
        {
            OwnerViewModel = owner;
            // Hardware hookup depends on timing. If the microscope is already initialized the
            // focus is wired up at once; otherwise the initialization state event wires it later,
            // and the same event unwires it when the microscope goes down.
            ZENLicensor.Instance.PropertyChanged += Licensor_PropertyChanged;

            focus = new Focus();
            DeviceManager.Instance.MicroscopeInitializationStateChanged += DeviceManager_MicroscopeInitializationStateChanged;
            if (DeviceManager.Instance.IsMicroscopeInitialized)
            {
                InitializeDevices();
            }
        }

        #endregion Constructors

        #region Local Properties (Public)

        /// <summary>
        /// Gets or sets the z-stack setup.
        /// </summary>
        /// <value>The setup.</value>
        public new ZStackSetup Setup
        {
            // The cast throws if the base setup holds a different setup type; a null setup passes
            // through unchanged.
            get { return (ZStackSetup)base.Setup; }
            set { base.Setup = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the z-stack is licensed.
        /// </summary>
        /// <value><c>true</c> if the z-stack is licensed; otherwise, <c>false</c>.</value>
        public override bool IsLicenseAvailable
        {
            get { return ZENLicensor.Instance.IsEnabledZStack; }
        }

        /// <summary>
        /// Gets a value indicating whether the Z-stack tool window is available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the Z-stack tool window is available; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsToolWindowAvailable
        {
            get { return this.IsActivated && this.IsFeatureAvailable; }
        }

        /// <summary>
        /// Gets the is feature available.
        /// </summary>
        /// <value>The is feature available.</value>
        public Boolean IsFeatureAvailable
        {
            get
            {
                // All four conditions must hold: the z-stack license is enabled, a focus object
                // exists, it is alive, and its drive is motorized. Any other motorization mode
                // makes the feature unavailable.
                return this.IsLicenseAvailable
                    && this.focus != null
                    && this.focus.IsAlive
                    && this.focus.Configuration.Motorization == DeviceConfiguration.MotorizationMode.Motorized;
            }
        }

        /// <summary>
        /// Gets an informational text describing the number of capture slices.
        /// </summary>
        /// <value>The information.</value>
        public override string Information
        {
            // The count is formatted as an invariant string and followed by the singular or plural
            // localized suffix.
            get { return PropertyConverter.GetInvariantStringFromInt64(SliceCount) + ((SliceCount == 1) ? informationSlice : informationSlices); }
        }

        /// <summary>
        /// Gets or sets the focus speed magnitude.
        /// </summary>
        /// <value>The focus speed magnitude.</value>
        public double FocusSpeedMagnitude
        {
            get { return focusSpeedMagnitude; }
            set
            {
                focusSpeedMagnitude = value;
                //Only use set speed via magnitude button - the input is always increasing the speed (always positive value)
                this.focus.Speed = focusSpeedMagnitude * this.focus.DepthOfFieldDependentSpeed * 50;
                // Without a connection, the new speed is only stored on the focus object and is
                // not sent to the drive.
                if (this.focus.IsConnected)
                {
                    this.focus.Apply();
                }
            }
        }

        /// <summary>
        /// Gets the focus position.
        /// </summary>
        /// <value>The focus position.</value>
        public double FocusPosition
        {
            get { return this.focus.Position; }
            set
            {
                this.focus.Position = value;
                // Without a connection, the target is only stored on the focus object; the drive
                // does not move.
                if (this.focus.IsConnected)
                {
                    this.focus.Apply();
                }
            }
        }

        /// <summary>
        /// Gets the actual focus position.
        /// </summary>
        /// <value>The actual focus position.</value>
        public double FocusActualPosition
        {
            get { return this.focus.ActualPosition; }
        }

        /// <summary>
        /// Gets the min focus position.
        /// </summary>
        /// <value>The min focus position.</value>
        public double FocusMinPosition
        {
            get { return this.focus.Configuration.MinPosition; }
        }

        /// <summary>
        /// Gets the max focus position.
        /// </summary>
        /// <value>The max focus position.</value>
        public double FocusMaxPosition
        {
            get { return this.focus.Configuration.MaxPosition; }
        }

        /// <summary>
        /// Gets the focus position step width.
        /// </summary>
        /// <value> The focus position step width. </value>
        public Double FocusPositionSmallChange
        {
            // Half the interval, rounded to two decimals away from zero but never below
            // MinInterval. For Interval 0.25 this gives 0.125, which becomes 0.13; for Interval
            // 0.01 it gives 0.005, which becomes 0.01.
            get { return Math.Max(Math.Round(this.Interval / 2, 2, MidpointRounding.AwayFromZero), this.MinInterval); }
        }

        /// <summary>
        /// Gets the focus position step width.
        /// </summary>
        /// <value> The focus position step width. </value>
        public Double FocusPositionLargeChange
        {
            // The full interval, rounded to two decimals and floored at MinInterval, so a large
            // step moves the focus by about one slice.
            get { return Math.Max(Math.Round(this.Interval, 2, MidpointRounding.AwayFromZero), this.MinInterval); }
        }

        /// <summary>
        /// Gets the focus position step width.
        /// </summary>
        /// <value> The focus position step width. </value>
        public Double ZStackValuesSmallChange
        {
            // The spinners for the z-stack values step by the focus device's own step width, which
            // also becomes MinInterval once the configuration arrives.
            get { return this.focus.Configuration.StepWidth; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value><c>true</c> if this instance is initialized; otherwise, <c>false</c>.</value>
        public bool IsInitialized
        {
            get { return this.isInitialized; }
            set
            {
                this.isInitialized = value;
                OnPropertyChanged("IsInitialized");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the microscope is inverted.
        /// </summary>
        /// <value><c>true</c> if microscope is inverted; otherwise, <c>false</c>.</value>
        public bool IsMicroscopeInverted
        {
            get { return this.isMicroscopeInverted; }
        }

        /// <summary>
        /// Gets the slice that corresponds to the current focus position.
        /// </summary>
        /// <value>The current slice index.</value>
        public int CurrentSliceIndex
        {
            get { return this.currentSliceIndex; }
            set
            {
                // The index is stored without range checks and the focus is commanded to that
                // slice's position. When the drive later reports its actual position,
                // SetCurrentSliceIndex recomputes the index from the focus position and overwrites
                // this value.
                currentSliceIndex = value;
                this.FocusPosition = this.GetSlicePositionByIndex(currentSliceIndex);
                this.OnPropertyChanged("CurrentSliceIndex");
            }
        }

        /// <summary>
        /// Gets or sets the first z-position of the stack.
        /// </summary>
        /// <value>The first.</value>
        public double First
        {
            get
            {
                // Before the focus configuration is known, 0 is returned and the setup is not
                // touched.
                if (!IsInitialized || Setup == null)
                {
                    return 0;
                }

                return Setup.First;
            }
            set
            {
                // Values are compared after rounding to two decimals, so a change smaller than
                // 0.005 triggers no recalculation. The old value is passed on so that
                // SetOthersFromFirst can tell which side the stack lay on if first and last
                // collapse.
                if (Math.Round(value, 2) != this.First)
                {
                    double oldFirst = this.First;
                    this.Setup.First = Math.Round(value, 2);
                    SetOthersFromFirst(this.First, oldFirst);
                }
            }
        }

        /// <summary>
        /// Gets or sets the last z-position of the stack.
        /// </summary>
        /// <value>The last.</value>
        public double Last
        {
            get
            {
                if (!IsInitialized || Setup == null)
                {
                    return 0;
                }

                return Setup.Last;
            }
            set
            {
                // Same rounding rule as First. The old last lets SetOthersFromLast decide in which
                // direction to push First when the two meet.
                if (Math.Round(value, 2) != this.Last)
                {
                    double oldLast = this.Last;
                    this.Setup.Last = Math.Round(value, 2);
                    SetOthersFromLast(this.Last, oldLast);
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of slices.
        /// </summary>
        /// <value>The slice count.</value>
        public int SliceCount
        {
            get { return this.sliceCount; }
            set
            {
                // Values below the minimum are raised to 2 before the comparison, so setting 1
                // while the count is already 2 changes nothing and raises no notification.
                if (Math.Max(value, this.minSliceCount) != this.SliceCount)
                {
                    this.sliceCount = Math.Max(value, this.minSliceCount);
                    SetOthersFromSliceCount(this.SliceCount);
                    OnPropertyChanged("SliceCount");
                    OnPropertyChanged("Information");
                }
            }
        }

        /// <summary>
        /// Gets the minimum number of slices.
        /// </summary>
        /// <value>The minimum.</value>
        public int MinSliceCount
        {
            get { return this.minSliceCount; }
        }

        /// <summary>
        /// Gets the maximum number of slices.
        /// </summary>
        /// <value>The maximum.</value>
        public int MaxSliceCount
        {
            get { return int.MaxValue; }
        }

        /// <summary>
        /// Gets or sets the center between first and last.
        /// </summary>
        /// <value>The center.</value>
        public double Center
        {
            get { return this.center; }
            set
            {
                // Only the local field changes here. SetOthersFromCenter then moves First and Last
                // around the new center while keeping Range.
                if (Math.Round(value, 2) != this.Center)
                {
                    this.center = Math.Round(value, 2);
                    SetOthersFromCenter();
                    OnPropertyChanged("Center");
                }
            }
        }

        /// <summary>
        /// Gets or sets the range between first and last.
        /// </summary>
        /// <value>The range.</value>
        public double Range
        {
            get { return this.range; }
            set
            {
                // Rounded to two decimals and floored at MinRange before the comparison; for
                // example, 0.004 rounds to 0 and is stored as 0.01.
                if (Math.Max(Math.Round(value, 2), this.minRange) != this.Range)
                {
                    this.range = Math.Max(Math.Round(value, 2), this.minRange);
                    SetOthersFromRange(this.Range);
                    OnPropertyChanged("Range");
                }
            }
        }

        /// <summary>
        /// Gets the minimum z-range.
        /// </summary>
        /// <value>The minimum range.</value>
        public double MinRange
        {
            get { return this.minRange; }
        }

        /// <summary>
        /// Gets the maximum z-range.
        /// </summary>
        /// <value>The maximum range.</value>
        public double MaxRange
        {
            // The full travel span of the focus drive, which is the same value as MaxInterval.
            get { return Math.Abs(FocusMaxPosition - FocusMinPosition); }
        }

        /// <summary>
        /// Gets or sets the interval between slices.
        /// </summary>
        /// <value>The z-interval.</value>
        public double Interval
        {
            get
            {
                // Before the focus configuration is known, the current minimum is returned instead
                // of reading the setup.
                if (!IsInitialized || Setup == null)
                {
                    return this.MinInterval;
                }

                return Setup.Interval;
            }
            set
            {
                // Rounded to two decimals and floored at MinInterval, so with a step width of
                // 0.025 a request of 0.02 is stored as 0.025. The new value then drives slice
                // count or range through SetOthersFromInterval.
                if (Math.Max(Math.Round(value, 2), this.MinInterval) != this.Interval)
                {
                    this.Setup.Interval = Math.Max(Math.Round(value, 2), this.MinInterval);
                    SetOthersFromInterval(this.Interval);
                }
            }
        }

        /// <summary>
        /// Gets the minimum interval between slices.
        /// </summary>
        /// <value>The minimum interval.</value>
        public double MinInterval
        {
            get { return this.minInterval; }
            private set
            {
                // Clamped to at least 0.01. If the new minimum is above the current interval, the
                // interval is raised through the Interval setter, which cascades into slice count
                // or range.
                if (Math.Max(value, 0.01) != this.minInterval)
                {
                    this.minInterval = Math.Max(value, 0.01);
                    this.OnPropertyChanged("MinInterval");
                    if (this.Interval < this.minInterval)
                    {
                        this.Interval = this.minInterval;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the maximum interval between slices.
        /// </summary>
        /// <value>The maximum interval.</value>
        public double MaxInterval
        {
            get { return Math.Abs(FocusMaxPosition - FocusMinPosition); }
        }

        /// <summary>
        /// Gets or sets the z-offset.
        /// </summary>
        /// <value>The offset.</value>
        public double Offset
        {
            get { return this.Setup.Offset; }
            set
            {
                // Only rounded to two decimals and stored. Offset has no link to first, last or
                // the other stack values.
                if (Math.Round(value, 2) != this.Offset)
                {
                    this.Setup.Offset = Math.Round(value, 2);
                }
            }
        }

        /// <summary>
        /// Gets the minimum z-offset.
        /// </summary>
        /// <value>The minimum offset.</value>
        public double MinOffset
        {
            get { return Double.MinValue; }
        }

        /// <summary>
        /// Gets the maximum z-offset.
        /// </summary>
        /// <value>The maximum offset.</value>
        public double MaxOffset
        {
            get { return Double.MaxValue; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the interval between slices should be kept when the range changes.
        /// </summary>
        /// <value><c>true</c> if interval is kept when range changes; otherwise, <c>false</c>.</value>
        public bool IsIntervalKept
        {
            get { return this.Setup.IsIntervalKept; }
            set { this.Setup.IsIntervalKept = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show first and last around the center, or with an offset.
        /// </summary>
        /// <value><c>true</c> if centered; otherwise, <c>false</c>.</value>
        public bool IsCenterMode
        {
            get { return this.Setup.IsCenterMode; }
            set { this.Setup.IsCenterMode = value; }
        }

        /// <summary>
        /// Gets the optimal distance (in yx plane units) between two slices. According to Nyquist criterion, it is half of the optical resolution.
        /// </summary>
        /// <value>The optimal distance.</value>
        public double OptimalDistance
        {
            get { return this.optimalDistance; }
        }

        /// <summary>
        /// Gets a display string for optimal distance between two slices (in µm, including unit).
        /// </summary>
        /// <value>The optimal distance text.</value>
        public string OptimalDistanceText
        {
            get
            {
                // Infinity is the marker set by UpdateOptimalDistance when no value could be
                // obtained.
                if (Double.IsInfinity(this.optimalDistance))
                {
                    return optimalDistanceNoObjective;
                }

                return String.Format("{0} µm", PropertyConverter.GetInvariantStringFromDouble(this.optimalDistance));
            }
        }

        /// <summary>
        /// Gets a value indicating whether Z-Stack auto configuration is running.
        /// </summary>
        /// <value>
        /// <c>true</c> if Z-Stack is running; otherwise, <c>false</c>.
        /// </value>
        public bool IsZStackAutoConfigurationRunning
        {
            get { return this.isZStackAutoConfigurationRunning; }
        }

        /// <summary>
        /// Gets the optimal distance provider.
        /// </summary>
        /// <value>The optimal distance provider.</value>
        private ExperimentOptimalDistanceProvider OptimalDistanceProvider
        {
            get
            {
                // The provider is built lazily from the experiment present at first access, and it
                // is subscribed to only once. Later changes of HardwareExperiment do not replace
                // it.
                if (this.optimalDistanceProvider == null)
                {
                    this.optimalDistanceProvider = new ExperimentOptimalDistanceProvider(this.HardwareExperiment);
                    this.optimalDistanceProvider.OptimalDistanceChanged += OptimalDistanceProvider_OptimalDistanceChanged;
                }

                return this.optimalDistanceProvider;
            }
        }

        #endregion Local Properties (Public)

        #region Local Methods (Public)

        /// <summary>
        /// Jumps to the last z-position of the stack.
        /// </summary>
        public void GoLast()
        {
            // The jump and set methods reuse the FocusPosition and First/Last/Center setters, so
            // the drive moves only when it is connected, and every stored value is rounded and
            // cascaded.
            this.FocusPosition = this.Last;
        }

        /// <summary>
        /// Jumps to the center z-position of the stack.
        /// </summary>
        public void GoCenter()
        {
            this.FocusPosition = this.Center;
        }

        /// <summary>
        /// Jumps to the first z-position of the stack.
        /// </summary>
        public void GoFirst()
        {
            this.FocusPosition = this.First;
        }

        /// <summary>
        /// Sets the last z-position to the actual z-position.
        /// </summary>
        public void SetLast()
        {
            // Takes the commanded focus position rather than the actual position reported by the
            // drive. The setter rounds it to two decimals and recalculates the other values.
            this.Last = this.focus.Position;
        }

        /// <summary>
        /// Sets the center z-position to the actual z-position.
        /// </summary>
        public void SetCenter()
        {
            this.Center = this.focus.Position;
        }

        /// <summary>
        /// Sets the first z-position to the actual z-position.
        /// </summary>
        public void SetFirst()
        {
            this.First = this.focus.Position;
        }

        /// <summary>
        /// Sets the optimal z-distance.
        /// </summary>
        public void SetOptimalZDistance()
        {
            // The optimal distance is refreshed first and adopted as the interval only when it is
            // finite. The Interval setter still rounds it, floors it at MinInterval and cascades.
            UpdateOptimalDistance();

            if (!Double.IsInfinity(this.optimalDistance) && !Double.IsNaN(this.optimalDistance))
            {
                this.Interval = this.optimalDistance;
            }
        }

        /// <summary>
        /// Updates the optimal distance.
        /// </summary>
        public void UpdateOptimalDistance()
        {
            if (!DeviceManager.Instance.IsMicroscopeInitialized)
            {
                // If no microscope is building, then nothing will work.
                this.optimalDistance = Double.PositiveInfinity;
            }
            else
            {
                try
                {
                    // The provider value is snapped to the focus step grid. For example, 0.62 with
                    // a step of 0.025 is 24.8 steps, which rounds to 25 steps, giving 0.625.
                    this.optimalDistance = this.OptimalDistanceProvider.GetOptimalDistance();

                    ClipSingleValue(ref this.optimalDistance);
                }
                catch (OptimalDistanceException)
                {
                    // In case an error occurred, we take the INF value to avoid unimplementable situations.
                    this.optimalDistance = Double.PositiveInfinity;
                }
            }

            // Both notifications are raised on every call, including when the value is unchanged
            // or the infinity marker was set.
            OnPropertyChanged("OptimalDistance");
            OnPropertyChanged("OptimalDistanceText");
        }

        /// <summary>
        /// Starts the Z-Stack auto configuration.
        /// </summary>
        public void StartZStackAutoConfiguration()
        {
            // Cleared first so that a track left over from an earlier run is not used for the
            // "After" settings of this one.
            this.trackViewModel = null;
            
            // The autofocus object is created once and reused by later runs; it is connected
            // before the user is asked.
            if (this.autofocus == null)
            {
                this.autofocus = new SoftwareAutofocus();
            }

            this.autofocus.Connect();
            string messageText = autoConfigurationMessage;

            MessageBoxResult result = ExtendedMessageBox.Show(messageText, autoConfigurationTitle, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            // Nothing beyond the connection happens unless the user confirms the specimen and
            // range warning with OK.
            if (result == MessageBoxResult.OK)
            {
                TransactedExperimentViewModel viewModel = this.OwnerViewModel as TransactedExperimentViewModel;
                HardwareFunction beforeSettingFunction = null;
                if (viewModel != null)
                {
                    // The parameters are derived from the owner's software autofocus setup. Null
                    // means no acquisition channel can be used, and the run ends with a logged
                    // warning.
                    this.autofocusParameters = viewModel.PrepareAutofocusParameters(viewModel.AutofocusViewModel.SoftwareAutofocusSetup);
                    if (this.autofocusParameters == null)
                    {
                        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, autoConfigurationWarningNotPossible));
                        this.autofocus.Disconnect();
                        return;
                    }

                    // The scan window is centered on the actual focus position; for example,
                    // position 100 with a search range of 40 gives limits of 80 and 120.
                    this.autofocusLowerLimit = this.focus.ActualPosition - (this.autofocusParameters.RelativeSearchRange) / 2;
                    this.autofocusUpperLimit = this.focus.ActualPosition + (this.autofocusParameters.RelativeSearchRange) / 2;

                    ChannelViewModel referenceChannel = viewModel.GetReferenceChannel();
                    if (referenceChannel == null)
                    {
                        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, autoConfigurationWarningNotPossible));
                        this.autofocus.Disconnect();
                        return;
                    }

                    // When the helper refuses autofocus for the channel's imaging device, the
                    // method returns without logging anything itself.
                    if (!FocusHelper.CheckAutoFocusPossibility(referenceChannel.SelectedImagingDevice, true))
                    {
                        this.autofocus.Disconnect();
                        return;
                    }

                    this.trackViewModel = referenceChannel.OwnerViewModel as TrackViewModel;
                    if (this.trackViewModel == null)
                    {
                        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, autoConfigurationWarningNotPossible));
                        this.autofocus.Disconnect();
                        return;
                    }

                    // "Before" settings for the reference track and channel are built only when
                    // automatisms are enabled globally.
                    if (TransactedExperimentViewModel.AreAutomatismsEnabled)
                    {
                        beforeSettingFunction = TransactedExperimentViewModel.GetMergedHardwareSettingFunction(this.HardwareExperiment, this.trackViewModel.Setup, referenceChannel.Setup, "Before");
                    }
                }

                // With "Before" settings, the autofocus starts only after they complete
                // asynchronously, from BeforeSettingFunction_Completed. Without them, it starts at
                // once.
                if (TransactedExperimentViewModel.AreAutomatismsEnabled && beforeSettingFunction != null)
                {
                    beforeSettingFunction.Completed += BeforeSettingFunction_Completed;
                    beforeSettingFunction.ExecuteAsync();
                }
                else
                {
                    StartAutofocusRun();
                }
            }
            else
            {
                this.autofocus.Disconnect();
            }
        }

        /// <summary>
        /// Stops the Z-Stack auto configuration.
        /// </summary>
        public void StopZStackAutoConfiguration()
        {
            // A stop is sent only while the autofocus object reports that it is actually running.
            if (this.autofocus != null && this.autofocus.ActualIsRunning)
            {
                this.autofocus.StopAutofocus();
            }
        }
        #endregion Local Methods (Public)

        #region Local Methods (internal)

        /// <summary>
        /// Gets the fractional threshold of the specified key from the options out of the range [minValue, 1].
        /// </summary>
        /// <param name="optionKey">The option key to get the value for.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <returns>
        /// The fractional value in range minValue..1.
        /// </returns>
        internal static double GetFractionalThreshold(string optionKey, double minValue)
        {
            // The option is a percentage with a default of 50 and is clamped to the range minValue
            // to 1. For example, 30 gives 0.3, 150 gives 1.0, and 5 with minValue 0.1 gives 0.1.
            double value = Options.Instance.GetValue(optionKey, 50) / 100.0;
            if (value > 1)
            {
                value = 1;
            }
            else if (value < minValue)
            {
                value = minValue;
            }

            return value;
        }

        /// <summary>
        /// Turns the scan's focus scores into stack limits. Starting from the sharpest position, it
        /// walks down and up in position order while the score stays at or above a fraction of the
        /// peak, and the farthest positions reached become first and last. It returns false, with
        /// both outputs 0, for null data or when no position has an overall score; the second case
        /// also shows a message box.
        /// </summary>
        internal bool TryGetPositionsFromAutoConfiguration(SoftwareAutofocusAnalysisData autofocusAnalysisData, out double newFirstPosition, out double newLastPosition)
        {
            newFirstPosition = 0;
            newLastPosition = 0;

            if (autofocusAnalysisData == null)
            {
                return false;
            }

            // Each scanned position is paired with its "OVERALL_SCORE" entry. FirstOrDefault
            // yields null where that entry is missing, and the next query drops those positions.
            var focusScorePairs = from item in autofocusAnalysisData.FocusScores
                                  select new { item.Position, OverallScore = item.FirstOrDefault(score => score.Name == "OVERALL_SCORE") };
            focusScorePairs = from item in focusScorePairs where item.OverallScore != null select item;
            var scorePosPairs = from item in focusScorePairs select new { Position = item.Position, Sharpness = item.OverallScore.Value };
            // Sorting by position ascending makes neighbouring indices neighbouring focus
            // positions, whatever order the scan produced.
            var sortedPairs = (from item in scorePosPairs orderby item.Position ascending select item).ToArray();

            if (!sortedPairs.Any())
            {
                ExtendedMessageBox.Show(autoConfigurationWarningNoFocusScores);
                return false;
            }

            // find the focus with max sharpness
            int maxIndex;
            // Example: positions 0 to 4 with scores 10, 40, 100, 60 and 5, and both options at 30.
            // The peak is at index 2 and each threshold is 30. The downward walk keeps 100 and 40
            // and stops at 10, so first is position 1. The upward walk keeps 100 and 60 and stops
            // at 5, so last is position 3.
            var maxPair = sortedPairs.Max((a, b) => a.Sharpness.CompareTo(b.Sharpness), out maxIndex);
            double firstThreshold = GetFractionalThreshold("AutoZStackFirstFocusScoreMatch", 0.1) * maxPair.Sharpness;
            // The items up to and including the peak are reversed, so the walk starts at the peak
            // and moves toward lower positions. It stops at the first score under the threshold,
            // so a sharp region beyond a dip is not included. With a non-negative peak score, the
            // peak itself always passes, so Last() has an item.
            var thresholdItemsFirst = sortedPairs.Take(maxIndex + 1).Reverse().TakeWhile(item => item.Sharpness >= firstThreshold);
            newFirstPosition = thresholdItemsFirst.Last().Position;

            double lastThreshold = GetFractionalThreshold("AutoZStackLastFocusScoreMatch", 0.1) * maxPair.Sharpness;
            // Skip starts at the peak again, this time walking toward higher positions with its
            // own threshold.
            var thresholdItemsLast = sortedPairs.Skip(maxIndex).TakeWhile(item => item.Sharpness >= lastThreshold);
            newLastPosition = thresholdItemsLast.Last().Position;

            return true;
        }

        #endregion Local Methods (internal)

        #region Local Methods (Protected)

        /// <summary>
        /// Called when [hardware experiment changed].
        /// </summary>
        protected override void OnHardwareExperimentChanged()
        {
            // This view's setup is taken from the current block only when that block is an
            // acquisition block; otherwise the previous setup stays. The calibration check runs
            // for any non-null experiment.
            if (this.HardwareExperiment != null)
            {
                var block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (block != null)
                {
                    this.Setup = (ZStackSetup)block.GetDimensionSetup(typeof(ZStackSetup));
                }

                CheckToShowCalibrationWarning();
            }
        }

        /// <summary>
        /// Reacts on PropertyChanged event of the currently used IHardwareExperiment.
        /// </summary>
        /// <param name="sender">The sender of the PropertyChanged event.</param>
        /// <param name="e">PropertyChangedEventArgs of the PropertyChanged event.</param>
        protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The setup is reloaded when the experiment switches blocks or replaces the z-stack
            // setup.
            if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal) || e.PropertyName.Equals("ZStackSetup", StringComparison.Ordinal))
            {
                var block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (block != null)
                {
                    this.Setup = (ZStackSetup)block.GetDimensionSetup(typeof(ZStackSetup));
                }
            }
            else if (e.PropertyName.Equals("IsSegmented", StringComparison.Ordinal))
            {
                // Becoming segmented can make a z-stack in another block relevant to the
                // calibration warning, so the check runs again.
                if (this.HardwareExperiment.IsSegmented)
                {
                    CheckToShowCalibrationWarning();
                }
            }
        }

        /// <summary>
        /// When overridden will called after the Setup property has changed.
        /// </summary>
        protected override void OnSetupChanged()
        {
            base.OnSetupChanged();

            // Derived values are written to the fields directly rather than through the setters,
            // so loading a setup never writes back into it. Each value is floored as in the
            // setters.
            center = ZStackCalculations.GetCenter(Setup.First, Setup.Last);
            OnPropertyChanged("Center");
            range = Math.Max(ZStackCalculations.GetRange(Setup.First, Setup.Last), minRange);
            OnPropertyChanged("Range");
            sliceCount = Math.Max(ZStackCalculations.GetSliceCount(range, Setup.Interval), minSliceCount);
            OnPropertyChanged("SliceCount");
            OnPropertyChanged("Information");

            // The slice index is recomputed last, because it needs the new First, Last and
            // Interval.
            SetCurrentSliceIndex();
        }

        /// <summary>
        /// Reacts on PropertyChanged event of the used ZStackSetup.
        /// </summary>
        /// <param name="sender">The sender of the PropertyChanged event.</param>
        /// <param name="e">PropertyChangedEventArgs of the PropertyChanged event.</param>
        protected override void Setup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RoutedPropertyChangedEventArgs routedEventArgs = e as RoutedPropertyChangedEventArgs;
            // Routed notifications whose original source is some other object than this setup are
            // dropped entirely, including the base handling.
            if (routedEventArgs != null && !object.ReferenceEquals(routedEventArgs.OriginalSource, this.Setup))
            {
                return;
            }

            base.Setup_PropertyChanged(sender, e);

            if (e.PropertyName.Equals("Range", StringComparison.Ordinal))
            {
                // A new range can change the slice limits, so bound views re-read MaxSliceCount.
                OnPropertyChanged("MaxSliceCount");
            }
            else if (e.PropertyName.Equals("Interval", StringComparison.Ordinal))
            {
                OnPropertyChanged("FocusPositionSmallChange");
                OnPropertyChanged("FocusPositionLargeChange");
            }
            else if (e.PropertyName == "IsActivated")
            {
                // Activating the z-stack is one of the triggers for the one-time calibration
                // warning.
                if (this.IsActivated)
                {
                    CheckToShowCalibrationWarning();
                }

                OnPropertyChanged("IsToolWindowAvailable");
            }
            else if (e.PropertyName.Equals("First", StringComparison.Ordinal) ||
                e.PropertyName.Equals("Last", StringComparison.Ordinal) ||
                e.PropertyName.Equals("Interval", StringComparison.Ordinal))
            {
                // Moved stack limits change which slice the current focus position belongs to.
                SetCurrentSliceIndex();
            }
        }

        /// <summary>
        /// Called when setup activation state is changed.
        /// </summary>
        /// <param name="newIsActivated">if set to <c>true</c> setup is activated.</param>
        /// <returns><c>true</c> if coerced value equals parameter value <c>newIsActivated</c>.</returns>
        protected override bool CoerceSetupActivation(bool newIsActivated)
        {
            // The bleaching conflict is checked only when the base accepts the activation.
            bool success = base.CoerceSetupActivation(newIsActivated);

            if (success)
            {
                // Bleaching must be disabled.
                TransactedExperimentViewModel value = this.OwnerViewModel as TransactedExperimentViewModel;

                // Activation with bleaching active needs the user to agree to switching bleaching
                // off. Answering No turns the whole coercion into a refusal.
                if (value != null && value.BleachingViewModel.IsFeatureAvailable && value.BleachingViewModel.IsActivated)
                {
                    StringBuilder sb = new StringBuilder(Localizer.Instance.GetString("ZStackViewModel_DimensionsMismatchMessage", "ZStack experiments are not possible when Bleaching is activated. If you continue, this feature will be deactivated."));
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.Append(Localizer.Instance.GetString("ZStackViewModel_DimensionsMismatchQuestion", "Are you sure you want to continue?"));

                    MessageBoxResult result = ExtendedMessageBox.Show(sb.ToString(), Localizer.Instance.GetString("ZStackViewModel_DimensionsMismatchTitle", "ZStack Activation"), MessageBoxButton.YesNo);

                    if (result == MessageBoxResult.Yes)
                    {
                        value.BleachingViewModel.IsActivated = false;
                    }
                    else
                    {
                        success = false;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Reacts on PropertyChanged event of the owning TransactedExperimentViewModel.
        /// </summary>
        /// <param name="sender">The sender of the PropertyChanged event.</param>
        /// <param name="e">PropertyChangedEventArgs of the PropertyChanged event.</param>
        protected override void OwnerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OwnerViewModel_PropertyChanged(sender, e);

            // The calibration warning needs an initialized owner, so the owner finishing
            // initialization is another trigger for the check.
            if (e.PropertyName == "IsInitialized")
            {
                var viewModel = this.OwnerViewModel as TransactedExperimentViewModel;
                if (viewModel != null)
                {
                    if (viewModel.IsInitialized)
                    {
                        CheckToShowCalibrationWarning();
                    }
                }
            }
        }

        #endregion Local Methods (Protected)

        #region Local Methods (Private)

        /// <summary>
        /// Handles the event when a specific property has changed
        /// </summary>
        /// <param name="sender">The Microscope object</param>
        /// <param name="e">Describing the property which has changed and its values</param>
        private void Microscope_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Configuration")
            {
                // Only the inverted flag is refreshed here. The slice counting direction keeps the
                // value set in InitializeDevices.
                this.isMicroscopeInverted = Microscope.Instance.Configuration.Stand.HasFlag(StandCharacteristic.Inverted);
                this.OnPropertyChanged("IsMicroscopeInverted");
            }
        }

        /// <summary>
        /// Every handler is removed before it is added, so repeated calls from the constructor and
        /// the initialization event leave exactly one subscription each.
        /// </summary>
        private void InitializeDevices()
        {
            if (Microscope.Instance != null)
            {
                Microscope.Instance.PropertyChanged -= this.Microscope_PropertyChanged;
                Microscope.Instance.PropertyChanged += this.Microscope_PropertyChanged;
                this.isMicroscopeInverted = Microscope.Instance.Configuration.Stand.HasFlag(StandCharacteristic.Inverted);
                this.OnPropertyChanged("IsMicroscopeInverted");
                // On inverted, fixed-stage, SteREO and MacroScope stands, slice 1 is the lowest
                // position. On any other stand, slice 1 is the highest position.
                this.isSliceIndexCountingUpwards = this.isMicroscopeInverted
                    || Microscope.Instance.Configuration.Stand.HasFlag(StandCharacteristic.FixedStage)
                    || Microscope.Instance.Configuration.Stand.HasFlag(StandCharacteristic.SteREO)
                    || Microscope.Instance.Configuration.Stand.HasFlag(StandCharacteristic.MacroScope);
            }

            this.focus.PropertyChanged -= this.Focus_PropertyChanged;
            this.focus.PropertyChanged += this.Focus_PropertyChanged;

            this.focus.ConfigurationChanged -= this.Focus_ConfigurationChanged;
            this.focus.ConfigurationChanged += this.Focus_ConfigurationChanged;

            this.focus.ActualParameterStatusChanged -= this.Focus_ActualParameterStatusChanged;
            this.focus.ActualParameterStatusChanged += this.Focus_ActualParameterStatusChanged;

            // The handlers are attached before connecting, so events raised during the connection
            // already reach this view model.
            this.focus.ConnectComplete();

            OnPropertyChanged("IsFeatureAvailable");
            OnPropertyChanged("IsToolWindowAvailable");
        }

        /// <summary>
        /// Mirrors InitializeDevices: the handlers are detached and the focus is disconnected.
        /// IsInitialized keeps its value.
        /// </summary>
        private void UninitializeDevices()
        {
            if (Microscope.Instance != null)
            {
                Microscope.Instance.PropertyChanged -= this.Microscope_PropertyChanged;
            }

            this.focus.PropertyChanged -= this.Focus_PropertyChanged;
            this.focus.ConfigurationChanged -= this.Focus_ConfigurationChanged;
            this.focus.ActualParameterStatusChanged -= this.Focus_ActualParameterStatusChanged;

            this.focus.Disconnect();

            OnPropertyChanged("IsFeatureAvailable");
            OnPropertyChanged("IsToolWindowAvailable");
        }

        /// <summary>
        /// Tracks added/removed/updated devices and initializes them in case.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">EventArgs of <see cref="DeviceManager.MicroscopeInitializationStateChanged"/> event.</param>
        private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs<bool> e)
        {
            // The event data tells whether the microscope is now initialized or has been shut
            // down.
            if (e.Data)
            {
                InitializeDevices();
            }
            else
            {
                UninitializeDevices();
            }
        }

        /// <summary>
        /// Focus object PropertyChanged EventHandler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void Focus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Position", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("FocusPosition");
            }
            else if (e.PropertyName.Equals("ActualPosition", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("FocusActualPosition");

                // The commanded position parameter is read with false and the actual one with
                // true. If a new actual position arrives while the commanded one is still in
                // Setting state and the actual one has a known status, the focus object is
                // resynchronized.
                var pos = this.focus.FindParameter(ComponentIds.Focus, "Position", false);
                var actualPos = this.focus.FindParameter(ComponentIds.Focus, "Position", true);

                if (pos != null && pos.Status == ParameterStatus.Pending && actualPos != null && actualPos.Status != ParameterStatus.Unknown && this.focus.IsConnected)
                {
                    this.focus.ResynchronizeInternal();
                }

                // The index is derived from the commanded FocusPosition, so it may run ahead of
                // the actual position while the drive is moving.
                SetCurrentSliceIndex();
            }
        }

        /// <summary>
        /// Reacts on OnActualParameterStatusChanged events of Focus device.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Zenlelio.Micro.RoutedPropertyChangedEventArgs" /> instance containing the event data.</param>
        private void Focus_ActualParameterStatusChanged(object sender, RoutedPropertyChangedEventArgs e)
        {
            var actualPos = this.focus.FindParameter(ComponentIds.Focus, "Position", true);

            // Resynchronizes whenever the actual position parameter enters Setting state on a
            // connected focus.
            if (actualPos != null && actualPos.Status == ParameterStatus.Pending && this.focus.IsConnected)
            {
                this.focus.ResynchronizeInternal();
            }
        }

        /// <summary>
        /// Focus object ConfigurationChanged EventHandler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Focus_ConfigurationChanged(object sender, EventArgs e)
        {
            // From this point on, First, Last and Interval read the setup, once one is loaded,
            // instead of returning defaults.
            this.IsInitialized = true;

            OnPropertyChanged("IsFeatureAvailable");
            OnPropertyChanged("IsToolWindowAvailable");
            OnPropertyChanged("FocusPosition");
            OnPropertyChanged("FocusActualPosition");
            OnPropertyChanged("FocusMinPosition");
            OnPropertyChanged("FocusMaxPosition");
            OnPropertyChanged("ZStackValuesSmallChange");
            OnPropertyChanged("MaxRange");
            OnPropertyChanged("MaxInterval");
            OnPropertyChanged("MaxSliceCount");

            // Clipping runs before MinInterval is raised. The interval is therefore first snapped
            // to the step grid and then lifted to the step width if it ended up below it.
            this.ClipZStackToStepWidth(this.focus);

            RaiseAllPropertiesChanged();

            if (this.Setup != null)
            {
                // MinInterval is only updated when a setup is loaded, because its setter may write
                // Interval into the setup.
                this.MinInterval = this.focus.Configuration.StepWidth;
            }
        }

        /// <summary>
        /// Clips the single value in case of availability of the focus device
        /// </summary>
        /// <param name="clippedValue">The clipped value.</param>
        private void ClipSingleValue(ref double clippedValue)
        {
            if (this.focus != null && this.focus.Configuration.IsAvailable)
            {
                // Rounds to the nearest whole number of steps, with halves going away from zero.
                // For example, 0.03 with a step of 0.025 is 1.2 steps, which becomes 1 step, or
                // 0.025. The value is unchanged when the focus or its configuration is missing.
                clippedValue = Math.Round(clippedValue / this.focus.Configuration.StepWidth, MidpointRounding.AwayFromZero) * this.focus.Configuration.StepWidth;
            }
        }

        /// <summary>
        /// Clips the values of the zstack depending on the focus device's configuration in case of availability an deactivates the ExperimentModification
        /// </summary>
        private void ClipZStackToStepWidth(Focus focus)
        {
            if (focus == null || !focus.Configuration.IsAvailable || this.Setup == null)
            {
                return;
            }

            // The three writes below are bracketed by the deactivate and activate calls, which use
            // the same key.
            DeactivateExperimentModification("ZStackViewModel.Focus_ConfigurationChanged");

            // The order is interval, then first, then last. Each write goes through its setter and
            // cascades, so later values see the results of the earlier ones.
            double interval = this.Interval;
            this.ClipSingleValue(ref interval);
            this.Interval = interval;

            double first = this.First;
            this.ClipSingleValue(ref first);
            this.First = first;

            double last = this.Last;
            this.ClipSingleValue(ref last);
            this.Last = last;

            ActivateExperimentModification("ZStackViewModel.Focus_ConfigurationChanged");
        }

        /// <summary>
        /// Updates the optimal distance when the provider reports a change.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void OptimalDistanceProvider_OptimalDistanceChanged(object sender, EventArgs e)
        {
            this.UpdateOptimalDistance();
        }

        /// <summary>
        /// Gets the slice position for a given index.
        /// </summary>
        /// <param name="sliceIndex">Index of the slice.</param>
        /// <returns>A position on the z-axis.</returns>
        private double GetSlicePositionByIndex(int sliceIndex)
        {
            if (this.Setup == null)
            {
                // Slice indices start at 1. With First 10, Last 14 and Interval 1, slice 3 is at
                // 12 when counting upwards. When counting downwards, slice 1 is at 14 and slice 3
                // is at 12.
                return 0;
            }

            if (isSliceIndexCountingUpwards)
            {
                return Math.Min(this.First, this.Last) + (sliceIndex - 1) * this.Interval;
            }
            else
            {
                return Math.Max(this.First, this.Last) - (sliceIndex - 1) * this.Interval;
            }
        }

        /// <summary>
        /// Sets the current slice index to the values according to the focus position.
        /// </summary>
        private void SetCurrentSliceIndex()
        {
            if (this.focus == null || this.Setup == null)
            {
                return;
            }

            if (isSliceIndexCountingUpwards)
            {
                // Example: focus 12.4, lowest end 10 and Interval 1 give 2.4 steps, which rounds
                // to 2, so the index is 3. Math.Round here rounds halves to even, so 2.5 steps
                // also gives 2. Positions below the stack count as slice 1; positions above it are
                // not capped.
                this.currentSliceIndex = (int)Math.Round(Math.Max(this.FocusPosition - Math.Min(this.First, this.Last), 0) / this.Interval, 0) + 1;
            }
            else
            {
                // Counting downwards, the same 2 steps from the lowest end with SliceCount 5 give
                // index 5 - 2 = 3.
                this.currentSliceIndex = this.SliceCount - (int)Math.Round(Math.Max(this.FocusPosition - Math.Min(this.First, this.Last), 0) / this.Interval, 0);
            }

            this.OnPropertyChanged("CurrentSliceIndex");
        }

        private void BeforeSettingFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            HardwareFunction function = sender as HardwareFunction;
            if (function != null)
            {
                // The handler is detached on its first call, so each "Before" function starts the
                // autofocus only once.
                function.Completed -= BeforeSettingFunction_Completed;
            }

            StartAutofocusRun();
        }

        private void StartAutofocusRun()
        {
            // Detaching before attaching keeps a single subscription across repeated runs on the
            // reused autofocus object.
            this.autofocus.Started -= Autofocus_Started;
            this.autofocus.Started += Autofocus_Started;
            this.autofocus.Completed -= Autofocus_Completed;
            this.autofocus.Completed += Autofocus_Completed;

            // The search strategy and direction are overwritten on the shared parameter object,
            // whatever the autofocus setup had chosen.
            this.autofocusParameters.SearchStrategy = Zenlelio.Micro.Devices.SearchStrategy.LinearScanSearch;
            this.autofocusParameters.SearchRangeType = SearchRangeType.NearToFar;

            this.autofocus.StartAutofocus(this.autofocusParameters);
        }

        private void Autofocus_Started(object sender, EventArgs e)
        {
            // Started is handled once per run; the flag stays set until Autofocus_Completed clears
            // it.
            this.isZStackAutoConfigurationRunning = true;
            this.OnPropertyChanged("IsZStackAutoConfigurationRunning");
            if (this.autofocus != null)
            {
                this.autofocus.Started -= Autofocus_Started;
            }
        }

        private void Autofocus_Completed(object sender, AutofocusFinishedEventArgs e)
        {
            if (this.autofocus != null)
            {
                // The autofocus is disconnected and both handlers are removed on every completion:
                // success, failure or cancel.
                this.autofocus.Disconnect();
                this.autofocus.Started -= Autofocus_Started;
                this.autofocus.Completed -= Autofocus_Completed;
            }

            // An error is logged only when no focus was found, an error text exists and the run
            // was not cancelled.
            if (!e.FocusFound && !string.IsNullOrEmpty(e.Error) && !e.IsCanceled)
            {
                UserInformation information = new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("Autofocus_Error_Title", "Autofocus Error"), e.Error);
                LocalEventLog.Instance.Add(information);
            }

            TransactedExperimentViewModel viewModel = this.OwnerViewModel as TransactedExperimentViewModel;
            HardwareFunction afterSettingFunction = null;
            // "After" settings need the owner, the remembered track and enabled automatisms. They
            // are either run now or put on the pending list, depending on whether automatic
            // after-settings are currently allowed.
            if (viewModel != null && this.trackViewModel != null && TransactedExperimentViewModel.AreAutomatismsEnabled)
            {
                if (TransactedExperimentViewModel.AreAutomaticAfterSettingsAllowed)
                {
                    afterSettingFunction = TransactedExperimentViewModel.GetMergedHardwareSettingFunction(this.HardwareExperiment, this.trackViewModel.Setup, null, "After");
                }
                else
                {
                    // Instead of executing the 'afterSettingFunctions' now, we add the settings of all 'afterSettingFunctions' to the pending list,
                    // so that they are called correctly when the automatisms of the current focus function are finished.
                    TransactedExperimentViewModel.PostponeAfterSetting(this.HardwareExperiment, this.trackViewModel.Setup);
                }
            }

            if (afterSettingFunction != null)
            {
                afterSettingFunction.ExecuteAsync();
            }

            // The stack is changed only when a focus was found and a response with analysis data
            // came back.
            if (e.FocusFound && e.AutofocusResponse != null)
            {
                SetZStackFromAutoConfiguration(e.AutofocusResponse.SoftwareAutofocusAnalysisData);
            }

            // The running flag is cleared on every completion path.
            this.isZStackAutoConfigurationRunning = false;
            this.OnPropertyChanged("IsZStackAutoConfigurationRunning");
        }

        private void SetZStackFromAutoConfiguration(SoftwareAutofocusAnalysisData autofocusAnalysisData)
        {
            double newFirstPosition;
            double newLastPosition;
            if (!this.TryGetPositionsFromAutoConfiguration(autofocusAnalysisData, out newFirstPosition, out newLastPosition))
            {
                return;
            }

            // Calculate the optimal distance between two slices, if there is focus information available.
            double optimalDistance;
            try
            {
                optimalDistance = this.OptimalDistanceProvider.GetOptimalDistance();
            }
            catch (OptimalDistanceException)
            {
                // In case an error occurred, the z-stack is left unchanged.
                return;
            }

            // An infinite, NaN or zero distance leaves the stack as it was, although first and
            // last have already been computed.
            if (Double.IsInfinity(optimalDistance) || Double.IsNaN(optimalDistance) || DoubleUtility.IsZero(optimalDistance))
            {
                return;
            }

            // Keeping the interval fixed means the First and Last writes below recompute the slice
            // count rather than the interval. The flag stays set in the setup afterwards.
            this.IsIntervalKept = true;
            this.Interval = optimalDistance;
            // The bounds are tightened by both the device travel and the scan window; for example,
            // a new first of 75 with a device minimum of 0 and a lower limit of 80 becomes 80.
            this.First = Math.Max(newFirstPosition, Math.Max(this.focus.Configuration.MinPosition, autofocusLowerLimit));
            this.Last = Math.Min(newLastPosition, Math.Min(this.focus.Configuration.MaxPosition, autofocusUpperLimit));
            // Finally the focus moves to the center of the new stack.
            this.GoCenter();
        }

        /// <summary>
        /// EventHandler for Licensor property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void Licensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsEnabledZStack")
            {
                // A license change can switch activation and availability, so all dependent
                // properties and the owner's overall dimension flag are refreshed.
                this.OnPropertyChanged("IsActivated");
                this.OnPropertyChanged("IsLicenseAvailable");
                this.OnPropertyChanged("IsFeatureAvailable");
                this.OnPropertyChanged("IsToolWindowAvailable");
                this.OwnerViewModel.RaisePropertyChanged("IsAnyDimensionActivated");
            }
        }

        /// <summary>
        /// Sets the other values from first.
        /// </summary>
        /// <param name="newFirst">The new first.</param>
        private void SetOthersFromFirst(double newFirst, double oldFirst)
        {
            if (this.Setup == null)
            {
                return;
            }

            // Center and range follow from the new first and the current last. Then either the
            // slice count follows from the kept interval, or the interval follows from the kept
            // count. The interval is written to Setup.Interval directly, so SetOthersFromInterval
            // does not run.
            this.center = ZStackCalculations.GetCenter(newFirst, this.Last);
            OnPropertyChanged("Center");
            this.range = Math.Max(ZStackCalculations.GetRange(newFirst, this.Last), minRange);
            OnPropertyChanged("Range");

            if (IsIntervalKept)
            {
                this.sliceCount = Math.Max(ZStackCalculations.GetSliceCount(this.range, this.Interval), minSliceCount);
                OnPropertyChanged("SliceCount");
                OnPropertyChanged("Information");
            }
            else
            {
                Setup.Interval = Math.Max(ZStackCalculations.GetInterval(this.range, this.sliceCount, minSliceCount), minInterval);
            }

            // Collapse case. Example: first 5 and last 10, with first set to 10. Because the old
            // first 5 was at or below last, Last becomes 9.99 through its setter, which runs
            // SetOthersFromLast. Range, interval and slice count are reset to their minimums, and
            // the center is recomputed from the two values.
            if (Math.Abs(newFirst - this.Last) < 0.001)
            {
                this.sliceCount = minSliceCount;
                OnPropertyChanged("SliceCount");
                OnPropertyChanged("Information");

                Setup.Interval = minRange;

                this.range = minRange;
                OnPropertyChanged("Range");

                if (oldFirst <= this.Last)
                {
                    this.Last -= minRange;
                }
                else
                {
                    this.Last += minRange;
                }

                this.center = ZStackCalculations.GetCenter(newFirst, this.Last);
                OnPropertyChanged("Center");
            }
        }

        /// <summary>
        /// Sets the other values from last.
        /// </summary>
        /// <param name="newLast">The new last.</param>
        private void SetOthersFromLast(double newLast, double oldLast)
        {
            if (this.Setup == null)
            {
                return;
            }

            // Same scheme as SetOthersFromFirst with the roles swapped: center and range from the
            // current first and the new last, then the slice count or the interval.
            this.center = ZStackCalculations.GetCenter(this.First, newLast);
            OnPropertyChanged("Center");
            this.range = Math.Max(ZStackCalculations.GetRange(this.First, newLast), minRange);
            OnPropertyChanged("Range");

            if (IsIntervalKept)
            {
                this.sliceCount = Math.Max(ZStackCalculations.GetSliceCount(this.range, this.Interval), minSliceCount);
                OnPropertyChanged("SliceCount");
                OnPropertyChanged("Information");
            }
            else
            {
                Setup.Interval = Math.Max(ZStackCalculations.GetInterval(this.range, this.sliceCount, minSliceCount), this.MinInterval);
            }

            // When first and last meet, First is pushed by 0.01 through its setter. It goes down
            // if the old last was at or below first, and up otherwise.
            if (Math.Abs(this.First - newLast) < 0.001)
            {
                this.sliceCount = minSliceCount;
                OnPropertyChanged("SliceCount");
                OnPropertyChanged("Information");

                Setup.Interval = minRange;

                this.range = minRange;
                OnPropertyChanged("Range");

                if (oldLast <= this.First)
                {
                    this.First -= minRange;
                }
                else
                {
                    this.First += minRange;
                }

                this.center = ZStackCalculations.GetCenter(this.First, newLast);
                OnPropertyChanged("Center");
            }
        }

        /// <summary>
        /// Sets the other values from range.
        /// </summary>
        /// <param name="newRange">The new range.</param>
        private void SetOthersFromRange(double newRange)
        {
            if (this.Setup == null)
            {
                return;
            }

            // First and last are first moved symmetrically around the unchanged center. After
            // that, either the slice count or the interval follows from the new range.
            SetFirstLastFromCenterRange();

            if (IsIntervalKept)
            {
                this.sliceCount = Math.Max(ZStackCalculations.GetSliceCount(newRange, this.Interval), minSliceCount);
                OnPropertyChanged("SliceCount");
                OnPropertyChanged("Information");
            }
            else
            {
                Setup.Interval = Math.Max(ZStackCalculations.GetInterval(newRange, this.sliceCount, minSliceCount), this.MinInterval);
            }
        }

        /// <summary>
        /// Sets the other values from center.
        /// </summary>
        private void SetOthersFromCenter()
        {
            if (this.Setup == null)
            {
                return;
            }

            // With range unchanged, a new center only shifts first and last; slice count and
            // interval stay as they are.
            SetFirstLastFromCenterRange();
        }

        /// <summary>
        /// Sets the other values from slice count.
        /// </summary>
        /// <param name="newSliceCount">The new slice count.</param>
        private void SetOthersFromSliceCount(int newSliceCount)
        {
            if (this.Setup == null)
            {
                return;
            }

            // With a kept interval, the range follows from the count and the stack grows or
            // shrinks around its center. Otherwise, the interval is recomputed and first and last
            // stay where they are.
            if (IsIntervalKept)
            {
                this.range = Math.Max(ZStackCalculations.GetRangeFromSliceCount(newSliceCount, this.Interval), minRange);
                OnPropertyChanged("Range");
                SetFirstLastFromCenterRange();
            }
            else
            {
                Setup.Interval = Math.Max(ZStackCalculations.GetInterval(this.range, newSliceCount, minSliceCount), this.MinInterval);
            }
        }

        /// <summary>
        /// Sets the other values from interval.
        /// </summary>
        /// <param name="newInterval">The new interval.</param>
        private void SetOthersFromInterval(double newInterval)
        {
            if (this.Setup == null)
            {
                return;
            }

            // With a kept interval, the count follows from the range; otherwise the range follows
            // from the count. In both cases first and last are then re-placed around the center.
            if (IsIntervalKept)
            {
                this.sliceCount = Math.Max(ZStackCalculations.GetSliceCount(this.range, newInterval), minSliceCount);
                OnPropertyChanged("SliceCount");
                OnPropertyChanged("Information");
            }
            else
            {
                this.range = Math.Max(ZStackCalculations.GetRangeFromSliceCount(this.sliceCount, newInterval), minRange);
                OnPropertyChanged("Range");
            }

            SetFirstLastFromCenterRange();
        }

        /// <summary>
        /// Sets the first and last values from the center and range.
        /// </summary>
        private void SetFirstLastFromCenterRange()
        {
            if (this.Setup == null)
            {
                return;
            }

            double newLast;
            double newRange;

            // First and last are written to the setup directly, bypassing their setters so that no
            // SetOthersFrom method runs again. The orientation is preserved: with center 10 and
            // range 3, a rising stack gets first 8.5 and last 11.5, and a falling one gets last
            // 8.5 and first 11.5.
            if (First <= Last)
            {
                this.Setup.First = Math.Round(this.Center - this.Range / 2, 2);
                newLast = Math.Round(this.Center + this.Range / 2, 2);
                newRange = ZStackCalculations.GetRange(First, newLast);
                // If rounding to two decimals leaves the span more than 0.001 away from Range, the
                // far end is adjusted by that difference before it is stored.
                if (Math.Abs(newRange - Range) > 0.001)
                {
                    newLast = Math.Round(newLast - Math.Sign(newLast) * (newRange - Range), 2);
                }

                this.Setup.Last = newLast;
            }
            else
            {
                this.Setup.Last = Math.Round(this.Center - this.Range / 2, 2);
                double newFirst = Math.Round(this.Center + this.Range / 2, 2);
                newRange = ZStackCalculations.GetRange(newFirst, Last);
                if (Math.Abs(newRange - Range) > 0.001)
                {
                    newFirst = Math.Round(newFirst - Math.Sign(newFirst) * (newRange - Range), 2);
                }

                this.Setup.First = newFirst;
            }
        }

        /// <summary>
        /// Checks to show calibration warning.
        /// </summary>
        private void CheckToShowCalibrationWarning()
        {
            // Check to show calibration warning.
            if (!isCalibrationWarningShown && this.HardwareExperiment != null)
            {
                // This must not be done in SlideScan.
                if (!(ApplicationTypeManager.Instance.EnabledApplication is SlideScanApplication))
                {
                    // The warning also needs an initialized owner. Until one exists, each trigger
                    // returns without setting the flag.
                    TransactedExperimentViewModel viewModel = this.OwnerViewModel as TransactedExperimentViewModel;
                    if (viewModel != null && viewModel.IsInitialized)
                    {
                        bool setupIsActivated = this.IsActivated;

                        // for tiles, segments we would like to show the message if at least this dimension contains an activated ZStack.
                        if (!setupIsActivated && this.HardwareExperiment.IsSegmented)
                        {
                            foreach (ExperimentBlockBase block in this.HardwareExperiment.ExperimentBlocks)
                            {
                                AcquisitionBlock acquisitionBlock = block as AcquisitionBlock;
                                if (acquisitionBlock != null)
                                {
                                    ZStackSetup zstackSetup = acquisitionBlock.GetDimensionSetup(typeof(ZStackSetup)) as ZStackSetup;
                                    if (zstackSetup != null && zstackSetup.IsActivated)
                                    {
                                        // The scan stops at the first acquisition block whose
                                        // z-stack setup is activated.
                                        setupIsActivated = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (setupIsActivated)
                        {
                            LocalEventLog.Instance.Add(new UserInformation(
                                UserInformationType.Warning,
                                Localizer.Instance.GetStringFormat("ZStackViewModel_EnsureCalibrationWarningTitle", "Ensure Focus Calibration"),
                                Localizer.Instance.GetStringFormat("ZStackViewModel_EnsureCalibrationWarningMessage", "Please ensure that the focus is calibrated before you set up or execute a Z-Stack experiment. Otherwise, your system might be damaged.")));
                            // The flag is set only after the warning was actually logged, so later
                            // triggers can still show it if no z-stack was active before.
                            isCalibrationWarningShown = true;
                        }
                    }
                }
            }
        }
        #endregion Local Methods (Private)
    }
}
