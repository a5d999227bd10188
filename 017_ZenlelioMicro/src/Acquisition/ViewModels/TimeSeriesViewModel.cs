/*
 * Binds the time-lapse settings of the currently selected experiment block to the UI and keeps
 * derived values in step with that setup, such as the cycle count, the estimated run time and the
 * measured minimum interval. The bound Setup and currentlyActiveBlockId are the shared state.
 * Setup property changes flow through Setup_PropertyChanged into SetTimeString and
 * SetTimePointCount, while block changes rebind Setup and re-key the per-block dictionaries. A
 * speed measurement runs as MeasureSpeed, then repeated CollectElapsedIntervals calls, then
 * CalculateMinimumInterval, which averages the samples, stores a result per block and may adopt it
 * as the interval. During a run, ExecuteSwitch turns each switch action into a service request,
 * and StartTimelineEditor opens a modal editor that can show regions of interest on a freshly
 * snapped image.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Threading;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.MtbRt;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Windows;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
	/// Provides a view model for the <see cref="TimeSeriesSetup"/>.
	/// </summary>
	public class TimeSeriesViewModel : SetupViewModelBase
	{
       #region Fields

        /// <summary>
        /// Static, so these localized texts are looked up once, when the type is first used, and
        /// are shared by every instance.
        /// </summary>
        private static string durationToolTipText = Localizer.Instance.GetGroupedString("TimeSeriesControl", "MinDurationText", "Minimum Duration of Experiment: ");
        private static string maximumAcquisitionRateText = Localizer.Instance.GetGroupedString("TimeSeriesControl", "AcquisitionRateWarning", "NA (Please measure speed)");
        private static string informationCycle = Localizer.Instance.GetGroupedString("TimeSeriesControl", "InformationCycle", " Cycle");
        private static string informationCycles = Localizer.Instance.GetGroupedString("TimeSeriesControl", "InformationCycles", " Cycles");
        private static string notAvailable = Localizer.Instance.GetGroupedString("TimeSeriesControl", "NotAvailable", "NA");
        private static string unknown = Localizer.Instance.GetGroupedString("TimeSeriesControl", "Unknown", "Unknown");
        private static string unitDays = Localizer.Instance.GetGroupedString("TimeSeriesControl", "UnitDays", "days");
        private static string unitHours = Localizer.Instance.GetGroupedString("TimeSeriesControl", "UnitHours", "h");
        private static string unitMinutes = Localizer.Instance.GetGroupedString("TimeSeriesControl", "UnitMinutes", "min");
        private static string unitSeconds = Localizer.Instance.GetGroupedString("TimeSeriesControl", "UnitSeconds", "s");
        private static string unitMilliseconds = Localizer.Instance.GetGroupedString("TimeSeriesControl", "UnitMilliseconds", "ms");
        private static string cyclesPerSecond = Localizer.Instance.GetGroupedString("TimeSeriesControl", "CyclesPerSecond", " cycles per second");
        private static string cyclesPerMinute = Localizer.Instance.GetGroupedString("TimeSeriesControl", "CyclesPerMinute", " cycles per minute");
        private static string cyclesPerHour = Localizer.Instance.GetGroupedString("TimeSeriesControl", "CyclesPerHour", " cycles per hour");
        private static string cyclesPerDay = Localizer.Instance.GetGroupedString("TimeSeriesControl", "CyclesPerDay", " cycles per day");
        private static string maxBurstCycles = Localizer.Instance.GetGroupedString("TimeSeriesControl", "MaxBurstModeCycles", "Max Burst Mode");
        private static string timelineEditorWindowTitleNoROI = Localizer.Instance.GetGroupedString("TimelineEditorWindow", "NoROIDefinition", "Without ROI Definition");

        /// <summary>
        /// Shared by all instances. Each constructor replaces it with a new card and subscribes to
        /// that card, so the static properties below always read the card created most recently.
        /// </summary>
        private static IOCard ioCard;

	    /// <summary>
	    /// Built lazily by the static properties below and then shared by every instance for the
	    /// rest of the process.
	    /// </summary>
	    private static MetadataListItemCollection timeUnits;
	    private static MetadataListItemCollection timeUnitsExtended;
	    private static MetadataListItemCollection timelineEditorTimeUnits;

	    /// <summary>
	    /// Text produced by SetTimeString: a duration, a cycle estimate or a fallback.
	    /// DurationText, DurationToolTip and Information all read it.
	    /// </summary>
	    private string timeString;
		private string elapsedTimeText;
        private bool isIntervalValidated;
	    /// <summary>
	    /// Id of the block whose setup is bound. It keys validationResults, timePointCounts and
	    /// intervalBuffers, so each block keeps its own measurement, count and saved interval; a
	    /// stale id reads or writes another block's entries.
	    /// </summary>
	    private int currentlyActiveBlockId;
	    /// <summary>
	    /// Created on the first StartElapsedTimer call and reused afterwards; its tick rebuilds
	    /// elapsedTimeText from startTime.
	    /// </summary>
	    private DispatcherTimer elapsedTimer;
	    private DateTime startTime;
	    /// <summary>
	    /// Set by StopMeasureSpeed and cleared only on the early-exit path of
	    /// CalculateMinimumInterval. While it is set, a run that produced one sample or none is
	    /// treated as cancelled instead of being averaged.
	    /// </summary>
	    private bool isStopMeasureCalled;
	    /// <summary>
	    /// Elapsed time and time point of the previous accepted sample. CollectElapsedIntervals
	    /// measures each new sample against them, and CalculateMinimumInterval resets both to zero
	    /// for the next run.
	    /// </summary>
	    private double lastElapsedTimeInMS;
	    private int lastTimePoint;
	    /// <summary>
	    /// One per-time-point duration in ms for each accepted sample. MeasureSpeed creates and
	    /// clears it, and CalculateMinimumInterval averages it and then clears it.
	    /// </summary>
	    private Collection<double> elapsedIntervals;
	    private ObservableCollection<string> compareString;
	    private ObservableCollection<string> temperatureSensors;
        private ImageDocument rOIDefinitionImageDocument;

	    /// <summary>
	    /// Measured minimum interval per block: First is the value and Second is the unit it was
	    /// scaled into, so the two must always be read together.
	    /// </summary>
	    private Dictionary<int, Pair<double, TimeUnit>> validationResults = new Dictionary<int, Pair<double, TimeUnit>>();
	    /// <summary>
	    /// Cycle count per block, written by SetTimePointCount from GetTimePointCount.
	    /// </summary>
	    private Dictionary<int, int> timePointCounts = new Dictionary<int, int>();
        /// <summary>
        /// Interval saved per block while fast-as-possible forces the minimum interval, so that
        /// SetMinimumInterval can put it back when the mode is turned off.
        /// </summary>
        private Dictionary<int, double> intervalBuffers = new Dictionary<int, double>();
        /// <summary>
        /// Starts as the prompt to measure speed; SetMaximumAcquisitionRate replaces it with a rate
        /// once a validation result exists.
        /// </summary>
        private string maximumAcquisitionRate = maximumAcquisitionRateText;
        private TimelineEditorWindow timelineEditorWindow;
        /// <summary>
        /// View level the timeline editor had when it last closed, applied again on the next open;
        /// milliseconds until the editor has been used once.
        /// </summary>
        private TimeUnitExtended TimeLineEditorViewLevelBackup = TimeUnitExtended.ms;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="TimeSeriesViewModel"/> class with the specified owner view model.
		/// </summary>
		/// <param name="owner">
		/// The <see cref="TransactedExperimentViewModel"/> that owns the view model.
		/// </param>
		public TimeSeriesViewModel(TransactedExperimentViewModel owner)
		{
		    this.OwnerViewModel = owner;
            
            // These singletons hold references to this instance through the handlers for as long
            // as they live, so license and option changes keep reaching it.
            ZENLicensor.Instance.PropertyChanged += Licensor_PropertyChanged;
			Options.Instance.PropertyChanged += Options_PropertyChanged;

            // Replaces the shared static card, so every instance's AllDigitalIns, AllDigitalOuts
            // and trigger switches use this newest card.
            ioCard = new IOCard();
            ioCard.ConfigurationChanged += IOCard_ConfigurationChanged;
            ioCard.ConnectComplete();

            // The two comparison operators offered to the view.
            compareString = new ObservableCollection<string>();
		    compareString.Add("<");
            compareString.Add(">");

            // Fixed list of sensor names offered to the view; it is not read from hardware.
            temperatureSensors = new ObservableCollection<string>();
		    temperatureSensors.Add("AirHeater");
            temperatureSensors.Add("Channel1");
            temperatureSensors.Add("Channel2");
            temperatureSensors.Add("Channel3");
            temperatureSensors.Add("Channel4");
		}

		#endregion Public Constructor

		#region Public Properties
	    

	    /// <summary>
	    /// Built on first access and then shared; these are the units an interval may use, so
	    /// Cycles is absent here.
	    /// </summary>
	    public static MetadataListItemCollection TimeUnits
	    {
	        get
	        {
	            if (timeUnits == null)
	            {
	                timeUnits = new MetadataListItemCollection();
	                timeUnits.Add(new MetadataListItem(TimeUnit.ms, "ms", "TimeSeriesControl_UnitMilliseconds"));
	                timeUnits.Add(new MetadataListItem(TimeUnit.s, "s", "TimeSeriesControl_UnitSeconds"));
	                timeUnits.Add(new MetadataListItem(TimeUnit.min, "min", "TimeSeriesControl_UnitMinutes"));
	                timeUnits.Add(new MetadataListItem(TimeUnit.h, "h", "TimeSeriesControl_UnitHours"));
	                timeUnits.Add(new MetadataListItem(TimeUnit.days, "days", "TimeSeriesControl_UnitDays"));
	            }

	            return timeUnits;
	        }
	    }

	    /// <summary>
	    /// Same units plus Cycles, which only a duration can use, because a duration may be given
	    /// as a number of acquisitions.
	    /// </summary>
	    public static MetadataListItemCollection TimeUnitsExtended
	    {
	        get
	        {
	            if (timeUnitsExtended == null)
	            {
	                timeUnitsExtended = new MetadataListItemCollection();
	                timeUnitsExtended.Add(new MetadataListItem(TimeUnitExtended.ms, "ms", "TimeSeriesControl_UnitMilliseconds"));
	                timeUnitsExtended.Add(new MetadataListItem(TimeUnitExtended.s, "s", "TimeSeriesControl_UnitSeconds"));
	                timeUnitsExtended.Add(new MetadataListItem(TimeUnitExtended.min, "min", "TimeSeriesControl_UnitMinutes"));
	                timeUnitsExtended.Add(new MetadataListItem(TimeUnitExtended.h, "h", "TimeSeriesControl_UnitHours"));
	                timeUnitsExtended.Add(new MetadataListItem(TimeUnitExtended.days, "days", "TimeSeriesControl_UnitDays"));
	                timeUnitsExtended.Add(new MetadataListItem(TimeUnitExtended.Cycles, "Cycles", "TimeSeriesControl_UnitCycles"));
	            }

	            return timeUnitsExtended;
	        }
	    }

        /// <summary>
        /// Same units and order as TimeUnitsExtended, but with the timeline editor's resource keys.
        /// </summary>
        public static MetadataListItemCollection TimelineEditorTimeUnits
	    {
	        get {
	            if (timelineEditorTimeUnits == null) {
	                timelineEditorTimeUnits = new MetadataListItemCollection();
	                timelineEditorTimeUnits.Add(new MetadataListItem(TimeUnitExtended.ms, "ms", "TimelineEditorWindow_UnitMilliseconds"));
	                timelineEditorTimeUnits.Add(new MetadataListItem(TimeUnitExtended.s, "s", "TimelineEditorWindow_UnitSeconds"));
	                timelineEditorTimeUnits.Add(new MetadataListItem(TimeUnitExtended.min, "min", "TimelineEditorWindow_UnitMinutes"));
	                timelineEditorTimeUnits.Add(new MetadataListItem(TimeUnitExtended.h, "h", "TimelineEditorWindow_UnitHours"));
	                timelineEditorTimeUnits.Add(new MetadataListItem(TimeUnitExtended.days, "days", "TimelineEditorWindow_UnitDays"));
	                timelineEditorTimeUnits.Add(new MetadataListItem(TimeUnitExtended.Cycles, "Cycles", "TimelineEditorWindow_UnitCycles"));
	            }

	            return timelineEditorTimeUnits;
	        }
	    }

	    public static ObservableCollection<string> AllDigitalIns
        {
            get
            {
                // Reads the labels of the card created most recently, which
                // IOCard_ConfigurationChanged announces again when the configuration changes.
                return new ObservableCollection<string>(ioCard.Configuration.DigitalInLabels);
            }
        }

        public static ObservableCollection<string> AllDigitalOuts
        {
            get
            {
                return new ObservableCollection<string>(ioCard.Configuration.DigitalOutLabels);
            }
        }

        public static bool IsIOCardAvailable
        {
			get
			{
				// True only when a card exists and reports itself alive; the trigger branch of
				// ExecuteSwitch checks IsAlive the same way before sending.
				if (ioCard != null && ioCard.IsAlive)
				{
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Gets or sets the associated <see cref="TimeSeriesSetup"/>.
		/// </summary>
		public new TimeSeriesSetup Setup
		{
			get
			{
				// Narrows the base setup to TimeSeriesSetup; rebinding happens in
				// OnHardwareExperimentChanged and HardwareExperiment_PropertyChanged.
				return (TimeSeriesSetup)base.Setup;
			}
			set
			{
				base.Setup = value;
			}
		}

		/// <summary>
		/// Gets a value indicating if the time lapse dimension is available, i.e. when the ZENLicensor feature token is enabled.
		/// </summary>
		/// <value>
		/// True when the time lapse dimension is available, false otherwise.
		/// </value>
		public override bool IsLicenseAvailable
		{
			get
			{
				return ZENLicensor.Instance.IsEnabledTimeLapse;
			}
		}

		/// <summary>
		/// Gets a value indicating the information about the current state of <see cref="TimeSeriesSetup"/> that is depicted as an expander title.
		/// </summary>
		/// <value>
		/// The information about the current <see cref="TimeSeriesSetup"/> state as a <see cref="String"/>.
		/// </value>
		public override string Information
		{
			get
			{
				// Burst mode running as long as possible has no fixed end, so a fixed label is
				// shown. Open-ended runs show timeString; otherwise the count is shown, e.g. 1
				// gives "1 Cycle" and 24 gives "24 Cycles".
				if (IsBurstMode && IsLongAsPossible)
				{
					return maxBurstCycles;
				}
				if (TimePointCount == int.MaxValue || IsLongAsPossible)
				{
					return timeString;
				}
				else
				{
				    return PropertyConverter.GetInvariantStringFromInt32(TimePointCount) + (TimePointCount == 1 ? informationCycle : informationCycles);
				}
			}
		}

		public string DurationToolTip
		{
			get
			{
				// Prefix text plus the same timeString that DurationText shows.
				return durationToolTipText + timeString;
			}
		}

		public string DurationText
		{
			get
			{
				return timeString;
			}
		}

		public string ValidationResultText
		{
			get
			{
                // Shows the active block's measurement only while a result exists for that block
                // and the validated flag is set, so InvalidateMeasurement hides it without
                // deleting the stored value.
                if (this.isIntervalValidated && this.validationResults.ContainsKey(this.currentlyActiveBlockId))
                {
                    return GetNiceTimeString(GetTimeSpanFromStandardTimeUnit(this.validationResults[this.currentlyActiveBlockId].First, this.validationResults[this.currentlyActiveBlockId].Second), true);
                }
                return notAvailable;
			}
		}

        public string MaximumAcquisitionRate
        {
            get
            {
                // Cached text, rebuilt only by SetMaximumAcquisitionRate.
                return this.maximumAcquisitionRate;
            }
        }

		/// <summary>
		/// Gets a <see cref="String"/> containing the elapsed <see cref="TimeSpan"/> as hh:mm:ss.
		/// </summary>
		public string ElapsedTimeText
		{
			get
			{
				return this.elapsedTimeText;
			}
		}

		public bool IsInteractive
		{
			get
			{
				return this.Setup.IsInteractive;
			}
			set
			{
				this.Setup.IsInteractive = value;
			}
		}

		public double Duration
		{
			get
			{
				return this.Setup.Duration;
			}
			set
			{
				this.Setup.Duration = value;
			}
		}

		public double MinDuration
		{
			get
			{
				// A cycle count cannot go below one acquisition, so the setup's time-based minimum
				// does not apply in this unit.
				if (this.DurationUnit == TimeUnitExtended.Cycles)
				{
					return 1;
				}
				return this.Setup.MinDuration;
			}
		}

		public double MaxDuration
		{
			get
			{
				return this.Setup.MaxDuration;
			}
		}

		public double DurationSmallChange
		{
			get
			{
				// This getter also rounds Duration as a side effect: to a whole number, at least
				// 1, for Cycles (0.4 becomes 1), or otherwise to one decimal (7.46 becomes 7.5).
				// That keeps the value on the step grid the returned step size implies.
				if (this.DurationUnit == TimeUnitExtended.Cycles)
				{
					try
					{
						// The rounding write is bracketed by the Deactivate and Activate pair, and
						// finally makes sure the reactivation runs even if the setter throws.
						this.DeactivateExperimentModification("TimeSeriesViewModel.DurationSmallChange");

						this.Duration = Math.Max(1.0, Math.Round(this.Duration, MidpointRounding.AwayFromZero));
					}
					finally
					{
						this.ActivateExperimentModification("TimeSeriesViewModel.DurationSmallChange");
					}

					return 1;
				}
				try
				{
					this.DeactivateExperimentModification("TimeSeriesViewModel.DurationSmallChange");

					this.Duration = Math.Round(this.Duration, 1, MidpointRounding.AwayFromZero);
				}
				finally
				{
					this.ActivateExperimentModification("TimeSeriesViewModel.DurationSmallChange");
				}

				return 0.1;
			}
		}

		public double DurationRelative
		{
			get
			{
				// A base-2 logarithmic scale for a slider: a duration of 8 maps to 3, and setting
				// 3 writes back 8, so each slider step doubles or halves the value.
				return Math.Log(this.Duration, 2.0f);
			}
			set
			{
				this.Duration = Math.Pow(2.0f, value);
			}
		}

		public double MinDurationRelative
		{
			get
			{
				// Math.Log gives negative infinity for 0 and NaN for negative values, so 0 is
				// returned instead of an unusable slider bound.
				if (this.MinDuration > 0)
				{
					return Math.Log(this.MinDuration, 2.0f);
				}
				return 0;
			}
		}

		public double MaxDurationRelative
		{
			get
			{
				if (this.MaxDuration > 0)
				{
					return Math.Log(this.MaxDuration, 2.0f);
				}
				return 0;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating if the maximal number of time points is used.
		/// </summary>
		/// <value>
		/// True when the maximal number of time points is used, false otherwise.
		/// </value>
		public bool IsLongAsPossible
		{
			get
			{
				return this.Setup.IsLongAsPossible;
			}
			set
			{
				this.Setup.IsLongAsPossible = value;
			}
		}

		public double Interval
		{
			get
			{
				return this.Setup.Interval;
			}
			set
			{
				this.Setup.Interval = value;
			}
		}

		public double MinInterval
		{
			get
			{
				// Setup.MinInterval is kept in seconds and converted into the unit currently
				// chosen for Interval. For example, 0.125 s reads as 125 when the unit is
				// milliseconds and as about 0.0021 when it is minutes. An unknown unit gives 0.
				if (this.IntervalUnit == TimeUnit.ms)
				{
					return TimeSpan.FromSeconds(Setup.MinInterval).TotalMilliseconds;
				}
				else if (this.IntervalUnit == TimeUnit.s)
				{
					return TimeSpan.FromSeconds(Setup.MinInterval).TotalSeconds;
				}
				else if (this.IntervalUnit == TimeUnit.min)
				{
                    return TimeSpan.FromSeconds(Setup.MinInterval).TotalMinutes;
				}
				else if (this.IntervalUnit == TimeUnit.h)
				{
                    return TimeSpan.FromSeconds(Setup.MinInterval).TotalHours;
				}
				else if (this.IntervalUnit == TimeUnit.days)
				{
					return TimeSpan.FromSeconds(Setup.MinInterval).TotalDays;
				}
				return 0;
			}
			set
			{
                // Writes the raw value, which the getter reads back as seconds;
                // CalculateMinimumInterval passes seconds and InvalidateMeasurement passes 0.
                Setup.MinInterval = value;
			}
		}

		public double MaxInterval
		{
			get
			{
                return Setup.MaxInterval;
			}
		}

		public double IntervalSmallChange
		{
			get
			{
				try
				{
					// Same side effect as DurationSmallChange: Interval is snapped to one decimal
					// inside the Deactivate and Activate bracket before the 0.1 step is returned.
					this.DeactivateExperimentModification("TimeSeriesViewModel.IntervalSmallChange");

					this.Interval = Math.Round(this.Interval, 1, MidpointRounding.AwayFromZero);
				}
				finally
				{
					this.ActivateExperimentModification("TimeSeriesViewModel.IntervalSmallChange");
				}

				return 0.1;
			}
		}

		public double IntervalRelative
		{
			get
			{
				// Same logarithmic slider mapping as DurationRelative, but with a guard, because
				// an interval of 0 is normal in fast-as-possible mode.
				if (this.Interval > 0)
				{
					return Math.Log(this.Interval, 2.0f);
				}
				return 0;
			}
			set
			{
				this.Interval = Math.Pow(2.0f, value);
			}
		}

		public double MinIntervalRelative
		{
			get
			{
				if (this.MinInterval > 0)
				{
					return Math.Log(this.MinInterval, 2.0f);
				}
				return 0;
			}
		}

		public double MaxIntervalRelative
		{
			get
			{
				if (this.MaxInterval > 0)
				{
					return Math.Log(this.MaxInterval, 2.0f);
				}
				return 0;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the time series runs as fast as possible.
		/// </summary>
		/// <value>
		/// True when the time series runs as fast as possible, false otherwise.
		/// </value>
		public bool IsFastAsPossible
		{
			get
			{
				return this.Setup.IsFastAsPossible;
			}
			set
			{
				// IsBurstMode depends on this flag, so its bindings must be refreshed as well.
				this.Setup.IsFastAsPossible = value;
				this.OnPropertyChanged("IsBurstMode");
			}
		}

		public bool IsBurstMode
		{
			get
			{
				// Burst mode counts only together with fast-as-possible, so a burst flag left on
				// in the setup reads as false once fast mode is off.
				return this.Setup.IsFastAsPossible && this.Setup.IsBurstMode;
			}
			set
			{
				// Ignored unless fast-as-possible is on. Turning burst on forces the duration unit
				// to Cycles, because a burst is measured in acquisitions.
				if (this.IsFastAsPossible)
				{
					this.Setup.IsBurstMode = value;
					if (value)
					{
						this.DurationUnit = TimeUnitExtended.Cycles;
					}
					this.OnPropertyChanged("Information");
				}
			}
		}

        public bool IsIntervalValidated
        {
			get
			{
				return this.isIntervalValidated;
			}
		}

		public int TimePointCount
		{
			get
			{
                // Before SetTimePointCount has run for the active block, a single time point is
                // reported.
                if (this.timePointCounts.ContainsKey(this.currentlyActiveBlockId))
                {
                    return this.timePointCounts[this.currentlyActiveBlockId];
                }
                return 1;
			}
		}

        /// <summary>
        /// Returns the live dictionary for all blocks, not a copy.
        /// </summary>
        public Dictionary<int, int> TimePointCounts
        {
            get
            {
                return timePointCounts;
            }
        }

		public TimeUnit IntervalUnit
		{
			get
			{
				return this.Setup.IntervalUnit;
			}
			set
			{
				this.Setup.IntervalUnit = value;
			}
		}

		public TimeUnitExtended DurationUnit
		{
			get
			{
				return this.Setup.DurationUnit;
			}
			set
			{
				this.Setup.DurationUnit = value;
			}
		}

		public string BeforeHardwareSettingName
		{
			get
			{
				return this.Setup.BeforeHardwareSettingName;
			}
			set
			{
				this.Setup.BeforeHardwareSettingName = value;
			}
		}

		public string AfterHardwareSettingName
		{
			get
			{
				return this.Setup.AfterHardwareSettingName;
			}
			set
			{
				this.Setup.AfterHardwareSettingName = value;
			}
		}

		/// <summary>
		/// Gets a list of available <see cref="TimeSeriesMode"/>.
		/// </summary>
		/// <value>
		/// The list of available start <see cref="TimeSeriesMode"/>.
		/// </value>
		public ReadOnlyObservableCollection<TimeSeriesMode> StartModes
		{
			get
			{
				return this.Setup.StartModes;
			}
		}

		/// <summary>
		/// Gets or sets the current start <see cref="TimeSeriesMode"/>.
		/// </summary>
		/// <value>
		/// The current start <see cref="TimeSeriesMode"/>.
		/// </value>
		public TimeSeriesMode StartMode
		{
			get
			{
				return this.Setup.StartMode;
			}
			set
			{
				this.Setup.StartMode = value;
			}
		}

		/// <summary>
		/// Gets a list of available <see cref="TimeSeriesMode"/> values.
		/// </summary>
		/// <value>
		/// The list of available stop <see cref="TimeSeriesMode"/> values.
		/// </value>
		public ReadOnlyObservableCollection<TimeSeriesMode> StopModes
		{
			get
			{
				return this.Setup.StopModes;
			}
		}

		/// <summary>
		/// Gets or sets the current stop <see cref="TimeSeriesMode"/>.
		/// </summary>
		/// <value>
		/// The current stop <see cref="TimeSeriesMode"/>.
		/// </value>
		public TimeSeriesMode StopMode
		{
			get
			{
				return this.Setup.StopMode;
			}
			set
			{
				this.Setup.StopMode = value;
			}
		}

		/// <summary>
		/// Gets a list of available <see cref="TimeSeriesMode"/> values.
		/// </summary>
		/// <value>
		/// The list of available pausebegin <see cref="TimeSeriesMode"/> values.
		/// </value>
		public ReadOnlyObservableCollection<TimeSeriesMode> PauseBeginModes
		{
			get
			{
				return this.Setup.PauseBeginModes;
			}
		}

		/// <summary>
		/// Gets or sets the current pausebegin <see cref="TimeSeriesMode"/>.
		/// </summary>
		/// <value>
		/// The current pausebegin <see cref="TimeSeriesMode"/>.
		/// </value>
		public TimeSeriesMode PauseBeginMode
		{
			get
			{
				return this.Setup.PauseBeginMode;
			}
			set
			{
				this.Setup.PauseBeginMode = value;
			}
		}

		/// <summary>
		/// Gets a list of available <see cref="TimeSeriesMode"/> values.
		/// </summary>
		/// <value>
		/// The list of available pauseend <see cref="TimeSeriesMode"/> values.
		/// </value>
		public ReadOnlyObservableCollection<TimeSeriesMode> PauseEndModes
		{
			get
			{
				return this.Setup.PauseEndModes;
			}
		}

		/// <summary>
		/// Gets or sets the current pauseend <see cref="TimeSeriesMode"/>.
		/// </summary>
		/// <value>
		/// The current pauseend <see cref="TimeSeriesMode"/>.
		/// </value>
		public TimeSeriesMode PauseEndMode
		{
			get
			{
				return this.Setup.PauseEndMode;
			}
			set
			{
				this.Setup.PauseEndMode = value;
			}
		}

		/// <summary>
		/// Gets a <see cref="TimeSeriesSwitchCollection"/> with <see cref="TimeSeriesSwitch"/> objects at specified Time points.
		/// The <see cref="TimeSeriesSwitch"/> objects are executed in the time series after experiment switch.
		/// </summary>
		/// <value>
		/// The collection of <see cref="TimeSeriesSwitch"/> used in the time series.
		/// </value>
		public TimeSeriesSwitchCollection Switches
		{
			get
			{
				return this.Setup.Switches;
			}
		}

		/// <summary>
		/// Gets the TimeSeriesPhaseTrack from setup.
		/// </summary>
		/// <value>
		/// The <see cref="TimeSeriesPhaseTrack"/>s of the <see cref="TimeSeriesSetup"/>.
		/// </value>
		public BindableObjectCollection<TimeSeriesPhaseTrack> PhaseTracks
		{
			get
			{
				return this.Setup.PhaseTracks;
			}
		}

        public bool IsFirstExperimentBlock
        {
            get
            {
                // True when no acquisition block comes before the current block; delay blocks do
                // not count.
                return IfFirstExperimentBlock();
            }
        }

        public bool IsLastExperimentBlock
        {
            get
            {
                // True when no acquisition block follows the current block; delay blocks do not
                // count.
                return IfLastExperimentBlock();
            }
        }

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Measures the calculation speed.
		/// </summary>
		public void MeasureSpeed()
		{
			// Clears old samples so that CalculateMinimumInterval averages only this run, then
			// asks the owner to start the validation run. Nothing starts when the owner is not a
			// TransactedExperimentViewModel.
			if (this.elapsedIntervals == null)
			{
				this.elapsedIntervals = new Collection<double>();
			}
			this.elapsedIntervals.Clear();

			TransactedExperimentViewModel transactedExperimentViewModel = this.OwnerViewModel as TransactedExperimentViewModel;
			if (transactedExperimentViewModel != null)
			{
				transactedExperimentViewModel.StartTimeSeriesMinimumIntervalValidation();				
			}
		}

		/// <summary>
		/// Stops the measurement of the calculation speed.
		/// </summary>
		public void StopMeasureSpeed()
		{
			// Sets the flag before asking the owner to stop, so that a run ending with too few
			// samples is treated as cancelled.
			this.isStopMeasureCalled = true;
			TransactedExperimentViewModel transactedExperimentViewModel = this.OwnerViewModel as TransactedExperimentViewModel;
			if (transactedExperimentViewModel != null)
			{
				transactedExperimentViewModel.StopTimeSeriesMinimumIntervalValidation();				
			}
		}

		public void CollectElapsedIntervals(double elapsedTimeInMS, int timePointCurrent)
		{
			// Keeps only samples whose time point has advanced, so repeated or older time points
			// are dropped. The time since the last sample is spread over the skipped points: at
			// 1000 ms, time point 4, after 400 ms at time point 1, the stored value is 600 / 3 =
			// 200 ms.
			if (timePointCurrent > this.lastTimePoint)
			{
				this.elapsedIntervals.Add((elapsedTimeInMS - this.lastElapsedTimeInMS) / (timePointCurrent - this.lastTimePoint));
				this.lastElapsedTimeInMS = elapsedTimeInMS;
				this.lastTimePoint = timePointCurrent;
			}
		}

		/// <summary>
		/// Calculates the measured minimum intervall.
		/// </summary>
        public void CalculateMinimumInterval(AcquisitionBlock measuredAcquisitionBlock)
        {
			int firstMeasurementIndex = 1; // Discard first measurement value (too short).
            // Resets the reference point so that the next run's first sample is measured from
            // zero.
            this.lastElapsedTimeInMS = 0;
            this.lastTimePoint = 0;

            // No block, or a stopped run with at most the discarded first sample, clears the
            // validated state and the rate text and leaves the stored result unchanged. This is
            // also the only place where the stop flag is reset.
            if (measuredAcquisitionBlock == null || (this.isStopMeasureCalled && this.elapsedIntervals.Count <= firstMeasurementIndex))
            {
			    this.isIntervalValidated = false;
                this.OnPropertyChanged("IsIntervalValidated");
                this.OnPropertyChanged("ValidationResultText");
				this.SetMaximumAcquisitionRate();
				this.isStopMeasureCalled = false;
				this.elapsedIntervals.Clear();
                return;
            }
			double elapsedInterval = 0;
			// Sums every sample except the discarded first one.
			for (int i = firstMeasurementIndex; i <= elapsedIntervals.Count - 1; i++)
			{
				elapsedInterval = elapsedInterval + this.elapsedIntervals[i];
			}
            if (!this.validationResults.ContainsKey(this.currentlyActiveBlockId))
            {
                this.validationResults[this.currentlyActiveBlockId] = new Pair<double, TimeUnit>();
            }
            // Mean of the kept samples: samples 5, 120, 130 and 125 ms give (120 + 130 + 125) / 3
            // = 125 ms. With a single sample and no stop request this is 0 / 0, which is NaN and
            // is rejected below.
            double measuredMinimumInterval = elapsedInterval / (elapsedIntervals.Count - firstMeasurementIndex);
            TimeUnit measuredMinimumIntervalUnit = TimeUnit.ms;
			// The unit is chosen by thresholds so that the number stays readable. Up to 10000 ms
			// stays in ms; beyond that it becomes seconds, above 600 s minutes, above 120 min
			// hours and above 48 h days. For example, 900000 ms becomes 900 s and then 15 min.
			if (measuredMinimumInterval > 10000.0)
			{
                measuredMinimumIntervalUnit = TimeUnit.s;
				measuredMinimumInterval = measuredMinimumInterval / 1000.0;
			}

            if (measuredMinimumIntervalUnit == TimeUnit.s && measuredMinimumInterval > 600.0)
            {
                measuredMinimumIntervalUnit = TimeUnit.min;
                measuredMinimumInterval = measuredMinimumInterval / 60.0;
            }
            if (measuredMinimumIntervalUnit == TimeUnit.min && measuredMinimumInterval > 120)
            {
                measuredMinimumIntervalUnit = TimeUnit.h;
                measuredMinimumInterval = measuredMinimumInterval / 60.0;
            }

            if (measuredMinimumIntervalUnit == TimeUnit.h && measuredMinimumInterval > 48)
            {
                measuredMinimumIntervalUnit = TimeUnit.days;
                measuredMinimumInterval = measuredMinimumInterval / 24.0;
            }

			// In days, the value is capped at MaxInterval, so the stored result never exceeds the
			// largest interval the setup allows.
			if (measuredMinimumIntervalUnit == TimeUnit.days && measuredMinimumInterval > MaxInterval)
			{
                measuredMinimumInterval = MaxInterval;
			}
            
			this.validationResults[this.currentlyActiveBlockId].First = measuredMinimumInterval;
			this.validationResults[this.currentlyActiveBlockId].Second = measuredMinimumIntervalUnit;

			// A NaN or zero result leaves the validated flag as it was, so only a usable
			// measurement updates the rate text and the interval.
			if (!double.IsNaN(this.validationResults[this.currentlyActiveBlockId].First) &&
				!DoubleUtility.IsZero(this.validationResults[this.currentlyActiveBlockId].First))
			{
				this.isIntervalValidated = true;
                this.OnPropertyChanged("IsIntervalValidated");
                this.OnPropertyChanged("ValidationResultText");
				this.SetMaximumAcquisitionRate();

                // Both the measured and the current interval are compared as total seconds, so
                // their units do not matter.
                TimeSpan timeSpan = GetTimeSpanFromStandardTimeUnit(validationResults[currentlyActiveBlockId].First, validationResults[currentlyActiveBlockId].Second);
                double measuredMinimumIntervalinMS = timeSpan.TotalSeconds;
                double currentIntervalInMS = GetTimeSpanFromStandardTimeUnit(Interval, IntervalUnit).TotalSeconds;

                // The measurement is adopted when the chosen interval is shorter than what was
                // measured, or when fast-as-possible is on. The unit is written first, because the
                // IntervalUnit handler may raise Interval to MinInterval; writing Interval
                // afterwards leaves the measured value in place.
                if (measuredMinimumIntervalinMS >= currentIntervalInMS || IsFastAsPossible)
                {
                    this.IntervalUnit = this.validationResults[this.currentlyActiveBlockId].Second;
                    this.Interval = this.validationResults[this.currentlyActiveBlockId].First;
                }

                // Stored in seconds, which is the unit the MinInterval getter converts from.
                this.MinInterval = measuredMinimumIntervalinMS;
			}
			
			elapsedIntervals.Clear();
		}

        public void AddSwitch()
        {
            // The list stops growing at 30 switches; further requests are ignored without any
            // message.
            if (this.Switches.Count < 30)
            {
                this.Switches.Add(new TimeSeriesSwitch("Switch"));
            }
        }

    	public void StartTimelineEditor()
    	{
    	    // If no timeline editor window is registered, the method still validates the blocks
    	    // below but opens nothing.
    	    this.timelineEditorWindow = WindowManager.GetWindow("TimelineEditorWindow") as TimelineEditorWindow;
            int experimentBlockIndex = -1;
            // Checked before the window is touched: the check fails when there are no blocks or
            // when some block has a zero acquisition time.
            bool experimentBlocksValidation = ExperimentBlocksOK(ref experimentBlockIndex);

            if (!experimentBlocksValidation)
            {
                string caption = "Experiment Setting Error";
                string messageText;
                string logInfoText;

                // An index of -1 means there are no blocks at all, which is a different message
                // from a block without usable channels.
                if (experimentBlockIndex == -1)
                {
                    caption = Localizer.Instance.GetString("ExperimentValidationWarnings_ExperimentManagerValidationMessageTitle",
                        "No Experiment Block setting");
                    messageText = Localizer.Instance.GetString("ExperimentValidationWarnings_ExperimentManagerValidationMessageTitle",
                        "Please add experiment block.");
                    logInfoText = string.Empty;
                }
                else
                {
                    // The index is shown 1-based to the user, so block 0 appears as block 1.
                    int blockIndex = experimentBlockIndex + 1;
                    messageText = "Please check your settings. The following invalidities were found: ";
                    logInfoText = "No channels are defined or activated for experiment block " + blockIndex.ToString() + " !";
                }

                var message = new StringBuilder(messageText);
                message.AppendLine();
                message.AppendLine();
                message.Append(logInfoText);

                // The problem goes to the event log, and the editor is not opened.
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, caption, message.ToString()));
                return;
            }

            if (this.timelineEditorWindow != null)
            {
                // The window and its data object both get this view model, so the editor's
                // bindings and its own logic read the same setup.
                this.timelineEditorWindow.DataContext = this;

                //==> Consistency Check
                timelineEditorWindow.TimelineEditorData.TimeSeriesViewModel = this;
                timelineEditorWindow.SetNewPhase();

                //==> Automatic Physiology Analysis
                this.PhysiologyROISetup = new PhysiologyROISetup();
                // The ROI state is reset on every open so that ROIs from an earlier block do not
                // carry over. It is replaced below when the current block has its own ROI helper
                // setup.
                HasROI = false;

                if (this.HardwareExperiment != null && this.HardwareExperiment.CurrentExperimentBlock != null)
                {
                    // The active id is refreshed so that any per-block reads made while the editor
                    // is open hit the current block.
                    this.currentlyActiveBlockId = this.HardwareExperiment.CurrentExperimentBlock.BlockId;
                    var measuredAcquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                    if (measuredAcquisitionBlock != null)
                    {
                        this.PhysiologyROISetup = (PhysiologyROISetup)measuredAcquisitionBlock.GetHelperSetup(typeof(PhysiologyROISetup));
                        // An image is snapped only when ROIs are defined. The snap result arrives
                        // later through the owner's PropertyChanged, where the ROIs are drawn onto
                        // it.
                        if (this.PhysiologyROISetup.PhysiologyROILayer.Elements.Count != 0)
                        {
                            var transactedExperimentViewModel = this.OwnerViewModel as TransactedExperimentViewModel;
                            if (transactedExperimentViewModel != null)
                            {
                                transactedExperimentViewModel.TimelineEditorSnapping = true;
                                transactedExperimentViewModel.StartSnap();
                                HasROI = true;
                                transactedExperimentViewModel.PropertyChanged -= transactedExperimentViewModel_PropertyChanged;
                                transactedExperimentViewModel.PropertyChanged += transactedExperimentViewModel_PropertyChanged;
                                
                            }
                        }
                    }
                }

                // The window title tells the user when no ROI is defined.
                if (!HasROI)
                {
                    var string1 = timelineEditorWindow.Title;
                    string1 = string1 + "    " + timelineEditorWindowTitleNoROI;
                    timelineEditorWindow.Title = string1;
                }

                this.timelineEditorWindow.SetTimelineSeriesPhase();
                
                this.timelineEditorWindow.LoadTimeLines();
                this.timelineEditorWindow.SetTimeLineEditorViewLevelComboBox(TimeLineEditorViewLevelBackup);
                // ShowDialog blocks until the editor closes, so the view level read on the next
                // line is the one the user left it at.
                this.timelineEditorWindow.ShowDialog();
                TimeLineEditorViewLevelBackup = this.timelineEditorWindow.TimelineEditorData.TimeLineEditorViewLevel;
            }
    	}

        public double GetCycleTimeMS(AcquisitionBlock acquisitionBlock)
    	{
    	    double acquisitionTimeMS;
            
            // Summed exposure times of the block's activated channels, scaled by z slices and
            // tiles; see GetMinimumDimensionSnapDuration.
            acquisitionTimeMS = GetMinimumDimensionSnapDuration(acquisitionBlock);
		    return acquisitionTimeMS;
    	}
        
        public double GetCycleTimeMS()
    	{
    	    double acquisitionTimeMS = 0;
    	    // Only the first block is measured. With no blocks the result is 0.
    	    if (this.HardwareExperiment.ExperimentBlocks.Count > 0 && this.HardwareExperiment.ExperimentBlocks[0] is AcquisitionBlock measuredAcquisitionBlock)
	        {
                acquisitionTimeMS = GetMinimumDimensionSnapDuration(measuredAcquisitionBlock);
	        }
		    return acquisitionTimeMS;
    	}

        public string GetCorrectObservableOFIOPort(string hardwareComponentName)
        {
            string observable = string.Empty;
            // Maps an IO card label to its trigger observable: "Digital In 5" to "Digital In 8"
            // map to their inputs, and any other input label gives an empty string.
            if (ioCard.Configuration.DigitalInLabels.Contains(hardwareComponentName))
            {
                var testString = hardwareComponentName.Replace("Digital In ", string.Empty);
                testString = testString.Trim();
                switch (testString)
                {
                    case "5":
                        observable = ObservableMapping.TriggerDigitalIn5;
                        break;
                    case "6":
                        observable = ObservableMapping.TriggerDigitalIn6;
                        break;
                    case "7":
                        observable = ObservableMapping.TriggerDigitalIn7;
                        break;
                    case "8":
                        observable = ObservableMapping.TriggerDigitalIn8;
                        break;
                }
            }
            else if (ioCard.Configuration.DigitalOutLabels.Contains(hardwareComponentName))
            {
                var testString = hardwareComponentName.Replace("Digital Out ", string.Empty);
                testString = testString.Trim();
                // Shutter outputs are matched by substring. The numeric switch below then maps
                // "Digital Out 7" and "Digital Out 8", and an unmatched output label gives an
                // empty string.
                if (testString.Contains("TL Shutter"))
                {
                    observable = ObservableMapping.TriggerDigitalOutTLShutter;
                }
                else if (testString.Contains("RL Shutter"))
                {
                    observable = ObservableMapping.TriggerDigitalOutRLShutter;
                }

                switch (testString)
                {
                    case "7":
                        observable = ObservableMapping.TriggerDigitalOut7;
                        break;
                    case "8":
                        observable = ObservableMapping.TriggerDigitalOut8;
                        break;
                }
            }
            return observable;
        }

        /// <summary>
        /// Checks all Experiment Block Settings
        /// and return true or false
        /// if experiment blocks are valid and parametrized
        /// </summary>
        /// <param name="experimentBlockIndex"></param>
        /// <returns></returns>
        private bool ExperimentBlocksOK(ref int experimentBlockIndex)
        {
            // Returns false with index -1 when there are no blocks, and false with the block index
            // when a block's acquisition time is zero. Otherwise it returns true, and the index
            // stays -1.
            bool retVal = false;
            experimentBlockIndex = -1;
            
            int noOfExperiments = this.HardwareExperiment.ExperimentBlocks.Count;
            if (noOfExperiments > 0)
            {
                retVal = true;
                for (int i = 0; i < noOfExperiments; i++)
                {
                    AcquisitionBlock acquisitionBlock = this.HardwareExperiment.ExperimentBlocks[i] as AcquisitionBlock;
                    if (acquisitionBlock == null)
                    {
                        continue;
                    }
                    double duration = GetMinimumDimensionSnapDuration(acquisitionBlock);
                    // Zero means that no activated track has an activated camera channel with a
                    // positive exposure time, so the block would acquire nothing.
                    if (duration == 0)
                    {
                        experimentBlockIndex = i;
                        return false;
                    }
                }
            }
            return retVal;
        }

        #endregion Public Methods

        public PhysiologyROISetup PhysiologyROISetup { get; set; }
        public ObservableCollection<string> TemperatureSensors { get { return temperatureSensors; } }
        public ObservableCollection<string> CompareString { get { return compareString; } }

        private void transactedExperimentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var transactedExperimentViewModel = sender as TransactedExperimentViewModel;
            // Reacts only when the snap started by StartTimelineEditor has finished and has
            // produced at least one image document.
            if (e.PropertyName.Equals("TimeLineSnapFinished", StringComparison.Ordinal) && transactedExperimentViewModel.ExperimentImageDocuments.Count > 0)
            {
                // The first image is kept so that later calls to
                // SetGraphicElementOnROIDefinitionImageDocument draw onto it.
                this.rOIDefinitionImageDocument = transactedExperimentViewModel.ExperimentImageDocuments[0];
                // Layer index 100 copies both the ROI elements and the background elements into
                // the image's ROI layer before the editor shows it.
                this.SetGraphicElementOnROIDefinitionImageDocument(this.PhysiologyROISetup, 100);
                this.timelineEditorWindow.FillROIView(this.rOIDefinitionImageDocument);
            }
        }

        public bool HasROI { get; set; }
    
        /// <summary>
        /// layerIndex selects what is copied: 0 copies the ROI elements, 1 the background elements,
        /// and 100 both. Any other value leaves the layer empty. Nothing happens until a snap has
        /// supplied the image document.
        /// </summary>
        public void SetGraphicElementOnROIDefinitionImageDocument(PhysiologyROISetup physiologyROISetup, int layerIndex)
        {
            if (this.rOIDefinitionImageDocument == null)
            {
                return;
            }
            
            GraphicLayerCollection layers = this.rOIDefinitionImageDocument.Metadata.Layers;
            GraphicLayer newLayer = layers.EnsureLayer(GraphicLayerUsage.ROIOfInterestLayer);
            // The layer is emptied first, so repeated calls replace its contents instead of adding
            // to them.
            newLayer.Elements.Clear();
                
            if (layerIndex == 0)
            {
                if (newLayer != null && physiologyROISetup.PhysiologyROILayer != null)
                {
                    foreach (GraphicElement newGraphicElement in physiologyROISetup.PhysiologyROILayer.Elements)
                    {
                        // The Contains check stops an element from being added twice, for example
                        // when the same element is present in both source layers.
                        if (!newLayer.Elements.Contains(newGraphicElement))
                        {
                            newLayer.Elements.Add(newGraphicElement);
                        }
                    }
                }
            }
            else if (layerIndex == 1)
            {
                if (newLayer != null && physiologyROISetup.PhysiologyBackgroundLayer != null)
                {
                    foreach (GraphicElement newGraphicElement in physiologyROISetup.PhysiologyBackgroundLayer.Elements)
                    {
                        if (!newLayer.Elements.Contains(newGraphicElement))
                        {
                            newLayer.Elements.Add(newGraphicElement);
                        }
                    }
                }
            }
            else if (layerIndex == 100)
            {
                if (newLayer != null && physiologyROISetup.PhysiologyROILayer != null)
                {
                    foreach (GraphicElement newGraphicElement in physiologyROISetup.PhysiologyROILayer.Elements)
                    {
                        if (!newLayer.Elements.Contains(newGraphicElement))
                        {
                            newLayer.Elements.Add(newGraphicElement);
                        }
                    }
                }
                if (newLayer != null && physiologyROISetup.PhysiologyBackgroundLayer != null)
                {
                    foreach (GraphicElement newGraphicElement in physiologyROISetup.PhysiologyBackgroundLayer.Elements)
                    {
                        if (!newLayer.Elements.Contains(newGraphicElement))
                        {
                            newLayer.Elements.Add(newGraphicElement);
                        }
                    }
                }
            }

        }

        #region Internal Methods

        /// <summary>
        /// Converts a duration to a TimeSpan. The value is capped just below TimeSpan.MaxValue in
        /// the same unit, so large entries do not overflow TimeSpan.FromX. Cycles is not a time
        /// unit, so it falls through to a zero span.
        /// </summary>
        internal static TimeSpan GetTimeSpanFromExtendedTimeUnit(double duration, TimeUnitExtended durationUnit)
        {
            if (durationUnit == TimeUnitExtended.ms)
            {
                return TimeSeriesSetup.TimeSpanFromMilliseconds(Math.Min(duration, Math.Floor(TimeSpan.MaxValue.TotalMilliseconds - 1.0f)));
            }
            if (durationUnit == TimeUnitExtended.s)
            {
                return TimeSpan.FromSeconds(Math.Min(duration, Math.Floor(TimeSpan.MaxValue.TotalSeconds - 1.0f)));
            }
            if (durationUnit == TimeUnitExtended.min)
            {
                return TimeSpan.FromMinutes(Math.Min(duration, Math.Floor(TimeSpan.MaxValue.TotalMinutes - 1.0f)));
            }
            if (durationUnit == TimeUnitExtended.h)
            {
                return TimeSpan.FromHours(Math.Min(duration, Math.Floor(TimeSpan.MaxValue.TotalHours - 1.0f)));
            }
            if (durationUnit == TimeUnitExtended.days)
            {
                return TimeSpan.FromDays(Math.Min(duration, Math.Floor(TimeSpan.MaxValue.TotalDays - 1.0f)));
            }
            return new TimeSpan();
        }

        /// <summary>
        /// Same conversion and cap for interval units; an unknown unit gives a zero span.
        /// </summary>
        internal static TimeSpan GetTimeSpanFromStandardTimeUnit(double interval, TimeUnit intervalUnit)
        {
            if (intervalUnit == TimeUnit.ms)
            {
                return TimeSeriesSetup.TimeSpanFromMilliseconds(Math.Min(interval, Math.Floor(TimeSpan.MaxValue.TotalMilliseconds - 1.0f)));
            }
            if (intervalUnit == TimeUnit.s)
            {
                return TimeSpan.FromSeconds(Math.Min(interval, Math.Floor(TimeSpan.MaxValue.TotalSeconds - 1.0f)));
            }
            if (intervalUnit == TimeUnit.min)
            {
                return TimeSpan.FromMinutes(Math.Min(interval, Math.Floor(TimeSpan.MaxValue.TotalMinutes - 1.0f)));
            }
            if (intervalUnit == TimeUnit.h)
            {
                return TimeSpan.FromHours(Math.Min(interval, Math.Floor(TimeSpan.MaxValue.TotalHours - 1.0f)));
            }
            if (intervalUnit == TimeUnit.days)
            {
                return TimeSpan.FromDays(Math.Min(interval, Math.Floor(TimeSpan.MaxValue.TotalDays - 1.0f)));
            }
            return new TimeSpan();
        }


        /// <summary>
        /// Returns 0 when there is no block or no time series setup. In Cycles mode it returns the
        /// rounded duration. Otherwise it counts the acquisitions that fit, including one at the
        /// start and one at the end.
        /// </summary>
        internal static int GetTimePointCount(AcquisitionBlock acquisitionBlock)
        {
            if (acquisitionBlock == null)
            {
                return 0;
            }

            var timeSeriesSetup = acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;
            if (timeSeriesSetup == null)
            {
                return 0;
            }

            int timePointCount = 1;
            if (timeSeriesSetup.DurationUnit == TimeUnitExtended.Cycles)
            {
                timePointCount = Math.Min((int)Math.Round(timeSeriesSetup.Duration, 0, MidpointRounding.AwayFromZero), Int32.MaxValue);
            }
            else
            {
                // A zero or negative duration, or a negative interval, gives a single time point.
                if (timeSeriesSetup.Interval >= 0 && timeSeriesSetup.Duration > 0)
                {
                    TimeSpan durationFromExtendedTimeUnit = GetTimeSpanFromExtendedTimeUnit(
                        timeSeriesSetup.Duration,
                        timeSeriesSetup.DurationUnit);
                    double duration = durationFromExtendedTimeUnit.TotalMilliseconds;
                    double period = GetTimeSpanFromStandardTimeUnit(timeSeriesSetup.Interval, timeSeriesSetup.IntervalUnit).
                        TotalMilliseconds;
                    double snapDuration = GetMinimumDimensionSnapDuration(acquisitionBlock);
                    // A cycle cannot be shorter than the acquisition itself, so the larger of the
                    // interval and the snap time is used as the period.
                    period = period > snapDuration ? period : snapDuration;
                    if (period > 0)
                    {
                        // For example, 10000 ms at a 3000 ms period gives floor 3, then 4 because
                        // of the remainder, then 5 for the starting point. With 9000 ms the
                        // remainder is 0, which gives 3 and then 4. A period equal to or longer
                        // than the duration gives 1.
                        timePointCount = (int)Math.Floor(duration / period);
                        timePointCount = ((duration % period) == 0) ? timePointCount : timePointCount + 1;
                        if (period < duration)
                        {
                            ++timePointCount;
                        }
                    }
                }
                else
                {
                    timePointCount = 1;
                }
            }

            return timePointCount;
        }

	    internal void StartElapsedTimer()
	    {
	        // Created once with a half-second tick. A DispatcherTimer ticks on the dispatcher
	        // thread, so the tick handler can raise property changes for bindings directly.
	        if (this.elapsedTimer == null)
	        {
	            this.elapsedTimer = new DispatcherTimer();
	            this.elapsedTimer.Interval = TimeSpan.FromMilliseconds(500);
                this.elapsedTimer.Tick += ElapsedTimer_Elapsed;
            }

            // Calling this again restarts the count from now instead of continuing from the old
            // start time.
            if (this.elapsedTimer.IsEnabled)
            {
                this.elapsedTimer.Stop();
            }

            // UTC keeps the elapsed time unaffected by local clock shifts such as daylight saving
            // changes.
            this.startTime = DateTime.UtcNow;
            this.elapsedTimer.Start();
        }

        internal void StopElapsedTimer()
        {
            if (this.elapsedTimer != null && this.elapsedTimer.IsEnabled)
            {
                this.elapsedTimer.Stop();
            }
        }

        public void InvalidateMeasurement()
        {
            // Acts only while a result is flagged valid. It resets MinInterval to 0 and the rate
            // text but keeps the stored per-block value; ValidationResultText hides that value
            // through the flag.
            if (this.isIntervalValidated)
            {
                this.isIntervalValidated = false;
                this.OnPropertyChanged("IsIntervalValidated");

	            this.MinInterval = 0; ;
				this.SetMaximumAcquisitionRate();
            }
        }

        /// <summary>
        /// A null switch, an owner of another type, or a stopped experiment all make this method do
        /// nothing. Each action type fills the shared data object differently and sends its own
        /// "TimeSeriesSwitch" service request.
        /// </summary>
        internal void ExecuteSwitch(TimeSeriesSwitch timeSeriesSwitch)
        {
            if (timeSeriesSwitch == null)
            {
                return;
            }

            TransactedExperimentViewModel transactedExperimentViewModel = this.OwnerViewModel as TransactedExperimentViewModel;
            if (transactedExperimentViewModel == null)
            {
                return;
            }

            if (transactedExperimentViewModel.IsExperimentRunning || transactedExperimentViewModel.IsContinuousRunning)
            {
                var timeSeriesSwitchData = new TimeSeriesSwitchData();
                timeSeriesSwitchData.Name = timeSeriesSwitch.Name;
                timeSeriesSwitchData.Description = timeSeriesSwitch.Description;
                // The colour is copied only when the switch asks for it; otherwise the data keeps
                // its default colour.
                if (timeSeriesSwitch.UseColor)
                {
                    timeSeriesSwitchData.Color = timeSeriesSwitch.Color;
                }

                if (timeSeriesSwitch.SwitchAction is TimeSeriesNoneAction)
                {
                    var noneAction = (TimeSeriesNoneAction)timeSeriesSwitch.SwitchAction;
                    // A none action only carries its marker text, sent in precheck mode.
                    timeSeriesSwitchData.SwitchMode = TimeSeriesSwitchData.Mode.Marker;
                    timeSeriesSwitchData.Marker = noneAction.Text;

                    DeviceManager.Instance.SendServiceRequest(new ServiceRequest(string.Empty, "TimeSeriesSwitch", timeSeriesSwitchData));
                }
                else if (timeSeriesSwitch.SwitchAction is TimeSeriesSetIntervalAction)
                {
                    var setIntervalAction = (TimeSeriesSetIntervalAction)timeSeriesSwitch.SwitchAction;
                    // The unit is set before the value, for the same reason as in
                    // CalculateMinimumInterval, so the IntervalUnit handler cannot overwrite the
                    // new interval. The request carries the interval converted to ms.
                    this.IntervalUnit = setIntervalAction.Unit;
                    this.Interval = setIntervalAction.Interval;

                    timeSeriesSwitchData.SwitchMode = TimeSeriesSwitchData.Mode.IntervalSetting;
                    timeSeriesSwitchData.Interval = TimeSeriesSetup.GetTimeSpanUnitItem(setIntervalAction.Interval, setIntervalAction.Unit).TotalMilliseconds;

                    DeviceManager.Instance.SendServiceRequest(new ServiceRequest(string.Empty, "TimeSeriesSwitch", timeSeriesSwitchData));
                }
                else if (timeSeriesSwitch.SwitchAction is TimeSeriesAsFastAsPossibleAction)
                {
                    // Fast as possible is sent as an interval of 0 ms, and the local setup is
                    // changed to match.
                    this.IntervalUnit = TimeUnit.ms;
                    this.Interval = 0;

                    timeSeriesSwitchData.SwitchMode = TimeSeriesSwitchData.Mode.IntervalSetting;
                    timeSeriesSwitchData.Interval = 0;

                    DeviceManager.Instance.SendServiceRequest(new ServiceRequest(string.Empty, "TimeSeriesSwitch", timeSeriesSwitchData));
                }
                else if (timeSeriesSwitch.SwitchAction is TimeSeriesTriggerAction)
                {
					// Without a live IO card, a warning is logged and nothing is sent.
					if (Microscope.Instance == null ||
						!Microscope.Instance.HasDevice("IOCard") ||
						!ioCard.IsAlive)
					{
                        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, "There is no IOCard available!"));
                        return;
					}

					var triggerAction = (TimeSeriesTriggerAction)timeSeriesSwitch.SwitchAction;
                    var parameterCollection = new ParameterCollection(ComponentIds.IOCard);
                    // The chosen output is found by its label, and parameter names are 1-based: a
                    // label at index 2 produces "DigitalOutMode3" and, for pulses,
                    // "DigitalOutDelay3". Only the first matching label is used.
                    for (int i = 0; i < ioCard.Configuration.DigitalOutLabels.Count; i++)
                    {
                        if (ioCard.Configuration.DigitalOutLabels[i] == triggerAction.DigitalOut)
                        {
                            var portMode = new Parameter("DigitalOutMode" + (i + 1));
                            portMode.Value = PropertyConverter.GetInvariantStringFromEnum(triggerAction.PortMode);
                            parameterCollection.Add(portMode);
                            if (triggerAction.PortMode == IOCard.PortMode.Pulse)
                            {
                                var pulseDuration = new Parameter("DigitalOutDelay" + (i + 1));
                                pulseDuration.SetValue(triggerAction.PulseDuration);
                                parameterCollection.Add(pulseDuration);
                            }
                            parameterCollection.IsActivated = true;
                            break;
                        }
                    }
                    // If no label matched, the collection is empty and no request is sent.
                    if (parameterCollection.Count > 0)
                    {
                        timeSeriesSwitchData.SwitchMode = TimeSeriesSwitchData.Mode.SetHardware;
                        timeSeriesSwitchData.Setting = new ParameterCollectionGroup(parameterCollection);

                        DeviceManager.Instance.SendServiceRequest(new ServiceRequest(string.Empty, "TimeSeriesSwitch", timeSeriesSwitchData));
                    }
                }
                else if (timeSeriesSwitch.SwitchAction is TimeSeriesHardwareSettingAction)
                {
                    var hardwareSettingAction = (TimeSeriesHardwareSettingAction)timeSeriesSwitch.SwitchAction;
                    // The hardware setting is looked up by name; if it is not found, nothing is
                    // sent.
                    var hardwareSetting = HardwareExperimentFactory.GetHardwareSetting(this.HardwareExperiment, hardwareSettingAction.HardwareSettingName);
                    if (hardwareSetting != null)
                    {
                        timeSeriesSwitchData.SwitchMode = TimeSeriesSwitchData.Mode.SetHardware;
                        timeSeriesSwitchData.Setting = hardwareSetting.ParameterCollections;
                        timeSeriesSwitchData.Marker = hardwareSetting.Name;

                        DeviceManager.Instance.SendServiceRequest(new ServiceRequest(string.Empty, "TimeSeriesSwitch", timeSeriesSwitchData));
                    }
                }
                else if (timeSeriesSwitch.SwitchAction is TimeSeriesJumpToPreviousBlockAction)
                {
                    timeSeriesSwitchData.SwitchMode = TimeSeriesSwitchData.Mode.Jump;
                    // Jumps to the previous or next block are relative to ExperimentManager's
                    // current block index; a specific jump uses the stored index as it is.
                    timeSeriesSwitchData.JumpIndex = ExperimentManager.Instance.BlockIndexCurrent - 1;

                    DeviceManager.Instance.SendServiceRequest(new ServiceRequest(string.Empty, "TimeSeriesSwitch", timeSeriesSwitchData));
                }
                else if (timeSeriesSwitch.SwitchAction is TimeSeriesJumpToNextBlockAction)
                {
                    timeSeriesSwitchData.SwitchMode = TimeSeriesSwitchData.Mode.Jump;
                    timeSeriesSwitchData.JumpIndex = ExperimentManager.Instance.BlockIndexCurrent + 1;

                    DeviceManager.Instance.SendServiceRequest(new ServiceRequest(string.Empty, "TimeSeriesSwitch", timeSeriesSwitchData));
                }
                else if (timeSeriesSwitch.SwitchAction is TimeSeriesJumpToSpecificBlockAction)
                {
                    var specificJump = (TimeSeriesJumpToSpecificBlockAction)timeSeriesSwitch.SwitchAction;
                    timeSeriesSwitchData.SwitchMode = TimeSeriesSwitchData.Mode.Jump;
                    timeSeriesSwitchData.JumpIndex = specificJump.BlockIndex;

                    DeviceManager.Instance.SendServiceRequest(new ServiceRequest(string.Empty, "TimeSeriesSwitch", timeSeriesSwitchData));
                }
            }
        }

		/// <summary>
		/// Open-ended runs show how many cycles fit on the target drive. Other runs show a
		/// formatted duration: the entered duration for time units, or the estimated minimum
		/// experiment duration for Cycles. Bindings are notified in every case.
		/// </summary>
		public void SetTimeString()
		{
			if (this.IsLongAsPossible)
			{
                this.timeString = notAvailable;
				double requiredSpacePerTimepoint = 0;
				
                AcquisitionBlock acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
				if (acquisitionBlock != null)
				{
					requiredSpacePerTimepoint = TransactedExperimentViewModel.GetRequiredDiskSpacePerTimepoint(acquisitionBlock);
				}

				if (requiredSpacePerTimepoint > 0)
				{
					string savingPath = string.Empty;
					// The save path is the custom path only when the standard-folder option is off
					// and a path is set; otherwise the acquisition backup folder is used.
					if (!Options.Instance.GetValue("IsSavePathStandardWindowsFolder", true))
					{
						savingPath = Options.Instance.GetValue("SavingPath", string.Empty);
					}
					if (string.IsNullOrEmpty(savingPath))
					{
						savingPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ImageAutoSave);
					}

					DriveInfo[] allDrives = DriveInfo.GetDrives();
					// The drive is found by comparing its name with the path root, such as "C:\".
					// If no drive matches, the text stays at NA.
					string drivePath = Path.GetPathRoot(savingPath);
					foreach (DriveInfo drive in allDrives)
					{
						if (drive.Name == drivePath)
						{
							// Free bytes divided by bytes per time point, rounded down. For
							// example, 50 GB free at 200 MB per time point gives 250 cycles.
							int possibleCycles = (int)Math.Floor(drive.AvailableFreeSpace / requiredSpacePerTimepoint);
							this.timeString = possibleCycles + (possibleCycles == 1 ? informationCycle : informationCycles);
							break;
						}
					}
				}
			}
			else
			{
			    double minimumExperimentDuration = GetMinimumExperimentDuration(this.HardwareExperiment);
			    var timeSpan = GetTimeSpanFromStandardTimeUnit(minimumExperimentDuration, TimeUnit.ms);
                if (this.DurationUnit != TimeUnitExtended.Cycles)
                {
                    timeSpan = GetTimeSpanFromExtendedTimeUnit(this.Duration, this.DurationUnit);
                }

                this.timeString = GetNiceTimeString(timeSpan, false);
                // An empty string, from a zero span or one under a second, becomes "Unknown". For
                // Cycles, "ca. " marks an estimate based on a measured interval, and "> " marks an
                // estimate that is only a lower bound.
                this.timeString = string.IsNullOrEmpty(this.timeString) ?
				    unknown : (this.DurationUnit == TimeUnitExtended.Cycles ? (IsIntervalValidated ? "ca. " : "> ") : string.Empty) + this.timeString;
			}

			this.OnPropertyChanged("DurationText");
			this.OnPropertyChanged("DurationToolTip");
			this.OnPropertyChanged("Information");
		}

		#endregion Internal Methods

		#region Protected Methods

		/// <summary>
		/// Called when <see cref="SetupViewModelBase.HardwareExperiment"/> has changed.
		/// </summary>
		protected override void OnHardwareExperimentChanged()
		{
            // Rebinds to the current block's time series setup and records its id, so that
            // per-block results follow the selected block.
            if (this.HardwareExperiment != null && this.HardwareExperiment.CurrentExperimentBlock != null)
            {
                this.currentlyActiveBlockId = this.HardwareExperiment.CurrentExperimentBlock.BlockId;
                var acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (acquisitionBlock != null)
                {
                    Setup = (TimeSeriesSetup)acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup));
                }
            }
		}

		/// <summary>
		/// Handle the <see cref="PropertyChangedEventArgs"/> event of the experiment.
		/// </summary>
		/// <param name="sender">
		/// The event sender.
		/// </param>
		/// <param name="e">
		/// The <see cref="PropertyChangedEventArgs"/> instance containing the event data.
		/// </param>
		protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The same rebinding as OnHardwareExperimentChanged, run when the selected block or
			// its time series setup changes.
			if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal) ||
				e.PropertyName.Equals("TimeSeriesSetup", StringComparison.Ordinal))
			{
				if (this.HardwareExperiment.CurrentExperimentBlock != null)
				{
                    this.currentlyActiveBlockId = this.HardwareExperiment.CurrentExperimentBlock.BlockId;
				}

				var acquisitionBlock = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
				if (acquisitionBlock != null)
				{
                    Setup = (TimeSeriesSetup)acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup));
				}
			}
		}

		/// <summary>
		/// Called when <see cref="SetupBase"/> of the experiment has changed.
		/// </summary>
		protected override void OnSetupChanged()
		{
			// The mode properties read straight from the new setup, so their bindings must be
			// refreshed.
			this.OnPropertyChanged("StartMode");
			this.OnPropertyChanged("StopMode");
			this.OnPropertyChanged("PauseBeginMode");
			this.OnPropertyChanged("PauseEndMode");

			base.OnSetupChanged();
			// The elapsed time of a previous run does not belong to the new setup, so it is
			// cleared.
			this.elapsedTimeText = string.Empty;
			this.OnPropertyChanged("ElapsedTimeText");

			this.SetTimePointCount();
			this.SetTimeString();

            try
            {
                this.DeactivateExperimentModification("TimeSeriesViewModel.OnSetupChanged");
                // Done inside the Deactivate and Activate bracket, so that forcing or restoring
                // the interval for fast mode runs with experiment modification deactivated.
                this.SetMinimumInterval();
            }
            finally
            {
                this.ActivateExperimentModification("TimeSeriesViewModel.OnSetupChanged");
            }
		}

		/// <summary>
		/// Called when a property of <see cref="TimeSeriesSetup"/> has changed.
		/// </summary>
		/// <param name="sender">
		/// The property sender.
		/// </param>
		/// <param name="e">
		/// The <see cref="PropertyChangedEventArgs"/> instance containing the property event data.
		/// </param>
		protected override void Setup_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RoutedPropertyChangedEventArgs routedArgs = e as RoutedPropertyChangedEventArgs;
			// Changes routed up from other setups are ignored; only changes that come from this
			// Setup are handled.
			if (routedArgs != null && routedArgs.OriginalSource != Setup)
			{
				return;
			}

			base.Setup_PropertyChanged(sender, e);

			// Each changed setup property triggers only the recalculations and notifications that
			// depend on it.
			if (e.PropertyName.Equals("IsLongAsPossible", StringComparison.Ordinal))
			{
				this.SetTimeString();
				this.OnPropertyChanged("Information");
			}
			else if (e.PropertyName.Equals("IsFastAsPossible", StringComparison.Ordinal))
			{
				this.SetTimeString();
				this.OnPropertyChanged("Information");
                this.SetMinimumInterval();
			}
			else if (e.PropertyName.Equals("Interval", StringComparison.Ordinal))
			{
                this.SetTimeString();
                this.SetTimePointCount();
				this.OnPropertyChanged("IntervalRelative");
			}
			else if (e.PropertyName.Equals("IntervalUnit", StringComparison.Ordinal))
			{
                // MinInterval is expressed in the new unit, so after a unit change the interval is
                // raised to at least the measured minimum.
                if (this.MinInterval > this.Interval)
			    {
			        this.Interval = this.MinInterval;
			    }
                this.SetTimeString();
				this.SetTimePointCount();
			}
			else if (e.PropertyName.Equals("MinInterval", StringComparison.Ordinal))
			{
                this.SetTimeString();
                this.OnPropertyChanged("MinIntervalRelative");
			}
			else if (e.PropertyName.Equals("MaxInterval", StringComparison.Ordinal))
			{
				this.OnPropertyChanged("MaxIntervalRelative");
			}
			else if (e.PropertyName.Equals("Duration", StringComparison.Ordinal))
			{
                this.SetTimeString();
                this.SetTimePointCount();
				this.OnPropertyChanged("DurationRelative");
			}
			else if (e.PropertyName.Equals("DurationUnit", StringComparison.Ordinal))
			{
                this.SetTimeString();
				this.SetTimePointCount();
				this.OnPropertyChanged("MinDuration");
				this.OnPropertyChanged("DurationSmallChange");
			}
			else if (e.PropertyName.Equals("MinDuration", StringComparison.Ordinal))
			{
				this.OnPropertyChanged("MinDurationRelative");
			}
			else if (e.PropertyName.Equals("MaxDuration", StringComparison.Ordinal))
			{
				this.OnPropertyChanged("MaxDurationRelative");
			}
		}

		#endregion Protected Methods

		#region Private Methods

        /// <summary>
        /// Returns the estimated minimum run time in ms, or 0 when there is no experiment. Without
        /// segments, only the current block counts, once. With segments, every block counts once
        /// for each time it appears in the execution order.
        /// </summary>
        private static double GetMinimumExperimentDuration(HardwareExperiment hardwareExperiment)
        {
            double duration = 0;

            if (hardwareExperiment == null)
            {
                return duration;
            }

            foreach (var experimentBlock in hardwareExperiment.ExperimentBlocks)
            {
                // Segmented --> zero segments result in zero duration
                if (!(hardwareExperiment.IsSegmented || experimentBlock == hardwareExperiment.CurrentExperimentBlock))
                {
                    continue;
                }

                double blockDuration = 0;
                var acquisitionBlock = experimentBlock as AcquisitionBlock;
                if (acquisitionBlock != null)
                {
                    blockDuration = GetMinimumBlockDuration(acquisitionBlock);
                }
                else
                {
                    var delayBlock = experimentBlock as DelayBlock;
                    if (delayBlock != null)
                    {
                        // A delay block contributes its fixed wait, converted to ms.
                        blockDuration = GetTimeSpanFromStandardTimeUnit(delayBlock.Duration, delayBlock.Unit).TotalMilliseconds;
                    }
                }

                int count = 0;

                //Segmented experiments --> get number of "sequences"
                if (hardwareExperiment.IsSegmented)
                {
                    foreach (var segment in hardwareExperiment.BlockExecutionOrder)
                    {
                        // BlockExecutionOrder holds 1-based block indices, so with the order 1, 2,
                        // 1 the first block counts twice.
                        if (segment == (hardwareExperiment.ExperimentBlocks.IndexOf(experimentBlock)+1))
                        {
                            count++;
                        }
                    }
                }
                else
                {
                    count = 1;
                }

                duration += blockDuration * count;

            }
            return duration;
        }

		/// <summary>
		/// With an active time series, the time is the larger of the snap time and the interval,
		/// multiplied by the number of time points. For example, 500 ms snap, 2 s interval and 5
		/// points give 10000 ms. Without one, it is a single snap.
		/// </summary>
		private static double GetMinimumBlockDuration(AcquisitionBlock acquisitionBlock)
		{
            var timeSeriesSetup = acquisitionBlock.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;
		    if (timeSeriesSetup != null && timeSeriesSetup.IsActivated)
		    {
		        double timePointInterval =
		                Math.Max(
		                    GetMinimumDimensionSnapDuration(acquisitionBlock),
                                GetTimeSpanFromStandardTimeUnit(timeSeriesSetup.Interval, timeSeriesSetup.IntervalUnit).TotalMilliseconds) *
		                GetTimePointCount(acquisitionBlock);
		        return timePointInterval;
		    }

			return GetMinimumDimensionSnapDuration(acquisitionBlock);
		}

		/// <summary>
		/// Adds up, over the activated tracks, the longest exposure among each track's activated
		/// camera channels, then multiplies by the z slices and tiles. Two tracks with 100 and 50,
		/// 10 slices and 4 tiles give 150 × 40 = 6000. Callers treat the result as ms.
		/// </summary>
		private static double GetMinimumDimensionSnapDuration(AcquisitionBlock acquisitionBlock)
		{
			double minimumDimensionSnapDuration = 0;

			var multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
			if (multiTrackSetup != null)
			{
				foreach (TrackSetup trackSetup in multiTrackSetup.Tracks)
				{
					if (!trackSetup.IsActivated)
					{
						continue;
					}

					double maximumExposureTime = 0;

					foreach (var channelSetup in trackSetup.Channels)
					{
						var dataGrabberSetup = channelSetup.DataGrabberSetup as CameraFrameSetup;
						// NaN and infinite exposure times are skipped, and channels without camera
						// frame settings add nothing.
						if (channelSetup.IsActivated && 
						    dataGrabberSetup != null &&
						    !Double.IsNaN(dataGrabberSetup.ExposureTime) &&
						    !Double.IsInfinity(dataGrabberSetup.ExposureTime) &&
						    maximumExposureTime < dataGrabberSetup.ExposureTime)
						{
							maximumExposureTime = dataGrabberSetup.ExposureTime;
						}
					}

					minimumDimensionSnapDuration = minimumDimensionSnapDuration + maximumExposureTime;
				}
			}

			// The z slice count and the tile count each count at least 1, so an active dimension
			// with a zero count does not zero the total.
			int sliceTileCount = 1;
			var zStackSetup = acquisitionBlock.GetDimensionSetup(typeof(ZStackSetup)) as ZStackSetup;
			if (zStackSetup != null && zStackSetup.IsActivated)
			{
				sliceTileCount = sliceTileCount * Math.Max(1, ZStackCalculations.GetSliceCount(
					zStackSetup.First,
					zStackSetup.Last,
					zStackSetup.Interval));
			}

			var regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;
			if (regionsSetup != null && regionsSetup.IsActivated)
			{
				sliceTileCount = sliceTileCount * Math.Max(1, regionsSetup.TilesCount);
			}

			minimumDimensionSnapDuration = minimumDimensionSnapDuration * sliceTileCount;

			return minimumDimensionSnapDuration;
		}

		/// <summary>
		/// Writes only the nonzero components, from days down to seconds, with milliseconds added
		/// only on request. A zero span, or one under a second without milliseconds, gives an empty
		/// string, which callers turn into a fallback text.
		/// </summary>
		private static string GetNiceTimeString(TimeSpan timeSpan, bool showMilliseconds)
		{
			StringBuilder stringBuilder = new StringBuilder();

			if (timeSpan.Days > 0)
			{
				stringBuilder.AppendFormat(" {0} {1}", timeSpan.Days, unitDays);
			}
			if (timeSpan.Hours > 0)
			{
				stringBuilder.AppendFormat(" {0} {1}", timeSpan.Hours, unitHours);
			}
			if (timeSpan.Minutes > 0)
			{
				stringBuilder.AppendFormat(" {0} {1}", timeSpan.Minutes, unitMinutes);
			}
			if (timeSpan.Seconds > 0)
			{
				stringBuilder.AppendFormat(" {0} {1}", timeSpan.Seconds, unitSeconds);
			}
			if (timeSpan.Milliseconds > 0)
			{
				if (showMilliseconds)
				{
					stringBuilder.AppendFormat(" {0} {1}", timeSpan.Milliseconds, unitMilliseconds);
				}
			}

			return stringBuilder.ToString().TrimStart();
		}

		private void Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The free-space estimate depends on the save location, so a change to it refreshes
			// the text.
			if (e.PropertyName == "IsSavePathStandardWindowsFolder" || e.PropertyName == "SavingPath")
			{
				this.SetTimeString();
			}
		}

		/// <summary>
		/// Recomputes the count only for the block with the active id. A block that is not an
		/// acquisition block stores 0, because GetTimePointCount returns 0 for null.
		/// </summary>
		private void SetTimePointCount()
		{
            foreach (var experimentBlock in this.HardwareExperiment.ExperimentBlocks)
            {
                if (experimentBlock.BlockId == this.currentlyActiveBlockId)
                {
                    var acquisitionBlock = experimentBlock as AcquisitionBlock;
                    this.timePointCounts[this.currentlyActiveBlockId] = GetTimePointCount(acquisitionBlock);
                    OnPropertyChanged("TimePointCounts");
                    this.OnPropertyChanged("TimePointCount");
                    this.OnPropertyChanged("Information");
                }
			}
		}

		private void ElapsedTimer_Elapsed(object sender, EventArgs e)
		{
			// Shows the elapsed time since StartElapsedTimer without milliseconds, refreshed every
			// half second.
			this.elapsedTimeText = GetNiceTimeString(DateTime.UtcNow.Subtract(this.startTime), false);
			this.OnPropertyChanged("ElapsedTimeText");
		}

        private void SetMinimumInterval()
        {
            // Turning fast mode on saves the user's interval for this block and replaces it with
            // the minimum. Turning it off restores the saved interval and removes the entry.
            // Without a saved entry, Interval is left unchanged.
            if (this.IsFastAsPossible)
            {
                if (!this.intervalBuffers.ContainsKey(currentlyActiveBlockId))
                {
                    this.intervalBuffers[currentlyActiveBlockId] = Interval;
                }
                Interval = MinInterval;
            }
            else
            {
				if (this.intervalBuffers.ContainsKey(this.currentlyActiveBlockId))
                {
                    Interval = this.intervalBuffers[this.currentlyActiveBlockId];
                    this.intervalBuffers.Remove(this.currentlyActiveBlockId);
                }
            }
        }

		private void SetMaximumAcquisitionRate()
		{
			// The text falls back to the measure prompt unless a valid result exists for the
			// active block.
			this.maximumAcquisitionRate = maximumAcquisitionRateText;
            if (this.isIntervalValidated && this.validationResults.ContainsKey(this.currentlyActiveBlockId))
			{
                var measuredMinimumIntervalinMS = GetTimeSpanFromStandardTimeUnit(this.validationResults[this.currentlyActiveBlockId].First, this.validationResults[this.currentlyActiveBlockId].Second).TotalMilliseconds;
				if (!DoubleUtility.IsZero(measuredMinimumIntervalinMS))
				{
					// The rate is expressed in the largest unit that stays readable. Up to 10 s it
					// is per second (125 ms gives 8 cycles per second); up to 10 min per minute
					// (45 s gives 1.3); up to 10 h per hour; beyond that per day.
					if (measuredMinimumIntervalinMS <= 10000.0)
					{
						this.maximumAcquisitionRate = Math.Round(1000.0 / measuredMinimumIntervalinMS, 1) + cyclesPerSecond;
					}
					else if (measuredMinimumIntervalinMS <= 600000.0)
					{
						this.maximumAcquisitionRate = Math.Round(60000.0 / measuredMinimumIntervalinMS, 1) + cyclesPerMinute;
					}
					else if (measuredMinimumIntervalinMS <= 36000000.0)
					{
						this.maximumAcquisitionRate = Math.Round(3600000.0 / measuredMinimumIntervalinMS, 1) + cyclesPerHour;
					}
					else
					{
						this.maximumAcquisitionRate = Math.Round(86400000.0 / measuredMinimumIntervalinMS, 1) + cyclesPerDay;
					}
				}
			}
            this.OnPropertyChanged("MaximumAcquisitionRate");
		}

        private bool IfFirstExperimentBlock()
        {
            bool retVal = false;
            if (this.HardwareExperiment == null)
            {
                return false;
            }
            
            // If the current block is not in the list, IndexOf gives -1, and both this check and
            // IfLastExperimentBlock return false.
            int currentBlockIndex = this.HardwareExperiment.ExperimentBlocks.IndexOf(this.HardwareExperiment.CurrentExperimentBlock);
            if (this.HardwareExperiment.ExperimentBlocks.Count > currentBlockIndex && currentBlockIndex >= 0)
            {
                retVal = true;
                for (int i = 0; i < currentBlockIndex; i++)
                {
                    if (this.HardwareExperiment.ExperimentBlocks[i] is AcquisitionBlock)
                    {
                        return false;
                    }
                }

            }
            return retVal;
        }

        private bool IfLastExperimentBlock()
        {
            bool retVal = false;
            if (this.HardwareExperiment == null)
            {
                return false;
            }

            int currentBlockIndex = this.HardwareExperiment.ExperimentBlocks.IndexOf(this.HardwareExperiment.CurrentExperimentBlock);
            if (this.HardwareExperiment.ExperimentBlocks.Count > currentBlockIndex && currentBlockIndex >= 0)
            {
                retVal = true;
                for (int i = currentBlockIndex + 1; i < this.HardwareExperiment.ExperimentBlocks.Count; i++)
                {
                    if (this.HardwareExperiment.ExperimentBlocks[i] is AcquisitionBlock)
                    {
                        return false;
                    }
                }

            }
            return retVal;
        }

		private void IOCard_ConfigurationChanged(object sender, EventArgs e)
		{
			// The card's configuration drives availability and both label lists, so all three
			// bindings are refreshed.
			this.OnPropertyChanged("IsIOCardAvailable");
			this.OnPropertyChanged("AllDigitalIns");
            this.OnPropertyChanged("AllDigitalOuts");
		}


	    private void Licensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A change to the time-lapse license changes IsLicenseAvailable and can change whether
			// the dimension counts as activated, so the owner is told to recheck its activated
			// dimensions.
			if (e.PropertyName == "IsEnabledTimeLapse")
			{
				this.OnPropertyChanged("IsActivated");
				this.OnPropertyChanged("IsLicenseAvailable");
				this.OwnerViewModel.RaisePropertyChanged("IsAnyDimensionActivated");
			}
		}

	    #endregion Private Methods
	}
}
