/*
 * Coordinates a time-series measurement display made of one chart per image channel, a composite
 * chart over all channels, an optional ratio chart, per-channel tables plus an "all channels"
 * table, and a time-line view. Initialize builds the chart view models from the image's channel
 * count and creates the measurement accessor. Measurement and ROI events, hooked up through the
 * Register methods, then either append single samples during acquisition or queue full chart and
 * table refreshes onto the dispatcher captured in the constructor. The channel and composite
 * charts share one main ChartSettingsViewModel. The ratio chart and the time line each own
 * separate settings, into which the event handlers copy axis, unit, tick and marker values. X-axis
 * range changes flow in both directions between the charts and the time-line selection, and guards
 * stop the time line's own settings from feeding back into that loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public class DataSplitDisplayViewModel : ExtendedViewModelBase
    {
        #region Fields

        private ObservableCollection<MeasurementTableViewModel> tableViewModels;
        private ImageDimensionRange displayTimeRange;
        private ChartSettingsViewModel chartSettingsViewModel;
        private bool isFocused;
        private bool isTableDisplayEnabled;
        private bool showTable;
        /// <summary>
        /// Starts true. It is passed to TimeLineViewModel.SetTimeLinePosition on every update, and
        /// SetDisplayRange(int) applies its range only when this is false or no experiment is
        /// running.
        /// </summary>
        private bool followAcquisition = true;
        private bool isAxisRangeSettingEnabled = true;
        /// <summary>
        /// Holds the channel charts in channel order, then the composite chart, then the ratio
        /// chart if there is one. GetChartViewModel indexes this list by position, so the order
        /// must be kept.
        /// </summary>
        private Collection<MeasurementChartViewModel> chartViewModels = new Collection<MeasurementChartViewModel>();
        private bool isRatioChartVisible = true;
        /// <summary>
        /// Nullable so the getter can defer the default to the license check until the first read.
        /// </summary>
        private bool? isTimeLineViewVisible;
        private bool isMarkerSwitchVisible = true;
        private Collection<int> markers;
        private Collection<int> switches;
        private MeasurementTableViewModel selectedTableViewModel;
        /// <summary>
        /// Created through PhysiologyHelper.SetTimer in OnTableViewModelPropertyChanged. While it
        /// is enabled, further table selection changes do not schedule another column sync.
        /// </summary>
        private DispatcherTimer selectionSyncTimer;
        private DataDisplayTest dataDisplayTest;
        private Collection<int> selectedTableRows;
        private Collection<string> selectedTableColumns;
        private TimeLineViewModel timeLineViewModel;
        /// <summary>
        /// True only around the TimePoint-driven SetTimeLinePosition call, so
        /// OnTimeLineViewModelPropertyChanged does not re-raise TimeLinePosition for that change.
        /// </summary>
        private bool isTimeLinePositionChangedByTimeDimensionAspect;
        /// <summary>
        /// Stays null until first read or set. The getter then falls back to the main
        /// ChartSettingsViewModel.
        /// </summary>
        private ChartSettingsViewModel activeChartSettingsViewModel;
        /// <summary>
        /// Every queued chart and table update below goes through BeginInvoke on this dispatcher,
        /// so those updates run on the thread that constructed the instance.
        /// </summary>
        private Dispatcher creatingDispatcher;
        private bool isXAxisUnitChangeable = true;
        private bool isRatioViewVisible = true;
        /// <summary>
        /// Keeps the ratio chart after EnableRatioChartView(false) removes it. Re-enabling then
        /// restores the same instance, with its settings, instead of building a new one.
        /// </summary>
        private MeasurementChartViewModel lastRatioChartViewModel;

        #endregion

        #region Constructors

        public DataSplitDisplayViewModel()
        {
            // The instance must be constructed on a thread that owns a Dispatcher, normally the UI
            // thread. Dispatcher.FromThread returns null otherwise, and every later BeginInvoke in
            // the update methods would then fail.
            creatingDispatcher = Dispatcher.FromThread(Thread.CurrentThread);
        }

        #endregion

        #region Properties

        public ImageDocument ImageData { get; set; }

        /// <summary>
        /// Returns the live collection and has no setter. CreateRatioChartViewModel and
        /// EnableRatioChartView add and remove entries through it directly.
        /// </summary>
        public Collection<MeasurementChartViewModel> ChartViewModels
        {
            get { return chartViewModels; }
        }

        /// <summary>
        /// Created once and never replaced, so bindings keep the same ObservableCollection while
        /// SetTableViewModels clears and refills it.
        /// </summary>
        public ObservableCollection<MeasurementTableViewModel> TableViewModels
        {
            get
            {
                if (tableViewModels == null)
                {
                    tableViewModels = new ObservableCollection<MeasurementTableViewModel>();
                }
                return tableViewModels;
            }
        }

        /// <summary>
        /// Created on first access. Its composite chart settings then copy the current x-axis unit
        /// and take the CommonTimeLineParameter of the main settings. Reading this property
        /// therefore also forces the main ChartSettingsViewModel into existence.
        /// </summary>
        public TimeLineViewModel TimeLineViewModel
        {
            get
            {
                if (timeLineViewModel == null)
                {
                    timeLineViewModel = new TimeLineViewModel();
                    timeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.XAxisUnit = ChartSettingsViewModel.XAxisUnit;
                    timeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.CommonTimeLineParameter = ChartSettingsViewModel.CommonTimeLineParameter;
                }

                return timeLineViewModel;
            }
        }

        public bool FollowAcquisition
        {
            get
            {
                return followAcquisition;
            }
            set
            {
                if (followAcquisition != value)
                {
                    followAcquisition = value;
                    OnPropertyChanged("FollowAcquisition");
                }
            }
        }

        public Collection<int> SelectedTableRows
        {
            get
            {
                return selectedTableRows;
            }
            set
            {
                if (selectedTableRows != value)
                {
                    selectedTableRows = value;
                    OnPropertyChanged("SelectedTableRows");
                }
            }
        }

        public Collection<string> SelectedTableColumns
        {
            get
            {
                return selectedTableColumns;
            }
            set
            {
                if (selectedTableColumns != value)
                {
                    selectedTableColumns = value;
                    OnPropertyChanged("SelectedTableColumns");
                }
            }
        }

        public ImageDimensionRange DisplayTimeRange
        {
            get
            {
                if (displayTimeRange == null)
                {
                    // Defaults to time points 0 through 19 (start 0, size 20) on the T dimension.
                    // SetDisplayRange(int) later moves Start in place to center this window.
                    displayTimeRange = new ImageDimensionRange(ImageDimension.T, 0, 20);
                }

                return displayTimeRange;
            }
            set
            {
                if (displayTimeRange != value)
                {
                    displayTimeRange = value;
                    OnPropertyChanged("DisplayTimeRange");
                }
            }
        }

        public DataDisplayTest DataDisplayTest
        {
            get
            {
                if (dataDisplayTest == null)
                {
                    // Built with a reference back to this instance.
                    dataDisplayTest = new DataDisplayTest(this);
                }
                return dataDisplayTest;
            }
        }

        public bool IsAxisRangeSettingEnabled
        {
            get
            {
                return isAxisRangeSettingEnabled;
            }
            set
            {
                // No change notification is raised, so bound views do not see updates to this
                // flag.
                isAxisRangeSettingEnabled = value;
            }
        }

        public ChartSettingsViewModel ActiveChartSettingsViewModel
        {
            // Switching detaches the previous active settings and attaches the new ones. The main
            // ChartSettingsViewModel is excluded on both sides because its own getter and setter
            // manage its subscription; this avoids detaching it here or subscribing it twice.
            set
            {
                if (activeChartSettingsViewModel != value)
                {
                    if (activeChartSettingsViewModel != null && 
                        activeChartSettingsViewModel != ChartSettingsViewModel)
                    {
                        activeChartSettingsViewModel.PropertyChanged -= OnChartSettingsViewModelPropertyChanged;
                    }

                    activeChartSettingsViewModel = value;

                    if (activeChartSettingsViewModel != null && 
                        activeChartSettingsViewModel != ChartSettingsViewModel)
                    {
                        // Removing before adding leaves exactly one subscription even if the
                        // instance was already attached.
                        activeChartSettingsViewModel.PropertyChanged -= OnChartSettingsViewModelPropertyChanged;
                        activeChartSettingsViewModel.PropertyChanged += OnChartSettingsViewModelPropertyChanged;
                    }

                    OnPropertyChanged("ActiveChartSettingsViewModel");
                }
            }

            get
            {
                if (activeChartSettingsViewModel == null)
                {
                    activeChartSettingsViewModel = ChartSettingsViewModel;
                }

                return activeChartSettingsViewModel;
            }
        }

        public ChartSettingsViewModel ChartSettingsViewModel
        {
            get
            {
                // Both this lazy creation and the setter attach
                // OnChartSettingsViewModelPropertyChanged. Whichever instance is current therefore
                // drives the ratio-chart mirroring and the axis and unit handling, and a replaced
                // instance is detached first.
                if (chartSettingsViewModel == null)
                {
                    chartSettingsViewModel = new ChartSettingsViewModel();
                    chartSettingsViewModel.PropertyChanged += OnChartSettingsViewModelPropertyChanged;
                }

                return chartSettingsViewModel;
            }
            set
            {
                if (chartSettingsViewModel != value)
                {
                    if (chartSettingsViewModel != null)
                    {
                        chartSettingsViewModel.PropertyChanged -= OnChartSettingsViewModelPropertyChanged;
                    }

                    chartSettingsViewModel = value;

                    if (chartSettingsViewModel != null)
                    {
                        chartSettingsViewModel.PropertyChanged += OnChartSettingsViewModelPropertyChanged;
                    }

                    OnPropertyChanged("ChartSettingsViewModel");
                }
            }
        }

        public bool IsFocused
        {
            get
            {
                return isFocused;
            }
            set
            {
                if (isFocused != value)
                {
                   // OnFocusChanged runs before the notification, so the tables' grid context
                   // menus already follow the new focus state when listeners react.
                   isFocused = value;
                   OnFocusChanged();
                   OnPropertyChanged("IsFocused");
                }
            }
        }

        public bool IsTableDisplayEnabled
        {
            get
            {
                return isTableDisplayEnabled;
            }
            set
            {
                if (isTableDisplayEnabled != value)
                {
                    // Enabling rebuilds the tables from ImageData, which does nothing while
                    // ImageData is null. Disabling keeps the existing tables; the update loops
                    // simply skip them while the flag is false.
                    isTableDisplayEnabled = value;

                    // Create measurement table view models when table display is enabled.

                    if (isTableDisplayEnabled)
                    {
                        SetTableViewModels();
                    }

                    OnPropertyChanged("IsTableDisplayEnabled");
                }
            }
        }

        public bool ShowTable
        {
            get
            {
                return showTable;
            }
            set
            {
                if (showTable != value)
                {
                    // OnShowTableChanged pushes the new value into every table before listeners
                    // are notified.
                    showTable = value;
                    OnShowTableChanged();
                    OnPropertyChanged("ShowTable");
                }
            }
        }

        public Collection<int> Markers
        {
            get
            {
                // Created empty on first read. The setter replaces the reference and notifies; it
                // does not merge.
                if (markers == null)
                {
                    markers = new Collection<int>();
                }

                return markers;
            }
            set
            {
                if (markers != value)
                {
                    markers = value;
                    OnPropertyChanged("Markers");
                }
            }
        }

        public Collection<int> Switches
        {
            get
            {
                if (switches == null)
                {
                    // Created empty on first read, the same way as Markers.
                    switches = new Collection<int>();
                }

                return switches;
            }
            set
            {
                if (switches != value)
                {
                    switches = value;
                    OnPropertyChanged("Switches");
                }
            }
        }

        public bool IsRatioChartVisible
        {
            get
            {
                return isRatioChartVisible;
            }
           set
            {
                if (isRatioChartVisible != value)
                {
                    // The private UpdateDisplayData reads this flag to decide whether ratios are
                    // recalculated before the charts refresh.
                    isRatioChartVisible = value;

                    // The ratio options view shall be shown with the ratio chart
                    TimeLineViewModel.IsRatioChartVisible = value;
                    IsRatioViewVisible = value;

                    OnPropertyChanged("IsRatioChartVisible");
                }
            }
        }

        public bool IsRatioViewVisible
        {
            get
            {
                return isRatioViewVisible;
            }

            set
            {
                if (isRatioViewVisible != value)
                {
                    isRatioViewVisible = value;

                    OnPropertyChanged("IsRatioViewVisible");
                }
            }
        }

        public bool IsMarkerSwitchVisible
        {
            get
            {
                return isMarkerSwitchVisible;
            }
            set
            {
                if (isMarkerSwitchVisible != value)
                {
                    isMarkerSwitchVisible = value;
                    OnPropertyChanged("IsMarkerSwitchVisible");
                }
            }
        }

        public bool IsTimeLineViewEnabled
        {
            get
            {
                // Re-evaluated from the license on every read. EnableTimeLineView raises the
                // change notification for it.
                return ZENLicensor.Instance.IsEnabledPhysiology;
            }
        }

        public bool IsTimeLineViewVisible
        {
            get
            {
                // On the first read the visibility defaults to the physiology license flag. After
                // that, only the setter changes it.
                if (isTimeLineViewVisible == null)
                {
                    isTimeLineViewVisible = ZENLicensor.Instance.IsEnabledPhysiology;
                }
                return isTimeLineViewVisible.Value;
            }

            set
            {
                if (isTimeLineViewVisible != value)
                {
                    isTimeLineViewVisible = value;

                    // Hiding saves the current scaling type and forces Fixed; showing restores the
                    // saved type. Example: Custom, then hide (Fixed, last = Custom), then show
                    // (Custom again).
                    if (!value)
                    {
                        ChartSettingsViewModel.LastXAxisScalingType = ChartSettingsViewModel.XAxisScalingType;
                        ChartSettingsViewModel.XAxisScalingType = AxisScalingType.Fixed;
                    }
                    else
                    {
                        ChartSettingsViewModel.XAxisScalingType = ChartSettingsViewModel.LastXAxisScalingType;
                    }

                    OnPropertyChanged("IsTimeLineViewVisible");
                }
            }
        }

        public MeasurementTableViewModel SelectedTableViewModel
        {
            get
            {
                return selectedTableViewModel;
            }
            set
            {
                if (selectedTableViewModel != value)
                {
                    // OnSelectedTableViewModelChanged runs before the notification.
                    selectedTableViewModel = value;
                    OnSelectedTableViewModelChanged();
                    OnPropertyChanged("SelectedTableViewModel");
                }
            }
        }

        public bool IsXAxisUnitChangeable
        {
            get
            {
                return isXAxisUnitChangeable;
            }

            set
            {
                if (isXAxisUnitChangeable != value)
                {
                    // Initialize sets this to false while an experiment is running on the
                    // document.
                    isXAxisUnitChangeable = value;
                    OnPropertyChanged("IsXAxisUnitChangeable");
                }
            }
        }

        /// <summary>
        /// Assigned in SetChartViewModels. It spans every channel and shares the main settings, and
        /// it is excluded from the y-axis range calculation. SetXAxisSmallChange and the private
        /// UpdateDisplayData dereference it, so Initialize must have run first.
        /// </summary>
        public MeasurementChartViewModel CompositeChartViewModel { get; set; }

        /// <summary>
        /// Null unless a ratio chart exists. Most methods copy axis, tick and marker settings into
        /// it only when it is non-null.
        /// </summary>
        public MeasurementChartViewModel RatioChartViewModel { get; set; }

        /// <summary>
        /// Created in Initialize. The measurement handlers, UpdateEventMarkers and the update loops
        /// dereference it, so Initialize must run before any measurement event arrives.
        /// </summary>
        public PhysiologyMeasurementAccessor PhysiologyMeasurementAccessor { get; set; }

        #endregion

        #region Public Methods

        public void Initialize(ImageDocument imageDocument, RatioSetup ratioSetup, IList<ChannelSetup> availableChannels)
        {
            // The charts are built first, because the accessor and the time line work alongside
            // them. The x-axis unit is locked while an experiment runs on this document.
            SetChartViewModels(imageDocument, ratioSetup);

            TimeLineViewModel.Initialize(imageDocument);

            PhysiologyMeasurementAccessor = new PhysiologyMeasurementAccessor(ratioSetup, null, availableChannels);

            IsXAxisUnitChangeable = !ExperimentHelper.IsExperimentRunning(imageDocument);
        }

        /// <summary>
        /// The document is used only as a null guard. The series are cleared on the view models
        /// that already exist, which are not rebuilt.
        /// </summary>
        public void InitializeDisplayData(ImageDocument imageDocument)
        {
            if (imageDocument == null)
            {
                return;
            }

            InitializeDisplayData();
        }

        /// <summary>
        /// Indexes ChartViewModels by position. Ids 0 to channelCount-1 give the channel charts,
        /// channelCount gives the composite, and channelCount+1 gives the ratio chart when present.
        /// Any out-of-range id returns null.
        /// </summary>
        public MeasurementChartViewModel GetChartViewModel(int channelId)
        {
            if (channelId >= 0 && channelId < chartViewModels.Count)
            {
                return chartViewModels[channelId];
            }

            return null;
        }

        public void RegisterMeasurementChangedEvent(PhysiologyMeasurementViewModel physiologyMeasurementViewModel)
        {
            if (physiologyMeasurementViewModel != null)
            {
                // Removing before adding keeps a single subscription when the same view model is
                // registered repeatedly. PhysiologyMeasurementOperator must be non-null here.
                physiologyMeasurementViewModel.RoisChanged -= OnPhysiologyMeasurementViewModelRoisChanged;
                physiologyMeasurementViewModel.RoisChanged += OnPhysiologyMeasurementViewModelRoisChanged;

                physiologyMeasurementViewModel.PhysiologyMeasurementOperator.MeasurementChanged -= OnPhysiologyMeasuremenChanged;
                physiologyMeasurementViewModel.PhysiologyMeasurementOperator.MeasurementChanged += OnPhysiologyMeasuremenChanged;
            }
        }

        public void UnregisterMeasurementChangedEvent(PhysiologyMeasurementViewModel physiologyMeasurementViewModel)
        {
            if (physiologyMeasurementViewModel != null)
            {
                physiologyMeasurementViewModel.RoisChanged -= OnPhysiologyMeasurementViewModelRoisChanged;

                physiologyMeasurementViewModel.PhysiologyMeasurementOperator.MeasurementChanged -= OnPhysiologyMeasuremenChanged;
            }
        }

        public void RegisterPropertyChangedEvent(RatioOptionsViewModel ratioOptionsViewModel)
        {
            if (ratioOptionsViewModel != null)
            {
                // Uses the same remove-then-add pattern, so repeated registration does not cause
                // duplicate RecalculateRatio handling.
                ratioOptionsViewModel.PropertyChanged -= OnRatioOptionsViewModelPropertyChanged;
                ratioOptionsViewModel.PropertyChanged += OnRatioOptionsViewModelPropertyChanged;
            }
        }

        public void UnregisterPropertyChangedEvent(RatioOptionsViewModel ratioOptionsViewModel)
        {
            if (ratioOptionsViewModel != null)
            {
                ratioOptionsViewModel.PropertyChanged -= OnRatioOptionsViewModelPropertyChanged;
            }
        }

        public void OnImageDataChanged(ImageDocument oldImage, ImageDocument newImage, SubsetBounds currentImageAccessorBounds)
        {
            // A null new image means the display is being torn down. Handlers for the tables, the
            // chart settings and the time line are detached, and the time line is uninitialized
            // for the old image. ImageData keeps its previous value in this case.
            if (newImage == null)
            {
                UnregisterPropertyChangedEvents(oldImage);
                return;
            }

            // With a new image, the tables are enabled only when no experiment runs on it.
            // Enabling them triggers SetTableViewModels, which reads ImageData, so ImageData must
            // be assigned first.
            ImageData = newImage;

            // Hide the table during image acquisition
            IsTableDisplayEnabled = !ExperimentHelper.IsExperimentRunning(newImage);
        }

        public void SetDisplayRange(ImageDimensionRange timeRange)
        {
            // Converts the time points to axis values first, then fits the y-axis to the data
            // currently in the charts.
            SetXAxisRange(timeRange);
            SetYAxisRange();
        }

        public void SetCurrentDisplayRange()
        {
            // Centers the window on the time-line position, with its start clamped at 0 (see
            // GetCurrentTimeRangeSelection).
            var currentRange = GetCurrentTimeRangeSelection();
            SetDisplayRange(currentRange.Item1, currentRange.Item2);
        }

        public void SetDisplayRange(double start, double size)
        {
            var dt = new TimingSection(this, 3, "SetDisplayRange");
            // Applies only under Custom scaling; under other scaling types the axis limits are
            // left unchanged. Example: start 2 and size 4 set min 2 and max 6 on both the main
            // settings and the ratio chart settings.
            if (ChartSettingsViewModel.XAxisScalingType != AxisScalingType.Custom)
            {
                return;
            }

            ChartSettingsViewModel.XAxisMinValue = start;
            ChartSettingsViewModel.XAxisMaxValue = start + size;
            ChartSettingsViewModel.RaisePropertyChanged("XAxisMinValue");
            ChartSettingsViewModel.RaisePropertyChanged("XAxisMaxValue");

            if (RatioChartViewModel != null)
            {
                RatioChartViewModel.ChartSettingsViewModel.XAxisMinValue = ChartSettingsViewModel.XAxisMinValue;
                RatioChartViewModel.ChartSettingsViewModel.XAxisMaxValue = ChartSettingsViewModel.XAxisMaxValue;
                RatioChartViewModel.ChartSettingsViewModel.RaisePropertyChanged("XAxisMinValue");
                RatioChartViewModel.ChartSettingsViewModel.RaisePropertyChanged("XAxisMaxValue");
            }

            dt.Stop();
        }

        public void SetXAxisRange(ImageDimensionRange timeRange)
        {
            if (timeRange == null)
            {
                return;
            }

            double xAxisMinValue = ChartSettingsViewModel.XAxisMinValue;
            // Relative time of the first displayed point, measured from time point 0 in the
            // current x-axis unit. GetRelativeTime returns double.MinValue when the image has no
            // timing for it.
            xAxisMinValue = PhysiologyHelper.GetRelativeTime(ImageData, 0, timeRange.Start, ChartSettingsViewModel.XAxisUnit);

            if (xAxisMinValue == double.MinValue)
            {
                // Can't get time information from image
                return;
            }

            ChartSettingsViewModel.XAxisMinValue = xAxisMinValue;

            // The range end is inclusive: Start + Size - 1. Example: start 10 and size 5 give time
            // point 14.
            var xAxisMaxValue = PhysiologyHelper.GetRelativeTime(ImageData, 0, timeRange.Start + timeRange.Size - 1, ChartSettingsViewModel.XAxisUnit);

            if (xAxisMaxValue == double.MinValue)
            {
                // If end point time is not available, use selection size to calculate end point
                xAxisMaxValue = PhysiologyHelper.GetRelativeTime(ImageData, timeRange.Start, timeRange.Start + 1, ChartSettingsViewModel.XAxisUnit);

                if (xAxisMaxValue != double.MinValue)
                {
                    ChartSettingsViewModel.XAxisMaxValue = xAxisMinValue + xAxisMaxValue * timeRange.Size;
                }
            }
            else
            {
                ChartSettingsViewModel.XAxisMaxValue = xAxisMaxValue;
            }

            // Make sure that all axis values are the same
            if (RatioChartViewModel != null)
            {
                RatioChartViewModel.ChartSettingsViewModel.XAxisMinValue = ChartSettingsViewModel.XAxisMinValue;
                RatioChartViewModel.ChartSettingsViewModel.XAxisMaxValue = ChartSettingsViewModel.XAxisMaxValue;
            }
        }

        public void SetYAxisRange()
        {
            var dt = new TimingSection(this, 1, "UpdateDisplayData_CurrentTime");

            // Use the chart view models for the channels to calculate the left y-axis range
            var chartViewModelsChannelsOnly = ChartViewModels.Where(chartViewModel => chartViewModel != CompositeChartViewModel && chartViewModel != RatioChartViewModel).ToList();

            SetYAxisRange(chartViewModelsChannelsOnly, ChartSettingsViewModel);


            if (RatioChartViewModel != null)
            {
                // The ratio values get their own left-axis range from the ratio chart's own data
                // and settings.
                SetYAxisRange(new List<MeasurementChartViewModel>() { RatioChartViewModel }, RatioChartViewModel.ChartSettingsViewModel);
            }
            dt.Stop();
        }

        public void InitializeTimeLine()
        {
            // The unit is chosen first so that the initial position, the scaling and the time
            // line's x range are all computed in that unit. The PropertyChanged handler is
            // attached last, after the initial values are set.
            UpdateAutoXAxisUnit(ChartSettingsViewModel);

            SetInitialTimeLineState();
            SetChartSettings();

            TimeLineViewModel.SetTimeLineViewXAxisRange(ImageData);

            TimeLineViewModel.PropertyChanged += OnTimeLineViewModelPropertyChanged;
        }

        public void UpdateTimeLineViewData()
        {
            // Pushes the chart data into the time line, re-sets its x range and recomputes the
            // x-axis small change. ImageData and CompositeChartViewModel must be non-null, because
            // SetXAxisSmallChange reads both.
            TimeLineViewModel.UpdateChartData(this);

            // Reset the x-axis values, otherwise the time line will sometimes lose
            // its association with the x-axis for the composite chart
            TimeLineViewModel.SetTimeLineViewXAxisRange(ImageData);
            SetXAxisSmallChange();
        }

        public void UpdateDisplayData(DataUpdateMode dataUpdateMode, ImageDimensionRange channelRange, ImageDimensionRange timeRange)
        {
            // Both ranges must be present and must be on the expected dimensions, C for channels
            // and T for time; otherwise nothing is queued.
            if (channelRange == null || channelRange.Dimension != ImageDimension.C || timeRange == null || timeRange.Dimension != ImageDimension.T)
            {
                return;
            }

            // Xceed Data Grid View will crash without this.
            creatingDispatcher.BeginInvoke(
                new ThreadStart(delegate
            {
                // Update the chart
                if (dataUpdateMode.HasFlag(DataUpdateMode.Chart))
                {
                    // Channel ids run from Start to Start+Size-1, and each chart whose range
                    // starts at that id is updated. For id 0 this includes the composite and the
                    // ratio chart, since both start at channel 0. Example: start 1, size 2 update
                    // only channel charts 1 and 2.
                    for (int channelId = channelRange.Start; channelId < channelRange.Start + channelRange.Size; channelId++)
                    {
                        foreach (var chartViewModel in ChartViewModels)
                        {
                            if (chartViewModel.ImageChannelRange.Start == channelId)
                            {
                                chartViewModel.UpdateChartData(PhysiologyMeasurementAccessor, timeRange);
                            }
                        }
                    }

                    // Event markers are rebuilt only once acquisition is over.
                    if (!ExperimentHelper.IsExperimentRunning(ImageData))
                    {
                        UpdateEventMarkers();
                    }

                    UpdateTimeLineViewData();
                    OnPropertyChanged("ChartData");
                }

                // Update the table
                if (dataUpdateMode.HasFlag(DataUpdateMode.Table) && IsTableDisplayEnabled)
                {
                    // Each table receives the whole measurement data together with the time range.
                    foreach (var physiologyTableViewModel in TableViewModels)
                    {
                        physiologyTableViewModel.UpdateTableData(PhysiologyMeasurementAccessor.MeasurementData, timeRange);
                    }
                }
            }), null);
        }

        public void UpdateDisplayData(int currentTimePoint, ImageDimensionRange channelRange)
        {
            // The single-point variant. There is no DataUpdateMode here, so the tables refresh
            // whenever table display is enabled.
            if (channelRange == null || channelRange.Dimension != ImageDimension.C)
            {
                return;
            }

            // Xceed Data Grid View will crash without this.
            creatingDispatcher.BeginInvoke(
                new ThreadStart(delegate
                {
                    // Update the chart
                    TimingSection dt = new TimingSection(this, 2, "UpdateDisplayData_CurrentTime");
                    for (int channelId = channelRange.Start; channelId < channelRange.Start + channelRange.Size; channelId++)
                    {
                        foreach (var chartViewModel in ChartViewModels)
                        {
                            if (chartViewModel.ImageChannelRange.Start == channelId)
                            {
                                chartViewModel.UpdateChartData(PhysiologyMeasurementAccessor, currentTimePoint);
                            }
                        }
                    }

                    // Update the table
                    if (IsTableDisplayEnabled)
                    {
                        foreach (var physiologyTableViewModel in TableViewModels)
                        {
                            physiologyTableViewModel.UpdateTableData(PhysiologyMeasurementAccessor.MeasurementData, currentTimePoint);
                        }
                    }

                    if (!ExperimentHelper.IsExperimentRunning(ImageData))
                    {
                        UpdateEventMarkers();
                    }

                    UpdateTimeLineViewData();
                    OnPropertyChanged("ChartData");
                    dt.Stop();
                }), null);
        }

        public void UpdateRoisDisplayNames(IList<GraphicElement> rois)
        {
            // Queued on the dispatcher like the other update paths. The display names are renamed
            // in every chart and every table, and then the time line is refreshed.
            creatingDispatcher.BeginInvoke(
                new ThreadStart(delegate
                {
                    // Update the chart
                    foreach (var chartViewModel in ChartViewModels)
                    {
                        chartViewModel.UpdateRoisDisplayNames(rois);
                    }

                    // Update the table
                    foreach (MeasurementTableViewModel tableViewModel in TableViewModels)
                    {
                        tableViewModel.UpdateRoisDisplayNames(rois);
                    }

                    UpdateTimeLineViewData();
                    OnPropertyChanged("ChartData");
                }), null);
        }

        public void RemoveDisplayData(IList rois)
        {
            if (rois == null)
            {
                return;
            }

            // Xceed Data Grid View will crash without this.
            creatingDispatcher.BeginInvoke(
               new ThreadStart(delegate
            {
                // Update the chart
                foreach (var chartViewModel in ChartViewModels)
                {
                    chartViewModel.RemoveChartData(rois);
                }

                // Update the table
                foreach (var physiologyTableViewModel in TableViewModels)
                {
                    physiologyTableViewModel.RemoveTableData(rois);
                }

                UpdateTimeLineViewData();
                OnPropertyChanged("ChartData");
            }), null);
        }

        public void RemoveDisplayData(IEnumerable<GraphicElement> rois)
        {
            if (rois == null)
            {
                return;
            }

            // Xceed Data Grid View will crash without this.
            creatingDispatcher.BeginInvoke(
               new ThreadStart(delegate
               {
                   // Update the chart
                   foreach (var chartViewModel in ChartViewModels)
                   {
                       chartViewModel.RemoveChartData(rois);
                   }

                   // Update the table
                   foreach (var physiologyTableViewModel in TableViewModels)
                   {
                       physiologyTableViewModel.RemoveTableData(rois);
                   }

                   UpdateTimeLineViewData();
                   OnPropertyChanged("ChartData");
               }), null);
        }

        public void SyncSelectedRoisWithChartTables(IList<GraphicElement> selectedRois, int currentTimePoint)
        {
            // Runs synchronously on the caller's thread, unlike the queued update methods. The
            // time line's composite chart is handled separately because it is not in
            // ChartViewModels.
            TimeLineViewModel.CompositeChartViewModel.SelectRoisDataSeries(selectedRois);
            foreach (MeasurementChartViewModel chartViewModel in ChartViewModels)
            {
                chartViewModel.SelectRoisDataSeries(selectedRois);
            }

            foreach (MeasurementTableViewModel tableViewModel in TableViewModels)
            {
                tableViewModel.SelectRoisItems(selectedRois, currentTimePoint);
            }   
        }

        public void CreateRatioChartViewModel()
        {
            // Does nothing if a ratio chart already exists. A new one covers channel 0 only, so it
            // matches id 0 in the update loops. It gets its own settings, which take the main
            // settings' CommonTimeLineParameter and MarkersValues, and a y small change of 0.1. It
            // is appended at the end of ChartViewModels.
            if (RatioChartViewModel != null)
            {
                return;
            }

            RatioChartViewModel = new MeasurementChartViewModel
            {
                ImageChannelRange = new ImageDimensionRange(ImageDimension.C, 0, 1),
                ChartSettingsViewModel = new ChartSettingsViewModel
                {
                    YAxisLeftCaption = ChartValueType.Ratio.ToLocalizedString(),
                    CommonTimeLineParameter = ChartSettingsViewModel.CommonTimeLineParameter,
                    MarkersValues = ChartSettingsViewModel.MarkersValues,
                    YAxisSmallChange = 0.1
                },
                ChartValueType = ChartValueType.Ratio
            };

            ChartViewModels.Add(RatioChartViewModel);
        }

        public void EnableRatioChartView(bool enabled)
        {
            if (enabled)
            {
                // The first enable creates the chart and remembers it. If SetChartViewModels
                // already created one, CreateRatioChartViewModel returns early and the existing
                // chart is remembered instead.
                if (lastRatioChartViewModel == null)
                {
                    CreateRatioChartViewModel();
                    lastRatioChartViewModel = RatioChartViewModel;
                }
                else
                {
                    // Later enables restore the remembered chart and add it back only if it is
                    // missing, which avoids duplicate entries.
                    RatioChartViewModel = lastRatioChartViewModel;
                    if (!ChartViewModels.Contains(RatioChartViewModel))
                    {
                        ChartViewModels.Add(RatioChartViewModel);
                    }
                }
            }
            else
            {
                if (RatioChartViewModel != null)
                {
                    // Disabling removes the chart from the collection and clears the property.
                    // lastRatioChartViewModel still holds it for re-enabling.
                    if (ChartViewModels.Contains(RatioChartViewModel))
                    {
                        ChartViewModels.Remove(RatioChartViewModel);
                        RatioChartViewModel = null;
                    }
                }
            }
        }

        public void EnableTimeLineView(bool enabled, bool checkCurrentState = false)
        {
            // In upfluorescence, isTimeLineViewVisible is set to false on purpose, in ZEN 2.3, to hide
            // the time line toolbar buttons, horizontal viewbox and snapchart tool it's not important to
            // raise an OnPropertyChanged event for IsTimeLineViewVisible. Instead it's enough to let the
            // OnPropertyChanged event for IsTimeLineViewEnabled.
            if (!checkCurrentState)
            {
                // With checkCurrentState true, the visibility flag is left as it is; only the
                // scaling type and the enabled notification are affected.
                IsTimeLineViewVisible = enabled;
            }

            if (!enabled)
            {
                // Fixed scaling is forced even when visibility was not changed. When the setter
                // has just run, it has already saved the previous scaling type.
                ChartSettingsViewModel.XAxisScalingType = AxisScalingType.Fixed;
            }

            // A change of the licensing type has only influence on this property
            OnPropertyChanged("IsTimeLineViewEnabled");
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Incremental path used during acquisition. It runs on the caller's thread rather than
        /// through the dispatcher. Because every chart, including the composite and ratio charts,
        /// is in ChartViewModels, each gets the point; the time line's composite chart is appended
        /// separately.
        /// </summary>
        private void AppendLastData(double time)
        {
            // Update the chart
            foreach (var chartViewModel in ChartViewModels)
            {
                chartViewModel.AppendLastData(time);
            }

            TimeLineViewModel.CompositeChartViewModel.AppendLastData(time);

            OnPropertyChanged("ChartData");
        }

        private void SetInitialTimeLineState()
        {
            // The point count is SizeT limited to the current selection size, with a minimum of 1.
            // The cast handles the double that Math.Min produces here.
            int timePointCount = (int)Math.Max(1, Math.Min(ImageData.Bounds.SizeT, TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.SelectedTimeRangeSize));
            // Relative time at the middle of that count. Example: SizeT 100 and selection 20 give
            // point 10; with 0.5 s frames that is 5 s.
            double time = PhysiologyHelper.GetRelativeTime(ImageData, 0, timePointCount / 2, ChartSettingsViewModel.XAxisUnit);

            // Check if the start time for the x-axis is greater than the time of the selected
            // time range. In that case a positive x range is not possible and the calculation to
            // define the x-axis range within the measurement data in the chart view is wrong.
            // This error has previously occurred on upright when opening an already existent
            // image (CZI) where the camera did record only for a few milliseconds and then stopped.
            time = Math.Max(1, time);
            TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.TimeLinePosition = time;

            // The selection is at least 5 units wide. Example: a 3-frame image gives time max(1,
            // 0.5) = 1 and range max(1, 5) = 5. With 5 s, the range is max(5, 5) = 5.
            double range = Math.Max(time, 5);
            TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.SelectedTimeRangeSize = range;
            ChartSettingsViewModel.TimeLinePosition = time;

            if (RatioChartViewModel != null)
            {
                RatioChartViewModel.ChartSettingsViewModel.TimeLinePosition = time;
            }
        }

        private void SetChartSettings()
        {
            // Only while the time line is shown, all three settings switch to Custom scaling.
            // SetDisplayRange(double, double) acts only under Custom.
            if (!IsTimeLineViewVisible)
            {
                return;
            }

            TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.XAxisScalingType = AxisScalingType.Custom;
            ChartSettingsViewModel.XAxisScalingType = AxisScalingType.Custom;

            if (RatioChartViewModel != null)
            {
                RatioChartViewModel.ChartSettingsViewModel.XAxisScalingType = AxisScalingType.Custom;
            }
        }

        private void SetDisplayRange(int currentTimePoint)
        {
            // Centers a window of DisplayTimeRange.Size on the point and clamps it to [0, SizeT -
            // Size]. Example: size 20, SizeT 100 and point 95 give start 85 and end 80, so Start
            // is 80. If SizeT is below Size, Start becomes 0.
            int start = Math.Max(0, currentTimePoint - DisplayTimeRange.Size / 2);
            int end = Math.Max(0, ImageData.Bounds.SizeT - DisplayTimeRange.Size);
            DisplayTimeRange.Start = Math.Min(start, end);

            if (!FollowAcquisition || !ExperimentHelper.IsExperimentRunning(ImageData))
            {
                SetDisplayRange(DisplayTimeRange);
            }
        }

        private void SetChartViewModels(ImageDocument imageDocument, RatioSetup ratioSetup)
        {
            if (imageDocument == null)
            {
                return;
            }

            // Clearing also drops a previous ratio chart from the collection.
            // lastRatioChartViewModel and RatioChartViewModel are not cleared here.
            ChartViewModels.Clear();

            int channelCount = ExperimentHelper.GetChannelCount(imageDocument);
            // The number of named PointType values. Marker types cycle through them: with 3 names,
            // channels 0 to 4 get 0, 1, 2, 0, 1.
            int pointTypeCount = Enum.GetNames(typeof(PointType)).GetLength(0);
            for (int i = 0; i < channelCount; i++)
            {
                ImageDimensionRange range = new ImageDimensionRange(ImageDimension.C, i, 1);
                var chartViewModel = new MeasurementChartViewModel
                {
                    ImageChannelRange = range,
                    ChartSettingsViewModel = ChartSettingsViewModel,
                    MarkerType = (PointType)(i % pointTypeCount)
                };

                ChartViewModels.Add(chartViewModel);
            }

            ImageDimensionRange rangeComposite = new ImageDimensionRange(ImageDimension.C, 0, channelCount);
            CompositeChartViewModel = new MeasurementChartViewModel
            {
                ImageChannelRange = rangeComposite,
                ChartSettingsViewModel = ChartSettingsViewModel
            };
            ChartViewModels.Add(CompositeChartViewModel);

            // The ratio chart is created only when the ratio setup is activated and the license
            // enables the time line.
            if (ratioSetup != null && ratioSetup.IsActivated && IsTimeLineViewEnabled)
            {
                CreateRatioChartViewModel();
            }
        }

        private void SetTableViewModels()
        {
            if (ImageData == null)
            {
                return;
            }
            TableViewModels.Clear();
            // The channel count here comes from the metadata display settings, not from
            // ExperimentHelper.GetChannelCount as used for the charts.
            for (int i = 0; i < ImageData.Metadata.DisplaySetting.Channels.Count; i++)
            {
                var range = new ImageDimensionRange(ImageDimension.C, i, 1);
                string id = PhysiologyHelper.GetLocalizedChannelName(ImageData, i);
                
                var tableViewModel = new MeasurementTableViewModel
                {
                    ImageChannelRange = range,
                    ID = id
                };

                TableViewModels.Add(tableViewModel);

                // Each table is hooked up to OnTableViewModelPropertyChanged so its SelectedItems
                // changes drive row and column sync. Remove-then-add keeps one subscription.
                tableViewModel.PropertyChanged -= OnTableViewModelPropertyChanged;
                tableViewModel.PropertyChanged += OnTableViewModelPropertyChanged;
            }

            // The "All" table spans every display channel and is added last.
            var compositeTableViewModel = new MeasurementTableViewModel
            {
                ImageChannelRange = new ImageDimensionRange(ImageDimension.C, 0, ImageData.Metadata.DisplaySetting.Channels.Count),
                ID = Localizer.Instance.GetString("S_All", "locAll")
            };
            TableViewModels.Add(compositeTableViewModel);
            compositeTableViewModel.PropertyChanged -= OnTableViewModelPropertyChanged;
            compositeTableViewModel.PropertyChanged += OnTableViewModelPropertyChanged;
        }

        private void InitializeDisplayData()
        {
            foreach (var chartViewModel in ChartViewModels)
            {
                // Ratio chart series are left intact. All other charts, and the time line's
                // composite chart, lose their series.
                if (chartViewModel != this.RatioChartViewModel)
                {
                chartViewModel.ChartData.DataSeriesCollection.Clear();
            }
            }
            this.TimeLineViewModel.CompositeChartViewModel.ChartData.DataSeriesCollection.Clear();

            //Xceed Datagrid will crash without this - we need to initialize the table so that later we don't call the distrbuted part of datagrid from UI thread (in the else case this is a BeginInvoke from distributed thread)
            foreach (var physiologyTableViewModel in TableViewModels)
            {
                physiologyTableViewModel.InitializeTableData();
            }

            OnPropertyChanged("ChartData");
        }

        private void UnregisterPropertyChangedEvents(ImageDocument oldImage)
        {
            // Reads the backing fields, so nothing is lazily created during teardown.
            if (tableViewModels != null)
            {
                foreach (var tableViewModel in tableViewModels)
                {
                    tableViewModel.PropertyChanged -= OnTableViewModelPropertyChanged;
                    tableViewModel.UnregisterPropertyChangedEvents();
                }
            }

            if (chartSettingsViewModel != null)
            {
                chartSettingsViewModel.PropertyChanged -= OnChartSettingsViewModelPropertyChanged;
            }

            if (activeChartSettingsViewModel != null)
            {
                activeChartSettingsViewModel.PropertyChanged -= OnChartSettingsViewModelPropertyChanged;
            }

            if (timeLineViewModel != null)
            {
                timeLineViewModel.PropertyChanged -= OnTimeLineViewModelPropertyChanged;
                timeLineViewModel.Uninitialize(oldImage);
            }
        }

        private void UpdateMeasurementDataProvider(MeasurementDataProvider measurementData)
        {
            // Replaces the accessor's data and stamps it with the current unit and the average
            // frame interval in that unit. measurementData must be non-null.
            PhysiologyMeasurementAccessor.MeasurementData = measurementData;
            PhysiologyMeasurementAccessor.MeasurementData.XAxisUnit = ChartSettingsViewModel.XAxisUnit;
            PhysiologyMeasurementAccessor.MeasurementData.AverageTimeInterval = PhysiologyHelper.GetAverageTimeInterval(measurementData.ImageData, ChartSettingsViewModel.XAxisUnit);
        }

        private void UpdateDisplayData(
            MeasurementDataProvider measurementData,
            ImageDimensionRange channelRange,
            ImageDimensionRange timeRange,
            DataUpdateMode dataUpdateMode)
        {
            if (measurementData == null)
            {
                return;
            }

            UpdateMeasurementDataProvider(measurementData);

            // A single time point takes the point path, and a time range with channels takes the
            // range path. The bool passed to CalculateRatios differs between the two: false for a
            // single point, true for a range. With a size-1 range and no channel range, only the
            // ratio calculation happens, because the point overload then returns.
            if (timeRange != null && timeRange.Size == 1)
            {
                if (IsRatioChartVisible)
                {
                    PhysiologyMeasurementAccessor.CalculateRatios(timeRange, false);
                }

                UpdateDisplayData(timeRange.Start, channelRange);
            }
            else if (channelRange != null && timeRange != null)
            {
                if (IsRatioChartVisible)
                {
                    PhysiologyMeasurementAccessor.CalculateRatios(timeRange, true);
                }

                UpdateDisplayData(dataUpdateMode, channelRange, timeRange);
            }
            else
            {
                // Without usable ranges, only the markers and the time line's x range are
                // refreshed. After acquisition, the x-axis series is seeded if the composite chart
                // has none.
                UpdateEventMarkers();
                this.TimeLineViewModel.SetTimeLineViewXAxisRange(ImageData);

                if (!ExperimentHelper.IsExperimentRunning(ImageData))
                {
                    if (CompositeChartViewModel.ChartData.DataSeriesCollection == null || CompositeChartViewModel.ChartData.DataSeriesCollection.Count == 0)
                    {
                        TimeLineViewModel.SetXAxisDataSeries(measurementData);
                    }
                }
            }

            // The auto unit is recomputed last, after all data has been refreshed.
            if (ChartSettingsViewModel.XAxisUnitType == AxisUnitType.Auto)
            {
                UpdateAutoXAxisUnit(ChartSettingsViewModel);
            }
        }

        private void UpdateEventMarkers()
        {
            // With no markers stored, the existing marker lists are left as they are, not cleared.
            if (PhysiologyMeasurementAccessor.MeasurementData == null ||
                PhysiologyMeasurementAccessor.MeasurementData.EventMarkersStorage == null ||
                PhysiologyMeasurementAccessor.MeasurementData.EventMarkersStorage.EventMarkers.Count == 0)
            {
                return;
            }

            List<ChartMarkerData> markers = new List<ChartMarkerData>();

            foreach (CustomEventMarker marker in PhysiologyMeasurementAccessor.MeasurementData.EventMarkersStorage.EventMarkers)
            {
                var baseTime = PhysiologyHelper.GetBaseTime(ImageData);
                // Marker times are made relative to the image's base time, then converted into the
                // current x-axis unit.
                var startPosition = PhysiologyHelper.ConverTimeSpan(marker.StartTime - baseTime,
                    ChartSettingsViewModel.XAxisUnit);
                var endPosition = PhysiologyHelper.ConverTimeSpan(marker.EndTime - baseTime,
                    ChartSettingsViewModel.XAxisUnit);
                markers.Add(new ChartMarkerData
                {
                    Name = marker.Name,
                    Description = marker.Description,
                    StartPositionX = startPosition,
                    EndPositionX = endPosition,
                    Color = marker.Color
                });
            }

            // The same list instance is given to the main settings, the ratio settings and the
            // time line settings.
            ChartSettingsViewModel.MarkersValues = markers;
            if (RatioChartViewModel != null)
            {
                RatioChartViewModel.ChartSettingsViewModel.MarkersValues = markers;
            }
            TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.MarkersValues = markers;
        }

        private void UpdateAutoXAxisUnit(ChartSettingsViewModel chartSettingsViewModel)
        {
            // The unit is left unchanged for images that are not time-lapse, or when the last time
            // point's sub-block is missing.
            if (chartSettingsViewModel == null || ImageData == null || !ImageData.Bounds.IsTimeLapse)
            {
                return;
            }

            DateTime startTime = PhysiologyHelper.GetAcquisitionTime(ImageData, ImageData.Bounds.StartT);
            ImageSubBlock timeSublock = PhysiologyHelper.GetImageSubBlock(ImageData, ImageData.Bounds.StartT + ImageData.Bounds.SizeT - 1);
            if (timeSublock == null)
            {
                return;
            }
            DateTime endTime = PhysiologyHelper.GetAcquisitionTime(ImageData, ImageData.Bounds.StartT + ImageData.Bounds.SizeT - 1);

            // The span from the first to the last time point, in minutes, picks the unit. Under 1
            // minute gives seconds, 1 to under 5 gives minutes, 5 to under 120 gives hours, and
            // anything longer gives days. Examples: 3 minutes gives min, 30 gives h, and 300 gives
            // days.
            double difference = (endTime - startTime).TotalMinutes;

            if (difference < 1)
            {
                chartSettingsViewModel.XAxisUnit = TimeUnit.s;
            }
            else if (difference >= 1 && difference < 5)
            {
                chartSettingsViewModel.XAxisUnit = TimeUnit.min;
            }
            else if (difference >= 5 && difference < 120)
            {
                chartSettingsViewModel.XAxisUnit = TimeUnit.h;
            }
            else
            {
                chartSettingsViewModel.XAxisUnit = TimeUnit.days;
            }
        }

        private void SetYAxisRange(IList<MeasurementChartViewModel> chartViewModels, ChartSettingsViewModel chartSettingsViewModel)
        {
            double minValue = double.MaxValue;
            double maxValue = double.MinValue;

            // Find minimal and maximal value of all chart view data to set the fixed y-axis range
            foreach (var chartViewModel in chartViewModels)
            {
                // Only single-channel charts with data are scanned, so a composite spanning
                // several channels adds nothing.
                if (chartViewModel.ImageChannelRange.Size == 1 && 
                    ((chartViewModel.ChartData != null) &&
                    (chartViewModel.ChartData.DataSeriesCollection != null)))
                {
                    foreach (var dataSeries in chartViewModel.ChartData.DataSeriesCollection)
                    {
                        // The series keyed by XAxisValueSource holds the x values and must not
                        // widen the y range.
                        if (dataSeries.Key != chartViewModel.XAxisValueSource)
                        {
                            int count = dataSeries.Values.Count;
                            for (int i = 0; i < count; i++)
                            {
                                if (i < dataSeries.Values.Count)
                                {
                                    var value = dataSeries.Values[i];
                                    // Values that are not boxed doubles, including null, are
                                    // skipped.
                                    if (value is double)
                                    {
                                        var currentValue = ((double)value);
                                        minValue = Math.Min(minValue, currentValue);
                                        maxValue = Math.Max(maxValue, currentValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Make sure min != max
            if (minValue == maxValue)
            {
                // A flat series is widened by one unit on each side. Example: all values 5 give a
                // range of 4 to 6.
                minValue--;
                maxValue++;
            }

            // With no data at all, min stays at MaxValue and max at MinValue, and both axis limits
            // keep their previous values.
            if (minValue != double.MaxValue)
            {
                chartSettingsViewModel.YAxisLeftMinValue = minValue;
            }
            if (maxValue != double.MinValue)
            {
                chartSettingsViewModel.YAxisLeftMaxValue = maxValue;
            }
        }

        private void SyncChartColorWithRois(IList<GraphicElement> rois)
        {
            if (rois == null)
            {
                return;
            }

            bool changed = false;

            // Update the composite chart color
            if (TimeLineViewModel.CompositeChartViewModel.SyncChartColorWithRois(rois))
            {
                changed = true;
            }

            // Update the chart colors
            foreach (var chartViewModel in ChartViewModels)
            {
                if (chartViewModel.SyncChartColorWithRois(rois))
                {
                    changed = true;
                }
            }

            if (changed)
            {
                UpdateTimeLineViewData();
                OnPropertyChanged("ChartData");
            }
        }

        private void RecalculateRatio(ImageDimensionRange timeRange)
        {
            // ImageData must be non-null here, because the ROI lookup reads its metadata.
            if (PhysiologyMeasurementAccessor == null ||
                PhysiologyMeasurementAccessor.MeasurementData == null)
            {
                return;
            }

            var enabledRois = PhysiologyHelper.GetValidElementsFromSubsetLayers(
                ImageData.Metadata.MetadataNodes,
                PhysiologyHelper.MeasureLayerUsage,
                PhysiologyMeasurementAccessor.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois);

            var backgroundElementsNames = PhysiologyHelper.GetValidBackgroundElementsNamesFromSubsetLayers(
                ImageData.Metadata.MetadataNodes,
                 PhysiologyMeasurementAccessor.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois);

            // With no valid measurement ROI, the stored ROIs and background names are left
            // untouched and no ratio is computed.
            if (enabledRois == null || enabledRois.Count == 0)
            {
                return;
            }

            PhysiologyMeasurementAccessor.MeasurementData.MeasureRois = enabledRois;
            PhysiologyMeasurementAccessor.MeasurementData.BackgroundRoisNames = backgroundElementsNames;
            PhysiologyMeasurementAccessor.CalculateRatios(timeRange, true);
        }

        private void SetXAxisSmallChange()
        {
            int timeDimensionSize = ImageData.Bounds.SizeT;
            // The composite chart shares the main settings, so this is the main x-axis unit.
            double ratio = PhysiologyHelper.GetRelativeTime(ImageData, 0, timeDimensionSize - 1, CompositeChartViewModel.ChartSettingsViewModel.XAxisUnit);
            if (ratio == double.MinValue)
            {
                // If end point time is not available, use selection size to calculate relative time
                ratio = PhysiologyHelper.GetRelativeTime(ImageData, 0, 1, CompositeChartViewModel.ChartSettingsViewModel.XAxisUnit);
                // When the full span is unavailable, the single interval from point 0 to point 1
                // is used and is not divided.
                timeDimensionSize = 1;
            }

            if (ratio > 0)
            {
                // Time per point, then the smallest power of ten that brings it to at least 1.
                // Example: a 50 s span over 101 points gives 0.495, which becomes 4.95 with factor
                // 10, so the small change is 0.1. A value of 2.3 keeps factor 1, so the step is 1.
                // Non-positive results change nothing.
                ratio = ratio / timeDimensionSize;
                int factor = 1;

                while (ratio < 1)
                {
                    ratio *= 10;
                    factor *= 10;
                }

                ChartSettingsViewModel.XAxisSmallChange = 1.0 / factor;
                if (RatioChartViewModel != null)
                {
                    RatioChartViewModel.ChartSettingsViewModel.XAxisSmallChange = ChartSettingsViewModel.XAxisSmallChange;
                }
            }
        }

        private void SetFixedDisplayRange()
        {
            // Sets the axis from the time-line selection directly, with no explicit notification
            // and no ratio-chart copy here.
            var currentRange = GetCurrentTimeRangeSelection();
            ChartSettingsViewModel.XAxisMinValue = currentRange.Item1;
            ChartSettingsViewModel.XAxisMaxValue = currentRange.Item1 + currentRange.Item2;
        }

        private Tuple<double, double> GetCurrentTimeRangeSelection()
        {
            double currentTime = TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.GetCurrentTimeLinePosition();
            double currentSelectionSize = TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.GetCurrentTimeRangeSelectionSize();

            // Start is clamped at 0, so the returned size shrinks near the beginning. Example:
            // position 3 and selection 10 give min 0, max 8 and size 8. Position 20 gives 15 to 25
            // and size 10.
            double xAxisMinValue = currentTime - currentSelectionSize / 2;
            xAxisMinValue = Math.Max(0, xAxisMinValue);
            double xAxisMaxValue = currentTime + currentSelectionSize / 2;
            double xAxisSize = xAxisMaxValue - xAxisMinValue;

            return new Tuple<double, double>(xAxisMinValue, xAxisSize);
        }

        #endregion

        #region Event Handling

        private void OnChartSettingsViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is either the main settings or the active settings. Most cases copy the
            // changed value into the ratio chart's settings. Min and max changes also feed the
            // time-line selection, and a unit change triggers the full unit update.
            ChartSettingsViewModel currentChartSettingsViewModel = sender as ChartSettingsViewModel;

            switch (e.PropertyName)
            {
                case "SelectedChartArea":
                    {
                        if (RatioChartViewModel != null)
                        {
                            RatioChartViewModel.ChartSettingsViewModel.SelectedChartArea = currentChartSettingsViewModel.SelectedChartArea;
                        }
                        break;
                    }
                case "TickSettingType":
                    {
                        if (RatioChartViewModel != null)
                        {
                            RatioChartViewModel.ChartSettingsViewModel.TickSettingType = currentChartSettingsViewModel.TickSettingType;
                        }
                        break;
                    }
                case "TickSettingMajor":
                    {
                        if (RatioChartViewModel != null)
                        {
                            RatioChartViewModel.ChartSettingsViewModel.TickSettingMajor = currentChartSettingsViewModel.TickSettingMajor;
                        }
                        break;
                    }
                case "TickSettingMajorMin":
                    {
                        if (RatioChartViewModel != null)
                        {
                            RatioChartViewModel.ChartSettingsViewModel.TickSettingMajorMin = currentChartSettingsViewModel.TickSettingMajorMin;
                        }
                        break;
                    }
                case "TickSettingMinimum":
                    {
                        if (RatioChartViewModel != null)
                        {
                            RatioChartViewModel.ChartSettingsViewModel.TickSettingMinimum = currentChartSettingsViewModel.TickSettingMinimum;
                        }
                        break;
                    }
                case "TickSettingMinimumMax":
                    {
                        if (RatioChartViewModel != null)
                        {
                            RatioChartViewModel.ChartSettingsViewModel.TickSettingMinimumMax = currentChartSettingsViewModel.TickSettingMinimumMax;
                        }
                        break;
                    }
                case "XAxisUnitType":
                    {
                        if (currentChartSettingsViewModel.XAxisUnitType == AxisUnitType.Auto)
                        {
                            // The unit is reset to seconds before recomputing. When
                            // UpdateAutoXAxisUnit returns early, for example for an image that is
                            // not time-lapse, the unit therefore ends up in seconds.
                            currentChartSettingsViewModel.XAxisUnit = TimeUnit.s;
                            UpdateAutoXAxisUnit(currentChartSettingsViewModel);
                        }
                        else
                        {
                            // A manual unit is taken from the selected item only when that item
                            // carries a value.
                            if (currentChartSettingsViewModel.XAxisUnitItem.Value != null)
                            {
                                currentChartSettingsViewModel.XAxisUnit = (TimeUnit)currentChartSettingsViewModel.XAxisUnitItem.Value;
                            }
                        }

                        if (RatioChartViewModel != null)
                        {
                            RatioChartViewModel.ChartSettingsViewModel.XAxisUnit = currentChartSettingsViewModel.XAxisUnit;
                        }
                        break;
                    }
                case "XAxisScalingType":
                    {
                        if (RatioChartViewModel != null)
                        {
                            RatioChartViewModel.ChartSettingsViewModel.XAxisScalingType = currentChartSettingsViewModel.XAxisScalingType;
                        }
                        break;
                    }
                case "XAxisMinValue":
                    {
                        if (RatioChartViewModel != null)
                        {
                            RatioChartViewModel.ChartSettingsViewModel.XAxisMinValue = currentChartSettingsViewModel.XAxisMinValue;
                        }
                        OnXAxisMinValueChanged(currentChartSettingsViewModel);
                        break;
                    }
                case "XAxisMaxValue":
                    {
                        if (RatioChartViewModel != null)
                        {
                            RatioChartViewModel.ChartSettingsViewModel.XAxisMaxValue = currentChartSettingsViewModel.XAxisMaxValue;
                        }
                        OnXAxisMaxValueChanged(currentChartSettingsViewModel);
                        break;
                    }
                case "XAxisUnit":
                    {
                        OnDisplayTimeUnitChanged(currentChartSettingsViewModel.XAxisUnit);
                        break;
                    }
                default:
                    break;
            }
        }

        private void OnXAxisRangeChanged(double xAxisMinValue, double xAxisMaxValue)
        {
            // Ignored during acquisition. The selection takes the axis size and center only when
            // that size differs from the current selection by more than double.Epsilon and is
            // positive, and never for an image reopened after an experiment. Example: min 10 and
            // max 30 give size 20 and position 20.
            if (ExperimentHelper.IsExperimentRunning(ImageData))
            {
                return;
            }

            double xAxisSize = xAxisMaxValue - xAxisMinValue;
            double currentSelectionSize = TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.GetCurrentTimeRangeSelectionSize();

            // The selection update is bracketed by FreezeEvents(true) and FreezeEvents(false),
            // with RememberMissedEventsWhileFrozen cleared first. The time line's TimeLinePosition
            // and SelectedTimeRangeSize notifications otherwise lead back into
            // SetCurrentDisplayRange.
            this.TimeLineViewModel.RememberMissedEventsWhileFrozen = false;
            this.TimeLineViewModel.FreezeEvents(true);
            if (!PhysiologyHelper.IsImageReopenedAfterExperiment(ImageData) &&
                 Math.Abs(currentSelectionSize - xAxisSize) > double.Epsilon && xAxisSize > double.Epsilon) // Consider tolerance!
            {
                TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.SelectedTimeRangeSize = xAxisSize;
                TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.TimeLinePosition = (xAxisMaxValue + xAxisMinValue) / 2.0;
            }
            this.TimeLineViewModel.FreezeEvents(false);
        }

        private void OnXAxisMinValueChanged(ChartSettingsViewModel currentchartSettingsViewModel)
        {
            // Changes from the time line's own settings and changes during acquisition are
            // dropped. This stops the time line from feeding its own axis back into its selection.
            if (ExperimentHelper.IsExperimentRunning(ImageData) || currentchartSettingsViewModel == TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel)
            {
                return;
            }

            double currentSelectionSize = TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.GetCurrentTimeRangeSelectionSize();
            // The min the current selection implies is position minus half the selection, but not
            // below the time line's axis min. Example: position 20 and selection 10 give 15. If
            // the axis min is also 15, the change came from the selection and is ignored; a min of
            // 12 is treated as a new range.
            double xAxisMinValue = TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.GetCurrentTimeLinePosition() - currentSelectionSize / 2.0;
            xAxisMinValue = Math.Max(TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.XAxisMinValue, xAxisMinValue);


            if (xAxisMinValue == currentchartSettingsViewModel.XAxisMinValue)
            {
                return;
            }

            OnXAxisRangeChanged(currentchartSettingsViewModel.XAxisMinValue, currentchartSettingsViewModel.XAxisMaxValue);
        }

        private void OnXAxisMaxValueChanged(ChartSettingsViewModel currentchartSettingsViewModel)
        {
            if (ExperimentHelper.IsExperimentRunning(ImageData) || currentchartSettingsViewModel == TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel)
            {
                return;
            }

            // Mirror of the min handler: position plus half the selection, capped at the time
            // line's axis max. A match means the change came from the selection.
            double currentSelectionSize = TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.GetCurrentTimeRangeSelectionSize();
            double xAxisMaxValue = TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.GetCurrentTimeLinePosition() + currentSelectionSize / 2.0;
            xAxisMaxValue = Math.Min(TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue, xAxisMaxValue);

            if (xAxisMaxValue == currentchartSettingsViewModel.XAxisMaxValue)
            {
                return;
            }

            OnXAxisRangeChanged(currentchartSettingsViewModel.XAxisMinValue, currentchartSettingsViewModel.XAxisMaxValue);
        }

        private void OnDisplayTimeUnitChanged(TimeUnit newTimeUnit)
        {
            // The new unit is stored in the measurement data first, so the charts, tables and
            // markers below convert with it.
            if (PhysiologyMeasurementAccessor != null && PhysiologyMeasurementAccessor.MeasurementData != null)
            {
                PhysiologyMeasurementAccessor.MeasurementData.XAxisUnit = newTimeUnit;
            }

            // Reset the small ratio
            SetXAxisSmallChange();

            // Adapt the ticks of the chart, for this the chart display has to know the new time unit
            foreach (var chartViewModel in ChartViewModels)
            {
                chartViewModel.ChangeDisplayTimeUnit(newTimeUnit);
            }
            TimeLineViewModel.ChangeDisplayTimeUnit(newTimeUnit);

            // Adapt the loaded experiments in the table, for this the table needs the new time unit
            foreach (var tableViewModel in TableViewModels)
            {
                tableViewModel.ChangeDisplayTimeUnit(PhysiologyMeasurementAccessor.MeasurementData);
            }
            
            // Non-Custom scaling takes its range from the time-line selection. Custom scaling with
            // the time line hidden converts the stored XAxisMinTime and XAxisMaxTime into the new
            // unit. Custom scaling with the time line shown leaves the range to the time line.
            if (ChartSettingsViewModel.XAxisScalingType != AxisScalingType.Custom)
            {                               
                SetFixedDisplayRange();
            }
            else if (!IsTimeLineViewVisible)
            {
                ChartSettingsViewModel.XAxisMinValue = PhysiologyHelper.ConverTimeSpan(ChartSettingsViewModel.XAxisMinTime, ChartSettingsViewModel.XAxisUnit);
                ChartSettingsViewModel.XAxisMaxValue = PhysiologyHelper.ConverTimeSpan(ChartSettingsViewModel.XAxisMaxTime, ChartSettingsViewModel.XAxisUnit);
            }

            // Time-line position changes stay disabled while markers and time-line data are
            // rebuilt in the new unit. IsTimeLineViewXAxisRangeSet is cleared before
            // UpdateTimeLineViewData sets the time line's x range again.
            TimeLineViewModel.IsTimeLinePositionChangeEnabled = false;
            TimeLineViewModel.IsTimeLineViewXAxisRangeSet = false;

            UpdateEventMarkers();
            UpdateTimeLineViewData();

            OnPropertyChanged("XAxisUnit");
            OnPropertyChanged("ChartData");

            TimeLineViewModel.IsTimeLinePositionChangeEnabled = true;
            TimeLineViewModel.SetAxisScalingType();
        }
        
        /// <summary>
        /// Propagates the grid context menu availability to the hosted table controls based on the IsFocused property
        /// </summary>
        private void OnFocusChanged()
        {
            foreach (var physiologyTableViewModel in TableViewModels)
            {
                physiologyTableViewModel.IsGridContextMenuEnabled = IsFocused;
            }
        }

        private void OnSelectedTableViewModelChanged()
        {
        }

        private void OnTableViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SelectedItems changes matter. IsItemSelectionSuspending guards against reentry
            // while a table's own selection is being synchronized.
            if (e.PropertyName != "SelectedItems")
            {
                return;
            }

            // Source of the event
            var selectedTableViewModel = sender as MeasurementTableViewModel;
            if (selectedTableViewModel == null || selectedTableViewModel.IsItemSelectionSuspending)
            {
                return;
            }

            selectedTableViewModel.IsItemSelectionSuspending = true;

            var currentSelectedTableRows = new Collection<int>();
            // Only the first selected row is published. A negative result means no row is
            // selected.
            int row = selectedTableViewModel.GetFirstSelectedRow();
            if (row >= 0)
            {
                currentSelectedTableRows.Add(row);
            }

            var currentSelectedTableColumns = selectedTableViewModel.GetAnySelectedColumns();
            // With a row selected but no column selected, every column of the table's
            // configuration view counts as selected.
            if (currentSelectedTableColumns.Count == 0 && currentSelectedTableRows.Count > 0)
            {
                for (int i = 0; i < selectedTableViewModel.DataTableConfigView.Columns.Count; i++)
                {
                    currentSelectedTableColumns.Add(selectedTableViewModel.DataTableConfigView.Columns[i].ColumnName);
                }
            }

            SelectedTableRows = currentSelectedTableRows;

            // Rows are published immediately, while columns go out through a short one-shot timer
            // carrying the table and the columns. If the timer is already running, this change's
            // columns are dropped and the suspension is released at once.
            if (selectionSyncTimer == null || !selectionSyncTimer.IsEnabled)
            {
                if (currentSelectedTableColumns.Count > 0)
                {
                    PhysiologyHelper.SetTimer(ref selectionSyncTimer, 0.01, OnSyncTimerTicked, new Tuple<MeasurementTableViewModel, Collection<string>>(
                        selectedTableViewModel,
                        currentSelectedTableColumns));
                }
                else
                {
                    selectedTableViewModel.IsItemSelectionSuspending = false;
                }
            }
            else
            {
                selectedTableViewModel.IsItemSelectionSuspending = false;
            }
        }

        private void OnSyncTimerTicked(object sender, EventArgs e)
        {
            // One-shot handling: applies the tagged columns, releases the originating table's
            // suspension, then stops the timer and detaches this handler.
            var timer = sender as DispatcherTimer;
            if (timer != null)
            {
                // Apply latest values
                var tag = timer.Tag as Tuple<MeasurementTableViewModel, Collection<string>>;
                if (tag != null)
                {
                    SelectedTableColumns = tag.Item2;
                    if (tag.Item1 != null)
                    {
                        tag.Item1.IsItemSelectionSuspending = false;
                    }
                }
                
                // Stop timer and unregister event
                timer.Stop();
                timer.Tick -= OnSyncTimerTicked;
            }
        }

        private void OnShowTableChanged()
        {
            if (TableViewModels == null)
            {
                return;
            }

            // Every table, including the "All" table, follows ShowTable.
            foreach (var tableViewModel in TableViewModels)
            {
                tableViewModel.IsTableVisible = ShowTable;
            }
        }

        // Update the chart when the measurement changed.
        private void OnPhysiologyMeasuremenChanged(object sender, MeasurementChangedEventArgs e)
        {
            // Remove drops the measurement's ROI series. Update with elapsed times is the
            // acquisition path. Update without elapsed times does nothing. Any other action does a
            // full refresh through the private UpdateDisplayData.
            if (e.Action == MeasurementChangedAction.Remove)
            {
                RemoveDisplayData(e.MeasurementData.MeasureRois);
            }

            else if (e.Action == MeasurementChangedAction.Update)
            {
                if (e.ElapsedTimes != null && e.ElapsedTimes.Count > 0)
                {
                    // The last elapsed time, in milliseconds, is converted into the axis unit.
                    // Example: [0, 500, 1000] ms with the unit in seconds gives 1.0.
                    double time = PhysiologyHelper.ConverTimeSpan(TimeSpan.FromMilliseconds(e.ElapsedTimes[e.ElapsedTimes.Count - 1]),
                            ChartSettingsViewModel.XAxisUnit);

                    TimeLineViewModel.SetTimeLinePosition(time, FollowAcquisition);
                    // The data provider is refreshed before appending, so the appended point uses
                    // the new data, unit and interval.
                    UpdateMeasurementDataProvider(e.MeasurementData);

                    AppendLastData(time);
                }
            }
            else
            {
                UpdateDisplayData(e.MeasurementData, e.ChannelRange, e.TimeRange, e.DataUpdateMode);
            }
        }

        private void OnPhysiologyMeasurementViewModelRoisChanged(object sender, GraphicElementsChangedEventArgs e)
        {
            switch (e.Action)
            {
                case GraphicElementsChangedAction.Select:
                    SyncSelectedRoisWithChartTables(e.Elements, e.TimePoint);
                    break;
                case GraphicElementsChangedAction.Remove:
                    // Removal and the name refresh are both queued on the dispatcher, in that
                    // order.
                    RemoveDisplayData(e.Elements);
                    UpdateRoisDisplayNames(e.Elements);
                    break;
                case GraphicElementsChangedAction.Change:
                    if (string.Equals(e.PropertyName, "DisplayId", StringComparison.Ordinal))
                    {
                        UpdateRoisDisplayNames(e.Elements);
                    }
                    else if (string.Equals(e.PropertyName, "TimePoint", StringComparison.Ordinal))
                    {
                        // The flag brackets the call, so the TimeLinePosition notification raised
                        // by it is not forwarded.
                        isTimeLinePositionChangedByTimeDimensionAspect = true;
                        TimeLineViewModel.SetTimeLinePosition(ImageData, e.TimePoint, FollowAcquisition);
                        isTimeLinePositionChangedByTimeDimensionAspect = false;
                    }
                    else if (string.Equals(e.PropertyName, "SelectedFeatureName", StringComparison.Ordinal) || 
                        string.Equals(e.PropertyName, "BackgroundCorrectionMode", StringComparison.Ordinal))
                    {
                        // A change of feature or background correction clears all series other
                        // than the ratio chart's and reinitializes the tables.
                        InitializeDisplayData();
                    }
                    else if (string.Equals(e.PropertyName, "Stroke", StringComparison.Ordinal))
                    {
                        SyncChartColorWithRois(e.Elements);
                    }
                    break;
            }
        }

        private void OnTimeLineViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards TimeLinePosition unless the change came from the image's time-point aspect.
            if (e.PropertyName == "TimeLinePosition" && !isTimeLinePositionChangedByTimeDimensionAspect)
            {
                OnPropertyChanged(e.PropertyName);
            }

            if (e.PropertyName == "TimeLinePosition" || e.PropertyName == "SelectedTimeRangeSize")
            {
                // Moving the time line or resizing the selection re-centers the charts, but only
                // during acquisition or while the time line is visible.
                if ((ExperimentHelper.IsExperimentRunning(ImageData) || IsTimeLineViewVisible))
                {
                    SetCurrentDisplayRange();
                }
            }

            if (e.PropertyName == "ChartData")
            {
                OnPropertyChanged(e.PropertyName);
            }
        }

        private void OnRatioOptionsViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RecalculateRatio")
            {
                // Covers the whole time dimension of the image. Example: StartT 0 and SizeT 200
                // give points 0 through 199.
                var timeRange = new ImageDimensionRange(ImageDimension.T, ImageData.Bounds.StartT, ImageData.Bounds.SizeT);
                RecalculateRatio(timeRange);

                // Creating the ratio chart here also appends it to ChartViewModels.
                // lastRatioChartViewModel is not updated by this step.
                if (RatioChartViewModel == null)
                {
                    CreateRatioChartViewModel();
                }

                RatioChartViewModel.UpdateChartData(PhysiologyMeasurementAccessor, timeRange);

                // Every table is updated here, without checking IsTableDisplayEnabled. Like the
                // chart update above, this runs on the caller's thread.
                foreach (MeasurementTableViewModel tableViewModel in TableViewModels)
                {
                    tableViewModel.UpdateTableData(PhysiologyMeasurementAccessor.MeasurementData, timeRange);
                }

                UpdateTimeLineViewData();
                OnPropertyChanged("ChartData");
                OnPropertyChanged(e.PropertyName);
            }
        }

        #endregion
    }
}
