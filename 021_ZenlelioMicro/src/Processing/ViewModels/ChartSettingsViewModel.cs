/*
 * Holds a chart's axis, tick, marker and timeline settings as change-notifying properties for
 * binding. Axis and tick values keep companion limit properties in step: setting a minimum raises
 * the allowed floor of the maximum by one small step, and setting a maximum lowers the ceiling of
 * the minimum. Time values are kept both as numbers in the current x-axis unit and as TimeSpans
 * converted through PhysiologyHelper, so they can be read back in whatever unit is current later.
 * The timeline position and its maximum are mirrored both ways with a shared
 * CommonTimeLineParameter, and equality guards in the setters end the mirroring and the
 * unit-to-item pairing.
 */
using System.Collections.Generic;
using Zenlelio.Micro;
using Zenlelio.Micro.Data;
using System;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// Every setter compares before assigning and raises PropertyChanged only on a real change;
    /// several setters also rely on that check to stop calls that come back to them.
    /// </summary>
    public class ChartSettingsViewModel : ExtendedViewModelBase
    {
        #region Members

        /// <summary>
        /// Unit choices for the x axis, filled once in InitializeSettings; their order matters
        /// because XAxisUnitItem falls back to index 0.
        /// </summary>
        private MetadataListItemCollection xAxisUnitItems;
        private TimeUnit xAxisUnit;
        /// <summary>
        /// Starts as a fresh item rather than null so the XAxisUnitItem getter can test its Value
        /// and fall back to the first unit entry.
        /// </summary>
        private MetadataListItem xAxisUnitItem = new MetadataListItem();
        private string xAxisCaption;
        private double xAxisMinValue;
        /// <summary>
        /// Ceiling for the x-axis minimum, kept one XAxisSmallChange below XAxisMaxValue by that
        /// property's setter.
        /// </summary>
        private double maxXAxisMinValue;
        private double minXAxisMinValue;
        private double xAxisMaxValue;
        /// <summary>
        /// Upper limits start at Double.MaxValue, so the maximum has no upper bound until a caller
        /// narrows it.
        /// </summary>
        private double maxXAxisMaxValue = Double.MaxValue;
        /// <summary>
        /// Floor for the x-axis maximum, kept one XAxisSmallChange above XAxisMinValue; e.g. a
        /// minimum of 10 with step 1 gives 11.
        /// </summary>
        private double minXAxisMaxValue;

        private double yAxisLeftMinValue;
        private double maxYAxisMinValue;
        /// <summary>
        /// Double.MinValue is the most negative double, so the left y minimum has no lower bound by
        /// default, unlike the x minimum, whose floor starts at 0.
        /// </summary>
        private double minYAxisMinValue = Double.MinValue;
        private double yAxisLeftMaxValue;
        private double maxYAxisMaxValue = Double.MaxValue;
        private double minYAxisMaxValue;

        private double yAxisRightMinValue;
        private double yAxisRightMaxValue;

        private string yAxisLeftCaption = string.Empty;
        private string yAxisRightCaption = string.Empty;
        private bool yAxisLeftVisible = true;
        private bool yAxisRightVisible = false;

        /// <summary>
        /// Step between an axis minimum and the lowest allowed maximum; changing it later does not
        /// recompute limits already derived from it.
        /// </summary>
        private double xAxisSmallChange = 1.0;
        private double yAxisSmallChange = 1.0;

        private AxisScalingType xAxisScalingType = AxisScalingType.Auto;
        private AxisScalingType yAxisLeftScalingType = AxisScalingType.Auto;
        private AxisScalingType yAxisRightScalingType = AxisScalingType.Auto;
        private AxisUnitType xAxisUnitType = AxisUnitType.Auto;

        private TickSettingType tickSettingType = TickSettingType.Auto;
        /// <summary>
        /// Tick counts and their limits; SetTickSettings fills the limits from an axis range, and
        /// the count setters keep the major count above the minimum count.
        /// </summary>
        private int tickSettingMinimum;
        private int tickSettingMinimumMin;
        private int tickSettingMinimumMax;
        private int tickSettingMajor;
        private int tickSettingMajorMin;
        /// <summary>
        /// Starts at int.MaxValue, so the major tick count has no upper bound until SetTickSettings
        /// runs.
        /// </summary>
        private int tickSettingMajorMax = int.MaxValue;

        private bool hideMarkers = false;
        /// <summary>
        /// MarkersValues replaces the list by reference; edits inside the same list raise no
        /// notification.
        /// </summary>
        private List<ChartMarkerData> markersValues;
        private ChartSensitiveArea selectedChartArea;
        /// <summary>
        /// Starts as an empty list; the SelectedRoisId setter clears this instance when it replaces
        /// it.
        /// </summary>
        private List<string> selectedRoisId = new List<string>();
        private bool applyAxisSettingsGlobaly;

        private bool isTimeLineEnabled = true;
        private bool isTimeLineMoving = false;
        /// <summary>
        /// Position in current x-axis units; the unit-independent copy is TimeLineTime.
        /// </summary>
        private double timeLinePosition;

        /// <summary>
        /// Range size in current x-axis units; the TimeSpan copy is SelectedTimeRange.
        /// </summary>
        private double selectedTimeRangeSize = 5;

        /// <summary>
        /// Starts at double.MaxValue, meaning no upper limit on the timeline position until one is
        /// set here or arrives from CommonTimeLineParameter.
        /// </summary>
        private double timeLinePositionMaxium = double.MaxValue;

        /// <summary>
        /// Created on the first read of CommonTimeLineParameter, so it is null only before that
        /// getter runs or after null is assigned.
        /// </summary>
        private CommonTimeLineParameter commonTimeLineParameter;

        private bool hasSelectionRangeConsistentOpacity = true;

        #endregion

        #region Constructor

        /// <summary>
        /// The unit items must exist before any binding reads XAxisUnitItem or sets XAxisUnit,
        /// because those index into or loop over them.
        /// </summary>
        public ChartSettingsViewModel()
        {
            InitializeSettings();
        }

        #endregion

        #region Public Properties

        public double SelectedTimeRangeSize
        {
            get
            {
                return this.selectedTimeRangeSize;
            }
            set
            {
                if ( this.selectedTimeRangeSize != value)
                {
                    this.selectedTimeRangeSize = value;
                    // Also stores the size as a TimeSpan in the current unit, so
                    // GetCurrentTimeRangeSelectionSize can convert it back in whatever unit is
                    // current later; SelectedTimeRange raises no change event of its own.
                    this.SelectedTimeRange = PhysiologyHelper.ConvertToTimeSpan(value, this.XAxisUnit);

                    OnPropertyChanged("SelectedTimeRangeSize");
                }
            }
        }

        public CommonTimeLineParameter CommonTimeLineParameter
        {
            get
            {
                // Creates the shared parameter on demand and subscribes at once, so its changes
                // reach this view model even when none was assigned.
                if (commonTimeLineParameter == null)
                {
                    commonTimeLineParameter = new CommonTimeLineParameter();
                    commonTimeLineParameter.PropertyChanged += OnCommonTimeLineParameterPropertyChanged;
                }
                return commonTimeLineParameter;
            }

            set
            {
                // Moves the subscription from the old parameter to the new one; after null is
                // assigned there is none, and the next read creates a fresh parameter.
                if (commonTimeLineParameter != value)
                {
                    if (commonTimeLineParameter != null)
                    {
                        commonTimeLineParameter.PropertyChanged -= OnCommonTimeLineParameterPropertyChanged;
                    }

                    commonTimeLineParameter = value;

                    if (commonTimeLineParameter != null)
                    {
                        commonTimeLineParameter.PropertyChanged += OnCommonTimeLineParameterPropertyChanged;
                    }
                }
            }
        }

        public double TimeLinePosition
        {
            get
            {
                return timeLinePosition;
            }
            set
            {
                if (timeLinePosition != value)
                {
                    // The field is set before pushing to the shared parameter. If the parameter
                    // reports the change back through OnCommonTimeLineParameterPropertyChanged,
                    // the handler assigns the same value and the equality check above ends the
                    // round trip.
                    this.timeLinePosition = value;
                    this.CommonTimeLineParameter.TimeLinePosition = value;
                    // Keeps a TimeSpan copy converted with the current unit;
                    // GetCurrentTimeLinePosition converts it back with whatever unit is current
                    // when it is called.
                    this.TimeLineTime = PhysiologyHelper.ConvertToTimeSpan(value, this.XAxisUnit);

                    OnPropertyChanged("TimeLinePosition");
                }
            }
        }

        public double TimeLinePositionMaxium
        {
            get
            {
                return timeLinePositionMaxium;
            }
            set
            {
                if (timeLinePositionMaxium != value)
                {
                    // Assigned before the push to the shared parameter for the same reason as
                    // TimeLinePosition: an echoed change then meets the equality check.
                    this.timeLinePositionMaxium = value;

                    this.CommonTimeLineParameter.TimeLinePositionMaxium = value;

                    OnPropertyChanged("TimeLinePositionMaxium");
                }
            }
        }

        public bool HasSelectionRangeConsistentOpacity
        {
            get
            {
                return hasSelectionRangeConsistentOpacity;
            }
            set
            {
                if (hasSelectionRangeConsistentOpacity != value)
                {
                    hasSelectionRangeConsistentOpacity = value;
                    OnPropertyChanged("HasSelectionRangeConsistentOpacity");
                }
            }
        }

        /// <summary>
        /// Written only by the TimeLinePosition setter here, and it raises no change notification.
        /// </summary>
        public TimeSpan TimeLineTime
        {
            get;set;
        }

        /// <summary>
        /// Written by the SelectedTimeRangeSize setter, with no change notification.
        /// </summary>
        public TimeSpan SelectedTimeRange
        {
            get;set;
        }

        public bool IsTimeLineEnabled
        {
            get
            {
                return isTimeLineEnabled;
            }
            set
            {
                if (isTimeLineEnabled != value)
                {
                    isTimeLineEnabled = value;
                    OnPropertyChanged("IsTimeLineEnabled");
                }
            }
        }

        public bool IsTimeLineMoving
        {
            get
            {
                return isTimeLineMoving;
            }
            set
            {
                if (isTimeLineMoving != value)
                {
                    isTimeLineMoving = value;
                    OnPropertyChanged("IsTimeLineMoving");
                }
            }
        }

        private bool timeLineAffectsRender = true;

        public bool TimeLineAffectsRender
        {
            get
            {
                return timeLineAffectsRender;
            }
            set
            {
                if (timeLineAffectsRender!=value)
                {
                    timeLineAffectsRender = value;
                    OnPropertyChanged("TimeLineAffectsRender");
                }
            }
        }

        public bool HideMarkers
        {
            get
            {
                return this.hideMarkers;
            }
            set
            {
                if(this.hideMarkers != value)
                {
                    this.hideMarkers = value;
                    this.OnPropertyChanged("HideMarkers");
                }
            }
        }

        public ChartSensitiveArea SelectedChartArea
        {
            get
            {
                return this.selectedChartArea;
            }
            set
            {
                if (this.selectedChartArea != value)
                {
                    this.selectedChartArea = value;
                    OnPropertyChanged("SelectedChartArea");
                }
            }
        }

        public string XAxisCaption
        {
            get
            {
                // A null or empty caption, including one assigned through the setter, is replaced
                // on read by the localized default; that replacement raises no notification.
                if (string.IsNullOrEmpty(this.xAxisCaption))
                {
                    this.xAxisCaption = Localizer.Instance.GetString("Physiology_Time", "locTime");
                }
                return this.xAxisCaption;
            }
            set
            {
                // Ordinal comparison, so captions that differ only in case count as a change.
                if (!String.Equals(this.xAxisCaption, value, StringComparison.Ordinal))
                {
                    this.xAxisCaption = value;
                    OnPropertyChanged("XAxisCaption");
                }
            }
        }

        /// <summary>
        /// Same fallback as XAxisCaption, here with the localized intensity caption.
        /// </summary>
        public string YAxisLeftCaption
        {
            get
            {
                if (string.IsNullOrEmpty(this.yAxisLeftCaption))
                {
                    this.yAxisLeftCaption = Localizer.Instance.GetString("Physiology_Intensity", "locIntensity");
                }
                return this.yAxisLeftCaption;
            }
            set
            {
                if (!String.Equals(this.yAxisLeftCaption, value, StringComparison.Ordinal))
                {
                    this.yAxisLeftCaption = value;
                    OnPropertyChanged("YAxisLeftCaption");
                }
            }
        }

        public MetadataListItemCollection XAxisUnitItems
        {
            // Read-only: the collection is built once in InitializeSettings and never replaced.
            get { return this.xAxisUnitItems; }
        }

        public MetadataListItem XAxisUnitItem
        {
            get
            {
                // An item without a Value falls back to the first unit entry, milliseconds as
                // added in InitializeSettings, and that fallback is stored without notification.
                if (this.xAxisUnitItem == null || this.xAxisUnitItem.Value==null)
                {
                    this.xAxisUnitItem = this.XAxisUnitItems[0];
                }
                return this.xAxisUnitItem;
            }
            set
            {
                if (this.xAxisUnitItem != value)
                {
                    // Stored before XAxisUnit is set: that setter looks up the matching item and
                    // assigns XAxisUnitItem again, which then finds the same item and stops.
                    this.xAxisUnitItem = value;
                    // A null item is stored but leaves XAxisUnit unchanged.
                    if (this.xAxisUnitItem!=null)
                    {
                        this.XAxisUnit = (TimeUnit)this.xAxisUnitItem.Value;
                    }
                    OnPropertyChanged("XAxisUnitItem");
                }
            }
        }

        public TimeUnit XAxisUnit
        {
            get { return this.xAxisUnit; }
            set
            {
                if (this.xAxisUnit != value)
                {
                    // Min and max times are taken with the old unit, before the field changes, so
                    // they record the range as it was entered; XAxisMinValue and XAxisMaxValue
                    // keep their numbers.
                    XAxisMinTime = PhysiologyHelper.ConvertToTimeSpan(XAxisMinValue, this.xAxisUnit);
                    XAxisMaxTime = PhysiologyHelper.ConvertToTimeSpan(XAxisMaxValue, this.xAxisUnit);
                    this.xAxisUnit = value;
                    // Keeps the selected item in step with the unit; XAxisUnitItem's setter calls
                    // back here, but the unit is already stored, so the equality check stops it.
                    // If no item holds the unit, the item stays as it was.
                    foreach (var unitItem in this.XAxisUnitItems)
                    {
                        if((TimeUnit)unitItem.Value==value)
                        {
                            this.XAxisUnitItem = unitItem;
                            break;
                        }
                    }
                    OnPropertyChanged("XAxisUnit");
                }
            }
        }

        /// <summary>
        /// Set by XAxisUnit and InitializeSettings from the numeric range, without change
        /// notification.
        /// </summary>
        public TimeSpan XAxisMinTime
        {
            get;set;
        }

        public TimeSpan XAxisMaxTime
        {
            get;set;
        }

        public AxisScalingType XAxisScalingType
        {
            get { return this.xAxisScalingType; }
            set
            {
                if (this.xAxisScalingType != value)
                {
                    this.xAxisScalingType = value;
                    OnPropertyChanged("XAxisScalingType");
                    // Entering Fixed re-raises the current bounds so bound editors show them;
                    // unlike the y axes, no spacing between them is enforced here.
                    if (XAxisScalingType==AxisScalingType.Fixed)
                    {
                        OnPropertyChanged("XAxisMinValue");
                        OnPropertyChanged("XAxisMaxValue");
                    }
                }
            }
        }

        public AxisScalingType LastXAxisScalingType { get;set;}

        public AxisScalingType YAxisLeftScalingType
        {
            get { return this.yAxisLeftScalingType; }
            set
            {
                if (this.yAxisLeftScalingType != value)
                {
                    this.yAxisLeftScalingType = value;
                    // Raised before the bounds are adjusted, so a listener reacting to Fixed may
                    // still see an equal minimum and maximum.
                    OnPropertyChanged("YAxisLeftScalingType");
                    if (this.yAxisLeftScalingType == AxisScalingType.Fixed)
                    {
                        //make sure that max value is greater then min
                        if (Math.Abs(this.YAxisLeftMaxValue - this.YAxisLeftMinValue) < double.Epsilon)
                        {
                            // Values closer than double.Epsilon count as equal; e.g. min 0 and max
                            // 0 with step 1 become max 1, and the YAxisLeftMaxValue setter then
                            // also sets MaxYAxisMinValue to 0.
                            this.YAxisLeftMaxValue = this.YAxisLeftMinValue + this.YAxisSmallChange;
                            this.MinYAxisMaxValue = this.YAxisLeftMaxValue;
                        }
                        // Re-raised even when nothing changed, so bound editors refresh when Fixed
                        // mode shows them.
                        OnPropertyChanged("YAxisLeftMinValue");
                        OnPropertyChanged("YAxisLeftMaxValue");
                    }
                }
            }
        }

        public AxisUnitType XAxisUnitType
        {
            get { return this.xAxisUnitType; }
            set
            {
                if (this.xAxisUnitType != value)
                {
                    this.xAxisUnitType = value;
                    OnPropertyChanged("XAxisUnitType");
                }
            }
        }

        public TickSettingType TickSettingType
        {
            get { return this.tickSettingType; }
            set
            {
                if (this.tickSettingType != value)
                {
                    this.tickSettingType = value;
                    OnPropertyChanged("TickSettingType");
                }
            }
        }

        public double XAxisMinValue
        {
            get { return this.xAxisMinValue; }
            set
            {
                if (this.xAxisMinValue != value)
                {
                    this.xAxisMinValue = value;
                    // Keeps the maximum's floor one step above the minimum; e.g. min 10 with
                    // XAxisSmallChange 1 sets MinXAxisMaxValue to 11.
                    this.MinXAxisMaxValue = value + this.XAxisSmallChange;
                    OnPropertyChanged("XAxisMinValue");
                }
            }
        }

        public double MinXAxisMaxValue
        {
            get { return this.minXAxisMaxValue; }
            set
            {
                if (this.minXAxisMaxValue != value)
                {
                    this.minXAxisMaxValue = value;
                    OnPropertyChanged("MinXAxisMaxValue");
                }
            }
        }

        public double MinYAxisMaxValue
        {
            get { return this.minYAxisMaxValue; }
            set
            {
                if (this.minYAxisMaxValue != value)
                {
                    this.minYAxisMaxValue = value;
                    OnPropertyChanged("MinYAxisMaxValue");
                }
            }
        }

        public double MaxXAxisMinValue
        {
            get { return this.maxXAxisMinValue; }
            set
            {
                if (this.maxXAxisMinValue != value)
                {
                    this.maxXAxisMinValue = value;
                    OnPropertyChanged("MaxXAxisMinValue");
                }
            }
        }

        public double MinXAxisMinValue
        {
            get { return this.minXAxisMinValue; }
            set
            {
                if (this.minXAxisMinValue != value)
                {
                    this.minXAxisMinValue = value;
                    OnPropertyChanged("MinXAxisMinValue");
                }
            }
        }

        public double MaxXAxisMaxValue
        {
            get { return this.maxXAxisMaxValue; }
            set
            {
                if (this.maxXAxisMaxValue != value)
                {
                    this.maxXAxisMaxValue = value;
                    OnPropertyChanged("MaxXAxisMaxValue");
                }
            }
        }

        public double YAxisLeftMinValue
        {
            get { return this.yAxisLeftMinValue; }
            set
            {
                if (this.yAxisLeftMinValue != value)
                {
                    this.yAxisLeftMinValue = value;
                    // Same rule for the left y axis, using YAxisSmallChange: a minimum of -5 with
                    // step 1 gives the maximum a floor of -4.
                    this.MinYAxisMaxValue = value + this.YAxisSmallChange;
                    OnPropertyChanged("YAxisLeftMinValue");
                }
            }
        }

        public double MaxYAxisMinValue
        {
            get { return this.maxYAxisMinValue; }
            set
            {
                if (this.maxYAxisMinValue != value)
                {
                    this.maxYAxisMinValue = value;
                    OnPropertyChanged("MaxYAxisMinValue");
                }
            }
        }

        public double MinYAxisMinValue
        {
            get { return this.minYAxisMinValue; }
            set
            {
                if (this.minYAxisMinValue != value)
                {
                    this.minYAxisMinValue = value;
                    OnPropertyChanged("MinYAxisMinValue");
                }
            }
        }

        public double XAxisMaxValue
        {
            get { return this.xAxisMaxValue; }
            set
            {
                if (this.xAxisMaxValue != value)
                {
                    this.xAxisMaxValue = value;
                    // Keeps the minimum's ceiling one step below the maximum; e.g. max 100 with
                    // step 1 gives MaxXAxisMinValue 99. Together with the minimum's setter this
                    // keeps at least one step between the two when editors respect these limits.
                    this.MaxXAxisMinValue = value - this.XAxisSmallChange;
                    OnPropertyChanged("XAxisMaxValue");
                }
            }
        }

        public double YAxisLeftMaxValue
        {
            get { return this.yAxisLeftMaxValue; }
            set
            {
                if (this.yAxisLeftMaxValue != value)
                {
                    this.yAxisLeftMaxValue = value;
                    // Lowers the left minimum's ceiling to one YAxisSmallChange below the new
                    // maximum.
                    this.MaxYAxisMinValue = value - this.YAxisSmallChange;
                    OnPropertyChanged("YAxisLeftMaxValue");
                }
            }
        }

        public double MaxYAxisMaxValue
        {
            get { return this.maxYAxisMaxValue; }
            set
            {
                if (this.maxYAxisMaxValue != value)
                {
                    this.maxYAxisMaxValue = value;
                    OnPropertyChanged("MaxYAxisMaxValue");
                }
            }
        }

        /// <summary>
        /// Unlike the left axis, the right-axis bounds derive no companion limits.
        /// </summary>
        public double YAxisRightMinValue
        {
            get { return this.yAxisRightMinValue; }
            set
            {
                if (this.yAxisRightMinValue != value)
                {
                    this.yAxisRightMinValue = value;
                    OnPropertyChanged("YAxisRightMinValue");
                }
            }
        }

        public double YAxisRightMaxValue
        {
            get { return this.yAxisRightMaxValue; }
            set
            {
                if (this.yAxisRightMaxValue != value)
                {
                    this.yAxisRightMaxValue = value;
                    OnPropertyChanged("YAxisRightMaxValue");
                }
            }
        }

        public AxisScalingType YAxisRightScalingType
        {
            get { return this.yAxisRightScalingType; }
            set
            {
                if (this.yAxisRightScalingType != value)
                {
                    this.yAxisRightScalingType = value;
                    OnPropertyChanged("YAxisRightScalingType");
                    if (this.yAxisRightScalingType == AxisScalingType.Fixed)
                    {
                        //make sure that max value is greater then min
                        if (Math.Abs(this.YAxisRightMaxValue - this.YAxisRightMinValue) < double.Epsilon)
                        {
                            // As on the left axis, equal bounds are separated by one
                            // YAxisSmallChange when Fixed is chosen, and the new maximum is also
                            // written to MinYAxisMaxValue.
                            this.YAxisRightMaxValue = this.YAxisRightMinValue + this.YAxisSmallChange;
                            this.MinYAxisMaxValue = this.YAxisRightMaxValue;
                        }
                        OnPropertyChanged("YAxisRightMinValue");
                        OnPropertyChanged("YAxisRightMaxValue");
                    }
                }
            }
        }

        public string YAxisRightCaption
        {
            // No localized fallback here: an empty right caption stays empty.
            get { return this.yAxisRightCaption; }
            set
            {
                if (!String.Equals(this.yAxisRightCaption, value, StringComparison.Ordinal))
                {
                    this.yAxisRightCaption = value;
                    OnPropertyChanged("YAxisRightCaption");
                }
            }
        }

        public bool YAxisLeftVisible
        {
            get { return this.yAxisLeftVisible; }
            set
            {
                if (this.yAxisLeftVisible != value)
                {
                    this.yAxisLeftVisible = value;
                    OnPropertyChanged("YAxisLeftVisible");
                }
            }
        }

        public bool YAxisRightVisible
        {
            get { return this.yAxisRightVisible; }
            set
            {
                if (this.yAxisRightVisible != value)
                {
                    this.yAxisRightVisible = value;
                    OnPropertyChanged("YAxisRightVisible");
                }
            }
        }

        public double XAxisSmallChange
        {
            get { return this.xAxisSmallChange; }
            set
            {
                if (this.xAxisSmallChange != value)
                {
                    this.xAxisSmallChange = value;
                    OnPropertyChanged("XAxisSmallChange");
                }
            }
        }

        public double YAxisSmallChange
        {
            get { return this.yAxisSmallChange; }
            set
            {
                if (this.yAxisSmallChange != value)
                {
                    this.yAxisSmallChange = value;
                    OnPropertyChanged("YAxisSmallChange");
                }
            }
        }

        /// <summary>
        /// Shares the tickSettingType field with TickSettingType, so either one sets the same mode,
        /// but each raises change notification only under its own name.
        /// </summary>
        public TickSettingType TickSettingsType
        {
            get { return this.tickSettingType; }
            set
            {
                if (this.tickSettingType != value)
                {
                    this.tickSettingType = value;
                    OnPropertyChanged("TickSettingsType");
                }
            }
        }

        public int TickSettingMinimum
        {
            get { return this.tickSettingMinimum; }
            set
            {
                if (this.tickSettingMinimum != value)
                {
                    this.tickSettingMinimum = value;
                    // The major count must exceed the minimum count: e.g. a minimum of 4 sets
                    // TickSettingMajorMin to 5.
                    this.TickSettingMajorMin = value + 1;
                    OnPropertyChanged("TickSettingMinimum");
                }
            }
        }

        public int TickSettingMinimumMin
        {
            get { return this.tickSettingMinimumMin; }
            set
            {
                if (this.tickSettingMinimumMin != value)
                {
                    this.tickSettingMinimumMin = value;
                    OnPropertyChanged("TickSettingMinimumMin");
                }
            }
        }

        public int TickSettingMinimumMax
        {
            get { return this.tickSettingMinimumMax; }
            set
            {
                if (this.tickSettingMinimumMax != value)
                {
                    this.tickSettingMinimumMax = value;
                    OnPropertyChanged("TickSettingMinimumMax");
                }
            }
        }

        public int TickSettingMajor
        {
            get { return this.tickSettingMajor; }
            set
            {
                if (this.tickSettingMajor != value)
                {
                    this.tickSettingMajor = value;
                    // The mirror rule: a major count of 10 sets TickSettingMinimumMax to 9.
                    this.TickSettingMinimumMax = value - 1;
                    OnPropertyChanged("TickSettingMajor");
                }
            }
        }

        public int TickSettingMajorMin
        {
            get { return this.tickSettingMajorMin; }
            set
            {
                if (this.tickSettingMajorMin != value)
                {
                    this.tickSettingMajorMin = value;
                    OnPropertyChanged("TickSettingMajorMin");
                }
            }
        }

        public int TickSettingMajorMax
        {
            get { return this.tickSettingMajorMax; }
            set
            {
                if (this.tickSettingMajorMax != value)
                {
                    this.tickSettingMajorMax = value;
                    OnPropertyChanged("TickSettingMajorMax");
                }
            }
        }

        public bool ApplyAxisSettingsGlobaly
        {
            get { return this.applyAxisSettingsGlobaly; }
            set
            {
                if (this.applyAxisSettingsGlobaly != value)
                {
                    this.applyAxisSettingsGlobaly = value;
                    OnPropertyChanged("ApplyAxisSettingsGlobaly");
                }
            }
        }

        public List<ChartMarkerData> MarkersValues
        {
            get
            {
                return this.markersValues;
            }
            set
            {
                if (this.markersValues != value)
                {
                    this.markersValues = value;
                    OnPropertyChanged("MarkersValues");
                }
            }
        }

        public List<string> SelectedRoisId
        {
            get { return this.selectedRoisId; }
            set
            {
                // A different list replaces the current one after the current one is emptied, so
                // any other holder of the old instance sees it cleared; while the field is null,
                // every assignment is ignored.
                if (this.selectedRoisId != null)
                {
                    if (this.selectedRoisId != value)
                    {
                        this.selectedRoisId.Clear();
                        this.selectedRoisId = value;
                        OnPropertyChanged("SelectedRoisId");
                    }
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// The Set* methods route mode changes through the property setters, so the equality checks
        /// and side effects, such as the Fixed-mode bound handling, apply.
        /// </summary>
        public void SetXScalingAuto()
        {
            this.XAxisScalingType = AxisScalingType.Auto;
        }

        public void SetXScalingNormalized()
        {
            this.XAxisScalingType = AxisScalingType.Normalized;
        }

        public void SetXAxisScalingFixed() 
        {
            this.XAxisScalingType = AxisScalingType.Fixed;
        }

        public void SetYAxisScalingAuto()
        {
            this.YAxisLeftScalingType = AxisScalingType.Auto;
        }

        public void SetYAxisScalingNormalized()
        {
            this.YAxisLeftScalingType = AxisScalingType.Normalized;
        }

        public void SetYAxisScalingFixed() 
        {
            // Switching to Fixed also separates equal left-axis bounds, through
            // YAxisLeftScalingType.
            this.YAxisLeftScalingType = AxisScalingType.Fixed;
        }

        public void SetYAxisRightScalingAuto()
        {
            this.YAxisRightScalingType = AxisScalingType.Auto;
        }

        public void SetYAxisRightScalingNormalized()
        {
            this.YAxisRightScalingType = AxisScalingType.Normalized;
        }

        public void SetYAxisRightScalingFixed() 
        {
            this.YAxisRightScalingType = AxisScalingType.Fixed;
        }

        public void SetXAxisUnitsFixed()
        {
            this.XAxisUnitType = AxisUnitType.Fixed;
        }

        public void SetXAxisUnitsAuto()
        {
            this.XAxisUnitType = AxisUnitType.Auto;
        }

        public void SetTickSettingsAuto()
        {
            this.TickSettingType = TickSettingType.Auto;
        }

        public void SetTickSettingsFixed()
        {
            this.TickSettingType = TickSettingType.Fixed;
        }

        public void SetTickSettings(double axisMinValue, double axisMaxValue)
        {
            // The span is cast to int before dividing, so fractions drop first: min 0 and max 23.7
            // give a span of 23, maxima of 23 and minima of 23 / 5 = 4. A reversed range gives
            // negatives, e.g. min 10 and max 0 give -10 and -2. The limits are set directly, so
            // TickSettingMinimum and TickSettingMajor keep their values even if they now fall
            // outside them.
            this.TickSettingMinimumMax = (int)(axisMaxValue - axisMinValue);
            this.TickSettingMinimumMin = (int)(axisMaxValue - axisMinValue) / 5;
            this.TickSettingMajorMax = (int)(axisMaxValue - axisMinValue);
            this.TickSettingMajorMin = (int)(axisMaxValue - axisMinValue) / 5;
        }

        public double GetCurrentTimeRangeSelectionSize()
        {
            // Converts the stored TimeSpan with the unit current at call time, not the unit in
            // force when the size was set.
            return PhysiologyHelper.ConverTimeSpan(SelectedTimeRange, XAxisUnit);
        }

        public double GetCurrentTimeLinePosition()
        {
            // The same for the timeline: TimeLineTime is expressed in the current XAxisUnit.
            return PhysiologyHelper.ConverTimeSpan(TimeLineTime, XAxisUnit);
        }

        #endregion

        #region Private Methods

        private void InitializeSettings()
        {
            // The items hold TimeUnit values that XAxisUnit and XAxisUnitItem cast back from
            // Value; the first entry serves as the default in XAxisUnitItem.
            this.xAxisUnitItems = new MetadataListItemCollection();
            this.xAxisUnitItems.Add(new MetadataListItem(TimeUnit.ms, "ms", "Physiology_TimeUnitMilliseconds"));
            this.xAxisUnitItems.Add(new MetadataListItem(TimeUnit.s, "s", "Physiology_TimeUnitSeconds"));
            this.xAxisUnitItems.Add(new MetadataListItem(TimeUnit.min, "min", "Physiology_TimeUnitMinutes"));
            this.xAxisUnitItems.Add(new MetadataListItem(TimeUnit.h, "hrs", "Physiology_TimeUnitHours"));
            // Both times come from the fields' default values and default unit, since nothing has
            // been assigned yet.
            XAxisMinTime = PhysiologyHelper.ConvertToTimeSpan(XAxisMinValue, this.xAxisUnit);
            XAxisMaxTime = PhysiologyHelper.ConvertToTimeSpan(XAxisMaxValue, this.xAxisUnit);
        }

        private void OnCommonTimeLineParameterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CommonTimeLineParameter parameter = sender as CommonTimeLineParameter;
            // Events from any sender of another type are ignored.
            if(parameter == null) { return; }
            if (e.PropertyName == "TimeLinePosition")
            {
                // Goes through the property rather than the field, so TimeLineTime and the change
                // notification update; the setter's equality check turns an echo of this view
                // model's own write into a no-op.
                this.TimeLinePosition = parameter.TimeLinePosition;
            }
            else if (e.PropertyName == "TimeLinePositionMaxium")
            {
                // Same path for the maximum; other parameter properties are not mirrored.
                this.TimeLinePositionMaxium = parameter.TimeLinePositionMaxium;
            }
        }

        #endregion

    }
}
