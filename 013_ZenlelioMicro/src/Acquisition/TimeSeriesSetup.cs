/*
 * Keeps the settings of one time-lapse dimension in private fields. Each public setter drops
 * unchanged values, rounds where needed and reports every real change through
 * OnRoutedPropertyChanged. Mode lists, switches and phase tracks are created lazily on first read,
 * and their change events are wired to handlers that re-raise them as routed notifications.
 * Validate and GetExpectedRange read those settings, and GetExpectedRange and SaveToXmlCore turn
 * duration and interval into TimeSpan values through GetTimeSpanUnitItem. Order matters in Clone
 * and LoadFromXmlCore: a unit must be set before its value, and IsFastAsPossible before the burst
 * flag, because the setters depend on state that is already stored.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Collections.Specialized;

using Zenlelio.Micro;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Devices;
using CyriTix;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Describes the capture setup for a time series experiment.
    /// </summary>
    public class TimeSeriesSetup : DimensionSetup, IHardwareSettingReferenceHolder
    {
        #region Members

        /// <summary>
        /// Starts as true, and LoadFromXmlCore also falls back to true when no IsInteractive
        /// element is stored.
        /// </summary>
        private bool isInteractive = true;

        /// <summary>
        /// Holds a number of cycles or an amount of time, in durationUnit. The Duration setter
        /// stores it already rounded.
        /// </summary>
        private double duration;
        private bool isLongAsPossible;
        /// <summary>
        /// MaxDuration returns this field, and nothing in this class assigns it again.
        /// </summary>
        private double maxDuration = 9999999;

        private double interval;
        /// <summary>
        /// Only the MinInterval setter stores this value. The class itself never derives it from
        /// intervalUnit.
        /// </summary>
        private double minInterval;
        private double maxInterval = 9999999;

        private bool isFastAsPossible;
        /// <summary>
        /// Holds the burst choice even while fast mode is off. IsBurstMode only reports it while
        /// isFastAsPossible is true.
        /// </summary>
        private bool isBurstMode;

        private TimeUnit intervalUnit;
        /// <summary>
        /// Uses the extended unit enum, which adds Cycles to the time units. Interval uses the
        /// plain TimeUnit, so it has no cycle unit.
        /// </summary>
        private TimeUnitExtended durationUnit;

        /// <summary>
        /// These names are looked up in the parent experiment's HardwareSettingsPool by Validate.
        /// Null or empty means no setting is chosen.
        /// </summary>
        private string beforeHardwareSettingName;
        private string afterHardwareSettingName;

        /// <summary>
        /// Both collections stay null until their property getter first runs. SaveToXmlCore reads
        /// the fields directly so that saving does not create them.
        /// </summary>
        private TimeSeriesSwitchCollection switches;
        private BindableObjectCollection<TimeSeriesPhaseTrack> phaseTracks;

        /// <summary>
        /// Each list is built on first read by InitializeReadOnlyCollection. The selected mode
        /// stays null until its getter picks item 0 or a setter or loader assigns one.
        /// </summary>
        private ReadOnlyObservableCollection<TimeSeriesMode> startModes;
        private TimeSeriesMode startMode;
        private ReadOnlyObservableCollection<TimeSeriesMode> stopModes;
        private TimeSeriesMode stopMode;
        private ReadOnlyObservableCollection<TimeSeriesMode> pauseBeginModes;
        private TimeSeriesMode pauseBeginMode;
        private ReadOnlyObservableCollection<TimeSeriesMode> pauseEndModes;
        private TimeSeriesMode pauseEndMode;

        #endregion

        #region Properties

        /// <summary>
        /// Dimension should be used interactive e.g. by IRow
        /// </summary>
        public bool IsInteractive
        {
            get { return this.isInteractive; }
            set
            {
                // Repeating the current value does nothing, so listeners are notified only on real
                // changes. The other simple setters in this class follow the same pattern.
                if (value != this.isInteractive)
                {
                    this.isInteractive = value;
                    this.OnRoutedPropertyChanged("IsInteractive", this);
                }
            }
        }

        #region Duration

        /// <summary>
        /// Gets or sets the total duration of the time series experiment.
        /// </summary>
        /// <value>
        /// The <see cref="System.Double"/> value representing the total duration of the time series experiment.
        /// </value>
        /// <remarks>
        /// The value is related to <see cref="DurationUnit"/>.
        /// </remarks>
        public double Duration
        {
            get { return this.duration; }
            set
            {
                // The raw value is compared with the stored rounded value. In Cycles, setting 2.4
                // stores 2, and setting 2.4 again is not equal to 2, so the assignment and
                // notification run again. Rounding uses the unit that is current at the time of
                // the set, so set DurationUnit first.
                if (value != this.duration)
                {
                    // Cycles are rounded to whole numbers with midpoints away from zero, so 2.5
                    // becomes 3. Time units keep five decimals with the default to-even rounding,
                    // so 1.2345678 becomes 1.23457.
                    if (this.durationUnit == TimeUnitExtended.Cycles)
                        this.duration = Math.Round(value, 0, MidpointRounding.AwayFromZero);
                    else
                        this.duration = Math.Round(value, 5);
                    this.OnRoutedPropertyChanged("Duration", this);
                }
            }
        }

        /// <summary>
        /// Gets the minimum value of Duration depending on <see cref="DurationUnit"/>.
        /// </summary>
        public double MinDuration
        {
            // The lower bound is 0 for every unit, whatever DurationUnit holds.
            get { return 0; }
        }

        /// <summary>
        /// Gets the maximum value of Duration depending on <see cref="DurationUnit"/>.
        /// </summary>
        public double MaxDuration
        {
            get { return this.maxDuration; }
        }

        /// <summary>
        /// Gets or sets the unit of the <see cref="Duration"/> value.
        /// </summary>
        public TimeUnitExtended DurationUnit
        {
            get { return this.durationUnit; }
            set
            {
                // Changing the unit does not convert or re-round the stored Duration. For example,
                // 90 set in Seconds stays 90, now read as minutes. A fractional value set under a
                // time unit stays fractional after switching to Cycles.
                if (value != this.durationUnit)
                {
                    this.durationUnit = value;
                    this.OnRoutedPropertyChanged("DurationUnit", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="System.Boolean"/> value indicating whether the time series experiment is infinite, i.e. until stopped.
        /// </summary>
        /// <value>
        /// <see cref="System.Boolean.True"/> if the time series experiment is infinite; otherwise, <see cref="System.Boolean.False"/> if not.
        /// </value>
        public bool IsLongAsPossible
        {
            get { return this.isLongAsPossible; }
            set
            {
                // When true, GetExpectedRange gives up on a count and returns null.
                if (value != this.isLongAsPossible)
                {
                    this.isLongAsPossible = value;
                    this.OnRoutedPropertyChanged("IsLongAsPossible", this);
                }
            }
        }
        #endregion

        #region Interval

        /// <summary>
        /// Gets or sets the interval between two nodes.
        /// </summary>
        /// <value>
        /// The <see cref="System.Double"/> value representing the interval between two nodes.
        /// </value>
        /// <remarks>
        /// The value is related to <see cref="IntervalUnit"/>.
        /// </remarks>
        public double Interval
        {
            get { return this.interval; }
            set
            {
                if (value != this.interval)
                {
                    // Rounded to five decimals. The setter does not check the value against
                    // MinInterval or MaxInterval.
                    this.interval = Math.Round(value, 5);
                    this.OnRoutedPropertyChanged("Interval", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum value of <see cref="Interval"/> depending on <see cref="IntervalUnit"/>.
        /// </summary>
        public double MinInterval
        {
            get 
            {
                return this.minInterval;
            }
            set
            {
                // Callers must supply this value, because changing IntervalUnit does not recompute
                // it here.
                if (value != this.minInterval)
                {
                    this.minInterval = value;
                    this.OnRoutedPropertyChanged("MinInterval", this);
                }
            }
        }

        /// <summary>
        /// Gets the maximum value of <see cref="Interval"/> depending on <see cref="IntervalUnit"/>.
        /// </summary>
        public double MaxInterval
        {
            get { return this.maxInterval; }
        }

        /// <summary>
        /// Gets or sets the unit of the <see cref="Interval"/> value.
        /// </summary>
        public TimeUnit IntervalUnit
        {
            get { return this.intervalUnit; }
            set
            {
                if (value != this.intervalUnit)
                {
                    this.intervalUnit = value;
                    this.OnRoutedPropertyChanged("IntervalUnit", this);
                    // Listeners bound to MinInterval are told to read it again whenever the unit
                    // changes, even though this class leaves the stored value unchanged.
                    this.OnRoutedPropertyChanged("MinInterval", this);
                }
            }
        }
        #endregion

        #region Fast as possible and Burst-Mode
        /// <summary>
        /// Gets or sets a <see cref="System.Boolean"/> value indicating whether the time series experiment should be acquired fast as possible.
        /// </summary>
        /// <value>
        /// <see cref="System.Boolean.True"/> if the time series experiment should be acquired fast as possible; otherwise, <see cref="System.Boolean.False"/> if not.
        /// </value>
        public bool IsFastAsPossible
        {
            get { return this.isFastAsPossible; }
            set
            {
                // Turning fast mode off keeps isBurstMode, so turning it back on brings back the
                // earlier burst choice. No IsBurstMode notification is raised by this toggle.
                if (value != this.isFastAsPossible)
                {
                    this.isFastAsPossible = value;
                    this.OnRoutedPropertyChanged("IsFastAsPossible", this);
                }
            }
        }

        /// <summary>
        /// Use Burst-Mode for fast as possible acquisition
        /// </summary>
        public bool IsBurstMode
        {
            // While fast mode is off this reports false, whatever the field holds.
            get { return this.isFastAsPossible && this.isBurstMode; }
            set
            {
                // Writes are silently dropped while fast mode is off, so IsFastAsPossible must be
                // set first. Clone keeps that order, and LoadFromXmlCore writes the field directly
                // to avoid the guard.
                if (this.isFastAsPossible && value != this.isBurstMode)
                {
                    this.isBurstMode = value;
                    this.OnRoutedPropertyChanged("IsBurstMode", this);
                }
            }
        }
        #endregion

        #region Settings
        /// <summary>
        /// Sets a sets the name of the hardware setting which will be applied before a time series experiment.
        /// </summary>
        /// <value>
        /// The <see cref="System.String"/> representing the name of the hardware setting which will be applied before a time series experiment.
        /// </value>
        public string BeforeHardwareSettingName
        {
            get { return this.beforeHardwareSettingName; }
            set
            {
                // Null and empty are different values here, so changing one to the other raises a
                // notification. Validate treats both as no setting.
                if (value != this.beforeHardwareSettingName)
                {
                    this.beforeHardwareSettingName = value;
                    this.OnRoutedPropertyChanged("BeforeHardwareSettingName", this);
                }
            }
        }

        /// <summary>
        /// Sets a sets the name of the hardware setting which will be applied after a time series experiment.
        /// </summary>
        /// <value>
        /// The <see cref="System.String"/> representing the name of the hardware setting which will be applied after a time series experiment.
        /// </value>
        public string AfterHardwareSettingName
        {
            get { return this.afterHardwareSettingName; }
            set
            {
                if (value != this.afterHardwareSettingName)
                {
                    this.afterHardwareSettingName = value;
                    this.OnRoutedPropertyChanged("AfterHardwareSettingName", this);
                }
            }
        }
        #endregion

        #region Modes
        /// <summary>
        /// Gets the collection of modes available when starting a time series acquisition.
        /// </summary>
        /// <value>
        /// The <see cref="ReadOnlyObservableCollection{TimeSeriesMode}"/> of modes.
        /// </value>
        public ReadOnlyObservableCollection<TimeSeriesMode> StartModes
        {
            get
            {
                // Each call to InitializeReadOnlyCollection makes new mode objects. The start,
                // stop, pause-begin and pause-end lists therefore never share instances, and each
                // keeps its own mode parameters.
                if (this.startModes == null)
                    this.startModes = this.InitializeReadOnlyCollection();

                return this.startModes;
            }
        }
        
        /// <summary>
        /// Gets or sets the mode to use for starting a time series acquisition.
        /// </summary>
        /// <value>
        /// The <see cref="TimeSeriesMode"/> representing the mode to use for starting a time series acquisition.
        /// </value>
        public TimeSeriesMode StartMode
        {
            get
            {
                // Item 0 is the manual mode, because InitializeReadOnlyCollection adds it first.
                // Reading the getter therefore always yields a mode, even before one was chosen.
                if (this.startMode == null)
                    this.startMode = this.StartModes[0];

                return this.startMode;
            }
            set
            {
                // Null is ignored, so the selection cannot be cleared through this setter.
                // Membership in StartModes is not checked, so Clone can assign a copied mode that
                // is not one of this instance's list items.
                if (value != this.startMode && value != null)
                {
                    this.startMode = value;
                    this.OnRoutedPropertyChanged("StartMode", this);
                }
            }
        }

        /// <summary>
        /// Gets the collection of modes available when stopping a time series acquisition.
        /// </summary>
        /// <value>
        /// The <see cref="ReadOnlyObservableCollection{TimeSeriesMode}"/> of modes.
        /// </value>
        public ReadOnlyObservableCollection<TimeSeriesMode> StopModes
        {
            get
            {
                if (this.stopModes == null)
                    this.stopModes = this.InitializeReadOnlyCollection();

                return this.stopModes;
            }
        }

        /// <summary>
        /// Gets or sets the mode to use for stopping a time series acquisition.
        /// </summary>
        /// <value>
        /// The <see cref="TimeSeriesMode"/> representing the mode to use for stopping a time series acquisition.
        /// </value>
        public TimeSeriesMode StopMode
        {
            get
            {
                // Same lazy default as StartMode: the first item of this instance's own StopModes
                // list.
                if (this.stopMode == null)
                    this.stopMode = this.StopModes[0];

                return this.stopMode;
            }
            set
            {
                // Null is ignored, and the value is not required to come from StopModes.
                if (value != this.stopMode && value != null)
                {
                    this.stopMode = value;
                    this.OnRoutedPropertyChanged("StopMode", this);
                }
            }
        }

        /// <summary>
        /// Gets the collection of modes available when pausing a time series acquisition.
        /// </summary>
        /// <value>
        /// The <see cref="ReadOnlyObservableCollection{TimeSeriesMode}"/> of modes.
        /// </value>
        public ReadOnlyObservableCollection<TimeSeriesMode> PauseBeginModes
        {
            get
            {
                if (this.pauseBeginModes == null)
                    this.pauseBeginModes = this.InitializeReadOnlyCollection();

                return this.pauseBeginModes;
            }
        }

        /// <summary>
        /// Gets or sets the mode to use for pausing a time series acquisition.
        /// </summary>
        /// <value>
        /// The <see cref="TimeSeriesMode"/> representing the mode to use for pausing a time series acquisition.
        /// </value>
        public TimeSeriesMode PauseBeginMode
        {
            get
            {
                // Defaults to the manual item of PauseBeginModes on first read.
                if (this.pauseBeginMode == null)
                    this.pauseBeginMode = this.PauseBeginModes[0];

                return this.pauseBeginMode;
            }
            set
            {
                if (value != this.pauseBeginMode && value != null)
                {
                    this.pauseBeginMode = value;
                    this.OnRoutedPropertyChanged("PauseBeginMode", this);
                }
            }
        }

        /// <summary>
        /// Gets the collection of modes available when continuing a paused time series acquisition.
        /// </summary>
        /// <value>
        /// The <see cref="ReadOnlyObservableCollection{TimeSeriesMode}"/> of modes.
        /// </value>
        public ReadOnlyObservableCollection<TimeSeriesMode> PauseEndModes
        {
            get
            {
                if (this.pauseEndModes == null)
                    this.pauseEndModes = this.InitializeReadOnlyCollection();

                return this.pauseEndModes;
            }
        }

        /// <summary>
        /// Gets or sets the mode to use for continuing a paused time series acquisition.
        /// </summary>
        /// <value>
        /// The <see cref="TimeSeriesMode"/> representing the mode to use for continuing a paused time series acquisition.
        /// </value>
        public TimeSeriesMode PauseEndMode
        {
            get
            {
                // Defaults to the manual item of PauseEndModes on first read.
                if (this.pauseEndMode == null)
                    this.pauseEndMode = this.PauseEndModes[0];

                return this.pauseEndMode;
            }
            set
            {
                if (value != this.pauseEndMode && value != null)
                {
                    this.pauseEndMode = value;
                    this.OnRoutedPropertyChanged("PauseEndMode", this);
                }
            }
        }
        #endregion

        #region Switches
        
        /// <summary>
        /// Gets or sets the collection of switches which were setup for a time series acquisition.
        /// </summary>
        /// <value>
        /// The <see cref="TimeSeriesSwitchCollection"/> representing the collection of switches.
        /// </value>
        public TimeSeriesSwitchCollection Switches
        {
            get
            {
                // The field is set only here, so both handlers are attached exactly once.
                // Additions, removals and item changes are then re-raised as routed notifications.
                if (switches == null)
                {
                    switches = new TimeSeriesSwitchCollection();
                    switches.CollectionItemPropertyChanged += this.Switches_CollectionItemPropertyChanged;
                    switches.CollectionChanged += this.Switches_CollectionChanged;
                }

                return this.switches;
            }
        }
        #endregion

        #region Phase Tracks

        /// <summary>
        /// Gets or sets the collection of phase tracks defining phases within the time-lapsed series.
        /// </summary>
        /// <value>
        /// The <see cref="BindableObjectCollection{TimeSeriesPhaseTrack}"/> representing the collection of phase tracks.
        /// </value>
        public BindableObjectCollection<TimeSeriesPhaseTrack> PhaseTracks
        {
            get
            {
                // Created and wired once in the same way as Switches, using the PhaseTracks
                // handlers.
                if (phaseTracks == null)
                {
                    phaseTracks = new BindableObjectCollection<TimeSeriesPhaseTrack>();
                    phaseTracks.CollectionItemPropertyChanged += this.PhaseTracks_CollectionItemPropertyChanged;
                    phaseTracks.CollectionChanged += this.PhaseTracks_CollectionChanged;
                }

                return this.phaseTracks;
            }
        }
        #endregion
        #endregion

        #region Methods

        #region Static member

        /// <summary>
        /// A value of 1 or more goes through FromMilliseconds, which in .NET Framework rounds to
        /// whole milliseconds. Below 1, including negative values, the value is turned into
        /// truncated ticks to keep sub-millisecond precision. For example, 0.25 ms becomes 2500
        /// ticks.
        /// </summary>
        public static TimeSpan TimeSpanFromMilliseconds(double value)
        {
            if (value < 1)
                return TimeSpan.FromTicks((Int64)(value * TimeSpan.TicksPerMillisecond));
            else
                return TimeSpan.FromMilliseconds(value);
        }

        /// <summary>
        /// Returns a <see cref="TimeSpanUnitItem"/> object that contains the specified value and unit in a normalized format.
        /// </summary>
        /// <param name="value"><see cref="double"/> representing the value.</param>
        /// <param name="valueUnit"><see cref="TimeUnit"/> representing the unit of the value.</param>
        /// <returns>The <see cref="TimeSpanUnitItem"/> object.</returns>
        public static TimeSpanUnitItem GetTimeSpanUnitItem(double value, TimeUnit valueUnit)
        {
            if (valueUnit == TimeUnit.ms)
            {
                // Each branch clamps the value between TimeSpan.MinValue and just under
                // TimeSpan.MaxValue, in the branch's unit, before conversion. Out-of-range input
                // is therefore capped instead of overflowing. The unit is kept as
                // DefaultUnitFormat, which LoadFromXmlCore later compares with the enum name to
                // choose the unit again.
                TimeSpanUnitItem timeSpanItem = new TimeSpanUnitItem(TimeSpanFromMilliseconds(Math.Max(TimeSpan.MinValue.TotalMilliseconds, Math.Min(value, TimeSpan.MaxValue.TotalMilliseconds - 1))));
                timeSpanItem.DefaultUnitFormat = PropertyConverter.GetInvariantStringFromEnum(valueUnit);
                return timeSpanItem;
            }
            if (valueUnit == TimeUnit.s)
            {
                // For example, 1.5 Seconds gives a 1500 ms TimeSpan tagged with the Seconds unit.
                // Loading compares that tag with TimeUnit.s.ToString() and reads
                // TotalSeconds back as 1.5.
                TimeSpanUnitItem timeSpanItem = new TimeSpanUnitItem(TimeSpan.FromSeconds(Math.Max(TimeSpan.MinValue.TotalSeconds, Math.Min(value, TimeSpan.MaxValue.TotalSeconds - 1))));
                timeSpanItem.DefaultUnitFormat = PropertyConverter.GetInvariantStringFromEnum(valueUnit);
                return timeSpanItem;
            }
            if (valueUnit == TimeUnit.min)
            {
                TimeSpanUnitItem timeSpanItem = new TimeSpanUnitItem(TimeSpan.FromMinutes(Math.Max(TimeSpan.MinValue.TotalMinutes, Math.Min(value, TimeSpan.MaxValue.TotalMinutes - 1))));
                timeSpanItem.DefaultUnitFormat = PropertyConverter.GetInvariantStringFromEnum(valueUnit);
                return timeSpanItem;
            }
            if (valueUnit == TimeUnit.h)
            {
                TimeSpanUnitItem timeSpanItem = new TimeSpanUnitItem(TimeSpan.FromHours(Math.Max(TimeSpan.MinValue.TotalHours, Math.Min(value, TimeSpan.MaxValue.TotalHours - 1))));
                timeSpanItem.DefaultUnitFormat = PropertyConverter.GetInvariantStringFromEnum(valueUnit);
                return timeSpanItem;
            }
            if (valueUnit == TimeUnit.days)
            {
                TimeSpanUnitItem timeSpanItem = new TimeSpanUnitItem(TimeSpan.FromDays(Math.Max(TimeSpan.MinValue.TotalDays, Math.Min(value, TimeSpan.MaxValue.TotalDays - 1))));
                timeSpanItem.DefaultUnitFormat = PropertyConverter.GetInvariantStringFromEnum(valueUnit);
                return timeSpanItem;
            }
            else
            {
                // invalid unit
                return null;
            }
        }

        /// <summary>
        /// Mirrors the TimeUnit overload for the extended enum. Cycles matches none of the branches
        /// and yields null, so callers handle Cycles before calling this.
        /// </summary>
        public static TimeSpanUnitItem GetTimeSpanUnitItem(double value, TimeUnitExtended valueUnit)
        {
            if (valueUnit == TimeUnitExtended.ms)
            {
                TimeSpanUnitItem timeSpanItem = new TimeSpanUnitItem(TimeSpanFromMilliseconds(Math.Max(TimeSpan.MinValue.TotalMilliseconds, Math.Min(value, TimeSpan.MaxValue.TotalMilliseconds - 1))));
                timeSpanItem.DefaultUnitFormat = PropertyConverter.GetInvariantStringFromEnum(valueUnit);
                return timeSpanItem;
            }
            if (valueUnit == TimeUnitExtended.s)
            {
                TimeSpanUnitItem timeSpanItem = new TimeSpanUnitItem(TimeSpan.FromSeconds(Math.Max(TimeSpan.MinValue.TotalSeconds, Math.Min(value, TimeSpan.MaxValue.TotalSeconds - 1))));
                timeSpanItem.DefaultUnitFormat = PropertyConverter.GetInvariantStringFromEnum(valueUnit);
                return timeSpanItem;
            }
            if (valueUnit == TimeUnitExtended.min)
            {
                TimeSpanUnitItem timeSpanItem = new TimeSpanUnitItem(TimeSpan.FromMinutes(Math.Max(TimeSpan.MinValue.TotalMinutes, Math.Min(value, TimeSpan.MaxValue.TotalMinutes - 1))));
                timeSpanItem.DefaultUnitFormat = PropertyConverter.GetInvariantStringFromEnum(valueUnit);
                return timeSpanItem;
            }
            if (valueUnit == TimeUnitExtended.h)
            {
                TimeSpanUnitItem timeSpanItem = new TimeSpanUnitItem(TimeSpan.FromHours(Math.Max(TimeSpan.MinValue.TotalHours, Math.Min(value, TimeSpan.MaxValue.TotalHours - 1))));
                timeSpanItem.DefaultUnitFormat = PropertyConverter.GetInvariantStringFromEnum(valueUnit);
                return timeSpanItem;
            }
            if (valueUnit == TimeUnitExtended.days)
            {
                TimeSpanUnitItem timeSpanItem = new TimeSpanUnitItem(TimeSpan.FromDays(Math.Max(TimeSpan.MinValue.TotalDays, Math.Min(value, TimeSpan.MaxValue.TotalDays - 1))));
                timeSpanItem.DefaultUnitFormat = PropertyConverter.GetInvariantStringFromEnum(valueUnit);
                return timeSpanItem;
            }
            else
            {
                // invalid unit
                return null;
            }
        }
        #endregion

        #region Validation
        /// <summary>
        /// Validates the properties of this instance in regard to the passed experiment setup.
        /// </summary>
        /// <param name="parentExperiment">The parent experiment object which contains this DimensionSetup.</param>
        /// <param name="acquisitionBlock">The acquisition block which contains this DimensionSetup.</param>
        /// <returns>
        /// The <see cref="ValidationResult"/> result of the check for validity.
        /// </returns>
        public override ValidationResult Validate(HardwareExperiment parentExperiment, AcquisitionBlock acquisitionBlock)
        {
            // The default result is returned unchanged when the setup is inactive or no warning is
            // collected. Sub-setups are validated either way.
            ValidationResult result = new ValidationResult();
            if (this.IsActivated)
            {
                StringBuilder stringBuilder = new StringBuilder();

                // The pool lookup is skipped when there is no parent experiment or no name is
                // chosen. A name that is missing from the pool adds a warning line.
                if (!string.IsNullOrEmpty(this.BeforeHardwareSettingName) && parentExperiment != null && parentExperiment.HardwareSettingsPool.TryFindItemByName(this.BeforeHardwareSettingName) == null)
                    stringBuilder.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_TimeSeriesBeforeSettingNotAvailable", "The selected Before Setting '{0}' is not available within the experiments settings pool.", this.BeforeHardwareSettingName));

                if (!string.IsNullOrEmpty(this.AfterHardwareSettingName) && parentExperiment != null && parentExperiment.HardwareSettingsPool.TryFindItemByName(this.AfterHardwareSettingName) == null)
                    stringBuilder.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_TimeSeriesAfterSettingNotAvailable", "The selected After Setting '{0}' is not available within the experiments settings pool.", this.AfterHardwareSettingName));

                // Without a microscope instance, the IO card checks below cannot run, and one
                // general warning is added instead.
                if (Microscope.Instance == null)
                {
                    stringBuilder.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_TimeSeriesHardwareNotAvailable", "Triggering not possible because there is no microscope hardware available!"));
                }
                else
                {
                    // The private fields are checked here rather than the getters, so a mode that
                    // was never read or set stays null and is not reported. Each trigger mode then
                    // needs a device named "IOCard".
                    if (!Microscope.Instance.HasDevice("IOCard"))
                    {
                        // Check settings for trigger modes
                        if (this.startMode is TimeSeriesTriggerMode)
                            stringBuilder.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_TimeSeriesIOCardNotAvailableForStartMode", "StartMode trigger is not possible because there is no IO card hardware available!"));

                        if (this.stopMode is TimeSeriesTriggerMode)
                            stringBuilder.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_TimeSeriesIOCardNotAvailableForStopMode", "StopMode trigger is not possible because there is no IO card hardware available!"));

                        if (this.pauseBeginMode is TimeSeriesTriggerMode)
                            stringBuilder.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_TimeSeriesIOCardNotAvailableForPauseBeginMode", "PauseBeginMode trigger is not possible because there is no IO card hardware available!"));

                        if (this.pauseEndMode is TimeSeriesTriggerMode)
                            stringBuilder.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_TimeSeriesIOCardNotAvailableForPauseEndMode", "PauseEndMode trigger is not possible because there is no IO card hardware available!"));
                    }
                }

                // All warnings are joined, one per line, into a single invalid result. Validity is
                // therefore all or nothing for this setup's own checks.
                if (stringBuilder.Length > 0)
                {
                    result = new ValidationResult(false, stringBuilder.ToString());
                }
            }

            this.ValidateSubSetups(result, parentExperiment, acquisitionBlock);

            return result;
        }
        #endregion

        /// <summary>
        /// Gets the expected range for this dimension.
        /// </summary>
        /// <returns>The <see cref="ImageDimensionRange"/> representing the expected range for this dimension.</returns>
        public override ImageDimensionRange GetExpectedRange()
        {
            // An open-ended or as-fast-as-possible run has no fixed number of time points, so no
            // range is given.
            if (this.IsLongAsPossible || this.IsFastAsPossible)
            {
                // no way to know the expected number of time points
                return null;
            }

            int count;
            // Cycles give the count directly, for example 5 cycles give 5 points. A time duration
            // counts both ends: 10 s with a 2 s interval gives 10000/2000 + 1 = 6 points (t = 0,
            // 2, 4, 6, 8, 10), and 10 s with 3 s gives (int)3.33 + 1 = 4.
            if (this.DurationUnit == TimeUnitExtended.Cycles)
            {
                // calculate the number of time points by the settings
                count = (int)this.Duration;
            }
            else
            {
                // calculate the number of time points based on the ratio duration/interval
                double time = GetTimeSpanUnitItem(this.Duration, this.DurationUnit).TotalMilliseconds;
                double timeInterval = GetTimeSpanUnitItem(this.Interval, this.IntervalUnit).TotalMilliseconds;
                count = (int)(time / timeInterval) + 1;
            }

            // the range will start at t=0
            return new ImageDimensionRange(ImageDimension.T, 0, count);
        }

        public override object Clone()
        {
            // The order of assignments matters. DurationUnit comes before Duration so that
            // rounding uses the right unit, IsFastAsPossible comes before IsBurstMode so that the
            // burst setter is not ignored, and IntervalUnit comes before MinInterval and Interval.
            TimeSeriesSetup clone = new TimeSeriesSetup();
            SetClone(clone, this);

            clone.IsInteractive = this.IsInteractive;
            clone.IsLongAsPossible = this.IsLongAsPossible;
            clone.DurationUnit = this.DurationUnit;
            clone.Duration = this.Duration;
            clone.IsFastAsPossible = this.IsFastAsPossible;
            clone.IsBurstMode = this.IsBurstMode;
            clone.IntervalUnit = this.IntervalUnit;
            clone.MinInterval = this.MinInterval;
            clone.Interval = this.Interval;

            clone.BeforeHardwareSettingName = this.BeforeHardwareSettingName;
            clone.AfterHardwareSettingName = this.AfterHardwareSettingName;

            // The modes are copied, not shared, so editing the clone's modes leaves the original
            // unchanged. The copies are not items of the clone's own mode lists. Reading through
            // the getters also gives the source its default modes if none were set.
            clone.StartMode = this.StartMode.Clone() as TimeSeriesMode;
            clone.StopMode = this.StopMode.Clone() as TimeSeriesMode;
            clone.PauseBeginMode = this.PauseBeginMode.Clone() as TimeSeriesMode;
            clone.PauseEndMode = this.PauseEndMode.Clone() as TimeSeriesMode;

            // Reading this.Switches and this.PhaseTracks creates empty collections on the source
            // when they were still null. Each item is copied one by one, so the two setups share
            // no switch or phase track objects.
            foreach (TimeSeriesSwitch switchElement in this.Switches)
            {
                clone.Switches.Add(switchElement.Clone() as TimeSeriesSwitch);
            }

            foreach (TimeSeriesPhaseTrack phaseTrack in this.PhaseTracks)
            {
                clone.PhaseTracks.Add(phaseTrack.Clone() as TimeSeriesPhaseTrack);
            }

            return clone;
        }
        #region Load & Save
        /// <summary>
        /// Optional function for classes implementing IXPersistable interface, should load data from IXStorage, is called from LoadFromXml
        /// </summary>
        /// <param name="st">The IXStorage interface of the 'this' Element</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // The base state is loaded first, and then this class's own elements are read by name.
            base.LoadFromXmlCore(st);

            this.IsInteractive = st.GetElementValue("IsInteractive", true);

            // When both names are present, "Endless" takes priority over "IsLongAsPossible".
            // SaveToXmlCore writes only "IsLongAsPossible".
            if (st.HasElement("Endless"))
            {
                this.IsLongAsPossible = st.GetElementValue("Endless", false);
            }
            else
            {
                // use this if Endless does not exist
                this.IsLongAsPossible = st.GetElementValue("IsLongAsPossible", false);
            }

            // Children are scanned in order, and a later recognized child overwrites an earlier
            // one. A TimeSpan whose unit tag matches none of the branches leaves Duration and
            // DurationUnit unchanged.
            IXStorage timeSpanElement = st.GetElement("Duration");

            if (timeSpanElement != null && timeSpanElement.HasElements)
            {
                IXStorage[] cycleElements = timeSpanElement.GetElements();
                for (int i = 0; i < cycleElements.Length; i++)
                {
                    if (cycleElements[i].Name.Equals("TimeSpan", StringComparison.Ordinal))
                    {
                        TimeSpanUnitItem timeSpan = new TimeSpanUnitItem(new TimeSpan());
                        cycleElements[i].LoadElementData(timeSpan);

                        // The unit is set before the value so that the Duration setter rounds for
                        // that unit. For example, a 90-second span tagged Minutes loads as
                        // Duration 1.5 in Minutes.
                        if (timeSpan.DefaultUnitFormat == TimeUnitExtended.ms.ToString())
                        {
                            this.DurationUnit = TimeUnitExtended.ms;
                            this.Duration = timeSpan.TotalMilliseconds;
                        }
                        else if (timeSpan.DefaultUnitFormat == TimeUnitExtended.s.ToString())
                        {
                            this.DurationUnit = TimeUnitExtended.s;
                            this.Duration = timeSpan.TotalSeconds;
                        }
                        else if (timeSpan.DefaultUnitFormat == TimeUnitExtended.min.ToString())
                        {
                            this.DurationUnit = TimeUnitExtended.min;
                            this.Duration = timeSpan.TotalMinutes;
                        }
                        else if (timeSpan.DefaultUnitFormat == TimeUnitExtended.h.ToString())
                        {
                            this.DurationUnit = TimeUnitExtended.h;
                            this.Duration = timeSpan.TotalHours;
                        }
                        else if (timeSpan.DefaultUnitFormat == TimeUnitExtended.days.ToString())
                        {
                            this.DurationUnit = TimeUnitExtended.days;
                            this.Duration = timeSpan.TotalDays;
                        }
                    }
                    else if (cycleElements[i].Name.Equals("Cycles", StringComparison.Ordinal))
                    {
                        this.DurationUnit = TimeUnitExtended.Cycles;
                        // The stored cycle count is read as an integer. Because DurationUnit is
                        // already Cycles, the setter keeps it whole.
                        this.Duration = PropertyConverter.GetInt32FromString(cycleElements[i].Value, 1);
                    }
                }
            }

            // "AsFastAsPossible" takes priority over "IsFastAsPossible" in the same way as
            // "Endless" above.
            if (st.HasElement("AsFastAsPossible"))
            {
                this.IsFastAsPossible = st.GetElementValue("AsFastAsPossible", false);
            }
            else
            {
                // use this if AsFastAsPossible does not exist
                this.IsFastAsPossible = st.GetElementValue("IsFastAsPossible", false);
            }

            // Writes the field directly, bypassing the IsBurstMode setter. The flag is therefore
            // restored whatever order IsFastAsPossible was loaded in. IsBurstMode still reads
            // false unless fast mode is on.
            this.isBurstMode = st.GetElementValue("IsBurstMode", false);

            // Read the same way as Duration, but with TimeUnit and no cycle form.
            timeSpanElement = st.GetElement("Interval");

            if (timeSpanElement != null && timeSpanElement.HasElements)
            {
                IXStorage[] xElements = timeSpanElement.GetElements();
                for (int i = 0; i < xElements.Length; i++)
                {
                    if (xElements[i].Name.Equals("TimeSpan", StringComparison.Ordinal))
                    {
                        TimeSpanUnitItem timeSpan = new TimeSpanUnitItem(new TimeSpan());
                        xElements[i].LoadElementData(timeSpan);

                        if (timeSpan.DefaultUnitFormat == TimeUnit.ms.ToString())
                        {
                            this.IntervalUnit = TimeUnit.ms;
                            this.Interval = timeSpan.TotalMilliseconds;
                        }
                        else if (timeSpan.DefaultUnitFormat == TimeUnit.s.ToString())
                        {
                            this.IntervalUnit = TimeUnit.s;
                            this.Interval = timeSpan.TotalSeconds;
                        }
                        else if (timeSpan.DefaultUnitFormat == TimeUnit.min.ToString())
                        {
                            this.IntervalUnit = TimeUnit.min;
                            this.Interval = timeSpan.TotalMinutes;
                        }
                        else if (timeSpan.DefaultUnitFormat == TimeUnit.h.ToString())
                        {
                            this.IntervalUnit = TimeUnit.h;
                            this.Interval = timeSpan.TotalHours;
                        }
                        else if (timeSpan.DefaultUnitFormat == TimeUnit.days.ToString())
                        {
                            this.IntervalUnit = TimeUnit.days;
                            this.Interval = timeSpan.TotalDays;
                        }
                    }
                }
            }

            // A missing element loads as an empty string rather than null, which Validate treats
            // as no setting.
            this.BeforeHardwareSettingName = st.GetElementValue("BeforeHardwareSetting", string.Empty);
            this.AfterHardwareSettingName = st.GetElementValue("AfterHardwareSetting", string.Empty);

            // GetModeFromStorage loads data into the matching instance already in this setup's own
            // list. The chosen mode is therefore a list item whose changes are forwarded. A
            // missing element falls back to that list's manual mode.
            IXStorage startModeElement = st.GetElement("StartMode");
            this.StartMode = TimeSeriesSetup.GetModeFromStorage(startModeElement, this.StartModes);

            IXStorage stopModeElement = st.GetElement("StopMode");
            this.StopMode = TimeSeriesSetup.GetModeFromStorage(stopModeElement, this.StopModes);

            IXStorage pauseBeginModeElement = st.GetElement("PauseBeginMode");
            this.PauseBeginMode = TimeSeriesSetup.GetModeFromStorage(pauseBeginModeElement, this.PauseBeginModes);

            IXStorage pauseEndModeElement = st.GetElement("PauseEndMode");
            this.PauseEndMode = TimeSeriesSetup.GetModeFromStorage(pauseEndModeElement, this.PauseEndModes);

            IXStorage switchElement = st.GetElement("SwitchCollection");

            // Loaded switches are appended to any already present, and the 30-item limit counts
            // those as well. Further elements are skipped. Each switch is added to the collection
            // before its data is loaded.
            if (switchElement != null && switchElement.HasElements)
            {
                IXStorage[] switchSubElements = switchElement.GetElements();
                for (int i = 0; i < switchSubElements.Length; i++)
                {
                    TimeSeriesSwitch loadedSwitch = new TimeSeriesSwitch();
                    if (this.Switches.Count < 30)
                    {
                        this.Switches.Add(loadedSwitch);
                        switchSubElements[i].LoadElementData(loadedSwitch);
                    }
                }
            }

            IXStorage phaseTrackElement = st.GetElement("PhaseTracks");            
            if (phaseTrackElement != null && phaseTrackElement.HasElements)
            {
                // Phase tracks are appended without any limit, and each is added before its data
                // is loaded.
                IXStorage[] phaseTracks = phaseTrackElement.GetElements();

                for (int i = 0; i < phaseTracks.Length; i++)
                {
                    TimeSeriesPhaseTrack phaseTrack = new TimeSeriesPhaseTrack();

                    this.PhaseTracks.Add(phaseTrack);
                    phaseTracks[i].LoadElementData(phaseTrack);
                }
            }
        }

        /// <summary>
        /// Optional function for classes implementing IXPersistable interface, should save data to IXStorage, is called from SaveToXml
        /// </summary>
        /// <param name="st">The IXStorage interface of the 'this' Element</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Only the current element names are written, never "Endless" or "AsFastAsPossible".
            // IsBurstMode is saved through its getter, so a burst choice kept while fast mode is
            // off is saved as false and lost on reload.
            st.SetElementValue("IsInteractive", this.IsInteractive);
            st.SetElementValue("IsLongAsPossible", this.isLongAsPossible);
            st.SetElementValue("IsBurstMode", this.IsBurstMode);

            IXStorage timeSpanElement = st.AddElement("Duration");

            // A cycle count is saved as at least 1 and rounded away from zero. For example, 2.5
            // left in the field after switching units from Seconds is saved as 3, and 0 is saved
            // as 1.
            if (this.durationUnit == TimeUnitExtended.Cycles)
            {
                timeSpanElement.SetElementValue("Cycles", Math.Max(1, Math.Round(this.duration, 0, MidpointRounding.AwayFromZero)));
            }
            else
            {
                // A null item means the unit was not recognized. The Duration element then stays
                // empty, and loading leaves the duration as it was.
                TimeSpanUnitItem itemTimeSpan = GetTimeSpanUnitItem(this.duration, this.durationUnit);
                if (itemTimeSpan != null)
                    timeSpanElement.SaveAddElementData("TimeSpan", itemTimeSpan);
            }

            st.SetElementValue("IsFastAsPossible", this.isFastAsPossible);

            timeSpanElement = st.AddElement("Interval");

            TimeSpanUnitItem itemInterval = GetTimeSpanUnitItem(this.interval, this.intervalUnit);
            if (itemInterval != null)
                timeSpanElement.SaveAddElementData("TimeSpan", itemInterval);

            st.SetElementValue("BeforeHardwareSetting", this.beforeHardwareSettingName);
            st.SetElementValue("AfterHardwareSetting", this.afterHardwareSettingName);

            // The fields are read, not the getters, so a mode that was never chosen writes no
            // element. Loading then falls back to the manual mode, which the getter would have
            // given anyway. A mode type with no element name leaves an empty StartMode element.
            if (this.startMode != null)
            {
                IXStorage modeElement = st.AddElement("StartMode");
                String modeName = GetElementNameFromMode(this.startMode);
                if (!String.IsNullOrEmpty(modeName))
                {
                    modeElement.SaveAddElementData(modeName, this.startMode);
                }
            }

            if (this.stopMode != null)
            {
                IXStorage modeElement = st.AddElement("StopMode");
                String modeName = GetElementNameFromMode(this.stopMode);
                if (!String.IsNullOrEmpty(modeName))
                {
                    modeElement.SaveAddElementData(modeName, this.stopMode);
                }
            }

            if (this.pauseBeginMode != null)
            {
                IXStorage modeElement = st.AddElement("PauseBeginMode");
                String modeName = GetElementNameFromMode(this.pauseBeginMode);
                if (!String.IsNullOrEmpty(modeName))
                {
                    modeElement.SaveAddElementData(modeName, this.pauseBeginMode);
                }
            }

            if (this.pauseEndMode != null)
            {
                IXStorage modeElement = st.AddElement("PauseEndMode");
                String modeName = GetElementNameFromMode(this.pauseEndMode);
                if (!String.IsNullOrEmpty(modeName))
                {
                    modeElement.SaveAddElementData(modeName, this.pauseEndMode);
                }
            }
            
            // The switch collection is written once it has been created, even when empty. Phase
            // tracks are written only when there is at least one.
            if (this.switches != null)
            {
                IXStorage switchElement = st.AddElement("SwitchCollection");

                foreach (TimeSeriesSwitch switchItm in this.switches)
                {
                    switchElement.SaveAddElementData("Switch", switchItm);
                }
            }

            if (this.phaseTracks != null && this.phaseTracks.Count > 0)
            {
                IXStorage phaseTracksElement = st.AddElement("PhaseTracks");

                foreach (TimeSeriesPhaseTrack phaseTrack in this.phaseTracks)
                {
                    phaseTracksElement.SaveAddElementData("PhaseTrack", phaseTrack);
                }
            }

            // The base state is written after this class's own elements, the reverse of the load
            // order.
            base.SaveToXmlCore(st);
        }

        /// <summary>
        /// Gets the <see cref="TimeSeriesMode"/> from a certain <see cref="IXStorage"/> element.
        /// </summary>
        /// <param name="modeElement">The <see cref="IXStorage"/> element.</param>
        /// <param name="modes">The <see cref="ReadOnlyObservableCollection{TimeSeriesMode}"/> used to ensure non-default (external) switch sources (e.g. other triggers).</param>
        /// <returns>The <see cref="TimeSeriesMode"/> loaded from the element.</returns>
        private static TimeSeriesMode GetModeFromStorage(IXStorage modeElement, ReadOnlyObservableCollection<TimeSeriesMode> modes)
        {
            // Each child's name is compared with the element name of a fresh instance of each mode
            // type. The matching instance is taken from modes when given, or newly created
            // otherwise, and the child's data is loaded into it. The last recognized child wins.
            TimeSeriesMode mode = null;
            if (modeElement != null && modeElement.HasElements)
            {
                IXStorage[] modeSubElements = modeElement.GetElements();
                for (int i = 0; i < modeSubElements.Length; i++)
                {
                    if (modeSubElements[i].Name.Equals(GetElementNameFromMode(new TimeSeriesManualMode()), StringComparison.Ordinal))
                    {
                        TimeSeriesManualMode manualModeElement = null;
                        if (modes != null)
                            manualModeElement = GetModeFromReadOnlyCollection<TimeSeriesManualMode>(modes) as TimeSeriesManualMode;
                        else
                            manualModeElement = new TimeSeriesManualMode();

                        if (manualModeElement != null)
                        {
                            modeSubElements[i].LoadElementData(manualModeElement);

                            mode = manualModeElement;
                        }
                    }
                    else if (modeSubElements[i].Name.Equals(GetElementNameFromMode(new TimeSeriesTimeOfDayMode()), StringComparison.Ordinal))
                    {
                        TimeSeriesTimeOfDayMode timeOfDayModeElement = null;
                        if (modes != null)
                            timeOfDayModeElement = GetModeFromReadOnlyCollection<TimeSeriesTimeOfDayMode>(modes) as TimeSeriesTimeOfDayMode;
                        else
                            timeOfDayModeElement = new TimeSeriesTimeOfDayMode();

                        if (timeOfDayModeElement != null)
                        {
                            modeSubElements[i].LoadElementData(timeOfDayModeElement);

                            mode = timeOfDayModeElement;
                        }
                    }
                    else if (modeSubElements[i].Name.Equals(GetElementNameFromMode(new TimeSeriesDelayMode()), StringComparison.Ordinal))
                    {
                        TimeSeriesDelayMode delayModeElement = null;
                        if (modes != null)
                            delayModeElement = GetModeFromReadOnlyCollection<TimeSeriesDelayMode>(modes) as TimeSeriesDelayMode;
                        else
                            delayModeElement = new TimeSeriesDelayMode();

                        if (delayModeElement != null)
                        {
                            modeSubElements[i].LoadElementData(delayModeElement);

                            mode = delayModeElement;
                        }
                    }
                    else if (modeSubElements[i].Name.Equals(GetElementNameFromMode(new TimeSeriesTriggerMode()), StringComparison.Ordinal))
                    {
                        TimeSeriesTriggerMode triggerModeElement = null;
                        if (modes != null)
                            triggerModeElement = GetModeFromReadOnlyCollection<TimeSeriesTriggerMode>(modes) as TimeSeriesTriggerMode;
                        else
                            triggerModeElement = new TimeSeriesTriggerMode();

                        if (triggerModeElement != null)
                        {
                            modeSubElements[i].LoadElementData(triggerModeElement);

                            mode = triggerModeElement;
                        }
                    }
                }
            }

            // With no recognized child, the manual mode from modes is used. If modes is null this
            // gives null, and the mode setters ignore null, so the previous mode stays. Every
            // caller in this class passes a list.
            if (mode == null)
                mode = GetModeFromReadOnlyCollection<TimeSeriesManualMode>(modes) as TimeSeriesManualMode;

            return mode;
        }

        /// <summary>
        /// Gets the name of an <see cref="IXStorage"/> element from a certain <see cref="TimeSeriesMode"/>.
        /// </summary>
        /// <param name="mode">The <see cref="TimeSeriesMode"/>.</param>
        /// <returns>The name of an <see cref="IXStorage"/> element.</returns>
        private static string GetElementNameFromMode(TimeSeriesMode mode)
        {
            // These names are used both when saving and when loading through GetModeFromStorage,
            // so changing one breaks reading of stored setups. Any other mode type gets an empty
            // name, and SaveToXmlCore then writes no child for it.
            if (mode is TimeSeriesManualMode)
                return "Manual";

            if (mode is TimeSeriesTimeOfDayMode)
                return "AtTimeOfDay";

            if (mode is TimeSeriesDelayMode)
                return "AfterDelay";

            if (mode is TimeSeriesTriggerMode)
                return "OnTrigger";

            return string.Empty;
        }

        /// <summary>
        /// Returns the first item whose runtime type is T or derives from T, or null when the list
        /// is null or has no such item.
        /// </summary>
        private static TimeSeriesMode GetModeFromReadOnlyCollection<T>(ReadOnlyObservableCollection<TimeSeriesMode> modes)
        {
            if (modes != null)
            {
                foreach (TimeSeriesMode mode in modes)
                {
                    if (mode is T)
                        return mode;
                }
            }

            return null;
        }

        /// <summary>
        /// Initializes the read only part of this observable collection.
        /// </summary>
        /// <returns>The <see cref="ReadOnlyObservableCollection{T}"/> filled with default values.</returns>
        private ReadOnlyObservableCollection<TimeSeriesMode> InitializeReadOnlyCollection()
        {
            // The order is fixed. Manual must stay first because the mode getters default to item
            // 0. Every mode's PropertyChanged is forwarded, so editing a list item's settings
            // raises a routed notification on this setup.
            ObservableCollection<TimeSeriesMode> collection = new ObservableCollection<TimeSeriesMode>();

            TimeSeriesManualMode manualMode = new TimeSeriesManualMode();
            manualMode.PropertyChanged += new PropertyChangedEventHandler(this.Mode_PropertyChanged);
            collection.Add(manualMode);

            TimeSeriesTimeOfDayMode atTimeOfDayMode = new TimeSeriesTimeOfDayMode();
            atTimeOfDayMode.PropertyChanged += new PropertyChangedEventHandler(this.Mode_PropertyChanged);
            collection.Add(atTimeOfDayMode);

            TimeSeriesDelayMode afterDelayMode = new TimeSeriesDelayMode();
            afterDelayMode.PropertyChanged += new PropertyChangedEventHandler(this.Mode_PropertyChanged);
            collection.Add(afterDelayMode);

            TimeSeriesTriggerMode triggerMode = new TimeSeriesTriggerMode();
            triggerMode.PropertyChanged += new PropertyChangedEventHandler(this.Mode_PropertyChanged);
            collection.Add(triggerMode);

            return new ReadOnlyObservableCollection<TimeSeriesMode>(collection);
        }
        #endregion

        #region Completion
        private void Mode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The notification name joins the mode's runtime type name and the changed property
            // with an underscore, for example "TimeSeriesDelayMode_" followed by the property
            // name. The setup itself is given as the source.
            this.OnRoutedPropertyChanged("" + sender.GetType().Name + "_" + e.PropertyName, this);
        }

        private void Switches_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove, move or reset of the switch list is reported under the single name
            // "Switches".
            this.OnRoutedPropertyChanged("Switches", this);
        }

        void Switches_CollectionItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Unlike mode changes, item changes pass on the changed switch as the source, with
            // "Switch_" before the property name.
            this.OnRoutedPropertyChanged("Switch_" + e.PropertyName, sender);
        }

        private void PhaseTracks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reports any structural change to the phase-track list under the name "PhaseTracks".
            this.OnRoutedPropertyChanged("PhaseTracks", this);
        }

        void PhaseTracks_CollectionItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Passes on the changed phase track as the source, with "PhaseTrack_" before the
            // property name.
            this.OnRoutedPropertyChanged("PhaseTrack_" + e.PropertyName, sender);
        }
        #endregion

        #endregion
    }
}
