/*
 * Computes per-channel intensity histograms for the selected region of an image document. It
 * regroups them into linear or logarithmic classes between two thresholds and publishes the result
 * as chart data and four table documents. BuildHistogram gets raw counts from an ImageAnalyzer,
 * SetChannelItems and InitTables shape the channel list and the table columns, and
 * UpdateHistogramView derives the intensity range. RecalculateFrequencyValues then rebuilds the
 * shared arrays and classCount, which every Fill method reads. Threshold, binning, mode and
 * relative-frequency setters rerun this recalculate-then-fill chain. A pixel shader bound to the
 * relative thresholds marks pixels in the visible image, and ExtractAllData repeats the pipeline
 * per plane to write CSV files.
 */
using System;
using Zenlelio.Micro;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Microsoft.Win32;

using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Graphics;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Analyzing;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// View model for the histogram view. It inherits Data, DisplaySetting, Viewport, Zoom, Effect
    /// and the current image accessor, and keeps every histogram array and table as instance state
    /// shared by the setters and Fill methods below.
    /// </summary>
    [DataContextEntry("ImageHistogramViewModel")]
    public class ImageHistogramViewModel : Image2dViewModel
    {
        /// <summary>
        /// Selects how class counts are accumulated in RecalculateFrequencyValues. Frequency keeps
        /// each class's own count, SumUp makes each class the running total from the lowest class,
        /// and SumDown the running total from the highest class. Example with class counts 5, 3, 2:
        /// Frequency gives 5, 3, 2; SumUp gives 5, 8, 10; SumDown gives 10, 5, 2.
        /// </summary>
        public enum HistoTableMode
        {
            Frequency = 0,
            SumUp = 1,
            SumDown = 2,
        }

        /// <summary>
        /// Drawing tool choices held in the tool field, set by SelectTool and reset to Select by
        /// ResetHistogramDisplayOptions.
        /// </summary>
        public enum Tools2d
        {
            Select = 0,
            Rectangle = 1,
            Circle = 2,
            ClosedBezier = 3,
            ClosedPolyline = 4,
        }

        /// <summary>
        /// Single content control that becomes the view's Visual on the first RecalcVisualCore;
        /// later recalculations only replace its Content with a new image visual.
        /// </summary>
        private System.Windows.Controls.ContentControl contentVisual = new System.Windows.Controls.UserControl();

        /// <summary>
        /// Used by every image visual built in RecalcVisualCore as its LayoutTransform, so
        /// OnZoomChanged rescales the shown image by updating this one object.
        /// </summary>
        private ScaleTransform scaleTransform = new ScaleTransform(1.0, 1.0);

        /// <summary>
        /// Per-class frequency table, rebuilt by InitFrequencyTable and refilled by
        /// FillFrequencyTable. FindClosestValue also reads its first column to map an intensity to
        /// a class row.
        /// </summary>
        private TableDocument frequencyTableDoc;

        /// <summary>
        /// Summary table with the file name, thresholds, class count and per-channel count, min and
        /// max class values, filled by FillGeneralStatisticTable.
        /// </summary>
        private TableDocument generalStatisticTableDoc;

        /// <summary>
        /// Per-channel statistics table whose rows follow firstColumnStatisticTable, filled by
        /// FillStatisticsTable.
        /// </summary>
        private TableDocument statisticTableDoc;

        /// <summary>
        /// Measurement table with one row per CaliperX measurement added by AddCaliperX. It is
        /// emptied by ResetTable and replaced whenever InitTables rebuilds the tables.
        /// </summary>
        private TableDocument additionalTableDoc;

        private List<MetadataListItem> frequencyColumns = new List<MetadataListItem>();

        private List<object> frequencyRows = new List<object>();

        private List<MetadataListItem> statisticsColumns = new List<MetadataListItem>();

        private List<object> statisticsRows = new List<object>();

        /// <summary>
        /// Row labels of the statistics table in a fixed order. FillStatisticsTable pairs label i
        /// with GetProperty(i). It shows indices 0 to 2 only without log binning, 3 and 4 only with
        /// log binning, and 5 onward always, so inserting or reordering entries changes which value
        /// each row shows.
        /// </summary>
        private string[] firstColumnStatisticTable = new string[] {
            Localizer.Instance.GetString("ImageHistogramView_MeanIntensity", "Arithmetic Mean Intensity"),
            Localizer.Instance.GetString("ImageHistogramView_Variance", "Variance"),
            Localizer.Instance.GetString("ImageHistogramView_StandardDeviation", "Standard Deviation"),
            Localizer.Instance.GetString("ImageHistogramView_GeometricMeanIntensity", "Geometric Mean Intensity"),
            Localizer.Instance.GetString("ImageHistogramView_GeometricStandardDeviation", "Geometric Standard Deviation"),
            Localizer.Instance.GetString("ImageHistogramView_Median", "Median"),
            Localizer.Instance.GetString("ImageHistogramView_Minimum", "Minimum"),
            Localizer.Instance.GetString("ImageHistogramView_Maximum", "Maximum"),
            Localizer.Instance.GetString("ImageHistogramView_Sum", "Sum"),
            Localizer.Instance.GetString("ImageHistogramView_Skewness", "Skewness"),
            Localizer.Instance.GetString("ImageHistogramView_Kurtosis", "Kurtosis"),
            Localizer.Instance.GetString("ImageHistogramView_Underflow", "Underflow"),
            Localizer.Instance.GetString("ImageHistogramView_InRange", "In Range"),
            Localizer.Instance.GetString("ImageHistogramView_Overflow", "Overflow")};

        /// <summary>
        /// Counts the Init calls since the last rebuild; InitTables treats 4 as all four tables
        /// built and resets it to 0 before rebuilding.
        /// </summary>
        private int tablesInitialized = 0;

        /// <summary>
        /// One entry per histogram channel in the order BuildHistogram produced them. That is RGB
        /// order for single-channel color images and reversed channel order for multi-channel
        /// images. The first index of every frequency array equals the item's index here.
        /// </summary>
        private ObservableCollection<HistogramChannelItem> channelItems = new ObservableCollection<HistogramChannelItem>();

        /// <summary>
        /// Choice list for the threshold channel, one item per channel with its index as value,
        /// appended by SetChannelItems.
        /// </summary>
        private ObservableCollection<MetadataListItem> thresholdChannels = new ObservableCollection<MetadataListItem>();

        /// <summary>
        /// Set while a BuildHistogramOnIdle job is queued, so a second request made before it runs
        /// is dropped.
        /// </summary>
        private bool isHistogramBuilding = false;

        /// <summary>
        /// Highest intensity of the current pixel type as derived in UpdateHistogramView. The
        /// relative thresholds and the skip-white threshold are measured against it.
        /// </summary>
        private int maxIntensity;

        /// <summary>
        /// Upper limit for the lower-threshold slider; UpdateHistogramView sets it to maxIntensity
        /// - 1.
        /// </summary>
        private int maxLowerThreshold = 255;

        /// <summary>
        /// Upper limit for the upper-threshold slider. It also ends the overflow sum in
        /// RecalculateFrequencyValues, which counts intensities above the upper threshold up to and
        /// including this value.
        /// </summary>
        private int maxUpperThreshold = 255;

        private bool isStatisticsTableVisible = true;

        private bool isFrequencyTableVisible = true;

        private bool isAdditionalTableVisible = true;

        private bool isImageVisible = true;

        private Tools2d tool;

        private bool isThresholdEnabled = false;

        private object selectedThresholdChannel = null;

        /// <summary>
        /// Lowest intensity counted as in range; the LowerThreshold setter keeps it strictly below
        /// upperThreshold.
        /// </summary>
        private int lowerThreshold = 0;

        private int minLowerThreshold;

        /// <summary>
        /// Highest intensity counted as in range; 0 means not yet set, and UpdateHistogramView then
        /// replaces it with maxIntensity.
        /// </summary>
        private int upperThreshold = 0;

        private int minUpperThreshold;

        private bool isSkipBlackEnabled = false;

        private bool isSkipWhiteEnabled = false;

        /// <summary>
        /// Whether the threshold pixel shader is attached; the constructor applies this default
        /// through SetPixelShaderEffect.
        /// </summary>
        private bool showThresholds = true;

        /// <summary>
        /// Brush of the visible image region built by UpdateEffect and bound to the shader's
        /// original input.
        /// </summary>
        private VisualBrush originalVisualBrush;

        /// <summary>
        /// Clone of the document's display settings, taken whenever Data changes to an image.
        /// </summary>
        private DisplaySetting originalDisplaySetting;

        private AxisScalingType xAxisScalingType = AxisScalingType.Auto;

        private int scalingMinimumX = 0;

        private int maxScalingMinimumX;

        private int scalingMaximumX = 0;

        private int maxScalingMaximumX;

        private AxisScalingType yAxisScalingType;

        private ulong scalingMinimumY = 0;

        private ulong maxScalingMinimumY;

        private ulong scalingMaximumY;

        /// <summary>
        /// Stays at UInt64.MaxValue until the first successful recalculation replaces it with the
        /// in-range total of all channels.
        /// </summary>
        private ulong maxScalingMaximumY = UInt64.MaxValue;

        private ChartScaleType yScaleType = ChartScaleType.Linear;

        private bool isChartIncluded = true;

        private bool isStatisticsTableIncluded = true;

        private bool isAdditionalTableIncluded = true;

        private bool isFrequencyTableIncluded = true;

        private bool isGeneralStatisticTableIncluded = true;

        private bool normalizeX = false;

        private bool normalizeY = false;

        private bool logX = false;

        private bool logY = false;

        /// <summary>
        /// Width of a linear class in intensity steps. The threshold and BinCount setters keep it
        /// equal to (upper - lower) / binCount + 1.
        /// </summary>
        private int binSize = 1;

        private int minBinSize = 1;

        private int maxBinSize = 256;

        /// <summary>
        /// Requested number of classes. In log binning it is the class count itself. In linear
        /// binning it only derives binSize, and the real class count then follows from binSize.
        /// </summary>
        private int binCount = 256;

        private int minBinCount = 1;

        /// <summary>
        /// Chart data rebuilt as a new object by each FillHistogramChart: first the x boundaries,
        /// then one y series per selected channel.
        /// </summary>
        private ChartableObject histoData;

        private bool visibleRgbChannels = false;

        private double channelTransparency = 1.0;

        /// <summary>
        /// Set by ResyncChannelSelection so the channel-item changes it makes do not each redraw
        /// the chart.
        /// </summary>
        private bool lockUpdate = false;

        private bool isRelativeFrequency = false;

        private bool isLogBinning = false;

        /// <summary>
        /// Raw counts per channel and intensity over the in-range span. Entry [channel, k] is the
        /// count at intensity lowerThreshold + k; log binning reads from a lower threshold raised
        /// to 1 when it is 0.
        /// </summary>
        private long[,] originalValues;

        /// <summary>
        /// Per-class values in the selected table mode (plain, SumUp or SumDown). They feed the
        /// chart, the frequency table and the general statistics table.
        /// </summary>
        private long[,] frequencyValues;

        /// <summary>
        /// Plain per-class counts regardless of table mode, used as the statistics input when log
        /// binning is on.
        /// </summary>
        private long[,] frequencyValues2;

        /// <summary>
        /// Per-class percentages of the channel's in-range count, rounded to two decimals. They are
        /// filled only while relative frequency is on and stay zero otherwise.
        /// </summary>
        private double[,] frequencyValuesRel;

        /// <summary>
        /// Start intensity of each class, classCount entries, used as the first frequency-table
        /// column and for the chart's x boundaries.
        /// </summary>
        private float[] intensityValues;

        /// <summary>
        /// Number of classes in the current arrays. Every RecalculateFrequencyValues run that
        /// completes sets it, including those made during export.
        /// </summary>
        private int classCount = 0;

        /// <summary>
        /// Per-channel counts below the lower threshold, inside the range, and above the upper
        /// threshold up to maxUpperThreshold.
        /// </summary>
        private ulong[] underflow;

        private ulong[] inRange;

        private ulong[] overflow;

        /// <summary>
        /// Sum of inRange over all channels; it becomes MaxScalingMaximumY.
        /// </summary>
        private ulong inRangeSum;

        /// <summary>
        /// Largest class value seen during the last recalculation, exposed as MaxFrequency.
        /// </summary>
        private ulong maxFrequency;

        private MetadataListItemCollection histoTableModeItems;

        private MetadataListItem selectedHistoTableMode;

        private ImageCreationMode createImageFromHistogram;

        private MetadataListItem createImageFromHistogramListItem;

        private MetadataListItemCollection createImageFromHistogramListItems;

        /// <summary>
        /// Suppresses HistogramChannel_PropertyChanged while that handler forces a channel back to
        /// selected, so the forced change does not re-enter it.
        /// </summary>
        private bool lockChannelEvent = false;

        private GraphicElementCollection selectedGraphicElementCollection;
        /// <summary>
        /// Created by BuildHistogram when missing or replaced when Data changes, and disposed when
        /// the document closes.
        /// </summary>
        private ImageAnalyzer imageAnalyzer;
        /// <summary>
        /// Settings snapshots for the two binning modes. IsLogBinning stores the current settings
        /// in one and applies the other, and UpdateHistogramView seeds both with the same values.
        /// </summary>
        private HistoValues oldValuesLogBin;
        private HistoValues oldValuesNonLogBin;
        /// <summary>
        /// Nesting depth of BusyMode calls; the wait cursor shows while it is above zero.
        /// </summary>
        private int busyModeCounter = 0;
        private ChartMeasurementMode measurementMode = ChartMeasurementMode.Normal;
        private bool isMeasurementValid = false;
        private ImageDocument originalImage;
        /// <summary>
        /// Results of Clone() for each element of the last selection, kept as the baseline that
        /// IsSelectionChanged compares a new selection against.
        /// </summary>
        private GraphicElementCollection selectedGraphicElementsClone;

        /// <summary>
        /// Sets the viewer subtype and attaches the threshold shader according to showThresholds.
        /// It builds the three table-mode and three image-creation choice lists with their first
        /// entry selected. It also limits the drawing tools to the four closed shapes named in the
        /// pipe-delimited EnabledTools string.
        /// </summary>
        public ImageHistogramViewModel()
        {
            this.SetViewerSubType("Histogram");
            this.SetPixelShaderEffect(showThresholds);

            this.histoTableModeItems = new MetadataListItemCollection();
            this.histoTableModeItems.Add(new MetadataListItem(HistoTableMode.Frequency, Localizer.Instance.GetString("ImageHistogramView_Frequency", "Frequency")));
            this.histoTableModeItems.Add(new MetadataListItem(HistoTableMode.SumUp, Localizer.Instance.GetString("ImageHistogramView_SumUp", "Sum up")));
            this.histoTableModeItems.Add(new MetadataListItem(HistoTableMode.SumDown, Localizer.Instance.GetString("ImageHistogramView_SumDown", "Sum down")));
            this.selectedHistoTableMode = this.histoTableModeItems[0];

            this.createImageFromHistogramListItems = new MetadataListItemCollection();
            this.createImageFromHistogramListItems.Add(new MetadataListItem(ImageCreationMode.CurrentView, Localizer.Instance.GetString("ImageHistogramView_CurrentView", "Current View")));
            this.createImageFromHistogramListItems.Add(new MetadataListItem(ImageCreationMode.OnlyChart, Localizer.Instance.GetString("ImageHistogramView_OnlyChart", "Only Chart")));
            this.createImageFromHistogramListItems.Add(new MetadataListItem(ImageCreationMode.OnlyChartTransparent, Localizer.Instance.GetString("ImageHistogramView_OnlyChartTransparent", "Only chart (transparent)")));
            this.createImageFromHistogramListItem = this.createImageFromHistogramListItems[0];

            this.EnabledTools = "|RectangleGraphics|CircleGraphics|BezierGraphics|PolygonGraphics|";
        }

        /// <summary>
        /// Choices for SelectedHistoTableMode; each item's Value is a HistoTableMode, which the
        /// binning code casts back.
        /// </summary>
        public MetadataListItemCollection HistoTableModeItems
        {
            get { return this.histoTableModeItems; }
        }

        public MetadataListItem SelectedHistoTableMode
        {
            get
            {
                return this.selectedHistoTableMode;
            }
            set
            {
                // Captions change with the mode, so they are updated first. The arrays are then
                // recomputed in the new mode, and the frequency table and chart are refilled from
                // them. The general and detailed statistics tables are left as they were.
                if (this.selectedHistoTableMode != value)
                {
                    this.selectedHistoTableMode = value;
                    this.OnPropertyChanged("SelectedHistoTableMode");

                    this.UpdateColumnCaption();
                    this.RecalculateFrequencyValues();
                    this.FillFrequencyTable();
                    this.FillHistogramChart();
                }
            }
        }

        public GraphicElementCollection SelectedGraphicElementCollection
        {
            get { return this.selectedGraphicElementCollection; }

            set
            {
                this.selectedGraphicElementCollection = value;
                // A new baseline collection is made on every set, even for null or empty input, in
                // which case IsSelectionChanged sees an empty baseline.
                this.selectedGraphicElementsClone = new GraphicElementCollection();

                if (value != null && value.Count > 0)
                {
                    foreach (GraphicElement element in value)
                    {
                        this.selectedGraphicElementsClone.Add(element.Clone());
                    }
                }

                // The OnPropertyChanged override reacts to this name by rebuilding the histogram
                // for the new selection.
                this.OnPropertyChanged("SelectedGraphicElementCollection");
            }
        }

        public List<MetadataListItem> FrequencyColumns
        {
            get { return this.frequencyColumns; }
        }

        public List<object> FrequencyRows
        {
            get { return this.frequencyRows; }
        }

        public List<MetadataListItem> StatisticsColumns
        {
            get { return this.statisticsColumns; }
        }

        public List<object> StatisticsRows
        {
            get { return this.statisticsRows; }
        }

        public TableDocument FrequencyTableDoc
        {
            get { return this.frequencyTableDoc; }

            set { this.frequencyTableDoc = value; }
        }

        public TableDocument GeneralStatisticTableDoc
        {
            get { return this.generalStatisticTableDoc; }

            set { this.generalStatisticTableDoc = value; }
        }

        public TableDocument StatisticTableDoc
        {
            get { return this.statisticTableDoc; }

            set { this.statisticTableDoc = value; }
        }

        public TableDocument AdditionalTableDoc
        {
            get { return this.additionalTableDoc; }

            set { this.additionalTableDoc = value; }
        }

        public ChartableObject HistoData
        {
            get { return this.histoData; }
        }

        /// <summary>
        /// Read by the relative thresholds, the skip-white setter, the reset methods and the
        /// binning code, which caps the number of intensity steps it reads at this value.
        /// </summary>
        public int MaxIntensity
        {
            get
            {
                return this.maxIntensity;
            }
            set
            {
                if (this.maxIntensity != value)
                {
                    this.maxIntensity = value;
                    this.OnPropertyChanged("MaxIntensity");
                }
            }
        }

        public ulong MaxFrequency
        {
            get { return this.maxFrequency; }
        }

        public string IntensityHeader
        {
            get
            {
                return Localizer.Instance.GetString("ImageHistogramView_Intensity", "Intensity");
            }
        }

        public string FrequencyHeader
        {
            get
            {
                return Localizer.Instance.GetString("ImageHistogramView_Frequency", "Frequency");
            }
        }

        /// <summary>
        /// Appends " %" in relative mode, giving for example "Frequency %".
        /// </summary>
        public string YAxisCaption
        {
            get
            {
                string caption = Localizer.Instance.GetString("ImageHistogramView_Frequency", "Frequency");
                if (this.isRelativeFrequency)
                {
                    caption += " %";
                }
                return caption;
            }
        }

        public string XAxisCaption
        {
            get
            {
                return Localizer.Instance.GetString("ImageHistogramView_Intensity", "Intensity");
            }
        }

        public ObservableCollection<HistogramChannelItem> ChannelItems
        {
            get
            {
                return this.channelItems;
            }
        }

        public bool VisibleRgbChannels
        {
            get
            {
                return this.visibleRgbChannels;
            }
            set
            {
                if (this.visibleRgbChannels != value)
                {
                    this.visibleRgbChannels = value;
                    this.OnPropertyChanged("VisibleRgbChannels");
                }
            }
        }

        public double ChannelTransparency
        {
            get
            {
                return this.channelTransparency;
            }
            set
            {
                if (this.channelTransparency != value)
                {
                    this.channelTransparency = value;
                    this.OnPropertyChanged("ChannelTransparency");
                }
            }
        }

        /// <summary>
        /// Only stores the flag and raises its notification.
        /// </summary>
        public bool IsThresholdEnabled
        {
            get
            {
                return this.isThresholdEnabled;
            }
            set
            {
                if (this.isThresholdEnabled != value)
                {
                    this.isThresholdEnabled = value;
                    this.OnPropertyChanged("IsThresholdEnabled");
                }
            }
        }

        public ObservableCollection<MetadataListItem> ThresholdChannels
        {
            get
            {
                return this.thresholdChannels;
            }
        }

        public object SelectedThresholdChannel
        {
            get
            {
                return this.selectedThresholdChannel;
            }
            set
            {
                // A null value keeps the previous channel but still raises the notification, so
                // bound controls read the kept value back.
                if (value != null)
                {
                    this.selectedThresholdChannel = value;
                }

                this.OnPropertyChanged("SelectedThresholdChannel");
            }
        }

        public int LowerThreshold
        {
            get
            {
                return this.lowerThreshold;
            }
            set
            {
                if (this.lowerThreshold != value)
                {
                    // A value at or above the upper threshold is dropped silently with no
                    // notification. This keeps lower < upper, which RecalculateFrequencyValues
                    // requires; it returns no arrays otherwise.
                    if (value >= this.upperThreshold)
                        return;
                    this.lowerThreshold = value;
                    this.OnPropertyChanged("LowerThreshold");
                    // The range changed, so the bin limits follow it: at most one class per
                    // intensity, binCount clamped to that, and binSize recomputed. Example: lower
                    // 100, upper 200, binCount 256 gives MaxBinCount 101, binCount 101 and binSize
                    // 100 / 101 + 1 = 1.
                    this.maxBinSize = this.upperThreshold - this.lowerThreshold + 1;
                    if (this.binCount > this.MaxBinCount)
                    {
                        this.binCount = this.MaxBinCount;
                        this.OnPropertyChanged("BinCount");
                    }
                    this.binSize = (this.upperThreshold - this.lowerThreshold) / this.binCount + 1;
                    this.OnPropertyChanged("MaxBinCount");
                    this.OnPropertyChanged("MaxBinSize");
                    this.OnPropertyChanged("BinSize");
                    // Arrays first, then every consumer. Each Fill method reads the arrays and
                    // classCount that this call replaces.
                    RecalculateFrequencyValues();
                    FillFrequencyTable();
                    FillHistogramChart();
                    FillGeneralStatisticTable();
                    FillStatisticsTable();
                    this.OnPropertyChanged("LowerThresholdRelative");
                }
            }
        }

        /// <summary>
        /// Lower threshold as a fraction of maxIntensity for the shader's LevelLow binding; for
        /// example 64 / 255 ≈ 0.251. It is 0 while maxIntensity is still 0.
        /// </summary>
        public double LowerThresholdRelative
        {
            get
            {
                if (this.maxIntensity != 0.0)
                {
                    return (double)this.lowerThreshold / this.maxIntensity;
                }
                else
                {
                    return 0.0;
                }
            }
        }

        /// <summary>
        /// Lower limit for the lower-threshold control; only this setter changes it.
        /// </summary>
        public int MinLowerThreshold
        {
            get
            {
                return this.minLowerThreshold;
            }
            set
            {
                if (this.minLowerThreshold != value)
                {
                    this.minLowerThreshold = value;
                    this.OnPropertyChanged("MinLowerThreshold");
                }
            }
        }

        public int MaxLowerThreshold
        {
            get
            {
                return this.maxLowerThreshold;
            }
            set
            {
                if (this.maxLowerThreshold != value)
                {
                    this.maxLowerThreshold = value;
                    this.OnPropertyChanged("MaxLowerThreshold");
                }
            }
        }

        public int UpperThreshold
        {
            get
            {
                return this.upperThreshold;
            }
            set
            {
                if (this.upperThreshold != value)
                {
                    // Mirror of the lower-threshold rule: a value at or below the lower threshold
                    // is dropped without notification.
                    if (value <= this.lowerThreshold)
                        return;
                    this.upperThreshold = value;
                    this.OnPropertyChanged("UpperThreshold");
                    // Same bin-limit update as for the lower threshold. Example: lower 0, new
                    // upper 99, binCount 256 clamps binCount to 100 and gives binSize 99 / 100 + 1
                    // = 1.
                    this.maxBinSize = this.upperThreshold - this.lowerThreshold + 1;
                    if (this.binCount > this.MaxBinCount)
                    {
                        this.binCount = this.MaxBinCount;
                        this.OnPropertyChanged("BinCount");
                    }
                    this.binSize = (this.upperThreshold - this.lowerThreshold) / this.binCount + 1;
                    this.OnPropertyChanged("MaxBinCount");
                    this.OnPropertyChanged("MaxBinSize");
                    this.OnPropertyChanged("BinSize");
                    RecalculateFrequencyValues();
                    FillFrequencyTable();
                    FillHistogramChart();
                    FillGeneralStatisticTable();
                    FillStatisticsTable();
                    this.OnPropertyChanged("UpperThresholdRelative");
                }
            }
        }

        /// <summary>
        /// Upper threshold as a fraction of maxIntensity for the shader's LevelHigh binding; for
        /// example 255 / 255 = 1.0.
        /// </summary>
        public double UpperThresholdRelative
        {
            get
            {
                if (this.maxIntensity != 0.0)
                {
                    return (double)this.upperThreshold / this.maxIntensity;
                }
                else
                {
                    return 0.0;
                }
            }
        }

        /// <summary>
        /// Bound to the shader's OriginalInput in SetPixelShaderEffect. UpdateEffect assigns a new
        /// brush whenever the visible region, the zoom or the selected channel changes.
        /// </summary>
        public VisualBrush OriginalBrush
        {
            get
            {
                return originalVisualBrush;
            }
            set
            {
                if (this.originalVisualBrush != value)
                {
                    originalVisualBrush = value;
                    this.OnPropertyChanged("OriginalBrush");
                }
            }
        }

        public int MinUpperThreshold
        {
            get
            {
                return this.minUpperThreshold;
            }
            set
            {
                if (this.minUpperThreshold != value)
                {
                    this.minUpperThreshold = value;
                    this.OnPropertyChanged("MinUpperThreshold");
                }
            }
        }

        public int MaxUpperThreshold
        {
            get
            {
                return this.maxUpperThreshold;
            }
            set
            {
                if (this.maxUpperThreshold != value)
                {
                    this.maxUpperThreshold = value;
                    this.OnPropertyChanged("MaxUpperThreshold");
                }
            }
        }

        public bool ShowThresholds
        {
            get
            {
                return showThresholds;
            }
            set
            {
                if (showThresholds != value)
                {
                    showThresholds = value;
                    this.OnPropertyChanged("ShowThresholds");
                    // Attaches or removes the shader immediately, not only on activation.
                    this.SetPixelShaderEffect(value);
                }
            }
        }

        public bool IsStatisticsTableVisible
        {
            get
            {
                return isStatisticsTableVisible;
            }
            set
            {
                if (isStatisticsTableVisible != value)
                {
                    isStatisticsTableVisible = value;
                    // Every layout property derived from the three visibility flags is
                    // re-announced, since each of them depends on more than one flag.
                    this.OnPropertyChanged("IsStatisticsTableVisible");
                    this.OnPropertyChanged("IsLowerVerticalSplitterVisible");
                    this.OnPropertyChanged("IsHorizontalSplitterVisible");
                    this.OnPropertyChanged("IsLowerVerticalSplitter2Visible");
                    this.OnPropertyChanged("IsLowerVerticalSplitter3Visible");
                    this.OnPropertyChanged("UpperRowSpan");
                    this.OnPropertyChanged("GeneralStatisticTableColumn");
                    this.OnPropertyChanged("StatisticTableColumn");
                    this.OnPropertyChanged("AdditionalTableColumn");

                    this.OnPropertyChanged("StatisticTableColumnSpan");
                    this.OnPropertyChanged("FrequencyTableColumnSpan");
                    this.OnPropertyChanged("AdditionalTableColumnSpan");
                }
            }
        }

        public bool IsAdditionalTableVisible
        {
            get
            {
                return this.isAdditionalTableVisible;
            }
            set
            {
                if (this.isAdditionalTableVisible != value)
                {
                    // Same set of layout notifications as the other visibility setters, since the
                    // additional table changes the same spans and columns.
                    this.isAdditionalTableVisible = value;
                    this.OnPropertyChanged("IsAdditionalTableVisible");
                    this.OnPropertyChanged("IsLowerVerticalSplitter2Visible");
                    this.OnPropertyChanged("IsHorizontalSplitterVisible");
                    this.OnPropertyChanged("IsLowerVerticalSplitterVisible");
                    this.OnPropertyChanged("IsLowerVerticalSplitter2Visible");
                    this.OnPropertyChanged("IsLowerVerticalSplitter3Visible");
                    this.OnPropertyChanged("UpperRowSpan");
                    this.OnPropertyChanged("GeneralStatisticTableColumn");
                    this.OnPropertyChanged("StatisticTableColumn");
                    this.OnPropertyChanged("AdditionalTableColumn");

                    this.OnPropertyChanged("StatisticTableColumnSpan");
                    this.OnPropertyChanged("FrequencyTableColumnSpan");
                    this.OnPropertyChanged("AdditionalTableColumnSpan");
                }
            }
        }

        public bool IsFrequencyTableVisible
        {
            get
            {
                return isFrequencyTableVisible;
            }
            set
            {
                if (isFrequencyTableVisible != value)
                {
                    // Same layout notifications as the other table visibility setters.
                    isFrequencyTableVisible = value;
                    this.OnPropertyChanged("IsFrequencyTableVisible");
                    this.OnPropertyChanged("IsLowerVerticalSplitterVisible");
                    this.OnPropertyChanged("IsHorizontalSplitterVisible");
                    this.OnPropertyChanged("IsLowerVerticalSplitter2Visible");
                    this.OnPropertyChanged("IsLowerVerticalSplitter3Visible");
                    this.OnPropertyChanged("UpperRowSpan");
                    this.OnPropertyChanged("GeneralStatisticTableColumn");
                    this.OnPropertyChanged("StatisticTableColumn");
                    this.OnPropertyChanged("AdditionalTableColumn");

                    this.OnPropertyChanged("StatisticTableColumnSpan");
                    this.OnPropertyChanged("FrequencyTableColumnSpan");
                    this.OnPropertyChanged("AdditionalTableColumnSpan");
                }
            }
        }

        public bool IsImageVisible
        {
            get
            {
                return isImageVisible;
            }
            set
            {
                if (isImageVisible != value)
                {
                    isImageVisible = value;
                    // Only the upper splitter and the chart's column span depend on the image
                    // visibility.
                    this.OnPropertyChanged("IsImageVisible");
                    this.OnPropertyChanged("IsUpperVerticalSplitterVisible");
                    this.OnPropertyChanged("HistogramColumnSpan");
                }
            }
        }

        public bool IsChartIncluded
        {
            get
            {
                return this.isChartIncluded;
            }
            set
            {
                if (this.isChartIncluded != value)
                {
                    this.isChartIncluded = value;
                    this.OnPropertyChanged("IsChartIncluded");
                }
            }
        }

        public bool IsStatisticsTableIncluded
        {
            get
            {
                return this.isStatisticsTableIncluded;
            }
            set
            {
                if (this.isStatisticsTableIncluded != value)
                {
                    this.isStatisticsTableIncluded = value;
                    this.OnPropertyChanged("IsStatisticsTableIncluded");
                }
            }
        }

        public bool IsAdditionalTableIncluded
        {
            get
            {
                return this.isAdditionalTableIncluded;
            }
            set
            {
                if (this.isAdditionalTableIncluded != value)
                {
                    this.isAdditionalTableIncluded = value;
                    this.OnPropertyChanged("IsAdditionalTableIncluded");
                }
            }
        }

        public bool IsFrequencyTableIncluded
        {
            get
            {
                return this.isFrequencyTableIncluded;
            }
            set
            {
                if (this.isFrequencyTableIncluded != value)
                {
                    this.isFrequencyTableIncluded = value;
                    this.OnPropertyChanged("IsFrequencyTableIncluded");
                }
            }
        }

        public bool IsGeneralStatisticTableIncluded
        {
            get
            {
                return this.isGeneralStatisticTableIncluded;
            }
            set
            {
                if (this.isGeneralStatisticTableIncluded != value)
                {
                    this.isGeneralStatisticTableIncluded = value;
                    this.OnPropertyChanged("IsGeneralStatisticTableIncluded");
                }
            }
        }

        /// <summary>
        /// The upper splitter exists exactly when the image is shown.
        /// </summary>
        public bool IsUpperVerticalSplitterVisible
        {
            get
            {
                return this.isImageVisible;
            }
        }

        /// <summary>
        /// The five alternatives reduce to: statistics visible, or frequency and additional both
        /// visible. For example frequency alone gives false, and frequency with additional gives
        /// true.
        /// </summary>
        public bool IsLowerVerticalSplitterVisible
        {
            get
            {
                if ((this.isFrequencyTableVisible && this.isStatisticsTableVisible && this.isAdditionalTableVisible) ||
                    (this.isFrequencyTableVisible && this.isAdditionalTableVisible) ||
                    (this.isStatisticsTableVisible && this.isAdditionalTableVisible) ||
                    (this.isFrequencyTableVisible && this.isStatisticsTableVisible) ||
                    this.isStatisticsTableVisible)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reduces to statistics visible together with at least one of the other two tables.
        /// </summary>
        public bool IsLowerVerticalSplitter2Visible
        {
            get
            {
                if ((this.isFrequencyTableVisible && this.isStatisticsTableVisible && this.isAdditionalTableVisible) ||
                    (this.isFrequencyTableVisible && this.isStatisticsTableVisible) ||
                    (this.isStatisticsTableVisible && this.isAdditionalTableVisible))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Third lower splitter only when all three tables are shown.
        /// </summary>
        public bool IsLowerVerticalSplitter3Visible
        {
            get
            {
                return this.isFrequencyTableVisible && this.isStatisticsTableVisible && this.isAdditionalTableVisible;
            }
        }

        /// <summary>
        /// The horizontal splitter shows as soon as any table is visible.
        /// </summary>
        public bool IsHorizontalSplitterVisible
        {
            get
            {
                return this.isFrequencyTableVisible || this.isStatisticsTableVisible || this.isAdditionalTableVisible;
            }
        }

        public bool IsSkipBlackEnabled
        {
            get
            {
                return isSkipBlackEnabled;
            }
            set
            {
                if (this.isSkipBlackEnabled != value)
                {
                    this.isSkipBlackEnabled = value;
                    // Goes through the LowerThreshold property, so its full recalculation runs. If
                    // 1 is not below the upper threshold, that setter ignores the value while this
                    // flag still changes.
                    if (this.isSkipBlackEnabled)
                    {
                        this.LowerThreshold = 1;
                    }
                    else
                    {
                        this.LowerThreshold = 0;
                    }
                    this.OnPropertyChanged("IsSkipBlackEnabled");
                }
            }
        }

        public bool IsSkipWhiteEnabled
        {
            get
            {
                return this.isSkipWhiteEnabled;
            }
            set
            {
                if (this.isSkipWhiteEnabled != value)
                {
                    this.isSkipWhiteEnabled = value;
                    // Skipping white excludes only the top intensity: with maxIntensity 255 the
                    // upper threshold becomes 254.
                    if (this.isSkipWhiteEnabled)
                    {
                        this.UpperThreshold = this.maxIntensity - 1;
                    }
                    else
                    {
                        this.UpperThreshold = this.maxIntensity;
                    }
                    this.OnPropertyChanged("IsSkipWhiteEnabled");
                }
            }
        }

        public bool IsRelativeFrequency
        {
            get
            {
                return this.isRelativeFrequency;
            }
            set
            {
                if (this.isRelativeFrequency != value)
                {
                    this.isRelativeFrequency = value;
                    this.OnPropertyChanged("IsRelativeFrequency");
                    this.UpdateColumnCaption();
                    // Recalculation is needed because the percentage array is only filled while
                    // the flag is on; the captions gain or lose their percent marker.
                    this.RecalculateFrequencyValues();
                    this.FillFrequencyTable();
                    this.UpdateColumnCaption();
                    this.FillStatisticsTable();
                    this.FillHistogramChart();
                    this.OnPropertyChanged("YAxisCaption");
                }
            }
        }

        public bool IsLogBinning
        {
            get
            {
                return isLogBinning;
            }
            set
            {
                if (isLogBinning != value)
                {
                    isLogBinning = value;
                    this.OnPropertyChanged("IsLogBinning");

                    // Each mode keeps its own thresholds, bin settings and skip flags. The current
                    // values go into one HistoValues snapshot and the other snapshot is applied
                    // through the public setters, each of which recalculates when its value
                    // changes.
                    if (isLogBinning)
                    {
                        this.oldValuesLogBin.BinCount = this.binCount;
                        this.oldValuesLogBin.BinSize = this.binSize;
                        this.oldValuesLogBin.LowerTreshold = this.lowerThreshold;
                        this.oldValuesLogBin.UpperThreshold = this.upperThreshold;
                        this.oldValuesLogBin.IsSkipBlack = this.isSkipBlackEnabled;
                        this.oldValuesLogBin.IsSkipWhite = this.isSkipWhiteEnabled;

                        this.IsSkipBlackEnabled = this.oldValuesNonLogBin.IsSkipBlack;
                        this.IsSkipWhiteEnabled = this.oldValuesNonLogBin.IsSkipWhite;
                        this.UpperThreshold = this.oldValuesNonLogBin.UpperThreshold;
                        this.LowerThreshold = this.oldValuesNonLogBin.LowerTreshold;
                        this.BinCount = this.oldValuesNonLogBin.BinCount;
                        this.BinSize = this.oldValuesNonLogBin.BinSize;
                        // The restored bin count can exceed the range restored just before it, so
                        // it is clamped to MaxBinCount.
                        if (this.binCount > this.MaxBinCount)
                        {
                            this.binCount = this.MaxBinCount;
                            this.OnPropertyChanged("BinCount");
                        }
                    }
                    else
                    {
                        this.oldValuesNonLogBin.BinCount = this.binCount;
                        this.oldValuesNonLogBin.BinSize = this.binSize;
                        this.oldValuesNonLogBin.LowerTreshold = this.lowerThreshold;
                        this.oldValuesNonLogBin.UpperThreshold = this.upperThreshold;
                        this.oldValuesNonLogBin.IsSkipBlack = this.isSkipBlackEnabled;
                        this.oldValuesNonLogBin.IsSkipWhite = this.isSkipWhiteEnabled;

                        this.IsSkipBlackEnabled = this.oldValuesLogBin.IsSkipBlack;
                        this.IsSkipWhiteEnabled = this.oldValuesLogBin.IsSkipWhite;
                        this.UpperThreshold = this.oldValuesLogBin.UpperThreshold;
                        this.LowerThreshold = this.oldValuesLogBin.LowerTreshold;
                        this.BinCount = this.oldValuesLogBin.BinCount;
                        // binSize is written to the field here, so the BinSize setter does not
                        // recompute binCount from it.
                        this.binSize = this.oldValuesLogBin.BinSize;
                        this.OnPropertyChanged("BinSize");
                    }
                    // MinScalingMinimumX depends on the binning mode, so it is re-announced before
                    // the final recalculation and refill.
                    this.OnPropertyChanged("MaxBinCount");
                    this.OnPropertyChanged("MinScalingMinimumX");
                    this.RecalculateFrequencyValues();
                    this.FillFrequencyTable();
                    this.FillHistogramChart();
                    this.FillStatisticsTable();
                }
            }
        }

        /// <summary>
        /// The histogram spans all three upper columns when the image and its splitter are hidden.
        /// </summary>
        public int HistogramColumnSpan
        {
            get
            {
                if (this.IsUpperVerticalSplitterVisible)
                {
                    return 1;
                }
                else
                {
                    return 3;
                }
            }
        }

        /// <summary>
        /// The upper row spans three rows when no table is visible, giving the chart the full
        /// height.
        /// </summary>
        public int UpperRowSpan
        {
            get
            {
                if (this.IsHorizontalSplitterVisible)
                {
                    return 1;
                }
                else
                {
                    return 3;
                }
            }
        }

        /// <summary>
        /// The frequency table alone spans seven columns, the whole lower row.
        /// </summary>
        public int FrequencyTableColumnSpan
        {
            get
            {
                if (!this.isStatisticsTableVisible && !this.isAdditionalTableVisible)
                {
                    return 7;
                }
                return 1;
            }
        }

        /// <summary>
        /// The statistics table widens to three columns when the additional table is hidden.
        /// </summary>
        public int StatisticTableColumnSpan
        {
            get
            {
                if (!this.isAdditionalTableVisible)
                {
                    return 3;
                }
                return 1;
            }
        }
        /// <summary>
        /// Span by visibility: frequency and statistics both hidden 5, only statistics shown 3,
        /// only frequency shown 5, both shown 1.
        /// </summary>
        public int AdditionalTableColumnSpan
        {
            get
            {
                if (!this.isFrequencyTableVisible)
                {
                    if (!this.isStatisticsTableVisible)
                    {
                        return 5;
                    }
                    else
                    {
                        return 3;
                    }
                }
                else
                {
                    if (!this.isStatisticsTableVisible)
                    {
                        return 5;
                    }
                    else
                    {
                        return 1;
                    }
                }
            }
        }

        /// <summary>
        /// Lower-row positions returned by these properties are always even (0, 2, 4 or 6) and
        /// spans always odd (1, 3, 5 or 7). The general statistics table moves to column 0 when the
        /// frequency table is hidden.
        /// </summary>
        public int GeneralStatisticTableColumn
        {
            get
            {
                if (!this.isFrequencyTableVisible)
                {
                    return 0;
                }
                return 2;
            }
        }

        /// <summary>
        /// Column by visibility: 0 with frequency and statistics hidden, 4 with only statistics
        /// shown, 2 with only frequency shown, 6 with both.
        /// </summary>
        public int AdditionalTableColumn
        {
            get
            {
                if (!this.isFrequencyTableVisible)
                {
                    if (!this.isStatisticsTableVisible)
                    {
                        return 0;
                    }
                    else
                    {
                        return 4;
                    }
                }
                else
                {
                    if (!this.isStatisticsTableVisible)
                    {
                        return 2;
                    }
                    else
                    {
                        return 6;
                    }
                }
            }
        }

        /// <summary>
        /// The statistics table moves from column 4 to 2 when the frequency table is hidden.
        /// </summary>
        public int StatisticTableColumn
        {
            get
            {
                if (!this.isFrequencyTableVisible)
                {
                    return 2;
                }
                return 4;
            }
        }

        public AxisScalingType YAxisScalingType
        {
            get
            {
                return this.yAxisScalingType;
            }
            set
            {
                if (this.yAxisScalingType != value)
                {
                    this.yAxisScalingType = value;
                    this.OnPropertyChanged("YAxisScalingType");
                }
            }
        }

        public ChartScaleType YScaleType
        {
            get
            {
                return this.yScaleType;
            }
            set
            {
                if (this.yScaleType != value)
                {
                    this.yScaleType = value;
                    this.OnPropertyChanged("YScaleType");
                }
            }
        }

        public int ScalingMinimumX
        {
            get
            {
                return this.scalingMinimumX;
            }
            set
            {
                if (this.scalingMinimumX != value)
                {
                    // A minimum above the current maximum is clamped to that maximum; for example
                    // maximum 100 and request 150 store 100. The notification fires either way, so
                    // the bound control shows the stored value.
                    if (value > this.scalingMaximumX)
                    {
                        this.scalingMinimumX = this.scalingMaximumX;
                    }
                    else
                    {
                        this.scalingMinimumX = value;
                    }
                    this.OnPropertyChanged("ScalingMinimumX");
                }
            }
        }

        /// <summary>
        /// Log binning raises a lower bound of 0 to 1, so the x minimum cannot go below 1 there.
        /// </summary>
        public int MinScalingMinimumX
        {
            get
            {
                if (this.isLogBinning)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        public int MaxScalingMinimumX
        {
            get
            {
                return this.maxScalingMinimumX;
            }
            set
            {
                if (this.maxScalingMinimumX != value)
                {
                    this.maxScalingMinimumX = value;
                    this.OnPropertyChanged("MaxScalingMinimumX");
                }
            }
        }

        public ulong ScalingMinimumY
        {
            get
            {
                return this.scalingMinimumY;
            }
            set
            {
                if (this.scalingMinimumY != value)
                {
                    // Same clamping as the x minimum, against the y maximum.
                    if (value > this.scalingMaximumY)
                    {
                        this.scalingMinimumY = this.scalingMaximumY;
                    }
                    else
                    {
                        this.scalingMinimumY = value;
                    }
                    this.OnPropertyChanged("ScalingMinimumY");
                }
            }
        }

        /// <summary>
        /// A logarithmic y axis cannot show 0, so its minimum starts at 1.
        /// </summary>
        public int MinScalingMinimumY
        {
            get
            {
                if (this.LogY)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        public ulong MaxScalingMinimumY
        {
            get
            {
                // The getter reports MaxFrequency, the largest class value of the last
                // recalculation.
                return this.MaxFrequency;
            }
            set
            {
                if (this.maxScalingMinimumY != value)
                {
                    this.maxScalingMinimumY = value;
                    this.OnPropertyChanged("MaxScalingMinimumY");
                }
            }
        }

        public AxisScalingType XAxisScalingType
        {
            get
            {
                return this.xAxisScalingType;
            }
            set
            {
                if (this.xAxisScalingType != value)
                {
                    this.xAxisScalingType = value;
                    this.OnPropertyChanged("XAxisScalingType");
                }
            }
        }

        public int ScalingMaximumX
        {
            get
            {
                return this.scalingMaximumX;
            }
            set
            {
                if (this.scalingMaximumX != value)
                {
                    // A maximum below the current minimum is raised to that minimum; the
                    // notification fires either way.
                    if (value < this.scalingMinimumX)
                    {
                        this.scalingMaximumX = this.scalingMinimumX;
                    }
                    else
                    {
                        this.scalingMaximumX = value;
                    }
                    this.OnPropertyChanged("ScalingMaximumX");
                }
            }
        }

        public int MaxScalingMaximumX
        {
            get
            {
                return this.maxScalingMaximumX;
            }
            set
            {
                if (this.maxScalingMaximumX != value)
                {
                    this.maxScalingMaximumX = value;
                    this.OnPropertyChanged("MaxScalingMaximumX");
                }
            }
        }

        public ulong ScalingMaximumY
        {
            get
            {
                return this.scalingMaximumY;
            }
            set
            {
                if (this.scalingMaximumY != value)
                {
                    // Same clamping as the x maximum, against the y minimum.
                    if (value < this.scalingMinimumY)
                    {
                        this.scalingMaximumY = this.scalingMinimumY;
                    }
                    else
                    {
                        this.scalingMaximumY = value;
                    }
                    this.OnPropertyChanged("ScalingMaximumY");
                }
            }
        }

        public ulong MaxScalingMaximumY
        {
            get
            {
                return this.maxScalingMaximumY;
            }
            set
            {
                if (this.maxScalingMaximumY != value)
                {
                    this.maxScalingMaximumY = value;
                    this.OnPropertyChanged("MaxScalingMaximumY");
                }
            }
        }

        public bool NormalizeX
        {
            get
            {
                return this.normalizeX;
            }
            set
            {
                if (this.normalizeX != value)
                {
                    this.normalizeX = value;
                    this.OnPropertyChanged("NormalizeX");
                }
            }
        }

        public bool NormalizeY
        {
            get
            {
                return this.normalizeY;
            }
            set
            {
                if (this.normalizeY != value)
                {
                    this.normalizeY = value;
                    this.OnPropertyChanged("NormalizeY");
                }
            }
        }

        public bool LogX
        {
            get
            {
                return this.logX;
            }
            set
            {
                if (this.logX != value)
                {
                    this.logX = value;
                    this.OnPropertyChanged("LogX");
                }
            }
        }

        public bool LogY
        {
            get
            {
                return this.logY;
            }
            set
            {
                if (this.logY != value)
                {
                    this.logY = value;
                    this.OnPropertyChanged("LogY");
                    // The minimum depends on LogY, so it is re-announced, and the chart scale type
                    // switches together with the flag.
                    this.OnPropertyChanged("MinScalingMinimumY");
                    if (value)
                    {
                        this.YScaleType = ChartScaleType.Logarithmic;
                    }
                    else
                    {
                        this.YScaleType = ChartScaleType.Linear;
                    }
                }
            }
        }

        public int MinBinSize
        {
            get
            {
                return this.minBinSize;
            }
            set
            {
                if (this.minBinSize != value)
                {
                    this.minBinSize = value;
                    this.OnPropertyChanged("MinBinSize");
                }
            }
        }

        public int BinSize
        {
            get
            {
                return this.binSize;
            }
            set
            {
                if (this.binSize != value)
                {
                    this.binSize = value;
                    // The class count follows from the size: (upper - lower) / binSize + 1. For
                    // example, range 0 to 255 with size 4 gives 64 classes. The division requires
                    // binSize to be at least 1, the starting value of MinBinSize.
                    this.binCount = (this.upperThreshold - this.lowerThreshold) / this.binSize + 1;
                    this.OnPropertyChanged("BinCount");
                    this.RecalculateFrequencyValues();
                    this.FillFrequencyTable();
                    this.FillGeneralStatisticTable();
                    this.FillHistogramChart();
                    this.OnPropertyChanged("BinSize");
                }
            }
        }

        public int BinCount
        {
            get
            {
                return this.binCount;
            }
            set
            {
                if (this.binCount != value)
                {
                    this.binCount = value;

                    // In log binning the count is the class count itself, so every change
                    // recalculates.
                    if (this.isLogBinning)
                    {
                        this.RecalculateFrequencyValues();
                        this.FillFrequencyTable();
                        this.FillGeneralStatisticTable();
                        this.FillHistogramChart();
                    }
                    else
                    {
                        // In linear binning only the derived size matters. With range 0 to 255,
                        // both 128 and 200 give 255 / n + 1 = 2, so switching between them stores
                        // the count without recalculating.
                        int newBinSize = (this.upperThreshold - this.lowerThreshold) / this.binCount + 1;
                        if (newBinSize != this.binSize)
                        {
                            this.binSize = newBinSize;
                            this.OnPropertyChanged("BinSize");
                            this.RecalculateFrequencyValues();
                            this.FillFrequencyTable();
                            this.FillGeneralStatisticTable();
                            this.FillHistogramChart();
                        }
                    }
                    this.OnPropertyChanged("BinCount");
                }
            }
        }

        public int MinBinCount
        {
            get
            {
                return this.minBinCount;
            }
            set
            {
                if (this.minBinCount != value)
                {
                    this.minBinCount = value;
                    this.OnPropertyChanged("MinBinCount");
                }
            }
        }

        /// <summary>
        /// At most one class per intensity step: range 0 to 255 allows 256 classes.
        /// </summary>
        public int MaxBinCount
        {
            get
            {
                return this.upperThreshold - this.lowerThreshold + 1;
            }
        }

        /// <summary>
        /// Raised by the threshold setters to the range width plus one, and by UpdateHistogramView
        /// to maxIntensity + 1.
        /// </summary>
        public int MaxBinSize
        {
            get
            {
                return this.maxBinSize;
            }
            set
            {
                if (this.maxBinSize != value)
                {
                    this.maxBinSize = value;
                    this.OnPropertyChanged("MaxBinSize");
                }
            }
        }

        public ChartMeasurementMode MeasurementMode
        {
            get
            {
                return this.measurementMode;
            }
            set
            {
                if (this.measurementMode != value)
                {
                    this.measurementMode = value;
                    this.OnPropertyChanged("MeasurementMode");
                }
            }
        }

        public bool IsMeasurementValid
        {
            get
            {
                return this.isMeasurementValid;
            }
            set
            {
                this.isMeasurementValid = value;
                this.OnPropertyChanged("IsMeasurementValid");
            }
        }

        public MetadataListItemCollection CreateImageFromHistogramListItems
        {
            get
            {
                return this.createImageFromHistogramListItems;
            }
        }

        public MetadataListItem CreateImageFromHistogramListItem
        {
            get
            {
                return this.createImageFromHistogramListItem;
            }
            set
            {
                // A null item is ignored. An item with a null value is stored without changing the
                // mode; otherwise the mode is taken from the item's value.
                if (value != null)
                {
                    if (value.Value != null)
                    {
                        this.CreateImageFromHistogram = (ImageCreationMode)value.Value;
                    }

                    this.createImageFromHistogramListItem = value;
                }
            }
        }

        public ImageCreationMode CreateImageFromHistogram
        {
            get
            {
                return this.createImageFromHistogram;
            }
            set
            {
                this.createImageFromHistogram = value;
            }
        }

        /// <summary>
        /// Accepts only image documents that are not of subtype SIM and have at least one subblock.
        /// Tile updates must not be suppressed, and the pixel type must not be one of the four
        /// packed formats listed below.
        /// </summary>
        public static bool SupportsDocument(Zenlelio.Micro.Document.DocumentBase document)
        {
            if (!(document is ImageDocument imageDocument))
            {
                return false;
            }

            if (imageDocument.Metadata.Information.Document.SubType == "SIM")
            {
                return false;
            }

            if (imageDocument.SubBlocks.Count < 1 || imageDocument.SuppressUpdateForTiles)
            {
                return false;
            }

            return imageDocument.PixelType != PixelType.Color48
                && imageDocument.PixelType != PixelType.BGR111110
                && imageDocument.PixelType != PixelType.BGR565
                && imageDocument.PixelType != PixelType.BGRA1111
                ;
        }

        public static void CutMask()
        {
        }

        /// <summary>
        /// Thresholds go through their setters, which reject a lower value not below the upper one.
        /// Lower is set to 0 first, so the following upper value of 255 is accepted against it. The
        /// skip flags move the thresholds again only if they were on.
        /// </summary>
        public void ResetHistogramDisplayOptions()
        {
            this.tool = Tools2d.Select;
            this.IsThresholdEnabled = false;
            this.SelectedThresholdChannel = 0;
            this.LowerThreshold = 0;
            this.UpperThreshold = 255;
            this.IsStatisticsTableVisible = true;
            this.IsFrequencyTableVisible = true;
            this.IsImageVisible = true;
            this.IsSkipBlackEnabled = false;
            this.IsSkipWhiteEnabled = false;
            this.ChannelTransparency = 1.0;
        }

        /// <summary>
        /// Here the upper threshold is taken from maxIntensity rather than 255. BinCount 256 is
        /// applied last and, in linear binning, only recalculates if the derived bin size differs.
        /// </summary>
        public void ResetHistogramDefinitionOptions()
        {
            this.SetXScalingAuto();
            this.SetYAxisScalingAuto();
            this.LowerThreshold = 0;
            this.UpperThreshold = this.maxIntensity;
            this.IsSkipWhiteEnabled = false;
            this.IsSkipBlackEnabled = false;
            BinCount = 256;
        }

        /// <summary>
        /// Minima are zeroed before maxima. Each minimum is clamped to the current maximum and each
        /// maximum to the current minimum, so this order lets all four end at 0.
        /// </summary>
        public void ResetHistogramScalingOptions()
        {
            this.ScalingMinimumX = 0;
            this.ScalingMinimumY = 0;
            this.ScalingMaximumX = 0;
            this.ScalingMaximumY = 0;
            this.NormalizeX = false;
            this.NormalizeY = false;
            this.LogX = false;
            this.LogY = false;
            BinCount = 256;
        }

        /// <summary>
        /// The axis scaling commands only set the scaling type property, which raises its own
        /// notification.
        /// </summary>
        public void SetXScalingAuto()
        {
            XAxisScalingType = AxisScalingType.Auto;
        }

        public void SetXScalingNormalized()
        {
            XAxisScalingType = AxisScalingType.Normalized;
        }

        public void SetXAxisScalingFixed()
        {
            XAxisScalingType = AxisScalingType.Fixed;
        }

        public void SetYAxisScalingAuto()
        {
            YAxisScalingType = AxisScalingType.Auto;
        }

        public void SetYAxisScalingNormalized()
        {
            YAxisScalingType = AxisScalingType.Normalized;
        }

        public void SetYAxisScalingFixed()
        {
            YAxisScalingType = AxisScalingType.Fixed;
        }

        /// <summary>
        /// The measurement commands only switch MeasurementMode; AddCaliperX writes the rows.
        /// </summary>
        public void NormalMode()
        {
            this.MeasurementMode = ChartMeasurementMode.Normal;
        }

        public void CaliperXMode()
        {
            this.MeasurementMode = ChartMeasurementMode.CaliperX;
        }

        /// <summary>
        /// Leaves caliper mode, empties the measurement table, and raises ResetTables as a change
        /// name for listeners.
        /// </summary>
        public void ResetTable()
        {
            this.MeasurementMode = ChartMeasurementMode.Normal;
            this.additionalTableDoc.AccessDataView.DeleteRows();
            this.additionalTableDoc.RaiseDataChanged();
            this.OnPropertyChanged("ResetTables");
        }

        /// <summary>
        /// Only raises AppendRowToAdditionalTable; this class adds no row here.
        /// </summary>
        public void AddToTable()
        {
            this.OnPropertyChanged("AppendRowToAdditionalTable");
        }

        /// <summary>
        /// Derives the intensity range from the pixel type of the first subblock in the view bounds
        /// and sets the slider limits from it. It then recalculates the arrays and refills chart
        /// and tables. BuildHistogram must have produced channelItems and InitTables the tables
        /// first, because every Fill step reads them.
        /// </summary>
        public void UpdateHistogramView()
        {

            ImageDocument imageDocument = this.Data as ImageDocument;
            ImageSubBlockCollection coll = imageDocument == null ? null : imageDocument.SubBlocks;
            if (imageDocument == null || coll == null)
            {
                return;
            }

            ImageSubBlockCollection subBlocks = coll.GetSubset(this.ImageAccessorBounds);

            if (subBlocks.Count < 1)
            {
                return;
            }

            ImageSubBlock subBlock = subBlocks[0];
            PixelType pixelType = subBlock.PixelType;

            // Integer types take their range either from the pixel type or, in the default branch,
            // from the valid bit count in the metadata; for example 12 valid bits give 2^12 - 1 =
            // 4095.
            if (PixelHelper.GetIsInteger(pixelType))
            {
                switch (pixelType)
                {
                    case PixelType.Gray8:
                    case PixelType.BGR101010:
                        {
                            this.MaxIntensity = (int)PixelHelper.GetMaxValue(pixelType);
                        }
                        break;
                    case PixelType.Gray16:
                        {
                            int nativeWidth = 16;
                            this.MaxIntensity = (int)Math.Pow(2, nativeWidth) - 1;
                        }
                        break;
                    default:
                        {
                            int acualWidth = this.GetValidBitsPerPixel(imageDocument);
                            this.MaxIntensity = (int)Math.Pow(2, acualWidth) - 1;
                        }
                        break;
                }
            }
            else
            {
                // Floating-point types are capped at 65535.
                double max = Math.Min(65535, PixelHelper.GetMaxValue(pixelType));
                this.MaxIntensity = (int)max;
            }

            // Seeds binSize from the current thresholds. On first use upperThreshold is still 0,
            // giving 0 / 256 + 1 = 1.
            this.binSize = (this.upperThreshold - this.lowerThreshold) / this.binCount + 1;
            if (this.binSize == 0)
            {
                this.binSize = 1;
            }
            this.minBinCount = 1;
            this.maxLowerThreshold = this.maxIntensity - 1;
            this.maxUpperThreshold = this.maxIntensity;
            // An upper threshold of 0 marks first use, so the range is opened to maxIntensity.
            if (this.upperThreshold == 0)
            {
                this.upperThreshold = this.maxIntensity;
                this.OnPropertyChanged("UpperThreshold");
                this.OnPropertyChanged("UpperThresholdRelative");
            }
            this.OnPropertyChanged("MinBinCount");
            this.OnPropertyChanged("MaxBinCount");
            this.OnPropertyChanged("BinSize");
            this.OnPropertyChanged("MaxLowerThreshold");
            this.OnPropertyChanged("MaxUpperThreshold");

            // The maximum bin size equals the number of intensities, for example 256 for
            // maxIntensity 255.
            this.maxBinSize = this.maxIntensity + 1;
            this.OnPropertyChanged("MaxBinSize");

            this.MaxScalingMaximumX = this.maxIntensity;
            this.MaxScalingMinimumX = this.maxIntensity;

            // Written to the field directly, so the ScalingMaximumX setter does not clamp it
            // against the current minimum.
            this.scalingMaximumX = this.maxScalingMaximumX;
            this.OnPropertyChanged("ScalingMaximumX");

            // Channel selection and brushes are copied from the display settings before drawing,
            // so the chart uses the current channel state.
            this.ResyncChannelSelection();

            this.RecalculateFrequencyValues();
            this.FillFrequencyTable();
            this.FillHistogramChart();
            this.FillStatisticsTable();
            this.FillGeneralStatisticTable();

            // Both binning snapshots start from the same settings, so the first switch of
            // IsLogBinning applies these values.
            this.oldValuesLogBin.BinCount = this.binCount;
            this.oldValuesLogBin.BinSize = this.binSize;
            this.oldValuesLogBin.LowerTreshold = this.lowerThreshold;
            this.oldValuesLogBin.UpperThreshold = this.upperThreshold;
            this.oldValuesLogBin.IsSkipBlack = this.isSkipBlackEnabled;
            this.oldValuesLogBin.IsSkipWhite = this.isSkipWhiteEnabled;

            this.oldValuesNonLogBin.BinCount = this.binCount;
            this.oldValuesNonLogBin.BinSize = this.binSize;
            this.oldValuesNonLogBin.LowerTreshold = this.lowerThreshold;
            this.oldValuesNonLogBin.UpperThreshold = this.upperThreshold;
            this.oldValuesNonLogBin.IsSkipBlack = this.isSkipBlackEnabled;
            this.oldValuesNonLogBin.IsSkipWhite = this.isSkipWhiteEnabled;
        }

        /// <summary>
        /// Full rebuild for the current view: count, adopt the channel items, match the tables to
        /// them, then derive the range and fill everything. InitTables needs the new items for its
        /// column check, and UpdateHistogramView needs the tables.
        /// </summary>
        public void BuildHistogram()
        {
            ObservableCollection<HistogramChannelItem> channels;
            this.BuildHistogram(this.CurrentImageAccessor.Bounds.Clone(), out channels);
            this.SetChannelItems(channels);
            this.InitTables(channels);
            this.UpdateHistogramView();
        }

        /// <summary>
        /// Asks the shared ImageAnalyzer for raw histograms inside bounds, restricted to the
        /// selected graphic elements. It wraps each channel's counts in a HistogramChannelItem
        /// subscribed to HistogramChannel_PropertyChanged. The multi-channel branch modifies
        /// bounds, and both callers pass a clone.
        /// </summary>
        public void BuildHistogram(SubsetBounds bounds, out ObservableCollection<HistogramChannelItem> channelItems)
        {
            try
            {
                BusyMode(true);
                PixelType pxType = (this.Data as ImageDocument).PixelType;
                int nrOfChannels = (this.Data as ImageDocument).Bounds.SizeC;

                channelItems = new ObservableCollection<HistogramChannelItem>();

                if (this.imageAnalyzer == null)
                {
                    this.imageAnalyzer = new ImageAnalyzer();
                    this.imageAnalyzer.ImageDocument = this.Data as ImageDocument;
                }

                // A single-channel color image yields one histogram per color component from one
                // analysis. They are labelled by index modulo 3 with the fixed keys Red, Green,
                // Blue and localized names.
                if (nrOfChannels == 1 && PixelHelper.GetIsColor(pxType))
                {
                    string blue = Localizer.Instance.GetString("ImageHistogramView_Blue", "Blue");
                    string green = Localizer.Instance.GetString("ImageHistogramView_Green", "Green");
                    string red = Localizer.Instance.GetString("ImageHistogramView_Red", "Red");
                    string[] displayChannelOrder = { "Red", "Green", "Blue" };
                    string[] colorChannels = { red, green, blue };

                    System.Windows.Media.Brush[] brushes = new System.Windows.Media.Brush[3];
                    brushes[0] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                    brushes[1] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 255, 0));
                    brushes[2] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 255));

                    this.imageAnalyzer.HistogramGraphicElementCollection = this.selectedGraphicElementCollection;
                    this.imageAnalyzer.ImageAccessorBounds = bounds;
                    this.imageAnalyzer.AnalyzeHistogram();
                    uint[][] allHistogramValues = this.imageAnalyzer.Histograms;

                    int numberOfChannels = allHistogramValues.GetUpperBound(0) - allHistogramValues.GetLowerBound(0) + 1;
                    for (int histChannel = 0; histChannel < numberOfChannels; histChannel++)
                    {
                        HistogramItem hi = new HistogramItem(allHistogramValues[histChannel]);
                        Collection<HistogramItem> his = new Collection<HistogramItem>();
                        his.Add(hi);

                        bool isSelected = true;
                        // When exactly three items already exist, their selection is carried over,
                        // so a rebuild keeps the user's choice of components.
                        if (this.ChannelItems.Count == 3)
                        {
                            isSelected = this.ChannelItems[histChannel].IsSelected;
                        }
                        brushes[histChannel % 3].Opacity = 0.8;
                        HistogramChannelItem hci = new HistogramChannelItem(displayChannelOrder[histChannel % 3], colorChannels[histChannel % 3], isSelected, brushes[histChannel % 3], his);
                        hci.PropertyChanged += new PropertyChangedEventHandler(this.HistogramChannel_PropertyChanged);

                        channelItems.Add(hci);
                    }
                }
                else
                {
                    // Multi-channel images are analysed one channel at a time, starting from the
                    // last, so item i holds image channel nrOfChannels - 1 - i. With three
                    // channels, items 0, 1, 2 hold channels 2, 1, 0, which is why the table code
                    // reverses the order again.
                    for (int i = 0; i < nrOfChannels; i++)
                    {
                        // We only want 1 channel of the image for analysis.
                        bounds.SizeC = 1;
                        bounds.StartC = nrOfChannels - i - 1;
                        ImageSubBlockCollection subBlockCollection = (this.Data as ImageDocument).SubBlocks.GetSubset(bounds);
                        if (subBlockCollection.Count >= 1)
                        {
                            Collection<HistogramItem> his = new Collection<HistogramItem>();

                            this.imageAnalyzer.HistogramGraphicElementCollection = this.selectedGraphicElementCollection;
                            this.imageAnalyzer.ImageAccessorBounds = bounds;
                            this.imageAnalyzer.AnalyzeHistogram();
                            uint[][] allHistogramValues = this.imageAnalyzer.Histograms;

                            // Stops at the first channel without a histogram: the items gathered
                            // so far come back and UpdateEffect is skipped. The finally block
                            // still ends busy mode.
                            if (allHistogramValues == null || allHistogramValues.GetLength(0) < 1)
                            {
                                return;
                            }

                            HistogramItem hi = new HistogramItem(allHistogramValues[0]);
                            his.Add(hi);

                            // Name and colour come from the display settings of that channel.
                            string chanelName = DisplaySetting.Channels[bounds.StartC].Name;
                            bool isSelected = true;
                            Color brushColor = DisplaySetting.Channels[bounds.StartC].Color;
                            Brush brush = new SolidColorBrush(brushColor);
                            brush.Opacity = 0.8;

                            HistogramChannelItem hci = new HistogramChannelItem(chanelName, chanelName, isSelected, brush, his);
                            hci.PropertyChanged += new PropertyChangedEventHandler(this.HistogramChannel_PropertyChanged);

                            channelItems.Add(hci);
                        }
                    }
                }
                // The visible-region brush for the shader is refreshed after the counts.
                this.UpdateEffect();
            }
            finally
            {
                BusyMode(false);
            }
        }

        /// <summary>
        /// Builds a new chart object: one x series of class boundaries, added for the first
        /// selected channel, then one y series per selected channel. The y values come from the
        /// relative or the absolute arrays. Nothing happens while ResyncChannelSelection holds
        /// lockUpdate.
        /// </summary>
        public void FillHistogramChart()
        {
            if (this.lockUpdate)
            {
                return;
            }

            try
            {
                BusyMode(true);
                bool intensityValueIsInitialized = false;

                ChartableObject histoDataLoc = new ChartableObject();

                int channelNumber = 0;
                foreach (HistogramChannelItem item in this.channelItems)
                {
                    if (item.IsSelected)
                    {
                        if (item.HistogramItems.Count == 1)
                        {
                            // x-axis
                            if (!intensityValueIsInitialized)
                            {
                                var xDataSeries = new SingleColorDataSeries();
                                xDataSeries.Name = string.Empty;
                                xDataSeries.Key = "x";

                                // The x series has classCount + 1 boundaries for classCount y
                                // values. Log binning starts at intensityValues[0] and ends at the
                                // upper threshold.
                                if (this.isLogBinning)
                                {
                                    for (int i = 0; i < this.classCount; i++)
                                    {
                                        xDataSeries.Values.Add(this.intensityValues[i]);
                                    }
                                    xDataSeries.Values.Add(this.upperThreshold);
                                }
                                else
                                {
                                    // Linear binning uses the lower threshold as the first edge,
                                    // so the loop starts at class 1. Example with lower 0, upper
                                    // 255, size 4: 0, 4, 8, ..., 252, 255, which is 65 edges for
                                    // 64 classes.
                                    xDataSeries.Values.Add(this.lowerThreshold);
                                    for (int i = 1; i < this.classCount; i++)
                                    {
                                        xDataSeries.Values.Add(this.intensityValues[i]);
                                    }
                                    xDataSeries.Values.Add(this.upperThreshold);
                                }

                                histoDataLoc.AddDataSeries(xDataSeries);
                                intensityValueIsInitialized = true;
                            }

                            // y-axis
                            var yDataSeries = new SingleColorDataSeries();
                            yDataSeries.Color = item.Brush;
                            yDataSeries.Name = item.Name;
                            yDataSeries.Key = item.Key;
                            for (int i = 0; i < this.classCount; i++)
                            {
                                if (isRelativeFrequency)
                                {
                                    yDataSeries.Values.Add(this.frequencyValuesRel[channelNumber, i]);
                                }
                                else
                                {
                                    yDataSeries.Values.Add(this.frequencyValues[channelNumber, i]);
                                }
                            }

                            histoDataLoc.AddDataSeries(yDataSeries);
                        }
                        else
                        {
                            // Items with several histograms colour their series by index from this
                            // fixed four-colour palette.
                            Brush[] brushes = new Brush[4] {
                            Brushes.Blue,
                            Brushes.Green,
                            Brushes.Red,
                            Brushes.Black
                        };

                            for (int i = 0; i < item.HistogramItems.Count; i++)
                            {
                                // x-axis
                                if (!intensityValueIsInitialized)
                                {
                                    var xDataSeries = new SingleColorDataSeries();
                                    xDataSeries.Name = string.Empty;
                                    xDataSeries.Key = "x";

                                    if (this.isLogBinning)
                                    {
                                        for (int j = 0; j < this.classCount; j++)
                                        {
                                            xDataSeries.Values.Add(this.intensityValues[j]);
                                        }
                                        xDataSeries.Values.Add(this.upperThreshold);
                                    }
                                    else
                                    {
                                        xDataSeries.Values.Add(this.lowerThreshold);
                                        for (int j = 1; j < this.classCount; j++)
                                        {
                                            xDataSeries.Values.Add(this.intensityValues[j]);
                                        }
                                        xDataSeries.Values.Add(this.upperThreshold);
                                    }

                                    histoDataLoc.AddDataSeries(xDataSeries);
                                    intensityValueIsInitialized = true;
                                }

                                // y-axis
                                var yDataSeries = new SingleColorDataSeries();
                                yDataSeries.Color = brushes[i];
                                yDataSeries.Name = item.Name;
                                yDataSeries.Key = item.Name;
                                for (int j = 0; j < this.classCount; j++)
                                {
                                    if (isRelativeFrequency)
                                    {
                                        yDataSeries.Values.Add(this.frequencyValuesRel[channelNumber, j]);
                                    }
                                    else
                                    {
                                        yDataSeries.Values.Add(this.frequencyValues[channelNumber, j]);
                                    }
                                }

                                histoDataLoc.AddDataSeries(yDataSeries);
                            }
                        }
                    }
                    // Counted for every item, selected or not, so it stays equal to the item's row
                    // in the frequency arrays.
                    channelNumber++;
                }

                // The new object replaces the old one as a whole, then HistoData is announced
                // once.
                this.histoData = histoDataLoc;
                this.OnPropertyChanged("MaxFrequency");
                this.OnPropertyChanged("HistoData");
            }
            finally
            {
                BusyMode(false);
            }
        }

        /// <summary>
        /// Fills the main frequency table from the instance arrays.
        /// </summary>
        public void FillFrequencyTable()
        {
            FillFrequencyTable(this.frequencyTableDoc, this.frequencyValues, this.frequencyValuesRel, this.intensityValues);
        }

        /// <summary>
        /// Writes one row per class: the intensity first, then one value per channel from the
        /// absolute or relative array. Clearing first leaves the table with exactly classCount
        /// rows.
        /// </summary>
        public void FillFrequencyTable(TableDocument table, long[,] freqValues, double[,] relFreqValues, float[] intensValues)
        {
            try
            {
                PixelType pxType = (this.Data as ImageDocument).PixelType;
                int nrOfChannels = (this.Data as ImageDocument).Bounds.SizeC;

                BusyMode(true);
                table.Rows.Clear();
                object[] rowValue = new object[table.ColumnCount];

                for (int i = 0; i < this.classCount; i++)
                {
                    rowValue[0] = intensValues[i];
                    // For color images the array rows are already in RGB order and go to columns
                    // 1, 2, 3.
                    if (nrOfChannels == 1 && PixelHelper.GetIsColor(pxType))
                    {
                        for (int j = 1; j < table.ColumnCount; j++)
                        {
                            if (isRelativeFrequency)
                            {
                                rowValue[j] = relFreqValues[j - 1, i];
                            }
                            else
                            {
                                rowValue[j] = freqValues[j - 1, i];
                            }
                        }
                    }
                    else
                    {
                        // For multi-channel images the array rows are in reversed channel order,
                        // so row j - 1 goes to column ColumnCount - j. With three channels, row 0
                        // (channel 2) lands in column 3 and row 2 (channel 0) in column 1.
                        for (int j = 1; j < table.ColumnCount; j++)
                        {
                            if (isRelativeFrequency)
                            {
                                rowValue[table.ColumnCount - j] = relFreqValues[j - 1, i];
                            }
                            else
                            {
                                rowValue[table.ColumnCount - j] = freqValues[j - 1, i];
                            }
                        }
                    }
                    table.AccessDataView.AddDataRow(rowValue);
                }

                // FilledFrequencyTable is raised only while the table is shown; the rows are
                // written either way.
                if (this.IsFrequencyTableVisible)
                {
                    this.OnPropertyChanged("FilledFrequencyTable");
                }
            }
            finally
            {
                BusyMode(false);
            }
        }

        public void FillStatisticsTable()
        {
            // Log binning passes per-class counts, since its statistics work on class intensities;
            // linear binning passes the raw per-intensity counts.
            if (this.isLogBinning)
            {
                this.FillStatisticsTable(this.statisticTableDoc, this.frequencyValues2, this.underflow, this.inRange, this.overflow, this.channelItems.Count);
            }
            else
            {
                this.FillStatisticsTable(this.statisticTableDoc, this.originalValues, this.underflow, this.inRange, this.overflow, this.channelItems.Count);
            }
        }

        /// <summary>
        /// Computes statistics per channel, then writes one row per shown label with a running row
        /// number, the label and one value per channel. A null table is ignored.
        /// </summary>
        public void FillStatisticsTable(TableDocument table, long[,] origValuesLoc, ulong[] underFlowLoc, ulong[] inRangeLoc, ulong[] overflowLoc, int channelsCount)
        {
            if (table == null)
                return;
            table.AccessDataView.DeleteRows();
            StatisticValueStorage[] statisticsData = new StatisticValueStorage[channelsCount];
            PixelType pxType = (this.Data as ImageDocument).PixelType;
            int nrOfChannels = (this.Data as ImageDocument).Bounds.SizeC;

            for (int i = 0; i < channelsCount; i++)
            {
                this.CalculateStatisticParams2(origValuesLoc, i, underFlowLoc, inRangeLoc, overflowLoc, out statisticsData[i]);
            }

            object[] rowValue = new object[channelsCount + 2];
            int rowNumber = 1;
            for (int i = 0; i < this.firstColumnStatisticTable.Length; i++)
            {
                // Row filter by label index: mean, variance and standard deviation without log
                // binning, the two geometric rows with it, median onward always. Row numbers stay
                // consecutive because rowNumber only advances for written rows.
                if ((i < 3 && !this.IsLogBinning) || ((i == 3 || i == 4) && this.isLogBinning) ||
                    i > 4)
                {
                    rowValue[0] = rowNumber++;
                    rowValue[1] = this.firstColumnStatisticTable[i];

                    if (nrOfChannels == 1 && PixelHelper.GetIsColor(pxType))
                    {
                        for (int j = 0; j < this.channelItems.Count; j++)
                        {
                            rowValue[2 + j] = statisticsData[j].GetProperty(i);
                        }
                    }
                    else
                    {
                        // Multi-channel: statisticsData[j] belongs to item j and is written to
                        // column 2 + Count - 1 - j, so the columns follow channel order as set up
                        // by InitStatisticTable.
                        for (int j = this.channelItems.Count - 1; j >= 0; j--)
                        {
                            rowValue[2 + this.channelItems.Count - 1 - j] = statisticsData[j].GetProperty(i);
                        }
                    }
                    table.AccessDataView.AddDataRow(rowValue);
                }
            }

            // Only the main table raises FilledStatisticTable; export tables filled through this
            // method raise nothing.
            if (this.IsStatisticsTableVisible && (table == this.statisticTableDoc))
            {
                this.OnPropertyChanged("FilledStatisticTable");
            }
        }

        public void FillGeneralStatisticTable()
        {
            FillGeneralStatisticTable(this.generalStatisticTableDoc, this.frequencyValues);
        }

        /// <summary>
        /// Summarises frequency arrays. It writes the document name, both thresholds and the class
        /// count, then each channel's in-range count and its smallest and largest class value. A
        /// null table, null or empty arrays leave the table untouched.
        /// </summary>
        public void FillGeneralStatisticTable(TableDocument table, long[,] freqValues)
        {
            if (table == null || freqValues == null)
            {
                return;
            }

            int valuesCount = freqValues.GetUpperBound(1) - freqValues.GetLowerBound(1) + 1;
            int channelsCount = freqValues.GetUpperBound(0) - freqValues.GetLowerBound(0) + 1;

            if (valuesCount < 1 || channelsCount < 1)
            {
                return;
            }

            long[] min = new long[channelsCount];
            long[] max = new long[channelsCount];
            // Min and max start from the first class, so a channel whose classes are all equal
            // still gets values.
            for (int i = 0; i < channelsCount; i++)
            {
                min[i] = freqValues[i, 0];
                max[i] = freqValues[i, 0];
            }
            try
            {
                BusyMode(true);
                for (int channel = 0; channel < channelsCount; channel++)
                {
                    for (int v = 0; v < valuesCount; v++)
                    {
                        if (freqValues[channel, v] < min[channel])
                        {
                            min[channel] = freqValues[channel, v];
                        }
                        if (freqValues[channel, v] > max[channel])
                        {
                            max[channel] = freqValues[channel, v];
                        }
                    }
                }
            }
            finally
            {
                BusyMode(false);
            }

            // The row buffer is sized from the main general table's columns even when another
            // table is filled; both come from InitGeneralStatisticTable with two columns.
            object[] rowValue = new object[this.GeneralStatisticTableDoc.ColumnCount];

            table.Rows.Clear();

            rowValue[0] = Localizer.Instance.GetString("ImageHistogramView_Filename", "Filename");
            rowValue[1] = (this.Data as ImageDocument).Name;
            table.AccessDataView.AddDataRow(rowValue);
            rowValue[0] = Localizer.Instance.GetString("ImageHistogramView_LowerThreshold", "Lower threshold");
            rowValue[1] = this.LowerThreshold;
            table.AccessDataView.AddDataRow(rowValue);
            rowValue[0] = Localizer.Instance.GetString("ImageHistogramView_UpperThreshold", "Upper threshold");
            rowValue[1] = this.UpperThreshold;
            table.AccessDataView.AddDataRow(rowValue);
            rowValue[0] = Localizer.Instance.GetString("ImageHistogramView_Class", "Class");
            rowValue[1] = this.classCount;
            table.AccessDataView.AddDataRow(rowValue);

            ImageDocument imageDocument = this.Data as ImageDocument;
            if (imageDocument == null)
            {
                return;
            }

            // Multi-channel documents get a blank row, then four rows per channel named after its
            // item, with blank rows between channels but not after the last. Counts are derived
            // from freqValues, so they match the table being filled.
            if (imageDocument.Bounds.IsMultiChannel)
            {
                table.AccessDataView.AddDataRow();
                for (int i = 0; i < channelsCount; i++)
                {
                    rowValue[0] = Localizer.Instance.GetString("ImageHistogramView_Filename", "Filename");
                    string documentName = (this.Data as ImageDocument).Name + " (" + this.channelItems[i].Name + ")";
                    rowValue[1] = documentName;
                    table.AccessDataView.AddDataRow(rowValue);
                    rowValue[0] = Localizer.Instance.GetString("ImageHistogramView_Count", "Count");
                    rowValue[1] = this.GetInRangeCount(freqValues, i);
                    table.AccessDataView.AddDataRow(rowValue);
                    rowValue[0] = Localizer.Instance.GetString("ImageHistogramView_MinBinCount", "Min bin count");
                    rowValue[1] = min[i];
                    table.AccessDataView.AddDataRow(rowValue);
                    rowValue[0] = Localizer.Instance.GetString("ImageHistogramView_MaxBinCount", "Max bin count");
                    rowValue[1] = max[i];
                    table.AccessDataView.AddDataRow(rowValue);
                    if (i != channelsCount - 1)
                    {
                        table.AccessDataView.AddDataRow();
                    }
                }
            }
            else if (PixelHelper.GetIsColor(imageDocument.PixelType))
            {
                table.AccessDataView.AddDataRow();
                string[] colorChannels = new string[3];
                colorChannels[0] = Localizer.Instance.GetString("ImageHistogramView_Red", "Red");
                colorChannels[1] = Localizer.Instance.GetString("ImageHistogramView_Green", "Green");
                colorChannels[2] = Localizer.Instance.GetString("ImageHistogramView_Blue", "Blue");
                for (int i = 0; i < channelsCount; i++)
                {
                    rowValue[0] = Localizer.Instance.GetString("ImageHistogramView_Filename", "Filename");
                    string documentName = (this.Data as ImageDocument).Name + " (" + colorChannels[i] + ")";
                    rowValue[1] = documentName;
                    table.AccessDataView.AddDataRow(rowValue);
                    rowValue[0] = Localizer.Instance.GetString("ImageHistogramView_Count", "Count");
                    rowValue[1] = this.GetInRangeCount(freqValues, i);
                    table.AccessDataView.AddDataRow(rowValue);
                    rowValue[0] = Localizer.Instance.GetString("ImageHistogramView_MinBinCount", "Min bin count");
                    rowValue[1] = min[i];
                    table.AccessDataView.AddDataRow(rowValue);
                    rowValue[0] = Localizer.Instance.GetString("ImageHistogramView_MaxBinCount", "Max bin count");
                    rowValue[1] = max[i];
                    table.AccessDataView.AddDataRow(rowValue);
                    if (i != channelsCount - 1)
                    {
                        table.AccessDataView.AddDataRow();
                    }
                }
            }
            else
            {
                // Gray images get one block without a separator row.
                rowValue[0] = Localizer.Instance.GetString("ImageHistogramView_Count", "Count");
                rowValue[1] = this.GetInRangeCount(freqValues, 0);
                table.AccessDataView.AddDataRow(rowValue);
                rowValue[0] = Localizer.Instance.GetString("ImageHistogramView_MinBinCount", "Min bin count");
                rowValue[1] = min[0];
                table.AccessDataView.AddDataRow(rowValue);
                rowValue[0] = Localizer.Instance.GetString("ImageHistogramView_MaxBinCount", "Max bin count");
                rowValue[1] = max[0];
                table.AccessDataView.AddDataRow(rowValue);
            }

            // Only the main table raises FilledGeneralStatisticTable.
            if(table == this.generalStatisticTableDoc)
            {
                this.OnPropertyChanged("FilledGeneralStatisticTable");
            }
        }

        private ulong GetInRangeCount(long[,] freqValues, int channel)
        {
            HistoTableMode mode = (HistoTableMode)this.selectedHistoTableMode.Value;
            int last = freqValues.GetUpperBound(1);
            if (mode == HistoTableMode.SumUp)
            {
                return (ulong)freqValues[channel, last];
            }
            if (mode == HistoTableMode.SumDown)
            {
                return (ulong)freqValues[channel, 0];
            }
            ulong sum = 0;
            for (int v = 0; v <= last; v++)
            {
                sum += (ulong)freqValues[channel, v];
            }
            return sum;
        }

        public void UpdateColumnCaption()
        {
            this.UpdateColumnCaption(this.frequencyTableDoc);
        }

        /// <summary>
        /// Sets the intensity caption and one caption per channel column naming the channel and the
        /// mode. Examples for a channel Ch1: Frequency absolute gives Ch1, Frequency relative Ch1
        /// (%), SumUp absolute Ch1 (SumUp), SumUp relative Ch1 (SumUp %). Tables with fewer than
        /// two columns are left alone.
        /// </summary>
        public void UpdateColumnCaption(TableDocument table)
        {
            if (table == null || (table.Columns.Count < 2))
            {
                return;
            }

            table.Columns[0].Caption = Localizer.Instance.GetString("ImageHistogramView_Intensity", "Intensity");
            int order = 0;

            int nrOfChannels = (this.Data as ImageDocument).Bounds.SizeC;
            PixelType pxType = (this.Data as ImageDocument).PixelType;
            // Walking the items backwards puts multi-channel captions in channel order. For color
            // images order indexes the items forwards instead, matching the RGB column order. The
            // names always come from the instance items.
            for (int i = this.ChannelItems.Count - 1; i >= 0; i--)
            {
                string columnName = this.ChannelItems[i].Name;
                if (nrOfChannels == 1 && PixelHelper.GetIsColor(pxType))
                {
                    columnName = this.ChannelItems[order].Name;
                }

                if ((HistoTableMode)this.selectedHistoTableMode.Value == HistoTableMode.SumUp)
                {
                    columnName = columnName + " (" + Localizer.Instance.GetString("ImageHistogramView_SumUp", "SumUp");
                }
                else if ((HistoTableMode)this.selectedHistoTableMode.Value == HistoTableMode.SumDown)
                {
                    columnName = columnName + " (" + Localizer.Instance.GetString("ImageHistogramView_SumDown", "SumDown");
                }
                if (isRelativeFrequency)
                {
                    if ((HistoTableMode)this.selectedHistoTableMode.Value == HistoTableMode.Frequency)
                    {
                        columnName += " (%)";
                    }
                    else
                    {
                        columnName += " %)";
                    }
                }
                else
                {
                    if ((HistoTableMode)this.selectedHistoTableMode.Value != HistoTableMode.Frequency)
                    {
                        columnName += ")";
                    }
                }

                table.Columns[order + 1].Caption = columnName;
                order++;
            }
        }

        /// <summary>
        /// Detaches the handler from the old items, adopts the new list and offers each item as a
        /// threshold channel by index. Removing a new delegate for the same method and target
        /// removes the earlier subscription, since delegate equality compares both.
        /// </summary>
        public void SetChannelItems(ObservableCollection<HistogramChannelItem> channelItems)
        {
            if (this.channelItems != null)
            {
                for (int i = 0; i < this.channelItems.Count; i++)
                {
                    this.channelItems[i].PropertyChanged -= new PropertyChangedEventHandler(this.HistogramChannel_PropertyChanged);
                }
            }
            this.channelItems = channelItems;
            this.thresholdChannels.Clear();
            int counter = 0;
            foreach (HistogramChannelItem channel in this.channelItems)
            {
                // Entries are appended to thresholdChannels, and the first index is selected just
                // below.
                this.thresholdChannels.Add(new MetadataListItem(counter++, channel.Name));
            }
            this.SelectedThresholdChannel = 0;
            // RGB component checkboxes are shown only for single-channel color images.
            this.VisibleRgbChannels = PixelHelper.GetIsColor((this.Data as ImageDocument).PixelType) && !(this.Data as ImageDocument).Bounds.IsMultiChannel;
            this.OnPropertyChanged("ChannelItems");
            this.OnPropertyChanged("MaxFrequency");
            this.OnPropertyChanged("ThresholdChannels");
        }

        /// <summary>
        /// Asks for a CSV file name, then for every time point and focal plane rebuilds the
        /// histogram of that plane with the current thresholds. It builds fresh frequency,
        /// statistics and general tables, joins them with the measurement table, and saves one file
        /// per plane next to the chosen file.
        /// </summary>
        public void ExtractAllData()
        {
            SaveFileDialog saveDia = new SaveFileDialog();
            CommonFileDialogFilterCollection fileFilter = new CommonFileDialogFilterCollection();
            fileFilter.Add(new CommonFileDialogFilter("Comma Separated File", "*.csv"));
            saveDia.Filter = fileFilter.ToString();
            saveDia.FilterIndex = 0;

            if (saveDia.ShowDialog(System.Windows.Application.Current.MainWindow, "DocumentPath") == false)
            {
                return;
            }

            // DirectoryInfo is used here only to get the folder that contains the chosen file
            // path.
            DirectoryInfo selectedFile = new DirectoryInfo(saveDia.FileName);
            string path = selectedFile.Parent.FullName;
            string name = saveDia.SafeFileName;

            ImageDocument imageDoc = (ImageDocument)this.Data;
            if (imageDoc == null)
            {
                return;
            }

            // Progress is jobcount / totalJobs. With 2 time points and 3 planes it starts at 1/6
            // and reaches 6/6 after the sixth file.
            int jobcount = 1;
            double totalJobs = imageDoc.Bounds.SizeT * imageDoc.Bounds.SizeZ;
            double progress = jobcount / totalJobs;
            bool notCancelled = true;
            Exception error = null;

            // The job's cancel callback clears notCancelled, which both loops check before each
            // plane. The error callback reports error, which is set on cancel or on an exception.
            ProgressJob p1 = ProgressJob.Create(() => 100 * progress, () => error, () => notCancelled = false);
            p1.Name = "Histogram";
            p1.Message = "Saving...";
            ApplicationJobManager.Instance.Add(p1);

            try
            {
                // reset zeroes the busy counter first, so the single BusyMode(false) in the
                // finally block clears the wait cursor however deep earlier calls left the count.
                this.BusyMode(true, true);
                // Thresholds are captured once so every plane is cut the same way.
                int lowerThreshold = this.lowerThreshold;
                int upperThreshold = this.upperThreshold;
                // Output names reuse the chosen name without its extension. Picking hist.csv
                // writes hist_T0_Z0.csv, hist_T0_Z1.csv and so on into the same folder.
                string nameWithoutExt = name.Remove(name.LastIndexOf("."));
                SubsetBounds subsetBounds = imageDoc.Bounds.Clone();
                {
                    for (int t = 0; notCancelled && t < imageDoc.Bounds.SizeT; t++)
                    {
                        subsetBounds.SizeT = 1;
                        subsetBounds.StartT = t;

                        for (int z = 0; notCancelled && z < imageDoc.Bounds.SizeZ; z++)
                        {
                            subsetBounds.SizeZ = 1;
                            subsetBounds.StartZ = z;

                            ObservableCollection<HistogramChannelItem> channels;
                            // Builds channel items for this plane only and hands them to the calls
                            // below; the instance's own channelItems stay in place.
                            this.BuildHistogram(subsetBounds, out channels);

                            long[,] freqValues;
                            long[,] freqValues2;
                            long[,] origValues;
                            double[,] relFrequ;
                            long maxFrequ;
                            ulong[] undflow;
                            ulong[] rgRange;
                            ulong[] overf;
                            ulong inRangeSum;
                            float[] interValues;
                            // This run also overwrites the shared classCount, which the fill calls
                            // below read, so each fill must follow its own recalculation.
                            // binCount, binSize and the table mode still come from the instance.
                            this.RecalculateFrequencyValues(channels, lowerThreshold, upperThreshold, out origValues, out freqValues, out freqValues2, out relFrequ, out maxFrequ, out undflow, out rgRange, out overf, out inRangeSum, out interValues);

                            if (freqValues != null && origValues != null && relFrequ != null)
                            {
                                TableDocument freqTable;
                                this.InitFrequencyTable(out freqTable, channels);
                                this.FillFrequencyTable(freqTable, freqValues, relFrequ, interValues);

                                TableDocument statTable;
                                this.InitStatisticTable(out statTable, channels);
                                this.FillStatisticsTable(statTable, this.isLogBinning ? freqValues2 : origValues, undflow, rgRange, overf, channels.Count);

                                TableDocument genStatTable;
                                InitGeneralStatisticTable(out genStatTable);
                                this.FillGeneralStatisticTable(genStatTable, freqValues);

                                // JoinedTables adds the instance's measurement table to every
                                // file.
                                TableDocument joinedTables = this.JoinedTables(genStatTable, statTable, freqTable);

                                joinedTables.SaveCopy(path + "\\" + nameWithoutExt + "_T" + t + "_Z" + z + ".csv");
                            }
                            progress = jobcount++ / totalJobs;
                        }
                    }
                    if (!notCancelled)
                    {
                        // operation is canceled by user
                        error = new OperationCanceledException("Operation canceled by user.");
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is recorded for the job before the exception propagates.
                error = ex;
                throw;
            }
            finally
            {
                // The job is removed and the cursor restored on success, cancel or failure.
                ApplicationJobManager.Instance.Remove(p1);
                this.BusyMode(false);
            }
        }

        /// <summary>
        /// Opens a copy of each non-empty table as its own document named after the current
        /// document plus a localized suffix. The two statistics tables get suffixes ending in 1 and
        /// 2. With default texts, image.tif yields image_HistoFrequencies and
        /// image_HistoStatistic1.
        /// </summary>
        public void OpenExtractedDataAsDocument()
        {
            BusyMode(true);
            try
            {
                if (this.frequencyTableDoc.RowCount > 0)
                {
                    string frequencyTableName = Path.GetFileNameWithoutExtension(DocumentContainerArea.Instance.CurrentDocument.Name) + "_" + Localizer.Instance.GetString("ImageHistogramView_HistoFrequenyTableName", "HistoFrequencies");
                    this.OpenSpecExtractedDataAsDocument(this.frequencyTableDoc.Copy(), frequencyTableName);
                }

                if (this.generalStatisticTableDoc.RowCount > 0)
                {
                    string genStatCalculationTableName = Path.GetFileNameWithoutExtension(DocumentContainerArea.Instance.CurrentDocument.Name) + "_" + Localizer.Instance.GetString("ImageHistogramView_HistoStatisticTableName", "HistoStatistic") + "1";
                    this.OpenSpecExtractedDataAsDocument(this.generalStatisticTableDoc.Copy(), genStatCalculationTableName);
                }

                if (this.statisticTableDoc.RowCount > 0)
                {
                    string statCalculationTableName = Path.GetFileNameWithoutExtension(DocumentContainerArea.Instance.CurrentDocument.Name) + "_" + Localizer.Instance.GetString("ImageHistogramView_HistoStatisticTableName", "HistoStatistic") + "2";
                    this.OpenSpecExtractedDataAsDocument(this.statisticTableDoc.Copy(), statCalculationTableName);
                }

                if (this.additionalTableDoc.RowCount > 0)
                {
                    string additionalTableName = Path.GetFileNameWithoutExtension(DocumentContainerArea.Instance.CurrentDocument.Name) + "_" + Localizer.Instance.GetString("ImageHistogramView_HistoMeasurementTableName", "HistoMeasurement");
                    this.OpenSpecExtractedDataAsDocument(this.additionalTableDoc.Copy(), additionalTableName);
                }
            }
            finally
            {
                BusyMode(false);
            }
        }

        /// <summary>
        /// Names the table, adds it to the document area and flags it as modified.
        /// </summary>
        public void OpenSpecExtractedDataAsDocument(TableDocument table, string name)
        {
            table.Name = name;
            DocumentContainerArea.Instance.Add(table, true);
            table.IsModified = true;
        }

        /// <summary>
        /// Shows the working cursor while the CreateImageFromHistogram change is raised, and
        /// restores the previous override cursor even if a listener throws.
        /// </summary>
        public void CreateHistogramImage()
        {
            Cursor cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Zenlelio.Micro.Resources.Cursors.Working;
            try
            {
                this.OnPropertyChanged("CreateImageFromHistogram");
            }
            finally
            {
                Mouse.OverrideCursor = cursor;
            }
        }

        /// <summary>
        /// Appends a measurement row: row number, tool name, the two intensities, their difference,
        /// and per channel the sum of relative frequencies from the class nearest low to the class
        /// nearest high, inclusive. With classes of size 1 from 0, low 10 and high 20 sum 11 class
        /// percentages.
        /// </summary>
        public void AddCaliperX(int low, int high)
        {
            if (this.additionalTableDoc == null)
            {
                return;
            }

            // The integrals need the percentage array, which is only filled while relative
            // frequency is on. The flag is set for one recalculation and then cleared again
            // without a second one.
            if (!this.isRelativeFrequency)
            {
                this.isRelativeFrequency = true;
                this.RecalculateFrequencyValues();
                this.isRelativeFrequency = false;
            }

            int rowNumber = this.additionalTableDoc.RowCount + 1;

            object[] rowValue = new object[(5 + this.channelItems.Count)];

            rowValue[0] = rowNumber;
            rowValue[1] = "CaliperX";
            rowValue[2] = low;
            rowValue[3] = high;
            rowValue[4] = high - low;

            int closestlow = FindClosestValue(low);
            int closesthigh = FindClosestValue(high);

            // A negative index means there is no frequency table; the row is then not added.
            if (closestlow < 0 || closesthigh < 0)
            {
                return;
            }

            PixelType pxType = (this.Data as ImageDocument).PixelType;
            int nrOfChannels = (this.Data as ImageDocument).Bounds.SizeC;

            if (nrOfChannels == 1 && PixelHelper.GetIsColor(pxType))
            {
                for (int j = 0; j < this.channelItems.Count; j++)
                {
                    double integral = 0.0;
                    for (int i = closestlow; i <= closesthigh; i++)
                    {
                        integral += this.frequencyValuesRel[j, i];
                    }
                    rowValue[5 + j] = integral;
                }
            }
            else
            {
                // Multi-channel integrals read array row Count - 1 - j, so column j follows
                // channel order like the captions in InitAdditionalTable.
                for (int j = 0; j < this.channelItems.Count; j++)
                {
                    double integral = 0.0;
                    for (int i = closestlow; i <= closesthigh; i++)
                    {
                        integral += this.frequencyValuesRel[this.channelItems.Count - 1 - j, i];
                    }
                    rowValue[5 + j] = integral;
                }
            }
            this.additionalTableDoc.AccessDataView.AddDataRow(rowValue);
            this.additionalTableDoc.RaiseDataChanged();
        }

        /// <summary>
        /// Compares a selection with the baseline from the last set. An empty baseline counts as
        /// changed if the selection has elements; an empty selection against a non-empty baseline,
        /// or a different count, counts as changed. Otherwise each element must match a baseline
        /// element with the same Category and unchanged geometry. Matching is not one-to-one.
        /// </summary>
        public bool IsSelectionChanged(GraphicElementCollection selectedElements)
        {
            if (this.selectedGraphicElementsClone == null || this.selectedGraphicElementsClone.Count == 0)
            {
                return selectedElements != null && selectedElements.Count > 0;
            }

            if (selectedElements == null || selectedElements.Count == 0)
            {
                return true;
            }

            if (selectedElements.Count != this.selectedGraphicElementsClone.Count)
            {
                return true;
            }

            bool found;
            bool changed = false;

            foreach (GraphicElement se in selectedElements)
            {
                found = false;
                foreach (GraphicElement e in this.selectedGraphicElementsClone)
                {
                    // Category of the element is the current type.
                    if (se.Category == e.Category)
                    {
                        var seGeometry = InteractiveMeasurementHelper.GetRenderGeometry(se);
                        var eGeometry = InteractiveMeasurementHelper.GetRenderGeometry(e);

                        if (!InteractiveMeasurementHelper.IsGeometryChanged(seGeometry, eGeometry))
                        {
                            found = true;
                            break;
                        }
                    }
                }
                if (!found)
                {
                    changed = true;
                    break;
                }
            }
            return changed;
        }

        /// <summary>
        /// Disposes the analyzer before the base close handling runs.
        /// </summary>
        protected override void OnDocumentClosed()
        {
            this.IsActive = false;
            if (this.imageAnalyzer != null)              
                this.imageAnalyzer.Dispose();
            
            base.OnDocumentClosed();
        }

        /// <summary>
        /// Writes every change name to the console. A new graphic selection rebuilds the histogram.
        /// A new Data value either resets everything, when it is not an image, or creates a fresh
        /// analyzer and keeps a clone of the display settings.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            Console.WriteLine("{0}", e.PropertyName);
            base.OnPropertyChanged(e);

            if (e.PropertyName.Equals("SelectedGraphicElementCollection"))
            {
                this.BuildHistogram();
                return;
            }

            if (e.PropertyName.Equals("Data"))
            {
                ImageDocument imDocument = this.Data as ImageDocument;
                if (imDocument == null)
                {
                    this.Reset();
                    this.channelItems = null;
                    return;
                }
                if (this.imageAnalyzer != null)
                {
                    this.imageAnalyzer.Dispose();
                }
                this.imageAnalyzer = new ImageAnalyzer(null);

                this.imageAnalyzer.ImageDocument = this.Data as ImageDocument;

                this.originalImage = imDocument;
                this.originalDisplaySetting = imDocument.Metadata.DisplaySetting.Clone();
                // For multi-channel images the cloned settings show the range indicator.
                if (imDocument.Bounds.IsMultiChannel)
                {
                    this.originalDisplaySetting.ShowRangeIndicator = true;
                }
            }
        }

        /// <summary>
        /// Zoom is applied through the shared transform rather than by rebuilding the image visual.
        /// </summary>
        protected override void OnZoomChanged(double oldZoom)
        {
            base.OnZoomChanged(oldZoom);
            this.scaleTransform.ScaleX = this.Zoom;
            this.scaleTransform.ScaleY = this.Zoom;
        }

        /// <summary>
        /// Puts a visual of the current image into the content control, through the plugin when one
        /// exists, otherwise from the current accessor. If the plugin cannot produce a bitmap, the
        /// previous visual stays.
        /// </summary>
        protected override void RecalcVisualCore()
        {
            if (this.Visual == null)
            {
                this.SetVisual(this.contentVisual);
            }

            this.InitializePlugin();

            ImageAccessor renderImageAccessor = null;
            if (this.Plugin != null)
            {
                if (this.Plugin.GetBitmapSource(this.CurrentImageAccessor, this.CurrentImageAccessor.Bounds, null, 1, true) == null)
                {
                    return;
                }
                renderImageAccessor = this.Plugin.GetRenderImageAccessor(this.CurrentImageAccessor.Bounds);
            }

            if (renderImageAccessor == null)
            {
                renderImageAccessor = this.CurrentImageAccessor;
            }

            if (renderImageAccessor != null)
            {
                FrameworkElement visual = renderImageAccessor.GetVisual(
                        null,
                        this.DisplaySetting,
                        1.0d);

                // The visual is sized in image pixels and scaled by the shared zoom transform.
                visual.Width = this.ImageAccessorBounds.SizeX;
                visual.Height = this.ImageAccessorBounds.SizeY;
                visual.LayoutTransform = this.scaleTransform;
                this.contentVisual.Content = visual;
            }
        }

        /// <summary>
        /// Reacts to display-setting changes. A modification copies channel selection and brushes
        /// into the items and redraws the chart. A channel switch copies them and rebuilds the
        /// shader brush for the newly selected channel.
        /// </summary>
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnObservedObjectPropertyChanged(sender, e);

            if (sender == this.DisplaySetting)
            {
                switch (e.PropertyName)
                {
                    case "ModificationId":
                        this.ResyncChannelSelection();
                        this.FillHistogramChart();
                        break;
                    case "SelectedChannel":
                        this.ResyncChannelSelection();
                        this.UpdateEffect();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The shader brush covers only the visible region, so it is rebuilt when the viewport
        /// moves.
        /// </summary>
        protected override void OnViewportChanged()
        {
            base.OnViewportChanged();
            this.UpdateEffect();
        }

        /// <summary>
        /// Excess kurtosis of countVal raw values with a given mean, from sums of fourth and second
        /// powers of the deviations. It returns -1 when mean or variance is -1 and 0 for fewer than
        /// four values. Below 1291 values it uses the sample-size corrected formula, otherwise
        /// count * m_4 / m_2^2 - 3.
        /// </summary>
        private static double CalculateKurtosis(long[] arrDataValues, int countVal, double meanVal, double varianceVal)
        {
            double mean = meanVal;
            if (mean == -1)
            {
                return -1;
            }

            int count = countVal;

            if (count < 4)
            {
                return 0;
            }

            double m_4 = 0.0;
            double m_2 = 0.0;
            for (int i = 0; i < count; ++i)
            {
                double curr_m_1 = arrDataValues[i] - mean;
                m_4 += Math.Pow(curr_m_1, 4.0);
                double hilf_m_2 = (Math.Pow(curr_m_1, 2.0));
                m_2 += hilf_m_2;
            }

            if (varianceVal == -1)
            {
                return -1;
            }

            double kurt_Val;
            double count_1 = count - 1;
            double m_2hoch = Math.Pow(m_2, 2);
            if (countVal < 1291)
            {
                kurt_Val = (((count + 1) * count * (count - 1)) * m_4 / ((count - 2) * (count - 3) * m_2hoch)) - ((3 * (Math.Pow(count_1, 2.0))) / ((count - 2) * (count - 3)));
            }
            else
            {
                kurt_Val = (count * m_4 / m_2hoch) - 3;
            }
            return kurt_Val;
        }

#region sorting algorithm
        /// <summary>
        /// Sorts the first size2 entries ascending in place. It builds a max-heap, then repeatedly
        /// moves the root to the end of the shrinking range and sifts the displaced value back in.
        /// Example [3, 1, 2]: the heap is [3, 1, 2], step one gives [2, 1, 3], step two [1, 2, 3].
        /// </summary>
        private static void HeapSort(long[] arrValue, int size2)
        {
            BuildHeap(arrValue, size2);
            for (int i = size2 - 1; i >= 1; i--)
            {
                long hilf = arrValue[i];
                arrValue[i] = arrValue[0];
                InsertSpecial(hilf, arrValue, 0, i - 1);
            }
        }

        /// <summary>
        /// Sifts down every parent, from the last one at (size2 - 2) / 2 to the root.
        /// </summary>
        private static void BuildHeap(long[] arrValue, int size2)
        {
            for (int i = (size2 - 2) / 2; i >= 0; i--)
            {
                InsertSpecial(arrValue[i], arrValue, i, size2 - 1);
            }
        }

        /// <summary>
        /// Sift-down for x from start within heap[start..end]. The larger child moves up while x is
        /// not greater than it, then x fills the freed slot. Ties keep descending, because only x
        /// &gt; child stops the walk.
        /// </summary>
        private static void InsertSpecial(long x, long[] heap, int start, int     end)
        {
            for (int i = 2 * start + 1; i <= end; i = 2 * start + 1)
            {
                if (i < end)
                {
                    if (heap[i] < heap[i + 1])
                    {
                        i++;
                    }
                }
                if (x > heap[i])
                {
                    break;
                }
                heap[start] = heap[i];
                start = i;
            }
            heap[start] = x;
        }
#endregion

        /// <summary>
        /// Two string columns: a label column with a blank caption, and Value.
        /// </summary>
        private static void InitGeneralStatisticTable(out TableDocument table)
        {
            TableDocument generalStatisticTable = new TableDocument();
            generalStatisticTable.Columns.Add(new DataColumn("FirstGeneralStatisticTableColumn", typeof(string)));
            generalStatisticTable.Columns[0].Caption = " ";

            generalStatisticTable.Columns.Add(new DataColumn("Value", typeof(string)));
            generalStatisticTable.Columns[1].Caption = Localizer.Instance.GetString("ImageHistogramView_Value", "Value");

            table = generalStatisticTable;
        }

        /// <summary>
        /// Columns No., label, and one double column per channel keyed by the item key, coloured
        /// with the channel brushes. The multi-channel order is reversed back to channel order. A
        /// brush that is not a SolidColorBrush gives a null colour through the as cast.
        /// </summary>
        private void InitStatisticTable(out TableDocument table, ObservableCollection<HistogramChannelItem> channelItems)
        {
            TableDocument statisticTable = new TableDocument();
            statisticTable.Columns.Add(new DataColumn("No", typeof(int)));
            statisticTable.Columns[0].Caption = "No.";

            statisticTable.Columns.Add(new DataColumn("FirstStatisticTableColumn", typeof(string)));
            statisticTable.Columns[1].Caption = " ";

            int nrOfChannels = (this.Data as ImageDocument).Bounds.SizeC;
            PixelType pxType = (this.Data as ImageDocument).PixelType;
            if (nrOfChannels == 1 && PixelHelper.GetIsColor(pxType))
            {
                for (int i = 0; i < channelItems.Count; i++)
                {
                    statisticTable.Columns.Add(new DataColumn(channelItems[i].Key, typeof(double)));
                    statisticTable.Columns[2 + i].Caption = channelItems[i].Name;
                }
            }
            else
            {
                for (int i = channelItems.Count - 1; i >= 0; i--)
                {
                    statisticTable.Columns.Add(new DataColumn(channelItems[i].Key, typeof(double)));
                    statisticTable.Columns[channelItems.Count - 1 - i + 2].Caption = channelItems[i].Name;
                }
            }

            statisticTable.TableConfigView.Columns[0].ColumnColor = Brushes.White;
            statisticTable.TableConfigView.Columns[0].ColumnWidth = 50.0;
            statisticTable.TableConfigView.Columns[1].ColumnColor = Brushes.White;

            if (nrOfChannels == 1 && PixelHelper.GetIsColor(pxType))
            {
                for (int i = 0; i < channelItems.Count; i++)
                {
                    statisticTable.TableConfigView.Columns[2 + i].ColumnColor = channelItems[i].Brush as SolidColorBrush;
                }
            }
            else
            {
                for (int i = channelItems.Count - 1; i >= 0; i--)
                {
                    statisticTable.TableConfigView.Columns[channelItems.Count - 1 - i + 2].ColumnColor = channelItems[i].Brush as SolidColorBrush;
                }
            }

            table = statisticTable;
        }

        /// <summary>
        /// Keeps at least one channel selected. Deselecting the last selected item flips it back
        /// under lockChannelEvent, so this handler ignores its own change; any other selection
        /// change redraws the chart.
        /// </summary>
        private void HistogramChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.lockChannelEvent)
            {
                return;
            }

            HistogramChannelItem item = sender as HistogramChannelItem;
            if (item != null)
            {
                if (e.PropertyName == "IsSelected")
                {
                    if (!item.IsSelected)
                    {
                        bool oneSelected = false;
                        foreach (HistogramChannelItem i in this.ChannelItems)
                        {
                            if (i.IsSelected)
                            {
                                oneSelected = true;
                                break;
                            }
                        }
                        if (oneSelected)
                        {
                            this.FillHistogramChart();
                        }
                        else
                        {
                            this.lockChannelEvent = true;
                            item.IsSelected = true;
                            this.lockChannelEvent = false;
                        }
                    }
                    else
                    {
                        this.FillHistogramChart();
                    }
                }
                else if (e.PropertyName.Equals("Brush") && this.DisplaySetting.IsMultiChannel)
                {
                    this.FillHistogramChart();
                    for (int i = 0; i < this.ChannelItems.Count; i++)
                    {
                        if (this.ChannelItems[i].Key.Equals(item.Key))
                        {
                            this.frequencyTableDoc.TableConfigView.Columns[this.ChannelItems.Count - i].ColumnColor = item.Brush as SolidColorBrush;
                            this.statisticTableDoc.TableConfigView.Columns[this.ChannelItems.Count - i + 1].ColumnColor = item.Brush as SolidColorBrush;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills a StatisticValueStorage for one channel from counts per index. Linear binning
        /// treats index j as intensity j + lowerThreshold, and log binning uses intensityValues[j].
        /// Sums are weighted by the count at each index, and valueCount is the channel's in-range
        /// count. A channel without counts returns an empty storage.
        /// </summary>
        private void CalculateStatisticParams2(long[,] arrOrgValues, int channelIndex, ulong[] underflow, ulong[] inRange, ulong[] overflow, out StatisticValueStorage statisticValues)
        {
            statisticValues = new StatisticValueStorage();

            int valueCount = (int)inRange[channelIndex];

            int size = arrOrgValues.GetUpperBound(1) - arrOrgValues.GetLowerBound(1) + 1;

            if (valueCount < 1)
            {
                return;
            }

            try
            {
                this.BusyMode(true);
                // Minimum and maximum start at the opposite ends and are replaced by the first and
                // last index with a non-zero count.
                statisticValues.Minimum = arrOrgValues.GetUpperBound(1);
                statisticValues.Maximum = arrOrgValues.GetLowerBound(1);
                statisticValues.Sum = 0;

                // min, max and sum
                int j = 0;
                for (j = 0; j < size; j++)
                {
                    if (arrOrgValues[channelIndex, j] != 0)
                    {
                        if (this.isLogBinning)
                        {
                            statisticValues.Minimum = this.intensityValues[j];
                        }
                        else
                        {
                            statisticValues.Minimum = j + this.lowerThreshold;
                        }
                        break;
                    }
                }

                for (j = size - 1; j >= 0; j--)
                {
                    if (arrOrgValues[channelIndex, j] != 0)
                    {
                        if (this.isLogBinning)
                        {
                            statisticValues.Maximum = this.intensityValues[j];
                        }
                        else
                        {
                            statisticValues.Maximum = j + this.lowerThreshold;
                        }
                        break;
                    }
                }

                // Sum of value times count. For example, 2 pixels at 10 and 2 at 20 give 60, and a
                // mean of 60 / 4 = 15.
                for (j = 0; j < size; j++)
                {
                    if (this.isLogBinning)
                    {
                        statisticValues.Sum += (arrOrgValues[channelIndex, j] * this.intensityValues[j]);
                    }
                    else
                    {
                        statisticValues.Sum += (arrOrgValues[channelIndex, j] * (j + this.lowerThreshold));
                    }
                }

                if (statisticValues.Sum >= 0)
                {
                    statisticValues.ArithmeticMean = statisticValues.Sum / valueCount;
                }

                // standard deviation
                double val_st = 0;
                double currentValue;
                for (j = 0; j < size; j++)
                {
                    if (this.isLogBinning)
                    {
                        currentValue = this.intensityValues[j];
                    }
                    else
                    {
                        currentValue = j + this.lowerThreshold;
                    }
                    double nr = Math.Pow(currentValue - statisticValues.ArithmeticMean, 2);
                    double hs = arrOrgValues[channelIndex, j];
                    if (hs != 0)
                    {
                        val_st += nr * hs;
                    }
                }

                // Sample standard deviation with n - 1. In the example the squared deviations are
                // 25 for each of four pixels, giving sqrt(100 / 3) ≈ 5.77. With one value the
                // divisor is 0 and the double division yields NaN.
                statisticValues.StdDev = Math.Sqrt(val_st / (valueCount - 1));

                // The geometric values are computed only with log binning, and the variance only
                // without it, which matches the rows FillStatisticsTable shows.
                if (this.IsLogBinning) // only log part
                {
                    // geometric mean, and geometric_standarddeviation
                    double geo_mean = 0;
                    for (j = 0; j < size; j++)
                    {
                        if (this.isLogBinning)
                        {
                            currentValue = this.intensityValues[j];
                        }
                        else
                        {
                            currentValue = j + this.lowerThreshold;
                        }
                        double nr = Math.Log(currentValue, 2);
                        double hs = arrOrgValues[channelIndex, j];
                        if (hs != 0)
                        {
                            geo_mean += nr * hs;
                        }
                    }
                    double coreOfGeoMean = geo_mean / valueCount;
                    // A zero value makes its logarithm negative infinity, so an infinite average
                    // marks the geometric mean as NaN, and that NaN carries over to the geometric
                    // standard deviation.
                    if (Double.IsInfinity(coreOfGeoMean))
                    {
                        statisticValues.GeometricMean = Double.NaN;
                    }
                    else
                    {
                        statisticValues.GeometricMean = Math.Exp(coreOfGeoMean);
                    }

                    if (Double.IsNaN(statisticValues.GeometricMean))
                    {
                        statisticValues.GeometricStdDev = Double.NaN;
                    }
                    else
                    {
                        double logOfGeoMean = Math.Log(statisticValues.GeometricMean);
                        double summe = 0;
                        for (j = 0; j < size; j++)
                        {
                            if (this.isLogBinning)
                            {
                                currentValue = this.intensityValues[j];
                            }
                            else
                            {
                                currentValue = j + this.lowerThreshold;
                            }
                            double clG = Math.Log(currentValue) - logOfGeoMean;
                            double hs = arrOrgValues[channelIndex, j];
                            if (hs != 0)
                            {
                                summe += (clG * clG) * hs;
                            }
                        }

                        summe *= 1.0 / valueCount;
                        statisticValues.GeometricStdDev = Math.Exp(Math.Sqrt(summe));
                    }
                }
                else
                {
                    statisticValues.Variance = Math.Pow(statisticValues.StdDev, 2);
                }

                // skewness
                double ave = statisticValues.ArithmeticMean;
                if (ave == -1)
                {
                    statisticValues.Skewness = -1;
                }

                if (valueCount < 3)
                {
                    statisticValues.Skewness = 0;
                }

                double std = statisticValues.StdDev;
                if (std == -1)
                {
                    statisticValues.Skewness = -1;
                }

                // Sum of cubed standardized deviations weighted by count. Below 1291 values it is
                // scaled by n / ((n - 1)(n - 2)), otherwise divided by n - 1.
                double schief_value = 0;
                double diff;
                for (j = 0; j < size; j++)
                {
                    if (this.isLogBinning)
                    {
                        currentValue = this.intensityValues[j];
                    }
                    else
                    {
                        currentValue = j + this.lowerThreshold;
                    }
                    diff = (currentValue - ave) / std;
                    diff = Math.Pow(diff, 3);
                    double hs = arrOrgValues[channelIndex, j];
                    if (hs != 0)
                    {
                        schief_value += hs * diff;
                    }
                }

                if (valueCount < 1291)
                {
                    statisticValues.Skewness = schief_value * valueCount / ((valueCount - 1) * (valueCount - 2));
                }
                else
                {
                    statisticValues.Skewness = schief_value / (valueCount - 1);
                }

                // Median
                int median = valueCount / 2;
                if (valueCount % 2 == 0)
                {
                    double currVal_3 = 0;
                    for (int i = 0; i < size; i++)
                    {
                        currVal_3 += arrOrgValues[channelIndex, i];

                        if (currVal_3 > median)
                        {
                            for (int i1 = i; i1 < size; i1++)
                            {
                                currVal_3 += arrOrgValues[channelIndex, i1];

                                if (currVal_3 > median + 1)
                                {
                                    statisticValues.Median = ((i + this.lowerThreshold) + (i1 + this.lowerThreshold)) / 2;
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // Odd count: the median is the first index where the running count passes n /
                    // 2. For example, one pixel each at 0, 1, 2 with lower threshold 0 gives n / 2
                    // = 1; the running count reaches 2 at index 1, so the median is 1.
                    double currVal_8 = 0;
                    for (int i1 = 0; i1 < size; i1++)
                    {
                        currVal_8 += arrOrgValues[channelIndex, i1];

                        if (currVal_8 > median)
                        {
                            statisticValues.Median = i1 + this.lowerThreshold;
                            break;
                        }
                    }
                }

                // Kurtosis
                statisticValues.Kurtosis = this.CalculateKurtosis2(arrOrgValues, channelIndex, valueCount, statisticValues.ArithmeticMean, statisticValues.Variance);
                // The range counts are copied through unchanged from the recalculation.
                statisticValues.Underflow = underflow[channelIndex];
                statisticValues.InRange = inRange[channelIndex];
                statisticValues.Overflow = overflow[channelIndex];
            }
            finally
            {
                this.BusyMode(false);
            }
        }

        /// <summary>
        /// Same excess-kurtosis formulas as CalculateKurtosis, but weighted by the count at each
        /// index instead of iterating raw values; log binning takes index values from
        /// intensityValues.
        /// </summary>
        private double CalculateKurtosis2(long[,] orgArrValues, int channelIndex, int countVal, double meanVal, double varianceVal)
        {
            double mean = meanVal;
            if (mean == -1)
            {
                return -1;
            }

            int count = countVal;

            if (count < 4)
            {
                return 0;
            }

            int size = orgArrValues.GetUpperBound(1) - orgArrValues.GetLowerBound(1) + 1;

            double m_4 = 0.0;
            double m_2 = 0.0;
            for (int i = 0; i < size; ++i)
            {
                double currentValue;
                if (this.isLogBinning)
                {
                    currentValue = this.intensityValues[i];
                }
                else
                {
                    currentValue = i + this.lowerThreshold;
                }
                double curr_m_1 = currentValue - mean;
                if (orgArrValues[channelIndex, i] != 0)
                {
                    m_4 += orgArrValues[channelIndex, i] * Math.Pow(curr_m_1, 4.0);
                    double hilf_m_2 = orgArrValues[channelIndex, i] * (Math.Pow(curr_m_1, 2.0));
                    m_2 += hilf_m_2;
                }
            }

            if (varianceVal == -1)
            {
                return -1;
            }

            double kurt_Val;
            double count_1 = count - 1;
            double m_2hoch = Math.Pow(m_2, 2);
            if (countVal < 1291)
            {
                kurt_Val = (((count + 1) * count * (count - 1)) * m_4 / ((count - 2) * (count - 3) * m_2hoch)) - ((3 * (Math.Pow(count_1, 2.0))) / ((count - 2) * (count - 3)));
            }
            else
            {
                kurt_Val = (count * m_4 / m_2hoch) - 3;
            }

            return kurt_Val;
        }

        /// <summary>
        /// Builds the main frequency table and counts it toward the four tables InitTables expects.
        /// </summary>
        private void InitFrequencyTable()
        {
            InitFrequencyTable(out this.frequencyTableDoc, this.channelItems);
            this.tablesInitialized++;
        }

        /// <summary>
        /// Columns are Intensity, then one long column per channel keyed by item key: items in
        /// order for RGB, reversed to channel order for multi-channel. Colours and captions follow
        /// the same order.
        /// </summary>
        private void InitFrequencyTable(out TableDocument table, ObservableCollection<HistogramChannelItem> channelItemsLoc)
        {
            TableDocument frequencyTable = new TableDocument();
            frequencyTable.Columns.Add(new DataColumn("Intensity", typeof(long)));

            int nrOfChannels = (this.Data as ImageDocument).Bounds.SizeC;
            PixelType pxType = (this.Data as ImageDocument).PixelType;

            if (nrOfChannels == 1 && PixelHelper.GetIsColor(pxType))
            {
                for (int i = 0; i < channelItemsLoc.Count; i++)
                {
                    frequencyTable.Columns.Add(new DataColumn(channelItemsLoc[i].Key, typeof(long)));
                }
            }
            else
            {
                for (int i = channelItemsLoc.Count - 1; i >= 0; i--)
                {
                    frequencyTable.Columns.Add(new DataColumn(channelItemsLoc[i].Key, typeof(long)));
                }
            }

            frequencyTable.TableConfigView.Columns[0].ColumnColor = Brushes.White;
            frequencyTable.TableConfigView.Columns[0].ColumnWidth = 80.0;

            if (nrOfChannels == 1 && PixelHelper.GetIsColor(pxType))
            {
                for (int i = 0; i < this.ChannelItems.Count; i++)
                {
                    frequencyTable.TableConfigView.Columns[i + 1].ColumnColor = channelItemsLoc[i].Brush as SolidColorBrush;
                }
            }
            else
            {
                for (int i = 0; i < channelItemsLoc.Count; i++)
                {
                    // Item i colours column Count - i, the reversed position of its data.
                    frequencyTable.TableConfigView.Columns[channelItemsLoc.Count - i].ColumnColor = channelItemsLoc[i].Brush as SolidColorBrush;
                }
            }

            table = frequencyTable;

            this.UpdateColumnCaption(table);
        }

        private void InitGeneralStatisticTable()
        {
            InitGeneralStatisticTable(out this.generalStatisticTableDoc);
            this.tablesInitialized++;
        }

        private void InitStatisticTable()
        {
            this.InitStatisticTable(out this.statisticTableDoc, this.channelItems);
            this.tablesInitialized++;
        }

        /// <summary>
        /// Raises InitializedAdditionalTable once the new table exists.
        /// </summary>
        private void InitAdditionalTable()
        {
            this.InitAdditionalTable(out this.additionalTableDoc);
            this.tablesInitialized++;
            this.OnPropertyChanged("InitializedAdditionalTable");
        }

        /// <summary>
        /// Measurement table with number, tool, two positions and their difference in the X unit
        /// from the scaling metadata. Then come one Integral column per channel in channel order,
        /// filled by AddCaliperX.
        /// </summary>
        private void InitAdditionalTable(out TableDocument table)
        {
            TableDocument frequencyTable = new TableDocument();
            frequencyTable.Columns.Add(new DataColumn("Nr", typeof(int)));
            frequencyTable.Columns[0].Caption = Localizer.Instance.GetString("Image2DProfileView_Number", "Nr.");

            frequencyTable.Columns.Add(new DataColumn("Tool", typeof(string)));
            frequencyTable.Columns[1].Caption = Localizer.Instance.GetString("Image2DProfileView_Tool", "Tool");

            frequencyTable.Columns.Add(new DataColumn("Position1", typeof(double)));
            frequencyTable.Columns[2].Caption = Localizer.Instance.GetString("Image2DProfileView_Position1", "Position1");

            frequencyTable.Columns.Add(new DataColumn("Position2", typeof(double)));
            frequencyTable.Columns[3].Caption = Localizer.Instance.GetString("Image2DProfileView_Position2", "Position2");

            frequencyTable.Columns.Add(new DataColumn("PositionDif", typeof(double)));
            frequencyTable.Columns[4].Caption = Localizer.Instance.GetString("Image2DProfileView_PositionDif", "ΔP2-P1");

            string xunit = (this.Data as ImageDocument).Metadata.Scaling["X"].FormattedValue.UnitText;

            frequencyTable.TableConfigView.Columns[2].ColumnUnit = xunit;
            frequencyTable.TableConfigView.Columns[3].ColumnUnit = xunit;
            frequencyTable.TableConfigView.Columns[4].ColumnUnit = xunit;

            string integralString = Localizer.Instance.GetString("ImageHistogramView_Integral", "Integral");

            PixelType pxType = (this.Data as ImageDocument).PixelType;
            int nrOfChannels = (this.Data as ImageDocument).Bounds.SizeC;

            if (nrOfChannels == 1 && PixelHelper.GetIsColor(pxType))
            {
                for (int i = 0; i < this.ChannelItems.Count; i++)
                {
                    frequencyTable.Columns.Add(new DataColumn(this.ChannelItems[i].Key, typeof(double)));
                    frequencyTable.Columns[i + 5].Caption = integralString + " " + this.ChannelItems[i].Name;
                }
            }
            else
            {
                for (int i = 0; i < this.channelItems.Count; i++)
                {
                    frequencyTable.Columns.Add(new DataColumn(this.ChannelItems[this.channelItems.Count - 1 - i].Key, typeof(double)));
                    frequencyTable.Columns[i + 5].Caption = integralString + " " + this.ChannelItems[this.channelItems.Count - 1 - i].Name;                    
                }
            }

            frequencyTable.TableConfigView.Columns[0].ColumnColor = Brushes.Wheat;
            frequencyTable.TableConfigView.Columns[1].ColumnColor = Brushes.Violet;
            frequencyTable.TableConfigView.Columns[2].ColumnColor = Brushes.Turquoise;
            frequencyTable.TableConfigView.Columns[3].ColumnColor = Brushes.Yellow;
            frequencyTable.TableConfigView.Columns[4].ColumnColor = Brushes.YellowGreen;

            if (nrOfChannels == 1 && PixelHelper.GetIsColor(pxType))
            {
                for (int i = 0; i < this.ChannelItems.Count; i++)
                {
                    frequencyTable.TableConfigView.Columns[i + 5].ColumnColor = this.ChannelItems[i].Brush as SolidColorBrush;
                }
            }
            else
            {
                for (int i = 0; i < this.ChannelItems.Count; i++)
                {
                    frequencyTable.TableConfigView.Columns[i + 5].ColumnColor = this.ChannelItems[this.channelItems.Count - 1 - i].Brush as SolidColorBrush;
                }
            }

            table = frequencyTable;
        }

        /// <summary>
        /// Rebuilds all four tables when not all were built, or when the channel count no longer
        /// matches the frequency table's value columns; going from three to two channels gives 4 -
        /// 1 ≠ 2. The counter test comes first, so a still-null frequency table is never read on
        /// the first call. A rebuild discards measurement rows.
        /// </summary>
        private void InitTables(ObservableCollection<HistogramChannelItem> channelItems)
        {
            if (this.tablesInitialized != 4 || this.frequencyTableDoc.ColumnCount - 1 != channelItems.Count)
            {
                this.tablesInitialized = 0;

                this.InitFrequencyTable();
                this.InitGeneralStatisticTable();
                this.InitStatisticTable();
                this.InitAdditionalTable();
            }
        }

        private void SelectTool(Tools2d newTool)
        {
            if (this.tool == newTool)
                return;
            this.tool = newTool;
        }

        /// <summary>
        /// Copies IsSelected and Brush from each display channel to the item whose key is the
        /// channel name, an underscore and the index; a channel Ch2 at index 1 matches key Ch2_1.
        /// lockUpdate makes FillHistogramChart return early while these changes fire, so callers
        /// redraw once afterwards.
        /// </summary>
        private void ResyncChannelSelection()
        {
            this.lockUpdate = true;
            for (int i = 0; i < this.DisplaySetting.Channels.Count; i++)
            {
                ChannelSetting channel = this.DisplaySetting.Channels[i];

                foreach (HistogramChannelItem item in this.channelItems)
                {
                    if (item.Key.Equals(channel.Name + "_" + i.ToString()))
                    {
                        item.IsSelected = channel.IsSelected;
                        item.Brush = channel.Brush;
                        break;
                    }
                }
            }
            this.lockUpdate = false;
        }

        /// <summary>
        /// Attaches the threshold shader, reusing the existing one after clearing its bindings. It
        /// binds LevelLow, LevelHigh and OriginalInput to LowerThresholdRelative,
        /// UpperThresholdRelative and OriginalBrush on this object. With false the current effect
        /// is unbound and removed.
        /// </summary>
        private void SetPixelShaderEffect(bool showThreshold)
        {
            if (showThreshold)
            {
                if (this.Effect as LowBlueHighRedEffect != null)
                {
                    BindingOperations.ClearAllBindings(this.Effect);
                }

                LowBlueHighRedEffect lowBlueHighRedEffect = this.Effect as LowBlueHighRedEffect ?? new LowBlueHighRedEffect();

                Binding bindingLevelLow = new Binding();
                bindingLevelLow.Source = this;
                bindingLevelLow.Path = new PropertyPath("LowerThresholdRelative");
                BindingOperations.SetBinding(lowBlueHighRedEffect, LowBlueHighRedEffect.LevelLowProperty, bindingLevelLow);

                Binding bindingLevelHigh = new Binding();
                bindingLevelHigh.Source = this;
                bindingLevelHigh.Path = new PropertyPath("UpperThresholdRelative");
                BindingOperations.SetBinding(lowBlueHighRedEffect, LowBlueHighRedEffect.LevelHighProperty, bindingLevelHigh);

                Binding originalInput = new Binding();
                originalInput.Source = this;
                originalInput.Path = new PropertyPath("OriginalBrush");
                BindingOperations.SetBinding(lowBlueHighRedEffect, LowBlueHighRedEffect.OriginalInputProperty, originalInput);


                this.Effect = lowBlueHighRedEffect;
            }
            else
            {
                if (this.Effect != null)
                {
                    BindingOperations.ClearAllBindings(this.Effect);
                    this.Effect = null;
                }
            }
        }

        /// <summary>
        /// Recomputes for the current channels and thresholds, and commits to the instance fields
        /// only when all four arrays came back. A skipped run, such as lower &gt;= upper or no
        /// histogram, leaves the previous arrays and classCount in place.
        /// </summary>
        private void RecalculateFrequencyValues()
        {
            long[,] freqValues;
            long[,] freqValues2;
            long[,] origValues;
            double[,] relFrequ;
            long maxFrequ;
            ulong[] undflow;
            ulong[] rgRange;
            ulong[] overf;
            ulong inRangeSum;
            float[] interValues;
            RecalculateFrequencyValues(this.channelItems, this.lowerThreshold, this.upperThreshold, out origValues, out freqValues, out freqValues2, out relFrequ, out maxFrequ, out undflow, out rgRange, out overf, out inRangeSum, out interValues);

            if (freqValues != null && freqValues2 != null && origValues != null && relFrequ != null)
            {
                this.originalValues = origValues;
                this.frequencyValues = freqValues;
                this.frequencyValues2 = freqValues2;
                this.frequencyValuesRel = relFrequ;
                this.maxFrequency = (ulong)maxFrequ;
                this.underflow = undflow;
                this.inRange = rgRange;
                this.overflow = overf;
                this.inRangeSum = inRangeSum;
                this.intensityValues = interValues;
                // The y-axis maximum limit becomes the total in-range count of all channels.
                this.MaxScalingMaximumY = this.inRangeSum;
            }
        }

        /// <summary>
        /// Expands counts per index into one value per pixel, so the array length is the total
        /// count. Counts [2, 0, 1] give [0, 0, 2] in linear binning; log binning writes the class
        /// intensities instead.
        /// </summary>
        private void CreateArrayRawValues(long[,] orgValues, int channelIndex, out float[] arrRawValues)
        {
            long count = orgValues.GetUpperBound(1) - orgValues.GetLowerBound(1) + 1;

            long numberOfValues = 0;
            long i;
            for (i = 0; i < count; i++)
            {
                numberOfValues += orgValues[channelIndex, i];
            }
            arrRawValues = new float[numberOfValues];

            long val = 0;
            for (long i2 = 0; i2 < count; i2++)
            {
                long quantity = orgValues[channelIndex, i2];
                for (long j = 0; j < quantity; j++)
                {
                    if (this.isLogBinning)
                    {
                        arrRawValues[val++] = this.intensityValues[i2];
                    }
                    else
                    {
                        arrRawValues[val++] = i2;
                    }
                }
            }
        }

        /// <summary>
        /// Core binning. It reads each channel's raw histogram between lowerThr and upperThr. It
        /// produces per-intensity counts, per-class values in the table mode, plain per-class
        /// counts, percentages, range counts and class start intensities. All outputs start null or
        /// zero and stay so when lowerThr &gt;= upperThr or no histogram exists. It also sets
        /// this.classCount.
        /// </summary>
        private void RecalculateFrequencyValues(ObservableCollection<HistogramChannelItem> channels, int lowerThr, int upperThr, out long[,] orgValues, out long[,] absValues, out long[,] absValues2, out double[,] relValues, out long maxValue, out ulong[] underflowCount, out ulong[] inRangeCount, out ulong[] overflowCount, out ulong inRangeSumCount, out float[] intensValue)
        {
            orgValues = null;
            absValues = null;
            absValues2 = null;
            relValues = null;
            maxValue = 0;
            underflowCount = null;
            inRangeCount = null;
            overflowCount = null;
            inRangeSumCount = 0;
            intensValue = null;
            if (lowerThr >= upperThr)
            {
                return;
            }

            try
            {
                this.BusyMode(true);
                int classCountLoc;
                // Log classes grow by the factor 10^exponent, spreading binCount classes over the
                // range. For range 0 to 255 with 8 classes, log10(255) / 8 ≈ 0.301, a factor of
                // about 2, so class edges roughly double.
                double exponent = Math.Log10(upperThr - lowerThr) / this.binCount;
                double logIntensity;
                // Linear gives classCount = (int)(range / binSize) + 1; range 255 with size 4
                // gives 63 + 1 = 64. Log uses binCount classes and raises a lower bound of 0 to 1.
                if (!isLogBinning)
                {
                    logIntensity = this.binSize;
                    classCountLoc = (int)((upperThr - lowerThr) / (double)this.binSize) + 1;
                }
                else
                {
                    logIntensity = 1f;
                    lowerThr = (lowerThr == 0) ? 1 : lowerThr;
                    classCountLoc = this.binCount;
                }

                if (channels == null || channels.Count < 1 || channels[0].HistogramItems[0].Values == null)
                {
                    return;
                }
                // Number of intensity steps read, limited by maxIntensity, the histogram length
                // and the threshold range. With 256 counts and range 0 to 255 it is 255, so
                // orgValues holds 256 entries per channel.
                int numberOfIntensityValues = (channels[0].HistogramItems[0].Values == null) ? this.MaxIntensity : Math.Min(this.MaxIntensity, channels[0].HistogramItems[0].Values.Length - 1);
                numberOfIntensityValues = Math.Min(numberOfIntensityValues, upperThr - lowerThr);

                ulong[] underflowCountLoc = new ulong[channels.Count];
                ulong[] overflowCountLoc = new ulong[channels.Count];
                ulong[] inRangeCountLoc = new ulong[channels.Count];
                long[,] absValuesLoc = new long[channels.Count, classCountLoc];
                long[,] absValues2Loc = new long[channels.Count, classCountLoc];
                long[,] orgValuesLoc = new long[channels.Count, numberOfIntensityValues + 1];
                double[,] relValuesLoc = new double[channels.Count, classCountLoc];

                for (int i = 0; i < channels.Count; i++)
                {
                    inRangeCountLoc[i] = 0;
                    underflowCountLoc[i] = 0;
                    overflowCountLoc[i] = 0;

                    // initialize the absValues array
                    if (this.isRelativeFrequency)
                    {
                        for (int j = 0; j < classCountLoc; j++)
                        {
                            absValuesLoc[i, j] = 0;
                        }
                    }

                    if (isLogBinning)
                    {
                        logIntensity = 1;
                    }

                    // currentIntensity is the offset from lowerThr and classOfCurrentValue its
                    // class. remainder 0 marks the first intensity of a class, which the
                    // cumulative modes use.
                    int classOfCurrentValue = 0;
                    int currentIntensity = -1;
                    while (true)
                    {
                        int remainder = 1;
                        // Log walk: logIntensity is the current class edge, set by the first pass.
                        // Once currentIntensity + 2 exceeds the edge by more than 0.0005 and
                        // intensities remain, the class advances. If the next edge is passed too,
                        // that class gets no intensity, cumulative modes copy the previous running
                        // total into it, and the loop repeats without moving on.
                        if (isLogBinning)
                        {
                            if (currentIntensity == -1)
                            {
                                logIntensity = logIntensity * Math.Pow(10, exponent);
                                classOfCurrentValue = 0;
                                currentIntensity = 0;
                                remainder = 0;
                            }
                            else if ((currentIntensity + 2) > (logIntensity + 0.00050) && (currentIntensity + 1) < numberOfIntensityValues)
                            {
                                double oldLogIntensity = logIntensity * Math.Pow(10, exponent);
                                classOfCurrentValue++;

                                if ((currentIntensity + 2) > oldLogIntensity)
                                {
                                    logIntensity = logIntensity * Math.Pow(10, exponent);
                                    if (currentIntensity > numberOfIntensityValues || classOfCurrentValue + 1 > classCountLoc)
                                    {
                                        break;
                                    }

                                    if ((HistoTableMode)this.selectedHistoTableMode.Value == HistoTableMode.SumUp)
                                    {
                                        absValuesLoc[i, classOfCurrentValue] = absValuesLoc[i, classOfCurrentValue - 1];
                                        continue;
                                    }
                                    else if ((HistoTableMode)this.selectedHistoTableMode.Value == HistoTableMode.SumDown)
                                    {
                                        absValuesLoc[i, classCountLoc - classOfCurrentValue - 1] = absValuesLoc[i, classCountLoc - classOfCurrentValue];
                                        continue;
                                    }
                                    continue;
                                }
                                else
                                {
                                    currentIntensity += 1;
                                    logIntensity = logIntensity * Math.Pow(10, exponent);
                                    remainder = 0;
                                }
                            }
                            else
                            {
                                currentIntensity += 1;
                            }
                        }
                        else
                        {
                            // Linear walk: offset / round(binSize) gives the class and the
                            // remainder; size 4 and offset 9 give class 2, remainder 1.
                            currentIntensity += 1;
                            classOfCurrentValue = Math.DivRem(currentIntensity, (int)Math.Round(logIntensity), out remainder);
                        }

                        // Stops after the last intensity step or when the class index would pass
                        // the last class.
                        if (currentIntensity > numberOfIntensityValues ||
                            (isLogBinning && (classOfCurrentValue + 1 > classCountLoc)) ||
                            (!isLogBinning && (classOfCurrentValue + 1 > classCountLoc)))
                        {
                            break;
                        }

                        // Plain per-class count, independent of the table mode.
                        absValues2Loc[i, classOfCurrentValue] += channels[i].HistogramItems[0].Values[lowerThr + currentIntensity];

                        if ((HistoTableMode)(this.selectedHistoTableMode.Value) == HistoTableMode.Frequency)
                        {
                            absValuesLoc[i, classOfCurrentValue] += channels[i].HistogramItems[0].Values[lowerThr + currentIntensity];
                        }
                        else if ((HistoTableMode)this.selectedHistoTableMode.Value == HistoTableMode.SumUp)
                        {
                            // SumUp: the first intensity of a class also adds the previous class's
                            // running total. Each class then holds the count from the bottom up to
                            // its end; with class counts 5 and 3, class 1 gets 3 plus 5 = 8.
                            if (remainder == 0 && classOfCurrentValue > 0)
                            {
                                absValuesLoc[i, classOfCurrentValue] += (channels[i].HistogramItems[0].Values[lowerThr + currentIntensity] + absValuesLoc[i, classOfCurrentValue - 1]);
                            }
                            else
                            {
                                absValuesLoc[i, classOfCurrentValue] += channels[i].HistogramItems[0].Values[lowerThr + currentIntensity];
                            }
                        }
                        else if ((HistoTableMode)this.selectedHistoTableMode.Value == HistoTableMode.SumDown)
                        {
                            // SumDown mirrors SumUp. Intensities are read downward from upperThr,
                            // and class k of this walk lands at index classCount - k - 1, so
                            // running totals grow from the top class toward class 0.
                            if (remainder == 0 && classOfCurrentValue > 0)
                            {
                                absValuesLoc[i, classCountLoc - classOfCurrentValue - 1] += (channels[i].HistogramItems[0].Values[upperThr - currentIntensity] + absValuesLoc[i, classCountLoc - classOfCurrentValue]);
                            }
                            else
                            {
                                absValuesLoc[i, classCountLoc - classOfCurrentValue - 1] += channels[i].HistogramItems[0].Values[upperThr - currentIntensity];
                            }
                        }
                        maxValue = Math.Max(absValuesLoc[i, classOfCurrentValue], maxValue);
                    }

                    // Raw counts over the whole span read, the input for the linear statistics.
                    for (int intensVal = 0; intensVal <= numberOfIntensityValues; intensVal++)
                    {
                        orgValuesLoc[i, intensVal] = channels[i].HistogramItems[0].Values[lowerThr + intensVal];
                    }

                    // In-range count per channel: the last SumUp class, the first SumDown class,
                    // or the sum of all Frequency classes, each of which holds the channel's total
                    // in range.
                    if ((HistoTableMode)this.selectedHistoTableMode.Value == HistoTableMode.SumUp)
                    {
                        inRangeCountLoc[i] = (ulong)absValuesLoc[i, classCountLoc - 1];
                    }
                    else if ((HistoTableMode)this.selectedHistoTableMode.Value == HistoTableMode.SumDown)
                    {
                        inRangeCountLoc[i] = (ulong)absValuesLoc[i, 0];
                    }
                    else
                    {
                        for (int v1 = 0; v1 < classCountLoc; v1++)
                        {
                            inRangeCountLoc[i] += (ulong)absValuesLoc[i, v1];
                        }
                    }

                    // niedrig
                    for (int val1 = 0; val1 < lowerThr; val1++)
                    {
                        underflowCountLoc[i] += channels[i].HistogramItems[0].Values[val1];
                    }
                    // hoch
                    for (int val2 = upperThr + 1; val2 <= this.maxUpperThreshold; val2++)
                    {
                        overflowCountLoc[i] += channels[i].HistogramItems[0].Values[val2];
                    }
                    inRangeSumCount = inRangeSumCount + inRangeCountLoc[i];
                }

                // Class start intensities. Linear gives lowerThr + j * binSize, e.g. 0, 4, 8 for
                // size 4. Log gives lowerThr - 1 plus a term starting at 1 that grows by the class
                // factor. With lower threshold 0 (raised to 1 above) and factor 2 this gives 1, 2,
                // 4, 8.
                float[] intensityValuesLoc = new float[classCountLoc];
                if (isLogBinning)
                {
                    logIntensity = 1;
                    lowerThr = (lowerThr <= 0) ? 1 : (lowerThr - 1);
                }

                for (int j = 0; j < classCountLoc; j++)
                {
                    if (isLogBinning)
                    {
                        intensityValuesLoc[j] = (float)(lowerThr + logIntensity);
                        logIntensity = logIntensity * Math.Pow(10, exponent);
                    }
                    else
                    {
                        intensityValuesLoc[j] = lowerThr + j * this.binSize;
                    }
                }

                // Percentages of each channel's in-range count rounded to two decimals; 25 of 200
                // gives 12.5.
                if (this.isRelativeFrequency)
                {
                    for (int i = 1; i <= this.channelItems.Count; i++)
                    {
                        for (int k = 0; k < classCountLoc; k++)
                        {
                            relValuesLoc[i - 1, k] = Math.Round(((double)absValuesLoc[i - 1, k] / inRangeCountLoc[i - 1] * 100.0), 2);
                        }
                    }
                }
                this.classCount = classCountLoc;
                orgValues = orgValuesLoc;
                underflowCount = underflowCountLoc;
                inRangeCount = inRangeCountLoc;
                overflowCount = overflowCountLoc;
                intensValue = intensityValuesLoc;
                absValues = absValuesLoc;
                absValues2 = absValues2Loc;
                relValues = relValuesLoc;
            }
            finally
            {
                this.BusyMode(false);
            }
        }

        /// <summary>
        /// Stacks four tables for CSV export: general statistics, statistics, the instance's
        /// measurement table and the frequency table. Each is a caption row followed by its rows,
        /// with blank rows between. Columns are numbered from 1 up to the wider of the statistics
        /// and measurement tables. Returns null if a passed table is missing.
        /// </summary>
        private TableDocument JoinedTables(TableDocument genStatistic, TableDocument statistic, TableDocument frequency)
        {
            if (genStatistic == null || statistic == null || frequency == null)
            {
                return null;
            }

            // Format from the configured decimal places: 2 gives "0.00", while 0 or less gives an
            // empty format, which prints doubles in the general format.
            int decPlaces = ApplicationOptions.TableDecimalPlaces;
            string formatString = "0.";
            if (decPlaces <= 0)
            {
                formatString = string.Empty;
            }

            for (int i = 0; i < decPlaces; i++)
            {
                formatString = formatString + "0";
            }

            TableDocument docTable = new TableDocument();
            int columnCount = statistic.ColumnCount;
            if (this.additionalTableDoc != null)
            {
                columnCount = Math.Max(this.additionalTableDoc.ColumnCount, statistic.ColumnCount);
            }

            for (int i = 0; i < columnCount; i++)
            {
                docTable.Columns.Add(new System.Data.DataColumn((i + 1).ToString()));
                docTable.TableConfigView.Columns[i].Justification = System.Windows.HorizontalAlignment.Right;
            }
            object[] rowValue = new object[columnCount];

            ////// Table of general statistics /////
            for (int i = 0; i < genStatistic.ColumnCount; i++)
            {
                rowValue[i] = genStatistic.Columns[i].Caption;
            }
            docTable.AccessDataView.AddDataRow(rowValue);

            // rows general statistics
            for (int i = 0; i < genStatistic.RowCount; i++)
            {
                rowValue = new object[columnCount];
                for (int j = 0; j < genStatistic.ColumnCount; j++)
                {
                    rowValue[j] = genStatistic.AccessDataView.GetValue(i, j);
                }
                docTable.AccessDataView.AddDataRow(rowValue);
            }
            docTable.AccessDataView.AddDataRow();

            ///// Table for statistics //////
            // column names
            rowValue = new object[columnCount];
            for (int i = 0; i < statistic.ColumnCount; i++)
            {
                rowValue[i] = statistic.Columns[i].Caption;
            }
            docTable.AccessDataView.AddDataRow(rowValue);

            // row values
            for (int i = 0; i < statistic.RowCount; i++)
            {
                rowValue = new object[columnCount];
                for (int j = 0; j < statistic.ColumnCount; j++)
                {
                    rowValue[j] = statistic.AccessDataView.GetValue(i, j);

                    // Doubles are rounded half away from zero and formatted as text; 0.125 with
                    // two places becomes 0.13.
                    if (rowValue[j].GetType().Equals(typeof(double)))
                    {
                        string s = string.Empty;
                        if (!rowValue[j].GetType().Equals(typeof(System.DBNull)))
                        {
                            double v = Convert.ToDouble(rowValue[j]);
                            if (decPlaces >= 0)
                            {
                                v = Math.Round(v, decPlaces, MidpointRounding.AwayFromZero);
                            }
                            s = v.ToString(formatString);
                        }
                        rowValue[j] = s;
                    }
                }
                docTable.AccessDataView.AddDataRow(rowValue);
            }
            docTable.AccessDataView.AddDataRow();

            ////// Table for additional measurement
            string xunit = (this.Data as ImageDocument).Metadata.Scaling["X"].FormattedValue.UnitText;
            if (this.additionalTableDoc != null)
            {
                // column names
                rowValue = new object[columnCount];
                for (int i = 0; i < additionalTableDoc.ColumnCount; i++)
                {
                    // Position columns 2 to 4 get the X unit in brackets after their caption.
                    if (i >= 2 && i <= 4)
                    {
                        rowValue[i] = this.additionalTableDoc.Columns[i].Caption + "[" + xunit + "]";
                    }
                    else
                    {
                        rowValue[i] = this.additionalTableDoc.Columns[i].Caption;
                    }
                }
                docTable.AccessDataView.AddDataRow(rowValue);

                // row values
                for (int i = 0; i < this.additionalTableDoc.RowCount; i++)
                {
                    rowValue = new object[this.additionalTableDoc.ColumnCount];
                    for (int j = 0; j < this.additionalTableDoc.ColumnCount; j++)
                    {
                        rowValue[j] = this.additionalTableDoc.AccessDataView.GetValue(i, j);

                        // Measurement doubles get the same rounding and formatting as the
                        // statistics values.
                        if (rowValue[j].GetType().Equals(typeof(double)))
                        {
                            string s = string.Empty;
                            if (!rowValue[j].GetType().Equals(typeof(System.DBNull)))
                            {
                                double v = Convert.ToDouble(rowValue[j]);
                                if (decPlaces >= 0)
                                {
                                    v = Math.Round(v, decPlaces, MidpointRounding.AwayFromZero);
                                }
                                s = v.ToString(formatString);
                            }
                            rowValue[j] = s;
                        }
                    }
                    docTable.AccessDataView.AddDataRow(rowValue);
                }
            }
            docTable.AccessDataView.AddDataRow();

            ////// Histogram Table for frequency
            // column names
            rowValue = new object[columnCount];
            for (int i = 0; i < frequency.ColumnCount; i++)
            {
                rowValue[i] = frequency.Columns[i].Caption;
            }
            docTable.AccessDataView.AddDataRow(rowValue);

            // row values
            for (int i = 0; i < frequency.RowCount; i++)
            {
                rowValue = new object[frequency.ColumnCount];
                for (int j = 0; j < frequency.ColumnCount; j++)
                {
                    rowValue[j] = frequency.AccessDataView.GetValue(i, j);

                    // Frequency doubles are formatted as in the other sections.
                    if (rowValue[j].GetType().Equals(typeof(double)))
                    {
                        string s = string.Empty;
                        if (!rowValue[j].GetType().Equals(typeof(System.DBNull)))
                        {
                            double v = Convert.ToDouble(rowValue[j]);
                            if (decPlaces >= 0)
                            {
                                v = Math.Round(v, decPlaces, MidpointRounding.AwayFromZero);
                            }
                            s = v.ToString(formatString);
                        }
                        rowValue[j] = s;
                    }
                    else if (rowValue[j].GetType().Equals(typeof(long)))
                    {
                        rowValue[j] = rowValue[j].ToString();
                    }
                }
                docTable.AccessDataView.AddDataRow(rowValue);
            }

            return docTable;
        }

        /// <summary>
        /// Reference-counted wait cursor: true increments, false decrements, and the cursor is Wait
        /// while the count is positive. Nested calls keep the wait cursor until the outermost one
        /// ends, e.g. true, true, false leaves 1. reset zeroes the count before the step.
        /// </summary>
        private void BusyMode(bool busy, bool reset = false)
        {
            if (reset)
            {
                this.busyModeCounter = 0;
            }

            if (busy)
            {
                this.busyModeCounter++;
            }
            else
            {
                this.busyModeCounter--;
            }

            if (this.busyModeCounter > 0)
            {
                Mouse.SetCursor(Cursors.Wait);
            }
            else
            {
                Mouse.SetCursor(Cursors.Arrow);
            }
        }

        /// <summary>
        /// Returns the frequency-table row whose intensity is nearest valueToFind, preferring the
        /// higher row on ties; values past the last row map to it, and -1 means no table. With rows
        /// 0, 4, 8, the value 5 gives row 1 (distance 1 against 3), and 6 gives row 2 (a tie).
        /// </summary>
        private int FindClosestValue(int valueToFind)
        {
            if (this.frequencyTableDoc == null)
            {
                return -1;
            }

            int rCount = this.frequencyTableDoc.RowCount;
            int i = 1;

            for (i = 1; i < rCount; i++)
            {
                if (valueToFind < (long)this.frequencyTableDoc.AccessDataView.GetValue(i, 0))
                {
                    break;
                }
            }

            if (i == rCount)
            {
                i--;
            }

            double diffLower = valueToFind - (long)this.frequencyTableDoc.AccessDataView.GetValue(i - 1, 0);
            double diffHigher = (long)this.frequencyTableDoc.AccessDataView.GetValue(i, 0) - valueToFind;

            if (diffLower < diffHigher)
            {
                return i - 1;
            }
            return i;
        }

        /// <summary>
        /// Builds a 2D accessor for the shader brush. It starts from the current accessor's bounds
        /// when there is one, otherwise from the document at the viewed Z, T and scene.
        /// Multi-channel images are cut to the selected display channel, or to channel 0 when none
        /// is selected.
        /// </summary>
        private ImageAccessor CreateImageAccessorFromDocument(ImageDocument imageDocument)
        {
            if (this.CurrentImageAccessor != null)
            {
                //Get a copy of image accesso bounds/subset
                SubsetBounds subsetBounds = this.CurrentImageAccessor.Bounds.Clone();

                //In case it is multichannel image, get the bounds for the current channel
                if (this.CurrentImageAccessor.Container.Bounds.IsMultiChannel)
                {
                    int currentChannelIndex = this.DisplaySetting.Channels.IndexOf(this.DisplaySetting.SelectedChannel);
                    if (currentChannelIndex < 0)
                    {
                        subsetBounds.StartC = 0;
                    }
                    else
                    {
                        subsetBounds.StartC = currentChannelIndex;
                    }
                    subsetBounds.SizeC = 1;
                }

                return this.CurrentImageAccessor.CreateAccessor(subsetBounds);
            }
            else if (imageDocument != null)
            {
                //Get a copy of image accesso bounds/subset
                SubsetBounds subsetBounds = imageDocument.Bounds.Clone();

                //In case it is multichannel image, get the bounds for the current channel
                if (imageDocument.Bounds.IsMultiChannel)
                {
                    int currentChannelIndex = this.DisplaySetting.Channels.IndexOf(this.DisplaySetting.SelectedChannel);
                    if (currentChannelIndex < 0)
                    {
                        subsetBounds.StartC = 0;
                    }
                    else
                    {
                        subsetBounds.StartC = currentChannelIndex;
                    }
                    subsetBounds.SizeC = 1;
                }

                if (imageDocument.Bounds.IsZStack)
                {
                    subsetBounds.StartZ = ViewAspect.Z;
                    subsetBounds.SizeZ = 1;
                }

                if (imageDocument.Bounds.IsTimeLapse)
                {
                    subsetBounds.StartT = ViewAspect.T;
                    subsetBounds.SizeT = 1;
                }

                if (imageDocument.Bounds.IsMultiScene)
                {
                    subsetBounds.StartS = this.ViewAspect.GetCurrentIndex(ImageDimension.S);
                    subsetBounds.SizeS = 1;
                }

                // Split2d yields 2D planes of the subset; the first is used, and null is returned
                // when there is none.
                var imageAccessors = imageDocument.CreateAccessor().Split2d(subsetBounds);

                if(imageAccessors.Count > 0)
                {
                    return imageAccessors[0];
                }
            }
            return null;
        }

        private void UpdateEffect()
        {
            this.UpdateEffect(this.CreateImageAccessorFromDocument(this.Data as ImageDocument));
        }

        /// <summary>
        /// Rebuilds OriginalBrush from the accessor's visual at the current zoom. The subset is cut
        /// to the viewport when the display settings have channels; otherwise a null subset is
        /// passed.
        /// </summary>
        private void UpdateEffect(ImageAccessor imageAccessor)
        {
            if (imageAccessor != null)
            {
                //Get display settings
                DisplaySetting displaySetting = (this.Data as ImageDocument).Metadata.DisplaySetting;

                //Crisp the viewing subset to the visible rectangle. The IAPI element uses only this cropped image subset for generating 
                //visual feedback. With this approach we gets the correct histogram for crispped image of the user 
                //selected region.
                SubsetBounds currentImageAccessorBounds = new SubsetBounds(
                               (int)Math.Round(Viewport.Left),
                               (int)Math.Round(Viewport.Top),
                               (int)Math.Round(Viewport.Width),
                               (int)Math.Round(Viewport.Height));

                SubsetBounds subsetBounds = null;

                if (displaySetting != null && displaySetting.Channels != null && displaySetting.Channels.Count > 0)
                {
                    //Clip the viewing subset, to get crisp subset based on the original bounds.
                    subsetBounds = imageAccessor.Bounds.Clone();
                    subsetBounds.Intersect(currentImageAccessorBounds);
                }

                // Any exception from building the visual is swallowed, leaving the previous brush
                // bound to the shader.
                try
                {
                    VisualBrush tempBrush = new VisualBrush(imageAccessor.GetVisual(subsetBounds, displaySetting, this.Zoom));
                    this.OriginalBrush = tempBrush;
                }
                catch
                {
                }
            }

        }

        /// <summary>
        /// Derives a bit depth from valid and native component bits: the metadata count, the first
        /// channel count that exists when the image count is below 8, or the pixel type's count
        /// when still below 8. The ratio 2^valid / 2^native selects 16, 14, 12 or 10, and other
        /// ratios give 8. Example: 12 bits in a 16-bit type give 4096 / 65536 = 0.0625, so 12.
        /// </summary>
        private int GetValidBitsPerPixel(ImageDocument imageDocument)
        {
            InformationImageMetadata imageInformation = imageDocument.Metadata.Information.Image;

            int validBits = imageInformation.ComponentBitCount;

            PixelType actualPixelType = imageInformation.PixelType;

            if (validBits < 8 && imageInformation.HasDimensions && imageInformation.Dimensions.HasChannels)
            {
                DimensionChannelMetadataCollection channels = imageInformation.Dimensions.Channels;
                foreach (DimensionChannelMetadata meta in channels)
                {
                    if (meta.HasComponentBitCount)
                    {
                        validBits = meta.ComponentBitCount;
                        actualPixelType = meta.PixelType;
                        break;
                    }
                }
            }

            if (validBits < 8)
            {
                validBits = PixelHelper.GetComponentBitCount(imageDocument.PixelType);
                actualPixelType = imageDocument.PixelType;
            }

            int nativeWidth = PixelHelper.GetComponentBitCount(actualPixelType);

            double multiply = (1 << validBits) / (double)(1 << nativeWidth);
            int shortened = 8;
            if (multiply == 255)
            {
                shortened = 8;
            }
            else if (multiply == 1)
            {
                shortened = 16;
            }
            else if (multiply == 0.25)
            {
                shortened = 14;
            }
            else if (multiply == 0.0625)
            {
                shortened = 12;
            }
            else if (multiply == 0.015625)
            {
                shortened = 10;
            }
            return shortened;
        }

        /// <summary>
        /// The shader is attached only while the view is active and removed on deactivation and
        /// disposal.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();
            this.SetPixelShaderEffect(this.showThresholds);
        }

        protected override void OnDeactivated()
        {
            this.SetPixelShaderEffect(false);
            base.OnDeactivated();
        }

        protected override void OnDispose()
        {
            this.SetPixelShaderEffect(false);
            base.OnDispose();
        }

        /// <summary>
        /// Called when Data no longer holds an image. It detaches and drops the channel items,
        /// unbinds and removes the shader and brush, drops all tables, the chart data and the
        /// analyzer, and unregisters the overlay event handlers.
        /// </summary>
        private void Reset()
        {
            if (this.channelItems != null)
            {
                for (int i = 0; i < this.channelItems.Count; i++)
                {
                    this.channelItems[i].PropertyChanged -= new PropertyChangedEventHandler(this.HistogramChannel_PropertyChanged);
                }

                this.channelItems.Clear();
                this.channelItems = null;
            }

            if (this.Effect != null)
            {
                BindingOperations.ClearAllBindings(this.Effect);
            }

            this.Effect = null;
            this.OriginalBrush = null;
            this.frequencyTableDoc = null;
            this.generalStatisticTableDoc = null;
            this.statisticTableDoc = null;
            this.additionalTableDoc = null;
            this.histoData = null;
            this.Overlay.UnregisterEventsHandler();
            this.imageAnalyzer = null;
        }

        /// <summary>
        /// Queues the same rebuild sequence as BuildHistogram on the current dispatcher at
        /// ApplicationIdle priority. isHistogramBuilding stops a second request from queueing
        /// another while one is pending.
        /// </summary>
        private void BuildHistogramOnIdle()
        {
            if (!this.isHistogramBuilding)
            {
                this.isHistogramBuilding = true;
                Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                dispatcher.BeginInvoke(
                    (ThreadStart)delegate {
                        ObservableCollection<HistogramChannelItem> channels;
                        this.BuildHistogram(this.CurrentImageAccessor.Bounds.Clone(), out channels);
                        this.SetChannelItems(channels);
                        this.InitTables(channels);
                        this.UpdateHistogramView();
                        this.isHistogramBuilding = false;
                    },
                    DispatcherPriority.ApplicationIdle
                    );
            }
        }
    }
}
