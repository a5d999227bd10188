/*
 * Holds the look, range and tick settings of one chart axis and derives its scale from plotted
 * data. ProcessChartableData stores the plot settings and may call RecalcScaleInfo, which scans
 * the visible plots of the current chart type into the shared ScaleInfo: rounded limits,
 * value-per-pixel scaling and zero offsets. When the range is auto-fixed, it then copies the
 * limits for this axis's position into MinValue and MaxValue through SetMinMax. Range, end point,
 * font and tick-mode setters call AutoCalculateTickSettings unless StopAutoUpdateTicks is set.
 * String-keyed SetProperty and GetProperty, XML load and save, and CopyCore all work on the same
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Globalization;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Data
{
    #region Structures

    /// <summary>
    /// ChartAxis class contains axis settings and scaling informations for chart.
    /// </summary>
    public class ChartAxis : INotifyPropertyChanged, ICloneable, IXPersistable, IDisposable
    {
        #region Private variables

        private bool drawAxis = true;                                                      // draw this axis or not
        private bool axisCaption = true;                                                   // show axis caption?
        private string axisCaptionText = string.Empty;                                     // axis caption text
        /// <summary>
        /// Each axis gets its own caption font object here. LoadFromXmlCore loads into this object
        /// in place instead of replacing it, so anything else that references the same instance
        /// sees the loaded values.
        /// </summary>
        private TypefaceFont axisCaptionTypefaceFont = new TypefaceFont(new Typeface(Chart.FontFamily), 10.0, Brushes.White);   // axis caption text typeface font
        private bool showAxisLabels = true;                                                // show labels on this axis
        /// <summary>
        /// The glyph size measured in this font feeds the estimate of how many labels fit in
        /// AutoCalculateTickSettings. For that reason, replacing it through AxisLabelsTypefaceFont
        /// recalculates the ticks.
        /// </summary>
        private TypefaceFont axisLabelsTypefaceFont = new TypefaceFont(new Typeface(Chart.FontFamily), 10.0, Brushes.White);    // axis labels text typeface font

        /// <summary>
        /// New axes start white, but LoadFromXmlCore falls back to black when the LineColor element
        /// is missing, so a loaded axis without that element does not match a freshly constructed
        /// one.
        /// </summary>
        private Brush lineColor = Brushes.White;
        private List<ChartAxisTick> ticks = new List<ChartAxisTick>();
        private LineDrawStyle lineStyle = LineDrawStyle.Solid;
        /// <summary>
        /// Outside by default here, while loading falls back to the inside variant when the
        /// MajorTickMarkType element is absent.
        /// </summary>
        private TickDrawType majorTickMarkType = TickDrawType.tdOutside;
        /// <summary>
        /// Only the exact values 90 and -90 count as rotated labels when AutoCalculateTickSettings
        /// estimates how many labels fit along the axis.
        /// </summary>
        private double labelsOrientation;
        /// <summary>
        /// Pixel position where the axis line starts, normally set from the bounding rectangle by
        /// SetRect. The Y distance to endPoint divides the value range in the left and right
        /// scalings; the X distance is used for the x scaling and the zoomed linear factor.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Pixel position where the axis line ends. SetRect and SetStartEndPosition write it
        /// directly without raising PropertyChanged, while the EndPoint setter raises it.
        /// </summary>
        private Point endPoint;
        private bool axisShowMajorTicks = true;                                  // major ticks visible?
        private bool axisShowMinorTicks = true;                                  // minor ticks visible?
        private int lineThickness;
        private AxisOrientation orientation;
        /// <summary>
        /// Chooses which ScaleInfo limit pair SetMinMax receives and which edge of the rectangle
        /// SetRect uses. SetRect treats any value other than Bottom, Top or Left as Right.
        /// </summary>
        private AxisLinePosition linePosition;
        private TickDrawType minorTickMarkType;
        private double majorTicksSize = 5;                                      // major ticks size
        private double minorTicksSize = 3;                                      // minor ticks size
        /// <summary>
        /// Lower limit of the plotted range in value units, which are OLE Automation date days on
        /// DateTime axes. SetMinMax fills it from ScaleInfo while the plotting range is auto-fixed;
        /// otherwise it keeps what was set.
        /// </summary>
        private double minValue;
        /// <summary>
        /// Upper limit of the plotted range. The pair minValue and maxValue is what
        /// AutoCalculateTickSettings and the fixed-range branches of the recalculation routines
        /// work on.
        /// </summary>
        private double maxValue;
        /// <summary>
        /// Distance between major ticks in value units. For a DateTime axis it is a number of days,
        /// e.g. 0.25 for a six-hour step.
        /// </summary>
        private double majorTick;
        /// <summary>
        /// AutoCalculateTickSettings sets this to 4 for linear and date axes and to 9 for
        /// logarithmic axes. When tick settings are not auto-fixed, it is given through SetProperty
        /// instead.
        /// </summary>
        private int minorTick;
        /// <summary>
        /// Keeps a numeric axis's major step across a CategoryType change in SetProperty, so
        /// switching back to Number restores it. It stays 0 until a switch away from Number has
        /// stored a value.
        /// </summary>
        private double majorTickSaved;
        /// <summary>
        /// When true, limits derived from the data overwrite minValue and maxValue on each
        /// recalculation. When false, the recalculation routines copy minValue and maxValue into
        /// ScaleInfo instead.
        /// </summary>
        private bool axisAutoFixPlottingRange = true;                            // detect automatically plotting range?
        private bool axisAutoFixDecimalPlaces = true;                            // detect automatically number of decimal places?
        /// <summary>
        /// Read by CorrectValuesForDisplay only while axisAutoFixDecimalPlaces is false.
        /// LoadFromXmlCore falls back to 0 rather than this initial 3.
        /// </summary>
        private int axisDecimalPlaces = 3;                                       // default decimal places
        private bool axisAutoFixTickSettings = true;                             // detect automatically tick settings?
        private bool axisAutoFixUnitFormat = true;                               // detect autmatically axis un it format
        /// <summary>
        /// Overwritten with the first plot's UnitFormat whenever AxisAutoFixUnitFormat is switched
        /// on.
        /// </summary>
        private string axisUnitFormat = string.Empty;                            // axis unit format
        /// <summary>
        /// Selects the placeholder CorrectValuesForDisplay appends after the decimal point: '0'
        /// keeps trailing zeros, while '#' drops them.
        /// </summary>
        private bool axisValuesWithZeros;
        /// <summary>
        /// Custom .NET numeric format string for the labels, taken from SmartAxisLabels or built by
        /// CorrectValuesForDisplay. It starts as null until one of them, loading or a setter
        /// assigns it.
        /// </summary>
        private string axisFormatValuesDisplay;
        /// <summary>
        /// Base used for logarithmic rounding in GetClosestLogValue, which needs a base above 1.
        /// </summary>
        private double logarithmBase = 10;
        private bool axisShowMajorGrid = true;                          // show axis major grid?
        private double axisMajorGridStrokeThickness = 0.5;              // axis major grid stroke thickness
        private Brush axisMajorGridColor = Brushes.White;               // axis major grid color
        private LineDrawStyle axisMajorGridStyle = LineDrawStyle.Dash;  // axis major grid line style
        /// <summary>
        /// When true, the linear branch of AutoCalculateTickSettings takes the start value from the
        /// labels' seed value instead of leaving axisStartPoint alone.
        /// </summary>
        private bool autoFixStartPoint;
        /// <summary>
        /// Value from which ticks are laid out. ScaleType, ProcessChartableData, the tick
        /// calculation and several SetProperty keys reset it to minValue.
        /// </summary>
        private double axisStartPoint;
        /// <summary>
        /// Number or DateTime. Decides whether DateTime data are turned into OLE Automation dates
        /// during scaling, which branch AutoCalculateTickSettings takes, and how stored major
        /// values are read back.
        /// </summary>
        private ChartAxisCategoryType categoryType;
        /// <summary>
        /// Number of dateTimeMajorTicksInterval units between major ticks while date tick settings
        /// are not auto-fixed. LoadFromXmlCore falls back to 0.
        /// </summary>
        private int dateTimeMajorTick = 1;
        /// <summary>
        /// Linear or logarithmic. Selects the rounding rules in the recalculation routines and the
        /// tick branch in AutoCalculateTickSettings.
        /// </summary>
        private ChartScaleType scaleType;
        private bool axisShowMinorGrid = false;                         // show axis minor grid?
        /// <summary>
        /// Read only by the stacked-bar recalculation. Interleaved sums values per category index;
        /// any other grouping sums them per plot.
        /// </summary>
        private ChartDataGrouping selectedGrouping;
        /// <summary>
        /// Result of the last recalculation. It stays null until a routine with a non-null plot
        /// collection creates it, and LoadFromXmlCore only loads into an instance that already
        /// exists.
        /// </summary>
        private ScaleInfo scaleInfo;
        /// <summary>
        /// Plots shown on this axis, stored by SetPlotSettingsCollectionCore. Dispose clears this
        /// same collection object rather than dropping the reference.
        /// </summary>
        private PlotSettingsCollection plotSettingsCollection;
        private ChartDateTimeType dateTimeType;
        private ChartDateTimeMajorTicksInterval dateTimeMajorTicksInterval;
        /// <summary>
        /// Set once by Dispose(bool) so that later calls do nothing.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Pixel offset in x direction caused by zoom.
        /// </summary>
        protected double pixelOffsetX;
        /// <summary>
        /// Scaling factor (pixels per value) of a linear axis.
        /// </summary>
        protected double linearAxisScalingFactor = 1.0;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="chartType">Chart type</param>
        public ChartAxis(ChartType chartType)
        {
            // ZoomX and ZoomY start at 1 because AutoCalculateTickSettings multiplies the bounding
            // rectangle by them, so 0 would give a zero axis length. StopAutoUpdateTicks starts
            // false, so the range and end-point setters recalculate ticks immediately.
            ChartType = chartType;
            IsZoomRectangleMode = false;
            ZoomX = 1.0;
            ZoomY = 1.0;
            PanOffset = 0;
            GridLength = 0.0;
            IsNormalized = false;
            // The 1-2-5-10 mode is also the one GetClosestMaxValue falls back to for any mode it
            // does not list.
            SmartLabelCategory = SmartAxisLabelMode.Allowed_1_2_5_10;
            ForceRoundingToInteger = false;
            MaxLabelWidth = 0.0;
            MaxLabelHeight = 0.0;
            StopAutoUpdateTicks = false;
        }

        #endregion

        #region Public Events

        /// <summary>
        /// A PropertyChanged event handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets/ sets is normalized
        /// </summary>
        public bool IsNormalized { get; set; }

        /// <summary>
        /// A StopAutoUpdateTicks property.
        /// This property allows you to Get or Set StopAutoUpdateTicks.
        /// </summary>
        public bool StopAutoUpdateTicks { get; set; }
        
        /// <summary>
        /// Gets/ sets font of the caption ot this axis.
        /// </summary>
        public TypefaceFont CaptionTypeface 
        {
            get { return axisCaptionTypefaceFont; }
            set {
                // Shares its field with AxisCaptionTypefaceFont, but raises PropertyChanged under
                // this name, even when the same instance is assigned again.
                axisCaptionTypefaceFont = value;
                OnPropertyChanged("CaptionTypeface");
            }
        }
       
        /// <summary>
        /// Gets/ sets font of the labels ot this axis.
        /// </summary>
        public TypefaceFont LabelsTypeface 
        {
            get { return axisLabelsTypefaceFont; }
            set {
                // Shares its field with AxisLabelsTypefaceFont, but never calls
                // AutoCalculateTickSettings. The estimated label count therefore stays based on
                // the previous font until something else recalculates.
                axisLabelsTypefaceFont = value;
                OnPropertyChanged("LabelsTypeface");
            }
        }
       
        /// <summary>
        /// A AxisCaption property.
        /// This property allows you to Get or Set AxisCaption.
        /// </summary>
        public bool AxisCaption
        {
            get { return axisCaption; }
            set { 
                axisCaption = value;
                OnPropertyChanged("AxisCaption");
            }
        }

        /// <summary>
        /// A LinePosition property.
        /// This property allows you to Get or Set LinePosition.
        /// </summary>
        public AxisLinePosition LinePosition
        {
            get { return linePosition; }
            set { 
                // Setting the position moves no points; SetRect has to run afterwards for the
                // start and end points to follow the new side.
                linePosition = value;
                OnPropertyChanged("LinePosition");
            }
        }
        
        /// <summary>
        /// A StartPoint property.
        /// This property allows you to Get or Set StartPoint.
        /// </summary>
        public Point StartPoint
        {
            get { return startPoint; }
            set
            {
                startPoint = value;
                OnPropertyChanged("StartPoint");
                // Ticks are recalculated because the linear scaling factor and the zoom pixel
                // offset in AutoCalculateTickSettings depend on the end points.
                if (!StopAutoUpdateTicks)
                    AutoCalculateTickSettings();
            }
        }
      
        /// <summary>
        /// A EndPoint property.
        /// This property allows you to Get or Set EndPoint.
        /// </summary>
        public Point EndPoint
        {
            get { return endPoint; }
            set { 
                // Same recalculation as StartPoint. Setting both points this way runs the tick
                // calculation twice; SetStartEndPosition does it once.
                endPoint = value;
                OnPropertyChanged("EndPoint");
                if (!StopAutoUpdateTicks)
                    AutoCalculateTickSettings();
            }
        }
        
        /// <summary>
        /// A MajorTickMarkType property.
        /// This property allows you to Get or Set MajorTickMarkType.
        /// </summary>
        public TickDrawType MajorTickMarkType
        {
            get { return majorTickMarkType; }
            // Plain field setter with no PropertyChanged event and no tick recalculation, unlike
            // the range and end-point setters.
            set { majorTickMarkType = value; }
        }

        /// <summary>
        /// A MinorTickMarkType property.
        /// This property allows you to Get or Set MinorTickMarkType.
        /// </summary>
        public TickDrawType MinorTickMarkType
        {
            get { return minorTickMarkType; }
            set { minorTickMarkType = value; }
        }

        /// <summary>
        /// Gets/ gets major tick size
        /// </summary>
        public double MajorTicksSize { get { return majorTicksSize; } set { majorTicksSize = value; } }
        /// <summary>
        /// Gets/ gets minor tick size
        /// </summary>
        public double MinorTicksSize { get { return minorTicksSize; } set { minorTicksSize = value; } }
        /// <summary>
        /// A axisShowMajorTicks property.
        /// This property allows you to Get or Set axisShowMajorTicks.
        /// </summary>
        public bool AxisShowMajorTicks { get { return axisShowMajorTicks; } set { axisShowMajorTicks = value; } }
        /// <summary>
        /// A axisShowMinorTicks property.
        /// This property allows you to Get or Set axisShowMinorTicks.
        /// </summary>
        public bool AxisShowMinorTicks { get { return axisShowMinorTicks; } set { axisShowMinorTicks = value; } }

        /// <summary>
        /// A AxisShowMajorGrid property.
        /// This property allows you to Get or Set AxisShowMajorGrid.
        /// </summary>
        public bool AxisShowMajorGrid { get { return axisShowMajorGrid; } set { axisShowMajorGrid = value; } }
        /// <summary>
        /// A AxisShowMinorGrid property.
        /// This property allows you to Get or Set AxisShowMinorGrid.
        /// </summary>
        public bool AxisShowMinorGrid { get { return axisShowMinorGrid; } set { axisShowMinorGrid = value; } }
        /// <summary>
        /// A AxisMajorGridStrokeThickness property.
        /// This property allows you to Get or Set AxisMajorGridStrokeThickness.
        /// </summary>
        public double AxisMajorGridStrokeThickness { get { return axisMajorGridStrokeThickness; } set { axisMajorGridStrokeThickness = value; } }
        /// <summary>
        /// A AxisMajorGridStyle property.
        /// This property allows you to Get or Set AxisMajorGridStyle.
        /// </summary>
        public LineDrawStyle AxisMajorGridStyle { get { return axisMajorGridStyle; } set { axisMajorGridStyle = value; } }

        /// <summary>
        /// A AxisMajorGridColor property.
        /// This property allows you to Get or Set AxisMajorGridColor.
        /// </summary>
        public Brush AxisMajorGridColor { get { return axisMajorGridColor; } set { axisMajorGridColor = value; } }

        /// <summary>
        /// The brush of the minor grid: the colour of a SolidColorBrush major grid brush, or any
        /// other brush copied whole, at 30% opacity.
        /// </summary>
        protected Brush CreateMinorGridBrush()
        {
            SolidColorBrush solidBrush = AxisMajorGridColor as SolidColorBrush;
            // Setting Opacity on the major brush itself would fade the major grid too, and the
            // default Brushes.White is frozen in WPF. So a modifiable brush is made first: a new
            // SolidColorBrush of the same colour, or a Clone for gradient and other brush types.
            Brush minorBrush = solidBrush != null ? new SolidColorBrush(solidBrush.Color) : AxisMajorGridColor.Clone();
            minorBrush.Opacity = 0.3;
            return minorBrush;
        }

        /// <summary>
        /// A AxisLabelsTypefaceFont property.
        /// This property allows you to Get or Set AxisLabelsTypefaceFont.
        /// </summary>
        public TypefaceFont AxisLabelsTypefaceFont 
        {
            get { return axisLabelsTypefaceFont; }
            set { 
                // The cast forces a reference comparison. Assigning the same instance after
                // changing it in place therefore raises no event and recomputes nothing.
                if ((object)axisLabelsTypefaceFont != value)
                {
                    axisLabelsTypefaceFont = value;
                    OnPropertyChanged("AxisLabelsTypefaceFont");
                    // Recalculated because the glyph size of the label font limits how many labels
                    // fit along the axis.
                    if(!StopAutoUpdateTicks)
                        AutoCalculateTickSettings();
                }
            }
        }
       
        /// <summary>
        /// A AxisCaptionTypefaceFont property.
        /// This property allows you to Get or Set AxisCaptionTypefaceFont.
        /// </summary>
        public TypefaceFont AxisCaptionTypefaceFont 
        {
            get { return axisCaptionTypefaceFont; }
            set { 
                // Same reference comparison as the labels font, but no tick recalculation, since
                // the caption font plays no part in the tick estimate.
                if ((object)axisCaptionTypefaceFont != value)
                {
                    axisCaptionTypefaceFont = value;
                    OnPropertyChanged("AxisCaptionTypefaceFont");
                }
            }
        }

        /// <summary>
        /// A axisLineStyle property.
        /// This property allows you to Get or Set axisLineStyle.
        /// </summary>
        public LineDrawStyle LineStyle 
        {
            get { return lineStyle; }
            set {
                lineStyle = value;
                OnPropertyChanged("LineStyle");
            }
        }

        /// <summary>
        /// A AxisCaptionText property.
        /// This property allows you to Get or Set AxisCaptionText.
        /// </summary>
        public string AxisCaptionText
        {
            get { return axisCaptionText; }
            set { 
                // Null is stored as an empty string, so readers and SaveToXmlCore get a non-null
                // caption.
                axisCaptionText = (value == null) ? String.Empty : value;
                OnPropertyChanged("AxisCaptionText");
            }
        }

        /// <summary>
        /// A MinValue property.
        /// This property allows you to Get or Set MinValue.
        /// </summary>
        public double MinValue
        {
            get { return minValue; }
            set { 
                minValue = value;
                OnPropertyChanged("MinValue");
                // Setting MinValue and then MaxValue recalculates twice, and the first pass sees a
                // mixed old and new range. SetMinMax stores both limits before a single
                // recalculation.
                if (!StopAutoUpdateTicks)
                    AutoCalculateTickSettings();
            }
        }

        /// <summary>
        /// A MaxValue property.
        /// This property allows you to Get or Set MaxValue.
        /// </summary>
        public double MaxValue
        {
            get { return maxValue; }
            set { 
                maxValue = value;
                OnPropertyChanged("MaxValue");
                if (!StopAutoUpdateTicks)
                    AutoCalculateTickSettings();
            }
        }

        /// <summary>
        /// A MajorTick property.
        /// This property allows you to Get or Set MajorTick.
        /// </summary>
        public double MajorTick
        {
            get { return majorTick; }
            set { 
                // No recalculation here. While tick settings are auto-fixed, the next
                // AutoCalculateTickSettings replaces this value.
                majorTick = value;
                OnPropertyChanged("MajorTick");
            }
        }

        /// <summary>
        /// A MinorTick property.
        /// This property allows you to Get or Set MinorTick.
        /// </summary>
        public int MinorTick
        {
            get { return minorTick; }
            set { 
                minorTick = value;
                // The minor count is likewise overwritten by the next auto tick calculation, which
                // sets 4 or 9.
                OnPropertyChanged("MinorTick");
            }
        }

        /// <summary>
        /// A axisColor property.
        /// This property allows you to Get or Set axisColor.
        /// </summary>
        public Brush LineColor
        {
            get { return lineColor; }
            set {
                lineColor = value;
                OnPropertyChanged("LineColor");
            }
        }
       
        /// <summary>
        /// A axisThickness property.
        /// This property allows you to Get or Set axisThickness.
        /// </summary>
        public int LineThickness
        {
            get { return lineThickness; }
            set { 
                lineThickness = value;
                OnPropertyChanged("LineThickness");
            }
        }

        /// <summary>
        /// A AxisOrientation property.
        /// This property allows you to Get or Set AxisOrientation.
        /// </summary>
        public AxisOrientation Orientation
        {
            get { return orientation; }
            set { 
                orientation = value;
                OnPropertyChanged("Orientation");
            }
        }

        /// <summary>
        /// A drawAxis property.
        /// This property allows you to Get or Set drawAxis.
        /// </summary>
        public bool DrawAxis
        {
            get { return drawAxis; }
            set { 
                drawAxis = value;
                OnPropertyChanged("DrawAxis");
            }
        }

        /// <summary>
        /// A ShowAxisLabels property.
        /// This property allows you to Get or Set ShowAxisLabels.
        /// </summary>
        public bool ShowAxisLabels
        {
            get { return showAxisLabels; }
            set { 
                showAxisLabels = value;
                OnPropertyChanged("ShowAxisLabels");
            }
        }

        /// <summary>
        /// A LabelsOrientation property.
        /// This property allows you to Get or Set LabelsOrientation.
        /// </summary>
        public double LabelsOrientation
        {
            get { return labelsOrientation; }
            set { 
                labelsOrientation = value;
                OnPropertyChanged("LabelsOrientation");
            }
        }

        /// <summary>
        /// A axisAutoFixPlottingRange property.
        /// This property allows you to Get or Set axisAutoFixPlottingRange.
        /// </summary>
        public bool AxisAutoFixPlottingRange
        {
            get
            {
                return axisAutoFixPlottingRange;
            }
            set
            {
                axisAutoFixPlottingRange = value;
                OnPropertyChanged("AxisAutoFixPlottingRange");

                // ScaleInfo is recalculated before it is read below. With the flag now off, the
                // routines store the current MinValue and MaxValue as limits, so writing them back
                // keeps the range. With it on, the data-derived rounded limits replace the range.
                RecalcScaleInfo();

                if (LinePosition == AxisLinePosition.Left)
                {
                    // Nothing is applied while IsZoomRectangleMode is set or while no ScaleInfo
                    // has been created yet, so the range shown stays as it is.
                    if (!IsZoomRectangleMode && (ScaleInfo != null))
                        SetMinMax(ScaleInfo.LeftMinValue, ScaleInfo.LeftMaxValue);
                }
                else if (LinePosition == AxisLinePosition.Right)
                {
                    if (!IsZoomRectangleMode && (ScaleInfo != null))
                        SetMinMax(ScaleInfo.RightMinValue, ScaleInfo.RightMaxValue);
                }
                else if (LinePosition == AxisLinePosition.Bottom || LinePosition == AxisLinePosition.Top)
                {
                    // Top and bottom axes take the x limits. Only the XY and histogram routines
                    // compute these from data.
                    if (!IsZoomRectangleMode && (ScaleInfo != null))
                        SetMinMax(ScaleInfo.MinXValue, ScaleInfo.MaxXValue);
                }
            }
        }

        /// <summary>
        /// A axisAutoFixTickSettings property.
        /// This property allows you to Get or Set axisAutoFixTickSettings.
        /// </summary>
        public bool AxisAutoFixTickSettings 
        { 
            get { return axisAutoFixTickSettings; } 
            set { 
                axisAutoFixTickSettings = value;
                OnPropertyChanged("AxisAutoFixTickSettings");
                // On a numeric axis, turning auto off only rebuilds the format string. On a date
                // axis, it switches the step to the interval-based calculation.
                if(!StopAutoUpdateTicks)
                    AutoCalculateTickSettings();
            } 
        }
        /// <summary>
        /// A axisAutoFixDecimalPlaces property.
        /// This property allows you to Get or Set axisAutoFixDecimalPlaces.
        /// </summary>
        public bool AxisAutoFixDecimalPlaces 
        { 
            get { return axisAutoFixDecimalPlaces; } 
            set { 
                axisAutoFixDecimalPlaces = value;
                OnPropertyChanged("AxisAutoFixDecimalPlaces");
                if(!StopAutoUpdateTicks)
                    AutoCalculateTickSettings();
            } 
        }
        /// <summary>
        /// A axisDecimalPlaces property.
        /// This property allows you to Get or Set axisDecimalPlaces.
        /// </summary>
        public int AxisDecimalPlaces 
        { 
            get { return axisDecimalPlaces; } 
            set 
            { 
                axisDecimalPlaces = value;
                OnPropertyChanged("AxisDecimalPlaces");
                // For numeric axes this only changes the format string, which
                // CorrectValuesForDisplay rebuilds at the end of the tick calculation. Date axes
                // return before that step.
                if(!StopAutoUpdateTicks)
                    AutoCalculateTickSettings();
            } 
        }

        /// <summary>
        /// A axisAutoFixUnitFormat property.
        /// This property allows you to Get or Set axisAutoFixUnitFormat.
        /// </summary>
        public bool AxisAutoFixUnitFormat 
        { 
            get { return axisAutoFixUnitFormat; } 
            set 
            {
                axisAutoFixUnitFormat = value;
                // Only the first plot of the collection is consulted, and only when the flag is
                // turned on. AxisUnitFormat changes here without raising its own PropertyChanged.
                if (axisAutoFixUnitFormat)
                {
                    if (plotSettingsCollection != null)
                    {
                        if (plotSettingsCollection.Count > 0)
                        {
                            axisUnitFormat = plotSettingsCollection[0].UnitFormat;
                        }
                    }
                }
                OnPropertyChanged("AxisAutoFixUnitFormat");
            }
        }

        /// <summary>
        /// A axisUnitFormat property.
        /// This property allows you to Get or Set axisUnitFormat.
        /// </summary>
        public string AxisUnitFormat 
        { 
            get { return axisUnitFormat; } 
            set { 
                axisUnitFormat = value;
                OnPropertyChanged("AxisUnitFormat");
            }
        }
        /// <summary>
        /// A axisValuesWithZeros property.
        /// This property allows you to Get or Set axisValuesWithZeros.
        /// </summary>
        public bool AxisValuesWithZeros 
        { 
            get { return axisValuesWithZeros; } 
            set { 
                axisValuesWithZeros = value;
                OnPropertyChanged("AxisValuesWithZeros");
                if(!StopAutoUpdateTicks)
                    AutoCalculateTickSettings();
            }
        }
        /// <summary>
        /// A axisFormatValuesDisplay property.
        /// This property allows you to Get or Set axisFormatValuesDisplay.
        /// </summary>
        public string AxisFormatValuesDisplay 
        { 
            get { return axisFormatValuesDisplay; }
            set 
            {
                // The value must not be null, because Equals is called on it. The event fires only
                // when the text really changes.
                if (!value.Equals(axisFormatValuesDisplay))
                {
                    axisFormatValuesDisplay = value;
                    OnPropertyChanged("AxisFormatValuesDisplay");
                }
            }
        }
        /// <summary>
        /// A autoFixStartPoint property.
        /// This property allows you to Get or Set autoFixStartPoint.
        /// </summary>
        public bool AutoFixStartPoint 
        { 
            get { return autoFixStartPoint; } 
            set { 
                autoFixStartPoint = value;
                OnPropertyChanged("AutoFixStartPoint");
                // Only the linear branch of the tick calculation reads this flag. Date and
                // logarithmic axes set their start to minValue whatever its value.
                if(!StopAutoUpdateTicks)
                    AutoCalculateTickSettings();
            }
        }
        /// <summary>
        /// A axisStartPoint property.
        /// This property allows you to Get or Set axisStartPoint.
        /// </summary>
        public double AxisStartPoint 
        { 
            get { return axisStartPoint; } 
            set {
                // No recalculation. The value is used as set until a tick calculation, a scale
                // change or a processing pass resets it.
                axisStartPoint = value;
                OnPropertyChanged("AxisStartPoint");
            }
        }
        /// <summary>
        /// A CategoryType property.
        /// This property allows you to Get or Set CategoryType.
        /// </summary>
        public ChartAxisCategoryType CategoryType 
        { 
            get { return categoryType; } 
            set { 
                categoryType = value;
                OnPropertyChanged("CategoryType");
            }
        }

        /// <summary>
        /// A ScaleType property.
        /// This property allows you to Get or Set ScaleType.
        /// </summary>
        public ChartScaleType ScaleType 
        { 
            get { return scaleType; }
            set 
            { 
                scaleType = value;
                OnPropertyChanged("ScaleType");

                // Only an auto-fixed range is recomputed here. With a fixed range, the new scale
                // type takes effect at the next recalculation.
                if (axisAutoFixPlottingRange)
                {
                    RecalcScaleInfo();

                    if (LinePosition == AxisLinePosition.Left)
                    {
                        if (!IsZoomRectangleMode && (ScaleInfo != null))
                            SetMinMax(ScaleInfo.LeftMinValue, ScaleInfo.LeftMaxValue);
                    }
                    else if (LinePosition == AxisLinePosition.Right)
                    {
                        if (!IsZoomRectangleMode && (ScaleInfo != null))
                            SetMinMax(ScaleInfo.RightMinValue, ScaleInfo.RightMaxValue);
                    }
                    else if (LinePosition == AxisLinePosition.Bottom || LinePosition == AxisLinePosition.Top)
                    {
                        if (!IsZoomRectangleMode && (ScaleInfo != null))
                            SetMinMax(ScaleInfo.MinXValue, ScaleInfo.MaxXValue);
                    }
                    // Runs after SetMinMax, whose tick calculation may have written the labels'
                    // seed value into axisStartPoint. A linear axis therefore starts at minValue
                    // here, overriding that seed.
                    if (scaleType == ChartScaleType.Linear)
                        axisStartPoint = minValue;
                }
            }
        }

        /// <summary>
        /// A LogarithmBase property.
        /// This property allows you to Get or Set LogarithmBase.
        /// </summary>
        public double LogarithmBase 
        { 
            get { return logarithmBase; } 
            set { 
                logarithmBase = value;
                OnPropertyChanged("LogarithmBase");
            }
        }

        /// <summary>
        /// A BoundingRect property.
        /// This property allows you to Get Bounding rectangle info.
        /// </summary>
        public Rect BoundingRect 
        { 
            // Read-only view of the rectangle given to SetRect. The tick calculation multiplies
            // its height or width by the zoom factor to get the axis length.
            get { return Rect; }
        }
        
        /// <summary>
        /// A axisMajorTickValues property.
        /// This property allows you to Get or Set axisMajorTickValues.
        /// </summary>
        public List<object> AxisMajorValues 
        { 
            get {
                // Created on first access, so CopyCore, LoadFromXmlCore and SaveToXmlCore can use
                // the list without null checks.
                if (MajorValues == null)
                    MajorValues = new List<object>();
                return MajorValues; 
            } 
        }

        /// <summary>
        /// A ScaleInfo property.
        /// This property allows you to Get or Set ScaleInfo.
        /// </summary>
        public ScaleInfo ScaleInfo 
        { 
            get { return scaleInfo; } 
            set { 
                // No event and no recalculation. The next RecalcScaleInfo resets the counters on
                // whatever instance is stored here and writes into it.
                scaleInfo = value;
            } 
        }

        /// <summary>
        /// A SelectedGrouping property.
        /// This property allows you to Get or Set SelectedGrouping.
        /// </summary>
        public ChartDataGrouping SelectedGrouping 
        { 
            get { return selectedGrouping; } 
            set { 
                // Raises PropertyChanged only on a real change. The new grouping affects stacked
                // bars only at their next recalculation.
                if (selectedGrouping != value)
                {
                    selectedGrouping = value;
                    OnPropertyChanged("SelectedGrouping");
                }
            } 
        }

        /// <summary>
        /// A DateTimeType property.
        /// This property allows you to Get or Set DateTimeType.
        /// </summary>
        public ChartDateTimeType DateTimeType 
        { 
            get { return dateTimeType; } 
            set { 
                dateTimeType = value;
                OnPropertyChanged("DateTimeType");
                // The date type is passed to the label-count estimate used for auto-fixed date
                // ticks.
                if(!StopAutoUpdateTicks)
                    AutoCalculateTickSettings();
            } 
        }
        /// <summary>
        /// A DateTimeMajorTicksInterval property.
        /// This property allows you to Get or Set DateTimeMajorTicksInterval.
        /// </summary>
        public ChartDateTimeMajorTicksInterval DateTimeMajorTicksInterval 
        { 
            get { return dateTimeMajorTicksInterval; } 
            set { 
                dateTimeMajorTicksInterval = value;
                OnPropertyChanged("DateTimeMajorTicksInterval");
                // Read only while date tick settings are not auto-fixed, where it names the
                // calendar unit of the step.
                if(!StopAutoUpdateTicks)
                    AutoCalculateTickSettings();
            } 
        }

        /// <summary>
        /// A DateTimeMajorTick property.
        /// This property allows you to Get or Set DateTimeMajorTick.
        /// </summary>
        public int DateTimeMajorTick 
        {
            get { return dateTimeMajorTick; } 
            set { 
                dateTimeMajorTick = value;
                OnPropertyChanged("DateTimeMajorTick");
                // Multiplier of the chosen interval. For example, 6 with Hour gives a step of 0.25
                // days when date ticks are fixed.
                if(!StopAutoUpdateTicks)
                    AutoCalculateTickSettings();
            }
        }
        #endregion Public Properties

        #region Protected Properties

        /// <summary>
        /// Gets/ sets the chart type.
        /// </summary>
        protected ChartType ChartType { get; set; }

        /// <summary>
        /// A axisUnitFormat property.
        /// This property allows you to Get or Set axisUnitFormat.
        /// </summary>
        protected string AxisUnitFormatProtected 
        { 
            // Writes the unit format field without raising PropertyChanged, unlike the public
            // AxisUnitFormat setter.
            get { return axisUnitFormat; } 
            set { axisUnitFormat = value; } 
        }
        /// <summary>
        /// A axisAutoFixUnitFormat property.
        /// This property allows you to Get or Set axisAutoFixUnitFormat.
        /// </summary>
        protected bool AxisAutoFixUnitFormatProtected 
        { 
            // Sets the flag without copying the first plot's unit format, which the public setter
            // does.
            get { return axisAutoFixUnitFormat; } 
            set { axisAutoFixUnitFormat = value; } 
        }
        /// <summary>
        /// Gets/ sets bounding rectangle for this axis.
        /// </summary>
        protected Rect Rect { get; set; }
        /// <summary>
        /// Gets/ sets this axis pixel (grid) length.
        /// </summary>
        protected double GridLength { get; set; }
        /// <summary>
        /// Gets/ sets axis major values.
        /// </summary>
        protected List<object> MajorValues { get; set; }
        /// <summary>
        /// Gets/ sets IsZoomRectangleMode flag.
        /// </summary>
        protected bool IsZoomRectangleMode { get; set; }
        /// <summary>
        /// Gets/sets zoomX.
        /// </summary>
        protected double ZoomX { get; set; }
        /// <summary>
        /// Gets/sets zoomY.
        /// </summary>
        protected double ZoomY { get; set; }
        /// <summary>
        /// Gets/ sets pan offset for this axis.
        /// </summary>
        protected double PanOffset { get; set; }
        /// <summary>
        /// Gets/ sets is forcing rounding for major ticks. 
        /// </summary>
        protected bool ForceRoundingToInteger { get; set; }
        /// <summary>
        /// Gets/ sets max label width.
        /// </summary>
        protected double MaxLabelWidth { get; set; }
        /// <summary>
        /// Gets/ sets max label height.
        /// </summary>
        protected double MaxLabelHeight { get; set; }
        /// <summary>
        /// Gets/ sets Smart Label Mode.
        /// </summary>
        protected SmartAxisLabelMode SmartLabelCategory { get; set; }

        /// <summary>
        /// Gets/ sets plot settings collection for this axis.
        /// </summary>
        protected PlotSettingsCollection PlotSettingsCollection 
        { 
            // Plain field access. SetPlotSettingsCollection instead goes through the virtual core,
            // which derived axes can override.
            get { return plotSettingsCollection; } 
            set { plotSettingsCollection = value; } 
        }

        #endregion Protected Properties

        #region Public Methods

        /// <summary>
        /// Releases resources
        /// </summary>
        public void Dispose()
        {
            // Passes true so the plot collection is cleared. The disposed flag makes later calls
            // do nothing.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sets plot settings collection for this axis.
        /// </summary>
        /// <param name="value">Plot settings collection</param>
        public void SetPlotSettingsCollection(PlotSettingsCollection value)
        {
            SetPlotSettingsCollectionCore(value);
        }

        /// <summary>
        /// Raises the PropertyChanged event for the given property.
        /// </summary>
        /// <param name="propertyname"></param>
        public void OnPropertyChanged(string propertyname)
        {
            // Handlers run synchronously with this axis as sender. With no subscribers the call
            // does nothing.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }
        
        /// <summary>
        /// Performs drawing of axis labels, axis caption and grid
        /// </summary>
        /// <param name="dc">dc</param>
        public virtual void Draw(DrawingContext dc)
        {
        }

        /// <summary>
        /// Sets/ updates new rectangular area.
        /// </summary>
        /// <param name="rect">area bounds</param>
        public virtual void SetRect(Rect rect)
        {
            // The axis line runs along the rectangle edge facing the plot: a bottom axis uses the
            // top edge, a top axis the bottom edge, a left axis the right edge, and anything else
            // the left edge. E.g. a left axis in (0,0,50,300) gets start (50,0) and end (50,300),
            // a 300-pixel Y span. Fields are written directly, so no event or tick recalculation
            // follows.
            Rect = rect;
            if (LinePosition == AxisLinePosition.Bottom)
            {
                startPoint = new Point(Rect.TopLeft.X, Rect.TopLeft.Y);
                endPoint = new Point(Rect.TopRight.X, Rect.TopRight.Y);
            }
            else if (LinePosition == AxisLinePosition.Top)
            {
                startPoint = new Point(Rect.BottomLeft.X, Rect.BottomLeft.Y);
                endPoint = new Point(Rect.BottomRight.X, Rect.BottomRight.Y);
            }
            else if (LinePosition == AxisLinePosition.Left)
            {
                startPoint = new Point(Rect.TopRight.X, Rect.TopRight.Y);
                endPoint = new Point(Rect.BottomRight.X, Rect.BottomRight.Y);
            }
            else // LinePosition == AxisLinePosition.Right
            {
                startPoint = new Point(Rect.TopLeft.X, Rect.TopLeft.Y);
                endPoint = new Point(Rect.BottomLeft.X, Rect.BottomLeft.Y);
            }
        }

        /// <summary>
        /// Set axis grid length
        /// </summary>
        /// <param name="gridLength">grid length</param>
        public void SetGridLength(double gridLength)
        {
            GridLength = gridLength;
        }

        /// <summary>
        /// Calculates pixel (y) value for the given data value.
        /// </summary>
        /// <param name="value">data value</param>
        /// <returns>pixel (y) value</returns>
        public double GetPixelValue(double value)
        {
            // The base class returns NaN from the core, so callers must check for it unless a
            // derived axis maps values.
            return GetPixelValueCore(value);
        }

        /// <summary>
        /// Get value in axis coordinates from given pixel coordinates
        /// </summary>
        /// <param name="pixelCoord">pixel coordinates</param>
        /// <returns></returns>
        public double GetValueFromPixelCoordinate(double pixelCoord)
        {
            return GetValueFromPixelCoordinateCore(pixelCoord);
        }

        /// <summary>
        /// Update ticks info
        /// </summary>
        public void UpdateTicks()
        {
            UpdateTicksCore();
        }

        /// <summary>
        /// Sets new start and end points.
        /// </summary>
        /// <param name="startPoint">new start point</param>
        /// <param name="endPoint">new end point</param>
        public void SetStartEndPosition(Point startPoint, Point endPoint)
        {
            // Both points change before one tick recalculation. Unlike the StartPoint and EndPoint
            // setters, no PropertyChanged is raised.
            this.startPoint = startPoint;
            this.endPoint = endPoint;
            if (!StopAutoUpdateTicks)
                AutoCalculateTickSettings();
        }

        /// <summary>
        /// Sets new min and max values for this axis.
        /// </summary>
        /// <param name="min">min value</param>
        /// <param name="max">max value</param>
        public void SetMinMax(double min, double max)
        {
            // Both limits are stored before either event fires and before the single tick
            // recalculation. Handlers and the calculation therefore never see a half-updated
            // range.
            minValue = min;
            maxValue = max;
            OnPropertyChanged("MinValue");
            OnPropertyChanged("MaxValue");
            if (!StopAutoUpdateTicks)
                AutoCalculateTickSettings();
        }
        
        /// <summary>
        /// Set one property with given name.
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <param name="values">property values</param>
        public void SetProperty(string propertyName, object[] values)
        {
            // Dispatches on exact, case-sensitive keys. Branches that write fields skip
            // PropertyChanged and tick recalculation, while those going through properties trigger
            // both. Each cast unboxes values[n] to its exact type, so a boxed int where a double
            // is expected throws InvalidCastException, and a null key throws too.
            if (propertyName.Equals("DrawAxis"))
            {
                drawAxis = (bool)values[0];
            }
            else if (propertyName.Equals("SelectedAxisLineStyle"))
            {
                lineStyle = (LineDrawStyle)values[0];
            }
            else if (propertyName.Equals("SelectedAxisColor"))
            {
                lineColor = (Brush)values[0];
            }
            else if (propertyName.Equals("AxisCaptionVisible"))
            {
                // Caption visibility is set under the key AxisCaptionVisible, while GetProperty
                // reads it under AxisCaption.
                axisCaption = (bool)values[0];
            }
            else if (propertyName.Equals("AxisCaptionText"))
            {
                // ToString is called on the value, so a null entry throws instead of clearing the
                // caption.
                axisCaptionText = values[0].ToString();
            }
            else if (propertyName.Equals("AxisCaptionTypefaceFont"))
            {
                axisCaptionTypefaceFont = (TypefaceFont)values[0];
            }
            else if (propertyName.Equals("ShowAxisLabels"))
            {
                showAxisLabels = (bool)values[0];
            }
            else if (propertyName.Equals("AxisLabelsOrientation"))
            {
                labelsOrientation = (double)values[0];
            }
            else if (propertyName.Equals("AxisLabelsTypefaceFont"))
            {
                axisLabelsTypefaceFont = (TypefaceFont)values[0];
            }
            else if (propertyName.Equals("AxisShowMajorTicks"))
            {
                axisShowMajorTicks = (bool)values[0];
            }
            else if (propertyName.Equals("MajorTickMarkType"))
            {
                majorTickMarkType = (TickDrawType)values[0];
            }
            else if (propertyName.Equals("AxisShowMinorTicks"))
            {
                axisShowMinorTicks = (bool)values[0];
            }
            else if (propertyName.Equals("MinorTickMarkType"))
            {
                minorTickMarkType = (TickDrawType)values[0];
            }
            else if (propertyName.Equals("AxisAutoFixPlottingRange"))
            {
                // values[1] to values[3] are read only when the range is being fixed: minimum,
                // maximum and start, e.g. {false, 0.0, 50.0, 0.0}.
                bool apr = (bool)values[0];
                if (!apr)
                {
                    // Min and max are set before the flag. The recalculation inside the
                    // AxisAutoFixPlottingRange setter then copies them into ScaleInfo, and
                    // SetMinMax writes them back unchanged.
                    MinValue = (double)values[1];
                    MaxValue = (double)values[2];
                    axisStartPoint = (double)values[3];
                }
                AxisAutoFixPlottingRange = apr;
            }
            else if (propertyName.Equals("MinValue"))
            {
                // The MinValue key also moves the start value to the new minimum. Neither this key
                // nor MaxValue triggers a tick recalculation.
                minValue = (double)values[0];
                axisStartPoint = (double)values[0];
            }
            else if (propertyName.Equals("MaxValue"))
            {
                maxValue = (double)values[0];
            }
            else if (propertyName.Equals("MajorTick"))
            {
                majorTick = (double)values[0];
            }
            else if (propertyName.Equals("MinorTick"))
            {
                minorTick = (int)values[0];
            }
            else if (propertyName.Equals("AxisAutoFixDecimalPlaces"))
            {
                AxisAutoFixDecimalPlaces = (bool)values[0];
            }
            else if (propertyName.Equals("AxisDecimalPlaces"))
            {
                AxisDecimalPlaces = (int)values[0];
            }
            else if (propertyName.Equals("AxisValuesWithZeros"))
            {
                AxisValuesWithZeros = (bool)values[0];
            }
            else if (propertyName.Equals("AutoFixStartPoint"))
            {
                autoFixStartPoint = (bool)values[0];
                axisStartPoint = (double)values[1];
            }
            else if (propertyName.Equals("AxisStartPoint"))
            {
                axisStartPoint = (double)values[0];
            }
            else if (propertyName.Equals("AxisAutoFixTickSettings"))
            {
                // values[1] is the minor tick count. Numeric axes also take values[2] as major
                // step and values[3] as start; date axes get their step from the interval settings
                // through AutoCalculateTickSettings. Turning auto on reads nothing more and
                // recalculates nothing.
                axisAutoFixTickSettings = (bool)values[0];
                if (!axisAutoFixTickSettings)
                {
                    minorTick = (int)values[1];
                    if (categoryType == ChartAxisCategoryType.DateTime)
                    {
                        AutoCalculateTickSettings();
                    }
                    else
                    {
                        majorTick = (double)values[2];
                        axisStartPoint = (double)values[3];
                    }
                }
            }
            else if (propertyName.Equals("CategoryType"))
            {
                // values[0] is the current major step and values[1] the new type. The step is
                // saved only while the axis is still Number: going from Number to DateTime stores
                // e.g. 10, and a later switch back to Number restores that 10 over whatever the
                // auto calculation produced.
                if (categoryType == ChartAxisCategoryType.Number)
                    majorTickSaved = (double)values[0];
                CategoryType = (ChartAxisCategoryType)values[1];
                // Date axes are recalculated on every type change; numeric ones only while tick
                // settings are auto-fixed.
                if (((categoryType == ChartAxisCategoryType.Number) && axisAutoFixTickSettings) ||
                    (categoryType == ChartAxisCategoryType.DateTime))
                {
                    AutoCalculateTickSettings();
                }
                if (categoryType == ChartAxisCategoryType.Number)
                    MajorTick = majorTickSaved;
            }
            else if (propertyName.Equals("ScaleType"))
            {
                // Goes through the property so that an auto-fixed range is recomputed for the new
                // scale type.
                ScaleType = (ChartScaleType)values[0];
            }
            else if (propertyName.Equals("LogarithmBase"))
            {
                logarithmBase = (double)values[0];
            }
            else if (propertyName.Equals("AxisShowMajorGrid"))
            {
                axisShowMajorGrid = (bool)values[0];
            }
            else if (propertyName.Equals("AxisShowMinorGrid"))
            {
                axisShowMinorGrid = (bool)values[0];
            }
            else if (propertyName.Equals("AxisMajorGridStrokeThickness"))
            {
                axisMajorGridStrokeThickness = (double)values[0];
            }
            else if (propertyName.Equals("AxisMajorGridStyle"))
            {
                axisMajorGridStyle = (LineDrawStyle)values[0];
            }
            else if (propertyName.Equals("AxisMajorGridColor"))
            {
                axisMajorGridColor = (Brush)values[0];
            }
            else if (propertyName.Equals("SelectedDataGrouping"))
            {
                selectedGrouping = (ChartDataGrouping)values[0];
            }
            else if (propertyName.Equals("AxisUnitFormat"))
            {
                AxisUnitFormat = values[0].ToString();
            }
            else if (propertyName.Equals("DateTimeType"))
            {
                dateTimeType = (ChartDateTimeType)values[0];
            }
            else if (propertyName.Equals("DateTimeMajorTicksInterval"))
            {
                // Both date tick keys recalculate ticks even when StopAutoUpdateTicks is set,
                // unlike the matching property setters.
                dateTimeMajorTicksInterval = (ChartDateTimeMajorTicksInterval)values[0];
                AutoCalculateTickSettings();
            }
            else if (propertyName.Equals("DateTimeMajorTick"))
            {
                dateTimeMajorTick = (int)values[0];
                AutoCalculateTickSettings();
            }
            else
                SetPropertyCore(propertyName, values);
        }
        
        /// <summary>
        /// Get value for the given property name.
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <returns>property value</returns>
        public object GetProperty(string propertyName)
        {
            // The readable keys are a subset of those SetProperty accepts. MajorTick, MinorTick,
            // ScaleType and others fall through to GetPropertyCore, which returns null in the base
            // class. Values come back boxed, so callers must cast to the exact type.
            object retVal = null;
            if (propertyName.Equals("DrawAxis"))
            {
                retVal = DrawAxis;
            }
            else if (propertyName.Equals("SelectedAxisLineStyle"))
            {
                retVal = LineStyle;
            }
            else if (propertyName.Equals("SelectedAxisColor"))
            {
                retVal = LineColor;
            }
            else if (propertyName.Equals("AxisCaption"))
            {
                retVal = AxisCaption;
            }
            else if (propertyName.Equals("AxisCaptionText"))
            {
                retVal = AxisCaptionText;
            }
            else if (propertyName.Equals("AxisCaptionTypefaceFont"))
            {
                retVal = AxisCaptionTypefaceFont;
            }
            else if (propertyName.Equals("ShowAxisLabels"))
            {
                retVal = ShowAxisLabels;
            }
            else if (propertyName.Equals("AxisLabelsOrientation"))
            {
                retVal = LabelsOrientation;
            }
            else if (propertyName.Equals("AxisLabelsTypefaceFont"))
            {
                retVal = AxisLabelsTypefaceFont;
            }
            else if (propertyName.Equals("AxisShowMajorTicks"))
            {
                retVal = AxisShowMajorTicks;
            }
            else if (propertyName.Equals("MajorTickMarkType"))
            {
                retVal = MajorTickMarkType;
            }
            else if (propertyName.Equals("AxisShowMinorTicks"))
            {
                retVal = AxisShowMinorTicks;
            }
            else if (propertyName.Equals("MinorTickMarkType"))
            {
                retVal = MinorTickMarkType;
            }
            else if (propertyName.Equals("AxisAutoFixPlottingRange"))
            {
                retVal = AxisAutoFixPlottingRange;
            }
            else if (propertyName.Equals("MinValue"))
            {
                retVal = MinValue;
            }
            else if (propertyName.Equals("MaxValue"))
            {
                retVal = MaxValue;
            }
            else if (propertyName.Equals("AxisShowMajorGrid"))
            {
                retVal = AxisShowMajorGrid;
            }
            else if (propertyName.Equals("AxisShowMinorGrid"))
            {
                retVal = AxisShowMinorGrid;
            }
            else if (propertyName.Equals("AxisMajorGridStrokeThickness"))
            {
                retVal = AxisMajorGridStrokeThickness;
            }
            else if (propertyName.Equals("AxisMajorGridStyle"))
            {
                retVal = AxisMajorGridStyle;
            }
            else if (propertyName.Equals("AxisMajorGridColor"))
            {
                retVal = AxisMajorGridColor;
            }
            else if (propertyName.Equals("DateTimeType"))
            {
                retVal = dateTimeType;
            }
            else if (propertyName.Equals("DateTimeMajorTicksInterval"))
            {
                retVal = dateTimeMajorTicksInterval;
            }
            else if (propertyName.Equals("DateTimeMajorTick"))
            {
                retVal = dateTimeMajorTick;
            }
            else
            {
                retVal = GetPropertyCore(propertyName);
            }
            return retVal;
        }

        /// <summary>
        /// A CalculateMinimumNeededSize property.
        /// This property allows you to Get CalculateMinimumNeededSize.
        /// </summary>
        public virtual double CalculateMinimumNeededSize()
        {
            // The base axis reports no needed size; derived axes return their own.
            return 0.0;
        }

        /// <summary>
        /// Process current chartableData.
        /// </summary>
        /// <param name="plotSettingsCollection">plot settings collection</param>
        /// <param name="recalc">flag if to recalc</param>
        public void ProcessChartableData(PlotSettingsCollection plotSettingsCollection, bool recalc)
        {
            // Order matters. The collection is stored first so the optional recalculation scans
            // it, and the limits pushed below come from that fresh ScaleInfo. With recalc false,
            // the limits of the previous recalculation are pushed again.
            SetPlotSettingsCollection(plotSettingsCollection);

            if (recalc)
                RecalcScaleInfo();

            if (axisAutoFixPlottingRange)
            {
                if (LinePosition == AxisLinePosition.Left)
                {
                    if (!IsZoomRectangleMode && (ScaleInfo != null))
                        SetMinMax(ScaleInfo.LeftMinValue, ScaleInfo.LeftMaxValue);
                }
                else if (LinePosition == AxisLinePosition.Right)
                {
                    if (!IsZoomRectangleMode && (ScaleInfo != null))
                        SetMinMax(ScaleInfo.RightMinValue, ScaleInfo.RightMaxValue);
                }
                else if (LinePosition == AxisLinePosition.Bottom || LinePosition == AxisLinePosition.Top)
                {
                    if (!IsZoomRectangleMode && (ScaleInfo != null))
                        SetMinMax(ScaleInfo.MinXValue, ScaleInfo.MaxXValue);
                }
            }

            // With fixed tick settings, no tick calculation lays out ticks for the new range, so
            // the start is reset to the minimum and UpdateTicksCore is called explicitly.
            if (!axisAutoFixTickSettings)
            {
                axisStartPoint = minValue;
                UpdateTicksCore();
            }
        }

        /// <summary>
        /// Process zoom changed.
        /// </summary>
        /// <param name="zoomXValue">zoomX</param>
        /// <param name="zoomYValue">zoomY</param>
        public void ProcessZoomChanged(double zoomXValue, double zoomYValue)
        {
            // Only the factors are stored. They take effect at the next tick calculation, where
            // they scale the axis length and the linear pixel factor.
            ZoomX = zoomXValue;
            ZoomY = zoomYValue;
        }
        
        /// <summary>
        /// Process pan changed.
        /// </summary>
        /// <param name="offsetValue">pan offset value</param>
        public void ProcessPanChanged(double offsetValue)
        {
            // Only stored here; in the base class the pan offset is read only by CopyCore.
            PanOffset = offsetValue;
        }

        /// <summary>
        /// Starts zoom rectangle
        /// </summary>
        public void BeginZoomRectangle()
        {
            BeginZoomRectangleCore();
        }

        /// <summary>
        /// Ends zoom rectangle
        /// </summary>
        public void EndZoomRectangle()
        {
            EndZoomRectangleCore();
        }

        /// <summary>
        /// Sets min/max for the time of zoom rectangle manipulation 
        /// </summary>
        /// <param name="min">min</param>
        /// <param name="max">max</param>
        public void SetZoomRectangleMinMax(double min, double max)
        {
            SetZoomRectangleMinMaxCore(min, max);
        }

        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>return cloned axis</returns>
        public object Clone()
        {
            // CopyCore receives the variable by ref so that an override can create the target. The
            // base CopyCore returns at once for a null target, so the base Clone yields null.
            ChartAxis retAxis = null;
            Copy(ref retAxis);
            return retAxis;
        }

        /// <summary>
        /// Copy this object
        /// </summary>
        /// <param name="axis">axis to copy to</param>
        public void Copy(ref ChartAxis axis)
        {
            CopyCore(ref axis);
        }

        /// <summary>
        /// Loads workspace 
        /// </summary>
        /// <param name="st">storage file</param>
        public void LoadFromXml(IXStorage st)
        {
            LoadFromXmlCore(st);
        }

        /// <summary>
        /// Saves workspace
        /// </summary>
        /// <param name="st">storage file</param>
        public void SaveToXml(IXStorage st)
        {
            SaveToXmlCore(st);
        }

        #endregion Public Methods

        #region protected methods

        /// <summary>
        /// Sets/ updates new value for PlotSettingsCollection.
        /// </summary>
        /// <param name="value">new value for PlotSettingsCollection</param>
        protected virtual void SetPlotSettingsCollectionCore(PlotSettingsCollection value)
        {
            plotSettingsCollection = value;
        }

        /// <summary>
        /// Disposes resources
        /// </summary>
        /// <param name="disposing">disposing</param>
        protected virtual void Dispose(Boolean disposing)
        {
            // Only the plot collection is released. The flag is set whether disposing is true or
            // false.
            if (!disposed)
            {
                if (disposing)
                {
                    if (plotSettingsCollection != null)
                    {
                        plotSettingsCollection.Clear();
                    }
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Copy this object
        /// </summary>
        /// <param name="axis">axis to copy to</param>
        protected virtual void CopyCore(ref ChartAxis axis)
        {
            // Works on an existing target and returns at once for a null one. Most values go
            // straight into fields, so the target raises events only for the few public setters
            // used first and recalculates no ticks. The fonts are duplicated through the
            // TypefaceFont copy constructor.
            if (axis == null)
                return;

            axis.CaptionTypeface = new TypefaceFont(this.CaptionTypeface);
            axis.ForceRoundingToInteger = this.ForceRoundingToInteger;
            axis.GridLength = this.GridLength;
            axis.IsNormalized = this.IsNormalized;
            axis.IsZoomRectangleMode = this.IsZoomRectangleMode;
            axis.LabelsTypeface = new TypefaceFont(this.LabelsTypeface);
            axis.LineStyle = this.LineStyle;
            axis.LineThickness = this.LineThickness;
            axis.LogarithmBase = this.LogarithmBase;
            axis.MaxLabelHeight = this.MaxLabelHeight;
            axis.MaxLabelWidth = this.MaxLabelWidth;
            axis.PanOffset = this.PanOffset;
            axis.Rect = new Rect(new Point(this.Rect.X, this.Rect.Y), this.Rect.Size);
            axis.SmartLabelCategory = this.SmartLabelCategory;
            axis.ZoomX = this.ZoomX;
            axis.ZoomY = this.ZoomY;

            axis.autoFixStartPoint = this.autoFixStartPoint;
            axis.axisAutoFixDecimalPlaces = this.axisAutoFixDecimalPlaces;
            axis.axisAutoFixPlottingRange = this.axisAutoFixPlottingRange;
            axis.axisAutoFixTickSettings = this.axisAutoFixTickSettings;
            axis.axisAutoFixUnitFormat = this.axisAutoFixUnitFormat;
            axis.axisCaption = this.axisCaption;
            axis.axisCaptionText = this.axisCaptionText;
            axis.axisCaptionTypefaceFont = new TypefaceFont(this.axisCaptionTypefaceFont);
            axis.axisDecimalPlaces = this.axisDecimalPlaces;
            axis.axisFormatValuesDisplay = this.axisFormatValuesDisplay;
            axis.axisLabelsTypefaceFont = new TypefaceFont(this.axisLabelsTypefaceFont);
            axis.axisMajorGridColor = this.axisMajorGridColor;
            axis.axisMajorGridStyle = this.axisMajorGridStyle;
            axis.axisMajorGridStrokeThickness = this.axisMajorGridStrokeThickness;
            axis.axisShowMajorGrid = this.axisShowMajorGrid;
            axis.axisShowMajorTicks = this.axisShowMajorTicks;
            axis.axisShowMinorGrid = this.axisShowMinorGrid;
            axis.axisShowMinorTicks = this.axisShowMinorTicks;
            axis.axisStartPoint = this.axisStartPoint;
            axis.axisUnitFormat = this.axisUnitFormat;
            axis.axisValuesWithZeros = this.axisValuesWithZeros;
            axis.categoryType = this.categoryType;
            axis.ChartType = this.ChartType;
            axis.dateTimeMajorTick = this.dateTimeMajorTick;
            axis.dateTimeMajorTicksInterval = this.dateTimeMajorTicksInterval;
            axis.dateTimeType = this.dateTimeType;
            axis.drawAxis = this.drawAxis;
            axis.endPoint = new Point(this.endPoint.X, this.endPoint.Y);
            axis.labelsOrientation = this.labelsOrientation;
            // Brushes are assigned by reference, so both axes share the same line and grid brush
            // objects.
            axis.lineColor = this.lineColor;
            axis.linePosition = this.linePosition;
            axis.majorTick = this.majorTick;
            axis.majorTickMarkType = this.majorTickMarkType;
            axis.maxValue = this.maxValue;
            axis.minorTick = this.minorTick;
            axis.majorTicksSize = this.majorTicksSize;
            axis.minorTickMarkType = this.minorTickMarkType;
            axis.minorTicksSize = this.minorTicksSize;
            axis.minValue = this.minValue;
            axis.orientation = this.orientation;
            axis.scaleType = this.scaleType;
            axis.selectedGrouping = this.selectedGrouping;
            axis.showAxisLabels = this.showAxisLabels;
            axis.startPoint = new Point(this.startPoint.X, this.startPoint.Y);

            // The target gets its own copy of this axis's ScaleInfo (a default one if this axis
            // has none yet), so it maps values as this axis does.
            axis.scaleInfo = (this.scaleInfo ?? new ScaleInfo()).Clone() as ScaleInfo;
            // The target gets a new collection of cloned plots. This axis needs a non-null plot
            // collection here, since it is enumerated without a check.
            axis.plotSettingsCollection = new PlotSettingsCollection();
            foreach (PlotSettings ps in this.plotSettingsCollection)
            {
                PlotSettings newPs = ps.Clone() as PlotSettings;
                axis.plotSettingsCollection.Add(newPs);
            }
           
            // The target's list is created on demand by AxisMajorValues, cleared, and then filled
            // with the same entries in the same order.
            axis.AxisMajorValues.Clear();
            foreach (object o in this.AxisMajorValues)
            {
                axis.AxisMajorValues.Add(o);
            }
        }

        /// <summary>
        /// Loads workspace 
        /// </summary>
        /// <param name="st">storage file</param>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {
            // Each value is read with a fallback for a missing element. Fields are written
            // directly, so no events fire and neither ticks nor scale are recalculated. Several
            // fallbacks differ from the field initialisers, e.g. DrawAxis false,
            // AxisShowMinorTicks false and AxisDecimalPlaces 0.
            autoFixStartPoint = st.GetElementValue("AutoFixStartPoint", true);
            axisAutoFixPlottingRange = st.GetElementValue("AxisAutoFixPlottingRange", true);
            axisAutoFixDecimalPlaces = st.GetElementValue("AxisAutoFixDecimalPlaces", true);
            axisAutoFixTickSettings = st.GetElementValue("AxisAutoFixTickSettings", true);
            axisAutoFixUnitFormat = st.GetElementValue("AutoFixUnitFormat", true);
            axisCaption = st.GetElementValue("AxisCaption", true);
            axisCaptionText = st.GetElementValue("AxisCaptionText", String.Empty);

            // The saved font is loaded into the existing font object rather than into a new one.
            IXStorage el = st.GetElement("AxisCaptionTypefaceFont");
            if (el != null)
            {
                axisCaptionTypefaceFont.LoadFromXml(el);
            }

            axisDecimalPlaces = st.GetElementValue("AxisDecimalPlaces", 0);
            axisFormatValuesDisplay = st.GetElementValue("AxisFormatValuesDisplay", String.Empty);

            // The element name spells TypeFace with a capital F, matching what SaveToXmlCore
            // writes.
            el = st.GetElement("AxisLabelsTypeFaceFont");
            if (el != null)
            {
                axisLabelsTypefaceFont.LoadFromXml(el);
            }

            axisMajorGridColor = PropertyConverter.GetBrushFromInvariantString(st.GetElementValue("AxisMajorGridColor", "Black"), Brushes.Black);
            axisMajorGridStyle = PropertyConverter.GetEnumFromString<LineDrawStyle>(st.GetElementValue("AxisMajorGridStyle", "Dot"), LineDrawStyle.Dot);
            axisMajorGridStrokeThickness = PropertyConverter.GetDoubleFromInvariantString(st.GetElementValue("AxisMajorGridStrokeThickness", "1.0"), 1.0);
            axisShowMajorGrid = st.GetElementValue("AxisShowMajorGrid", true);
            axisShowMajorTicks = st.GetElementValue("AxisShowMajorTicks", true);
            axisShowMinorGrid = st.GetElementValue("AxisShowMinorGrid", false);
            axisShowMinorTicks = st.GetElementValue("AxisShowMinorTicks", false);

            axisStartPoint = PropertyConverter.GetDoubleFromInvariantString(st.GetElementValue("AxisStartPoint", "0.0"), 0.0);

            axisUnitFormat = st.GetElementValue("AxisUnitFormat", String.Empty);
            axisValuesWithZeros = st.GetElementValue("AxisValuesWithZeros", false);
            categoryType = PropertyConverter.GetEnumFromString<ChartAxisCategoryType>(st.GetElementValue("CategoryType", "Number"), ChartAxisCategoryType.Number);
            ChartType = PropertyConverter.GetEnumFromString<ChartType>(st.GetElementValue("ChartType", "CategoryBar"), ChartType.CategoryBar);
            dateTimeMajorTick = st.GetElementValue("DateTimeMajorTick", 0);
            // Read under DateMajorTicksInterval, the name SaveToXmlCore writes, not the property
            // name.
            dateTimeMajorTicksInterval = PropertyConverter.GetEnumFromString<ChartDateTimeMajorTicksInterval>(st.GetElementValue("DateMajorTicksInterval", "Second"), ChartDateTimeMajorTicksInterval.Second);
            dateTimeType = PropertyConverter.GetEnumFromString<ChartDateTimeType>(st.GetElementValue("DateTimeType", "OnlyTime"), ChartDateTimeType.OnlyTime);
            drawAxis = st.GetElementValue("DrawAxis", false);
            

            // Two elements are named AxisStartPoint: the scalar start value and the start point
            // with X and Y children. The point is the first such element that has an X child.
            IXStorage el1 = st.GetElements("AxisStartPoint").FirstOrDefault(e => e.GetElement("X") != null);
            if (el1 != null)
            {
                double x = PropertyConverter.GetDoubleFromInvariantString(el1.GetElementValue("X", "0.0"), 0.0);
                double y = PropertyConverter.GetDoubleFromInvariantString(el1.GetElementValue("Y", "0.0"), 0.0);
                startPoint = new Point(x, y);
            }

            IXStorage el2 = st.GetElement("AxisEndPoint");
            if (el2 != null)
            {
                double x = PropertyConverter.GetDoubleFromInvariantString(el2.GetElementValue("X", "0.0"), 0.0);
                double y = PropertyConverter.GetDoubleFromInvariantString(el2.GetElementValue("Y", "0.0"), 0.0);
                endPoint = new Point(x, y);
            }
            
            labelsOrientation = PropertyConverter.GetDoubleFromInvariantString(st.GetElementValue("LabelsOrientation", "0.0"), 0.0);

            lineColor = PropertyConverter.GetBrushFromInvariantString(st.GetElementValue("LineColor", "Black"), Brushes.Black);
            linePosition = PropertyConverter.GetEnumFromString<AxisLinePosition>(st.GetElementValue("LinePosition", "Top"), AxisLinePosition.Top);
            lineStyle = PropertyConverter.GetEnumFromString<LineDrawStyle>(st.GetElementValue("LineStyle", "Solid"), LineDrawStyle.Solid);
            lineThickness = st.GetElementValue("LineThickness", 0);
            logarithmBase = st.GetElementValue("LogarithmBase", 10.0);
            majorTick = PropertyConverter.GetDoubleFromInvariantString(st.GetElementValue("MajorTick", "0.0"), 0.0);
            majorTickMarkType = PropertyConverter.GetEnumFromString<TickDrawType>(st.GetElementValue("MajorTickMarkType", "Inside"), TickDrawType.tdInside);
            // The integer fallback is widened to double for the tick size.
            majorTicksSize = st.GetElementValue("MajorTicksSize", 0);
            maxValue = PropertyConverter.GetDoubleFromInvariantString(st.GetElementValue("MaxValue", "0.0"), 0.0);
            minorTick = st.GetElementValue("MinorTick", 0);
            // The minor mark type and minor tick size use the names MinorMarkType and
            // MinorTickSize, matching SaveToXmlCore.
            minorTickMarkType = PropertyConverter.GetEnumFromString<TickDrawType>(st.GetElementValue("MinorMarkType", "None"), TickDrawType.tdNone);
            minorTicksSize = PropertyConverter.GetDoubleFromInvariantString(st.GetElementValue("MinorTickSize", "0.0"), 0.0);
            minValue = PropertyConverter.GetDoubleFromInvariantString(st.GetElementValue("MinValue", "0.0"), 0.0);
            orientation = PropertyConverter.GetEnumFromString<AxisOrientation>(st.GetElementValue("Orientation", "Horizontal"),
                                                                                   AxisOrientation.Horizontal);

            scaleType = PropertyConverter.GetEnumFromString<ChartScaleType>(st.GetElementValue("ScaleType", "Linear"), ChartScaleType.Linear);
            selectedGrouping = PropertyConverter.GetEnumFromString<ChartDataGrouping>(st.GetElementValue("SelectedGrouping", "Interleaved"), ChartDataGrouping.Interleaved);

            showAxisLabels = st.GetElementValue("ShowAxisLabels", true);

            // The ScaleInfo element is loaded only when this axis already has a ScaleInfo;
            // otherwise it is ignored.
            IXStorage el3 = st.GetElement("ScaleInfo");
            if (el3 != null && scaleInfo != null)
            {
                scaleInfo.LoadFromXml(el3);
            }

            // Major values are cleared first, then each is read as a double for numeric axes or as
            // a DateTime otherwise. categoryType must therefore be loaded before this point.
            AxisMajorValues.Clear();
            IXStorage el4 = st.GetElement("AxisMajorValues");
            if (el4 != null)
            {
                IEnumerable<IXStorage> majorx = el4.GetElements("AxisMajorValue");
                foreach (IXStorage majore in majorx)
                {
                    if (categoryType == ChartAxisCategoryType.Number)
                        AxisMajorValues.Add(majore.GetValue(0.0));
                    else
                        AxisMajorValues.Add(majore.GetValue(DateTime.UtcNow));
                }
            }
        }

        /// <summary>
        /// Saves workspace
        /// </summary>
        /// <param name="st">storage file</param>
        protected virtual void SaveToXmlCore(IXStorage st)
        {
            // Element names here must match those LoadFromXmlCore reads, including
            // AutoFixUnitFormat, AxisLabelsTypeFaceFont, DateMajorTicksInterval, MinorMarkType and
            // MinorTickSize.
            st.SetElementValue("AutoFixStartPoint", autoFixStartPoint);
            st.SetElementValue("AxisAutoFixPlottingRange", axisAutoFixPlottingRange);
            st.SetElementValue("AxisAutoFixDecimalPlaces", axisAutoFixDecimalPlaces);
            st.SetElementValue("AxisAutoFixTickSettings", axisAutoFixTickSettings);
            st.SetElementValue("AutoFixUnitFormat", axisAutoFixUnitFormat);
            st.SetElementValue("AxisCaption", axisCaption);
            st.SetElementValue("AxisCaptionText", axisCaptionText);

            IXStorage el = st.AddElement("AxisCaptionTypefaceFont");
            if (el != null)
            {
                el.SaveElementData(axisCaptionTypefaceFont);
            }

            st.SetElementValue("AxisDecimalPlaces", axisDecimalPlaces);
            st.SetElementValue("AxisFormatValuesDisplay", axisFormatValuesDisplay);

            IXStorage el1 = st.AddElement("AxisLabelsTypeFaceFont");
            if (el1 != null)
            {
                el1.SaveElementData(axisLabelsTypefaceFont);
            }

            st.SetElementValue("AxisMajorGridColor", axisMajorGridColor);
            st.SetElementValue("AxisMajorGridStrokeThickness", axisMajorGridStrokeThickness);
            st.SetElementValue("AxisMajorGridStyle", axisMajorGridStyle);
            // Each major value becomes its own AxisMajorValue child, in list order.
            IXStorage majorTickValuesSt = st.AddElement("AxisMajorValues");
            foreach (var t in AxisMajorValues)
            {
                IXStorage majorValue = majorTickValuesSt.AddElement("AxisMajorValue");
                majorValue.SetValue(t);
            }
            st.SetElementValue("AxisShowMajorGrid", axisShowMajorGrid);
            st.SetElementValue("AxisShowMajorTicks", axisShowMajorTicks);
            st.SetElementValue("AxisShowMinorGrid", axisShowMinorGrid);
            st.SetElementValue("AxisShowMinorTicks", axisShowMinorTicks);
            // The scalar start value is written here under AxisStartPoint; the start point is
            // written under the same name at the end.
            st.SetElementValue("AxisStartPoint", axisStartPoint);
            st.SetElementValue("AxisUnitFormat", axisUnitFormat);
            st.SetElementValue("AxisValuesWithZeros", axisValuesWithZeros);
            st.SetElementValue("CategoryType", categoryType);
            st.SetElementValue("ChartType", ChartType);
            st.SetElementValue("DateTimeMajorTick", dateTimeMajorTick);
            st.SetElementValue("DateMajorTicksInterval", dateTimeMajorTicksInterval);
            st.SetElementValue("DateTimeType", dateTimeType);
            st.SetElementValue("DrawAxis", drawAxis);

            IXStorage el2 = st.AddElement("AxisEndPoint");
            el2.SetElementValue("X", endPoint.X);
            el2.SetElementValue("Y", endPoint.Y);

            st.SetElementValue("LabelsOrientation", labelsOrientation);
            st.SetElementValue("LineColor", lineColor);
            st.SetElementValue("LinePosition", linePosition);
            st.SetElementValue("LineStyle", lineStyle);
            st.SetElementValue("LineThickness", lineThickness);
            st.SetElementValue("LogarithmBase", logarithmBase);
            st.SetElementValue("MajorTick", majorTick);
            st.SetElementValue("MajorTickMarkType", majorTickMarkType);
            st.SetElementValue("MajorTicksSize", majorTicksSize);
            st.SetElementValue("MaxValue", maxValue);
            st.SetElementValue("MinorTick", minorTick);
            st.SetElementValue("MinorMarkType", minorTickMarkType);
            st.SetElementValue("MinorTickSize", minorTicksSize);
            st.SetElementValue("MinValue", minValue);
            st.SetElementValue("Orientation", orientation);

            // Only each plot's Key attribute is written, not its data. The plot collection and the
            // ScaleInfo below must be non-null, as both are used without a check.
            IXStorage plotsSt = st.AddElement("Plots");
            foreach (PlotSettings ps in plotSettingsCollection)
            {
                IXStorage plotSt = plotsSt.AddElement("Plot");
                plotSt.SetAttributeValue("Key", ps.Key);
            }

            IXStorage el3 = st.AddElement("ScaleInfo");
            scaleInfo.SaveToXml(el3);

            st.SetElementValue("ScaleType", scaleType);
            st.SetElementValue("SelectedGrouping", selectedGrouping);
            st.SetElementValue("ShowAxisLabels", showAxisLabels);

            // Written last, with X and Y children, which is how LoadFromXmlCore tells it apart
            // from the scalar AxisStartPoint.
            IXStorage el4 = st.AddElement("AxisStartPoint");
            el4.SetElementValue("X", startPoint.X);
            el4.SetElementValue("Y", startPoint.Y);
        }

        /// <summary>
        /// Get closest possible max value for the given value.
        /// </summary>
        /// <param name="inValue">in value</param>
        /// <returns>return out value</returns>
        protected double GetClosestMaxValue(double inValue)
        {
            double retVal = inValue;
            // The mode picks the SmartAxisLabels rounding helper. Unlisted modes share the
            // 1-2-5-10 case through the default label.
            switch (SmartLabelCategory)
            {
                case SmartAxisLabelMode.Allowed_1_5_10:
                    retVal = SmartAxisLabels.CalculateClosestNumber_1_5_10(inValue, false);
                    break;
                default:
                case SmartAxisLabelMode.Allowed_1_2_5_10:
                    retVal = SmartAxisLabels.CalculateClosestNumber_1_2_5_10(inValue, false);
                    break;
                case SmartAxisLabelMode.Allowed_PowerOf2:
                    retVal = SmartAxisLabels.CalculateClosestNumber_PowerOf2(inValue, false);
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Get closest possible log value for the given value.
        /// </summary>
        /// <param name="inValue">in value</param>
        /// <param name="logBase">log base to use</param>
        /// <returns>return out value</returns>
        protected static double GetClosestLogValue(double inValue, double logBase)
        {
            double retVal = 0.0;

            // A non-positive input has no logarithm, so 1, the base to the power 0, is returned.
            if (inValue <= 0.0)
            {
                return 1.0;
            }

            // Values of at least 1 move up to the smallest non-negative power of the base not
            // below them. For base 10 and 350, the input exceeds 1, 10 and 100, so the result is
            // 1000, while exactly 100 stays 100. The base must exceed 1; with base 1 and an input
            // above 1 the loop never ends.
            if (inValue >= 1.0)
            {
                int i = 0;
                while (inValue > Math.Pow(logBase, i))
                {
                    i++;
                }
                retVal = Math.Pow(logBase, i);
            }
            else
            {
                // Values below 1 move down to the largest non-positive power not above them. For
                // base 10 and 0.03, the loop steps past 1 and 0.1 and stops at 0.01.
                int i = 0;
                while(inValue < Math.Pow(logBase, i))
                {
                    i--;
                }
                retVal = Math.Pow(logBase, (i));
            }
            return retVal;
        }

        /// <summary>
        /// Starts zoom rectangle
        /// </summary>
        protected virtual void BeginZoomRectangleCore()
        {
        }

        /// <summary>
        /// Ends zoom rectangle
        /// </summary>
        protected virtual void EndZoomRectangleCore()
        {
        }

        /// <summary>
        /// Sets min/max for the time of zoom rectangle manipulation 
        /// </summary>
        /// <param name="min">min</param>
        /// <param name="max">max</param>
        protected virtual void SetZoomRectangleMinMaxCore(double min, double max)
        {
        }

        /// <summary>
        /// Sets one property with given name.
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <param name="values">property values</param>
        protected virtual void SetPropertyCore(string propertyName, object[] values)
        {
        }

        /// <summary>
        /// Gets value for a given property name.
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <returns>property value</returns>
        protected virtual object GetPropertyCore(string propertyName)
        {
            return null;
        }

        /// <summary>
        /// Update ticks info
        /// </summary>
        protected virtual void UpdateTicksCore()
        {
        }

        /// <summary>
        /// Calculates pixel (y) value for the given data value.
        /// </summary>
        /// <param name="value">data value</param>
        /// <returns>pixel (y) value</returns>
        protected virtual double GetPixelValueCore(double value)
        {
            // NaN tells callers that the base axis has no mapping.
            return Double.NaN;
        }

        /// <summary>
        /// Get value in axis coordinates from given pixel coordinates
        /// </summary>
        /// <param name="pixelCoord">pixel coordinates</param>
        /// <returns></returns>
        protected virtual double GetValueFromPixelCoordinateCore(double pixelCoord)
        {
            return Double.NaN;
        }

        /// <summary>
        /// Corrects values for display format.
        /// </summary>
        protected void CorrectValuesForDisplay()
        {
            // For linear axes the format is built only when decimal places are fixed. Otherwise
            // the SmartAxisLabels format set by the tick calculation stays.
            if (scaleType == ChartScaleType.Linear)
            {
                if (axisAutoFixDecimalPlaces == false)
                {
                    // A fixed 3 places gives 0.### when zeros are dropped, showing 2.5 as 2.5, or
                    // 0.000 when zeros are kept, showing 2.500.
                    string format = "0.";
                    int dp = axisDecimalPlaces;
                    for (int i = 0; i < dp; i++)
                    {
                        if (axisValuesWithZeros == false)
                            format += "#";
                        else
                            format += "0";
                    }
                    axisFormatValuesDisplay = format;
                }
            }
            else
            {
                string format = "0.";
                int dp = 0;
                if(axisAutoFixDecimalPlaces)
                {
                    // A zero range keeps dp at 0, so no placeholder follows the decimal point.
                    double totalRange = Math.Abs(minValue - maxValue);
                    if(totalRange != 0.0)
                    {
                        // Auto places grow as the range shrinks. A range of 0.5 gives 0.5/5 = 0.1
                        // and Log10 -1, so 1 - (-1) = 2 places. A range of 999 gives Log10(199.8)
                        // truncated to 2, so dp is -1 and the loop adds nothing.
                        dp = 1 - ((int)Math.Log10((totalRange/5.0)));
                    }
                }
                else
                {
                    dp = axisDecimalPlaces;
                }
                for(int i=0; i<dp; i++)
                {
                    if(axisValuesWithZeros == false)
                        format += "#";
                    else
                        format += "0";
                }
                axisFormatValuesDisplay = format;
            }
        }

        #endregion Protected methods
        
        #region Public methods

        /// <summary>
        /// Auto calculates tick settings for this axis.
        /// </summary>
        public void AutoCalculateTickSettings()
        {
            // Date axes are handled first and return without CorrectValuesForDisplay, so their
            // format string is left unchanged.
            if (categoryType == ChartAxisCategoryType.DateTime)
            {
                if (axisAutoFixTickSettings)
                {
                    SmartAxisLabels dateLabels = new SmartAxisLabels();
                    dateLabels.LabelCategory = SmartLabelCategory;
                    dateLabels.ForceRoundingToInteger = false;

                    // The range is clamped to what DateTime can represent, keeping FromOADate
                    // below in range. Math.Max and Math.Min pass NaN through, hence the explicit
                    // fallback to 0.
                    double minDate = Math.Max(minValue, DateTime.MinValue.ToOADate());
                    if (double.IsNaN(minDate))
                        minDate = 0.0;
                    double maxDate = Math.Min(maxValue, DateTime.MaxValue.ToOADate());
                    if (double.IsNaN(maxDate))
                        maxDate = 0.0;
                    dateLabels.MinDataValue = minDate;
                    dateLabels.MaxDataValue = maxDate;

                    double dateAxisLength = 0.0;
                    bool dateAxisVertical = false;
                    // The usable length is the rectangle side along the axis times the zoom. A
                    // LinePosition outside the four sides leaves it at 0.
                    if (LinePosition == AxisLinePosition.Left || LinePosition == AxisLinePosition.Right)
                    {
                        dateAxisLength = BoundingRect.Height * ZoomY;
                        dateAxisVertical = true;
                    }
                    else if (LinePosition == AxisLinePosition.Bottom || LinePosition == AxisLinePosition.Top)
                    {
                        dateAxisLength = BoundingRect.Width * ZoomX;
                        dateAxisVertical = false;
                    }

                    bool dateLabelsRotated = (LabelsOrientation == 90.0 || LabelsOrientation == -90.0);

                    // A single capital A measured in the label font gives the character size used
                    // by the label-count estimate.
                    FormattedText dateSample = new FormattedText("A", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        AxisLabelsTypefaceFont.Typeface, AxisLabelsTypefaceFont.FontSize, AxisLabelsTypefaceFont.Color);
                    System.Drawing.SizeF dateCharSize = new System.Drawing.SizeF((float)dateSample.Width, (float)dateSample.Height);

                    dateLabels.MaxNumberOfLabels = SmartAxisLabels.GoodGuessForMaxNumberOfDateLabels(DateTime.FromOADate(minDate),
                        DateTime.FromOADate(maxDate), dateAxisLength, dateCharSize, dateAxisVertical, dateLabelsRotated, dateTimeType);
                    dateLabels.Update();

                    // Unlike the numeric branch, the start is set to minValue rather than to the
                    // seed value, whatever autoFixStartPoint says.
                    majorTick = dateLabels.MajorTickStep;
                    minorTick = 4;
                    axisStartPoint = minValue;
                    return;
                }

                // With fixed date ticks, the step is the span from now to now plus
                // dateTimeMajorTick units, in days. Six hours gives 0.25, but a month or year
                // depends on the current date, e.g. 31 days from a date in January.
                DateTime now = DateTime.Now;
                DateTime next = now;
                bool knownInterval = true;
                try
                {
                    switch (dateTimeMajorTicksInterval)
                    {
                        case ChartDateTimeMajorTicksInterval.Year:
                            next = now.AddYears(dateTimeMajorTick);
                            break;
                        case ChartDateTimeMajorTicksInterval.Month:
                            next = now.AddMonths(dateTimeMajorTick);
                            break;
                        case ChartDateTimeMajorTicksInterval.Day:
                            next = now.AddDays(dateTimeMajorTick);
                            break;
                        case ChartDateTimeMajorTicksInterval.Hour:
                            next = now.AddHours(dateTimeMajorTick);
                            break;
                        case ChartDateTimeMajorTicksInterval.Minute:
                            next = now.AddMinutes(dateTimeMajorTick);
                            break;
                        case ChartDateTimeMajorTicksInterval.Second:
                            next = now.AddSeconds(dateTimeMajorTick);
                            break;
                        default:
                            knownInterval = false;
                            break;
                    }
                }
                catch
                {
                    // Adding past the DateTime range throws ArgumentOutOfRangeException. The step
                    // then reaches up to DateTime.MaxValue instead.
                    next = DateTime.MaxValue;
                }
                // An interval not listed leaves the previous majorTick in place.
                if (knownInterval)
                    majorTick = next.ToOADate() - now.ToOADate();
                return;
            }

            // Numeric axes with fixed tick settings keep their step and start; only the format
            // string is rebuilt.
            if (!axisAutoFixTickSettings)
            {
                CorrectValuesForDisplay();
                return;
            }

            if (scaleType == ChartScaleType.Linear)
            {
                // A NaN limit returns before anything changes, which also skips the format
                // rebuild.
                if (double.IsNaN(minValue) || double.IsNaN(maxValue))
                    return;

                SmartAxisLabels labels = new SmartAxisLabels();
                labels.LabelCategory = SmartLabelCategory;
                labels.ForceRoundingToInteger = ForceRoundingToInteger;
                labels.MinDataValue = minValue;
                labels.MaxDataValue = maxValue;

                double axisLength = 0.0;
                bool axisVertical = false;
                if (LinePosition == AxisLinePosition.Left || LinePosition == AxisLinePosition.Right)
                {
                    axisLength = BoundingRect.Height * ZoomY;
                    axisVertical = true;
                }
                else if (LinePosition == AxisLinePosition.Bottom || LinePosition == AxisLinePosition.Top)
                {
                    axisLength = BoundingRect.Width * ZoomX;
                    axisVertical = false;
                }

                bool labelsRotated = (LabelsOrientation == 90.0 || LabelsOrientation == -90.0);

                FormattedText sample = new FormattedText("A", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    AxisLabelsTypefaceFont.Typeface, AxisLabelsTypefaceFont.FontSize, AxisLabelsTypefaceFont.Color);
                System.Drawing.SizeF charSize = new System.Drawing.SizeF((float)sample.Width, (float)sample.Height);

                // The estimate combines the range, axis length, character size, orientation and
                // rotation into the number of labels SmartAxisLabels may place.
                labels.MaxNumberOfLabels = SmartAxisLabels.GoodGuessForMaxNumberOfLabels(minValue, maxValue, axisLength, charSize, axisVertical, labelsRotated, false);
                labels.Update();

                // When integers are forced, the step is at least 1 and is set through the
                // property, raising PropertyChanged. For example, a suggested 0.5 becomes 1.
                if (ForceRoundingToInteger)
                    MajorTick = Math.Max(labels.MajorTickStep, 1.0);
                else
                    majorTick = labels.MajorTickStep;
                minorTick = 4;
                // The labels' seed value replaces the start only when autoFixStartPoint is set.
                if (autoFixStartPoint)
                    axisStartPoint = labels.SeedValue;
                // CorrectValuesForDisplay below overrides this format when decimal places are
                // fixed.
                axisFormatValuesDisplay = labels.LabelCastString;

                // Half the extra width that zoom adds to the axis. A 600-pixel span at ZoomX 2
                // gives 0.5 * 600 * 1 = 300 pixels.
                pixelOffsetX = 0.5 * (EndPoint.X - StartPoint.X) * (ZoomX - 1.0);
                // Pixels per value unit after zoom: a 600-pixel span, ZoomX 2 and range 0 to 100
                // give 12. A range too small to divide by falls back to 1.
                if (Math.Abs(MaxValue - MinValue) > double.Epsilon)
                    linearAxisScalingFactor = ZoomX * (EndPoint.X - StartPoint.X) / (MaxValue - MinValue);
                else
                    linearAxisScalingFactor = 1.0;
            }
            else if (scaleType == ChartScaleType.Logarithmic)
            {
                // Logarithmic axes get a tenth of the raw range as step, 9 minor ticks and the
                // minimum as start. A range of 1 to 1000 gives a step of 99.9.
                majorTick = Math.Abs(MaxValue - MinValue) / 10.0;
                minorTick = 9;
                axisStartPoint = minValue;
            }
            CorrectValuesForDisplay();
        }

        /// <summary>
        /// Recalculates ScaleInfo from the given PlotSettingsCollection.
        /// </summary>
        /// <returns>return ScaleInfo</returns>
        public ScaleInfo RecalcScaleInfo()
        {
            // Chart types not listed leave scaleInfo as it was. The routines' own return values
            // are not used; the field is returned, and it stays null if no routine has created it.
            switch (ChartType)
            {
                case ChartType.CategoryBar:
                case ChartType.CategoryLine:
                    RecalcScaleInfoForCategoryChart();
                    break;
                    
                case ChartType.StackedBar:
                    RecalcScaleInfoForStackedBarChart();
                    break;

                case ChartType.XYPlot:
                case ChartType.ImageProfileLine:
                case ChartType.PhysiologyLine:
                case ChartType.UnmixingLine:
                case ChartType.LinkamLine:
                    RecalcScaleInfoForXYPlotChart();
                    break;

                case ChartType.Histogram:
                    RecalcScaleInfoForHistogramChart();
                    break;
            }
            return scaleInfo;
        }

        #endregion Public methods
        
        #region Protected methods

        /// <summary>
        /// Recalculates ScaleInfo from the given PlotSettingsCollection for
        ///  Category Bar and Category Line type of charts.
        /// </summary>
        /// <returns>return ScaleInfo</returns>
        protected ScaleInfo RecalcScaleInfoForCategoryChart()
        {
            // Without a collection nothing is created or changed, and null goes back to the
            // dispatcher.
            if (plotSettingsCollection == null)
                return null;

            // With an empty collection the existing limits are kept; only a missing ScaleInfo is
            // created.
            if (plotSettingsCollection.Count == 0)
            {
                if (scaleInfo == null)
                {
                    scaleInfo = new ScaleInfo();
                }
                return scaleInfo;
            }

            if (scaleInfo == null)
            {
                scaleInfo = new ScaleInfo();
            }
            else
            {
                // The counters restart, but the old limits stay until replaced below. With a fixed
                // range they are later overwritten from MinValue and MaxValue.
                scaleInfo.MaxValueCount = 0;
                scaleInfo.LeftScaledCount = 0;
                scaleInfo.RightScaledCount = 0;
                scaleInfo.BarCount = 0;
                scaleInfo.PlotCount = 0;
            }

            // Infinite starting values mark a side that received no value, which is checked after
            // the loop.
            double leftMax = double.NegativeInfinity;
            double leftMin = double.PositiveInfinity;
            double rightMax = double.NegativeInfinity;
            double rightMin = double.PositiveInfinity;
            foreach (PlotSettings ps in plotSettingsCollection)
            {
                // Hidden plots are skipped entirely and do not count toward any side.
                if (ps.Visible == false)
                    continue;
                int count = 0;
                // A bar plot must be BarPlotSettings and a line plot LinePlotSettings, as the
                // casts throw otherwise. Any other plot type contributes no values but is still
                // counted on its side.
                if (ps.PlotType == CategoryPlotType.Bar)
                {
                    scaleInfo.BarCount++;
                    BarPlotSettings bps = (BarPlotSettings)ps;
                    if (bps.Items != null)
                    {
                        count = bps.Items.Count;
                    }
                }
                else if (ps.PlotType == CategoryPlotType.Line)
                {
                    LinePlotSettings lps = (LinePlotSettings)ps;
                    if (lps.Items != null)
                    {
                        count = lps.Items.Count;
                    }
                }

                // MaxValueCount ends as the largest item count among the visible plots.
                if (scaleInfo.MaxValueCount < count)
                {
                    scaleInfo.MaxValueCount = count;
                }

                for (int i = 0; i < count; i++)
                {
                    object y = null;
                    if (ps.PlotType == CategoryPlotType.Bar)
                    {
                        BarPlotSettings bps = (BarPlotSettings)ps;
                        y = bps.Items[i].ItemValueY;
                    }
                    else if (ps.PlotType == CategoryPlotType.Line)
                    {
                        LinePlotSettings lps = (LinePlotSettings)ps;
                        y = lps.Items[i].ItemValueY;
                    }

                    // Null values are skipped. DBNull values and failed conversions, however,
                    // leave yy at 0, which then takes part in the limits: items 5, DBNull and 8
                    // give a raw minimum of 0.
                    if (y != null)
                    {
                        try
                        {
                            Double yy = 0.0;
                            if (y.GetType() != typeof(DBNull))
                            {
                                try
                                {
                                    if (categoryType == ChartAxisCategoryType.DateTime)
                                    {
                                        if (y is DateTime)
                                        {
                                            DateTime dtTemp = ((DateTime)y);
                                            yy = (double)dtTemp.ToOADate();
                                        }
                                        else
                                            yy = ChartValuesConverters.ObjectToDouble(y);
                                    }
                                    else
                                        yy = ChartValuesConverters.ObjectToDouble(y);
                                }
                                catch { }
                            }
                            // Every axis position other than Left is gathered on the right side.
                            if (ps.Axis == AxisLinePosition.Left)
                            {
                                // The first value of the first plot on this side replaces the
                                // infinite starting values.
                                if (i == 0 && scaleInfo.LeftScaledCount == 0)
                                {
                                    leftMax = yy;
                                    leftMin = yy;
                                }
                                else
                                {
                                    if (yy < leftMin)
                                        leftMin = yy;
                                    if (yy > leftMax)
                                        leftMax = yy;
                                }
                            }
                            else
                            {
                                if (i == 0 && scaleInfo.RightScaledCount == 0)
                                {
                                    rightMax = yy;
                                    rightMin = yy;
                                }
                                else
                                {
                                    if (yy < rightMin)
                                        rightMin = yy;
                                    if (yy > rightMax)
                                        rightMax = yy;
                                }
                            }
                        }
                        catch { }
                    }
                }
                // Side counters rise once per visible plot here, whereas the XY and histogram
                // routines count per point.
                if (ps.Axis == AxisLinePosition.Left)
                    scaleInfo.LeftScaledCount++;
                else
                    scaleInfo.RightScaledCount++;

                scaleInfo.PlotCount++;
            }

            // Data limits are stored only while the range is auto-fixed and no zoom rectangle is
            // active. Otherwise the old limits stay until the fixed-range branch below replaces
            // them.
            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                scaleInfo.LeftMaxValue = leftMax;
                scaleInfo.LeftMinValue = leftMin;
            }

            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                scaleInfo.RightMaxValue = rightMax;
                scaleInfo.RightMinValue = rightMin;
            }

            // A side without plots borrows the other side's limits, so a single-sided chart scales
            // both axes alike.
            if (scaleInfo.LeftScaledCount == 0)
            {
                scaleInfo.LeftMaxValue = scaleInfo.RightMaxValue;
                scaleInfo.LeftMinValue = scaleInfo.RightMinValue;
            }
            else if (scaleInfo.RightScaledCount == 0)
            {
                scaleInfo.RightMaxValue = scaleInfo.LeftMaxValue;
                scaleInfo.RightMinValue = scaleInfo.LeftMinValue;
            }

            // If no value was gathered, e.g. every plot hidden or every value null, all limits
            // become 0. The method then returns before any scaling or zero offset is updated.
            if (ScaleInfo.LeftMaxValue == Double.NegativeInfinity || ScaleInfo.LeftMinValue == Double.PositiveInfinity
                || ScaleInfo.RightMaxValue == Double.NegativeInfinity || ScaleInfo.RightMinValue == Double.PositiveInfinity)
            {
                ScaleInfo.LeftMaxValue = 0.0;
                ScaleInfo.LeftMinValue = 0.0;
                ScaleInfo.RightMaxValue = 0.0;
                ScaleInfo.RightMinValue = 0.0;
                return ScaleInfo;
            }

            // A negative maximum becomes 0 so the range reaches zero. A positive one is rounded
            // with GetClosestMaxValue on linear axes or GetClosestLogValue on logarithmic ones,
            // unless IsNormalized is set. A zero maximum on a logarithmic axis becomes 1.
            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                if (scaleInfo.LeftMaxValue != 0.0)
                {
                    if (scaleInfo.LeftMaxValue < 0.0)
                    {
                        scaleInfo.LeftMaxValue = 0.0;
                    }
                    else if (ScaleType == ChartScaleType.Linear)
                    {
                        if (!IsNormalized)
                            ScaleInfo.LeftMaxValue = GetClosestMaxValue(ScaleInfo.LeftMaxValue);
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (!IsNormalized)
                            ScaleInfo.LeftMaxValue = GetClosestLogValue(ScaleInfo.LeftMaxValue, LogarithmBase);
                    }
                }
                else if(ScaleType == ChartScaleType.Logarithmic)
                {
                    ScaleInfo.LeftMaxValue = 1.0;
                }

                // A negative linear minimum is rounded on its magnitude and negated back, while a
                // positive one drops to 0. On a logarithmic axis, a minimum below 1 goes down to a
                // power of the base (0.03 to 0.01 for base 10), and one of 1 or more becomes 1.
                if (scaleInfo.LeftMinValue != 0.0)
                {
                    if (ScaleType == ChartScaleType.Linear)
                    {
                        if (scaleInfo.LeftMinValue < 0.0)
                        {
                            if (!IsNormalized)
                            {
                                scaleInfo.LeftMinValue = GetClosestMaxValue(-scaleInfo.LeftMinValue);
                                scaleInfo.LeftMinValue = -scaleInfo.LeftMinValue;
                            }
                        }
                        else
                        {
                            scaleInfo.LeftMinValue = 0.0;
                        }
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (scaleInfo.LeftMinValue < 1.0)
                        {
                            if (!IsNormalized)
                                ScaleInfo.LeftMinValue = GetClosestLogValue(ScaleInfo.LeftMinValue, LogarithmBase);
                        }
                        else
                        {
                            ScaleInfo.LeftMinValue = 1.0;
                        }
                    }
                }
                else if (ScaleType == ChartScaleType.Logarithmic)
                {
                    ScaleInfo.LeftMinValue = 1.0;
                }

                // Equal limits would give a zero range. A linear axis grows to min..min+1, e.g.
                // 0..1 when all data are 0. A logarithmic axis starting at 1 becomes 1..base;
                // otherwise it widens by one factor of the base, upward if the raw minimum lies at
                // or above the rounded one and downward if not.
                if (scaleInfo.LeftMinValue == scaleInfo.LeftMaxValue)
                {
                    if (ScaleType == ChartScaleType.Linear)
                    {
                        scaleInfo.LeftMaxValue += 1.0;
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (scaleInfo.LeftMinValue == 1.0)
                        {
                            scaleInfo.LeftMaxValue = scaleInfo.LeftMaxValue * logarithmBase;
                        }
                        else
                        {
                            if (leftMin >= scaleInfo.LeftMinValue)
                                scaleInfo.LeftMaxValue = scaleInfo.LeftMaxValue * logarithmBase;
                            else
                                scaleInfo.LeftMinValue = scaleInfo.LeftMinValue / logarithmBase;
                        }
                    }
                }
            }
            else
            {
                // With a fixed range or an active zoom rectangle, the left limits come from
                // MinValue and MaxValue. On a logarithmic axis, non-positive limits are first
                // replaced by the raw data extremes through the properties, which raises events
                // and may recalculate ticks.
                if (ScaleType == ChartScaleType.Logarithmic)
                {
                    if( MaxValue <= 0 )
                        MaxValue = leftMax;
                    if (MinValue <= 0)
                        MinValue = leftMin;
                }
                scaleInfo.LeftMaxValue = MaxValue;
                scaleInfo.LeftMinValue = MinValue;
            }
            // LeftScaling is value units per pixel of the Y span, and LeftZeroOffset is the pixel
            // distance from the minimum to zero. Limits -50..50 over 300 pixels give 100/300 and
            // an offset of 150. With both limits negative, the offset is the full span. A zero
            // range leaves both unchanged.
            double range = 0.0;
            range = scaleInfo.LeftMaxValue - scaleInfo.LeftMinValue;
            if (range != 0.0)
            {
                // If the start and end points share a Y coordinate, floating-point division yields
                // an infinite scaling instead of throwing.
                scaleInfo.LeftScaling = range / (EndPoint.Y - StartPoint.Y);
                if (scaleInfo.LeftMinValue < 0.0)
                {
                    if (scaleInfo.LeftMaxValue < 0.0)
                    {
                        scaleInfo.LeftZeroOffset = (scaleInfo.LeftMaxValue - scaleInfo.LeftMinValue) / scaleInfo.LeftScaling;
                    }
                    else
                    {
                        scaleInfo.LeftZeroOffset = Math.Abs(scaleInfo.LeftMinValue) / scaleInfo.LeftScaling;
                    }
                }
                else
                {
                    scaleInfo.LeftZeroOffset = 0.0;
                }
            }

            // The right limits follow the same rounding rules as the left ones.
            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                if (scaleInfo.RightMaxValue != 0.0)
                {
                    if (scaleInfo.RightMaxValue < 0.0)
                    {
                        scaleInfo.RightMaxValue = 0.0;
                    }
                    else if (ScaleType == ChartScaleType.Linear)
                    {
                        if (!IsNormalized)
                            ScaleInfo.RightMaxValue = GetClosestMaxValue(ScaleInfo.RightMaxValue);
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (!IsNormalized)
                            ScaleInfo.RightMaxValue = GetClosestLogValue(ScaleInfo.RightMaxValue, LogarithmBase);
                    }
                }
                else if(ScaleType == ChartScaleType.Logarithmic)
                {
                    ScaleInfo.RightMaxValue = 1.0;
                }

                if (scaleInfo.RightMinValue != 0.0)
                {
                    if (ScaleType == ChartScaleType.Linear)
                    {
                        if (scaleInfo.RightMinValue < 0.0)
                        {
                            if (!IsNormalized)
                            {
                                scaleInfo.RightMinValue = GetClosestMaxValue(-scaleInfo.RightMinValue);
                                scaleInfo.RightMinValue = -scaleInfo.RightMinValue;
                            }
                        }
                        else
                        {
                            scaleInfo.RightMinValue = 0.0;
                        }
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (scaleInfo.RightMinValue < 1.0)
                        {
                            if (!IsNormalized)
                                ScaleInfo.RightMinValue = GetClosestLogValue(ScaleInfo.RightMinValue, LogarithmBase);
                        }
                        else
                        {
                            ScaleInfo.RightMinValue = 1.0;
                        }
                    }
                }
                else if (ScaleType == ChartScaleType.Logarithmic)
                {
                    ScaleInfo.RightMinValue = 1.0;
                }

                if (scaleInfo.RightMinValue == scaleInfo.RightMaxValue)
                {
                    if (ScaleType == ChartScaleType.Linear)
                    {
                        scaleInfo.RightMaxValue += 1.0;
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (scaleInfo.RightMaxValue == 1.0)
                        {
                            scaleInfo.RightMaxValue = scaleInfo.RightMaxValue * logarithmBase;
                        }
                        else
                        {
                            if (rightMin >= scaleInfo.RightMinValue)
                                scaleInfo.RightMaxValue = scaleInfo.RightMaxValue * logarithmBase;
                            else
                                scaleInfo.RightMinValue = scaleInfo.RightMinValue / logarithmBase;
                        }
                    }
                }
            }
            else
            {
                // A fixed range gives the right side the same MinValue and MaxValue as the left.
                if (ScaleType == ChartScaleType.Logarithmic)
                {
                    if (MaxValue <= 0)
                        MaxValue = leftMax;
                    if (MinValue <= 0)
                        MinValue = leftMin;
                }
                scaleInfo.RightMaxValue = MaxValue;
                scaleInfo.RightMinValue = MinValue;
            }
            range = 0.0;
            range = scaleInfo.RightMaxValue - scaleInfo.RightMinValue;
            if (range != 0.0)
            {
                // Right scaling and zero offset are derived exactly as for the left side, over the
                // same Y span.
                scaleInfo.RightScaling = range / (EndPoint.Y - StartPoint.Y);
                if (scaleInfo.RightMinValue < 0.0)
                {
                    if (scaleInfo.RightMaxValue < 0.0)
                    {
                        scaleInfo.RightZeroOffset = (scaleInfo.RightMaxValue - scaleInfo.RightMinValue) / scaleInfo.RightScaling;
                    }
                    else
                    {
                        scaleInfo.RightZeroOffset = Math.Abs(scaleInfo.RightMinValue) / scaleInfo.RightScaling;
                    }
                }
                else
                {
                    scaleInfo.RightZeroOffset = 0.0;
                }
            }
            return scaleInfo;
        }

        /// <summary>
        /// Recalculates ScaleInfo from the given PlotSettingsCollection for
        ///  Stacked Bar type of charts.
        /// </summary>
        /// <returns>return ScaleInfo</returns>
        protected ScaleInfo RecalcScaleInfoForStackedBarChart()
        {
            if (plotSettingsCollection == null)
                return null;

            // An existing ScaleInfo is reset through ScaleInfo.Reset instead of having its
            // counters cleared one by one as in the other routines.
            if (scaleInfo == null)
            {
                scaleInfo = new ScaleInfo();
            }
            else
                ScaleInfo.Reset();

            // An empty collection returns the new or reset ScaleInfo without any limits being
            // computed.
            if (plotSettingsCollection.Count == 0)
            {
                return scaleInfo;
            }
            List<double> minlist = new List<double>();
            List<double> maxlist = new List<double>();

            // Interleaved grouping keeps one total per category index, sized by the first plot's
            // item count. Its first plot must therefore be BarPlotSettings with a non-null item
            // list. Other groupings keep one total per plot.
            if (selectedGrouping == ChartDataGrouping.Interleaved)
            {
                BarPlotSettings bps = plotSettingsCollection[0] as BarPlotSettings;
                if (bps == null)
                    return null;

                int n = bps.Items.Count;
                for (int i = 0; i < n; i++)
                {
                    minlist.Add(0.0);
                    maxlist.Add(0.0);
                }
            }
            else
            {
                for (int i = 0; i < plotSettingsCollection.Count; i++)
                {
                    minlist.Add(0.0);
                    maxlist.Add(0.0);
                }
            }

            int plotCount = plotSettingsCollection.Count;
            // Every plot is summed, visible or not, and each must be BarPlotSettings, since a null
            // result of the as cast is dereferenced outside the try.
            for (int z = 0; z < plotCount; z++)
            {
                BarPlotSettings bps = plotSettingsCollection[z] as BarPlotSettings;

                int count = 0;
                scaleInfo.BarCount++;
                if (bps.Items != null)
                {
                    count = bps.Items.Count;
                }

                if (scaleInfo.MaxValueCount < count)
                {
                    scaleInfo.MaxValueCount = count;
                }

                for (int i = 0; i < count; i++)
                {
                    object y = bps.Items[i].ItemValueY;

                    try
                    {
                        double yy = 0.0;
                        // Null and DBNull values add nothing because yy stays 0, and a failed
                        // conversion drops the item through the catch.
                        if (y != null && y.GetType() != typeof(DBNull))
                        {
                            if (categoryType == ChartAxisCategoryType.DateTime)
                            {
                                if (y is DateTime)
                                {
                                    DateTime dtTemp = ((DateTime)y);
                                    yy = (double)dtTemp.ToOADate();
                                }
                                else
                                    yy = ChartValuesConverters.ObjectToDouble(y);
                            }
                            else
                                yy = ChartValuesConverters.ObjectToDouble(y);
                        }

                        // Linear stacks sum negatives and positives separately. With plots A = [3,
                        // -2] and B = [4, 1] interleaved, the minimum totals are [0, -2] and the
                        // maximum totals [7, 1], giving limits -2 and 7.
                        if (ScaleType == ChartScaleType.Linear)
                        {
                            if (yy < 0.0)
                            {
                                if (selectedGrouping == ChartDataGrouping.Interleaved)
                                {
                                    // An item index beyond the first plot's item count throws
                                    // inside the try, and that value is dropped.
                                    minlist[i] += yy;
                                }
                                else
                                {
                                    minlist[z] += yy;
                                }
                            }
                            else if(yy > 0.0)
                            {
                                if (selectedGrouping == ChartDataGrouping.Interleaved)
                                {
                                    maxlist[i] += yy;
                                }
                                else
                                {
                                    maxlist[z] += yy;
                                }
                            }
                        }
                        else if (ScaleType == ChartScaleType.Logarithmic)
                        {
                            // Logarithmic stacks take as minimum the first plot's value per
                            // category when interleaved, or each plot's first value otherwise.
                            // Every value is summed into the maximum.
                            if (selectedGrouping == ChartDataGrouping.Interleaved)
                            {
                                if (z == 0)
                                {
                                    minlist[i] = yy;
                                }
                                maxlist[i] += yy;
                            }
                            else
                            {
                                if (i == 0)
                                {
                                    minlist[z] += yy;
                                }
                                maxlist[z] += yy;
                            }
                        }
                    }
                    catch { }
                }
                scaleInfo.LeftScaledCount++;
                scaleInfo.PlotCount++;
            }

            try
            {
                // Min and Max throw on an empty list, e.g. when interleaving with a first plot of
                // no items. The reset limits are then kept.
                scaleInfo.LeftMinValue = minlist.Min();
                scaleInfo.LeftMaxValue = maxlist.Max();
            }
            catch { }

            // Rounding follows the category routine's rules, except that IsNormalized is not
            // consulted here.
            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                if (scaleInfo.LeftMaxValue != 0.0)
                {
                    if (scaleInfo.LeftMaxValue < 0.0)
                    {
                        scaleInfo.LeftMaxValue = 0.0;
                    }
                    else if (ScaleType == ChartScaleType.Linear)
                    {
                        ScaleInfo.LeftMaxValue = GetClosestMaxValue(ScaleInfo.LeftMaxValue);
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        ScaleInfo.LeftMaxValue = GetClosestLogValue(ScaleInfo.LeftMaxValue, LogarithmBase);
                    }
                }
                else if (ScaleType == ChartScaleType.Logarithmic)
                {
                    ScaleInfo.LeftMaxValue = 1.0;
                }

                if (scaleInfo.LeftMinValue != 0.0)
                {
                    if (ScaleType == ChartScaleType.Linear)
                    {
                        if (scaleInfo.LeftMinValue < 0.0)
                        {
                            scaleInfo.LeftMinValue = GetClosestMaxValue(-scaleInfo.LeftMinValue);
                            scaleInfo.LeftMinValue = -scaleInfo.LeftMinValue;
                        }
                        else
                        {
                            scaleInfo.LeftMinValue = 0.0;
                        }
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (scaleInfo.LeftMinValue < 1.0)
                        {
                            ScaleInfo.LeftMinValue = GetClosestLogValue(ScaleInfo.LeftMinValue, LogarithmBase);
                        }
                        else
                        {
                            ScaleInfo.LeftMinValue = 1.0;
                        }
                    }
                }
                else if (ScaleType == ChartScaleType.Logarithmic)
                {
                    ScaleInfo.LeftMinValue = 1.0;
                }

                if (scaleInfo.LeftMinValue == scaleInfo.LeftMaxValue)
                {
                    if (ScaleType == ChartScaleType.Linear)
                    {
                        scaleInfo.LeftMaxValue += 1.0;
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (scaleInfo.LeftMaxValue == 1.0)
                        {
                            scaleInfo.LeftMaxValue = scaleInfo.LeftMaxValue * logarithmBase;
                        }
                        else
                        {
                            if (minlist.Min() >= scaleInfo.LeftMinValue)
                                scaleInfo.LeftMaxValue = scaleInfo.LeftMaxValue * logarithmBase;
                            else
                                scaleInfo.LeftMinValue = scaleInfo.LeftMinValue / logarithmBase;
                        }
                    }
                }
            }
            else
            {
                // With a fixed range on a logarithmic axis, limits at or below 0 are replaced by
                // the largest total and the smallest minimum total.
                if (ScaleType == ChartScaleType.Logarithmic)
                {
                    if (MaxValue <= 0)
                        MaxValue = maxlist.Max();
                    if (MinValue <= 0)
                        MinValue = minlist.Min();
                }
                scaleInfo.LeftMaxValue = MaxValue;
                scaleInfo.LeftMinValue = MinValue;
            }
            // Linear example: limits -20..80 over 400 pixels give 0.25 units per pixel and a zero
            // offset of 80 pixels. Logarithmic stacks get offset 0.
            double range = scaleInfo.LeftMaxValue - scaleInfo.LeftMinValue;
            scaleInfo.LeftScaling = range / (EndPoint.Y - StartPoint.Y);
            if (ScaleType == ChartScaleType.Linear)
            {
                scaleInfo.LeftZeroOffset = (-scaleInfo.LeftMinValue)/scaleInfo.LeftScaling;
            }
            else if (ScaleType == ChartScaleType.Logarithmic)
            {
                scaleInfo.LeftZeroOffset = 0.0;
            }

            return scaleInfo;
        }

        /// <summary>
        /// Recalculates ScaleInfo from the given PlotSettingsCollection for
        ///  XY Plot type of charts.
        /// </summary>
        /// <returns>return ScaleInfo</returns>
        protected ScaleInfo RecalcScaleInfoForXYPlotChart()
        {
            if (plotSettingsCollection == null)
                return null;

            if (plotSettingsCollection.Count == 0)
            {
                if (scaleInfo == null)
                {
                    scaleInfo = new ScaleInfo();
                }
                return scaleInfo;
            }

            if (scaleInfo == null)
            {
                scaleInfo = new ScaleInfo();
            }
            else
            {
                scaleInfo.MaxValueCount = 0;
                scaleInfo.LeftScaledCount = 0;
                scaleInfo.RightScaledCount = 0;
                scaleInfo.XScaledCount = 0;
                scaleInfo.BarCount = 0;
                scaleInfo.PlotCount = 0;
            }

            double leftMax = double.NegativeInfinity;
            double leftMin = double.PositiveInfinity;
            double rightMax = double.NegativeInfinity;
            double rightMin = double.PositiveInfinity;
            double xMax = double.NegativeInfinity;
            double xMin = double.PositiveInfinity;
            foreach (PlotSettings ps in plotSettingsCollection)
            {
                if (ps.Visible == false)
                    continue;

                // Every visible plot must be LinePlotSettings. Each point supplies a y value for
                // its side and an x value for the shared x range.
                LinePlotSettings lps = (LinePlotSettings)ps;
                if (lps.Items.Count > scaleInfo.MaxValueCount)
                {
                    scaleInfo.MaxValueCount = lps.Items.Count;
                }

                for (int i = 0; i < lps.Items.Count; i++)
                {
                    object y = null;
                    y = lps.Items[i].ItemValueY;
                    object x = null;
                    x = lps.Items[i].ItemValueX;

                    // A point counts only if both x and y are present and neither is DBNull.
                    if (x != null && !(x is DBNull) && y != null && !(y is DBNull))
                    {
                        try
                        {
                            Double yy = 0.0;
                            // A failed y conversion is swallowed, leaving yy at 0 in the limits.
                            try
                            {
                                if (categoryType == ChartAxisCategoryType.DateTime)
                                {
                                    if (y is DateTime)
                                    {
                                        DateTime dtTemp = ((DateTime)y);
                                        yy = (double)dtTemp.ToOADate();
                                    }
                                    else
                                        yy = ChartValuesConverters.ObjectToDouble(y);
                                }
                                else
                                    yy = ChartValuesConverters.ObjectToDouble(y);
                            }
                            catch { }
                            if (ps.Axis == AxisLinePosition.Left)
                            {
                                // Side counters rise per point here, so only the very first point
                                // on a side replaces the infinite starting values.
                                if (i == 0 && scaleInfo.LeftScaledCount == 0)
                                {
                                    leftMax = yy;
                                    leftMin = yy;
                                }
                                else
                                {
                                    if (yy < leftMin)
                                        leftMin = yy;
                                    if (yy > leftMax)
                                        leftMax = yy;
                                }
                                scaleInfo.LeftScaledCount++;
                            }
                            else
                            {
                                if (i == 0 && scaleInfo.RightScaledCount == 0)
                                {
                                    rightMax = yy;
                                    rightMin = yy;
                                }
                                else
                                {
                                    if (yy < rightMin)
                                        rightMin = yy;
                                    if (yy > rightMax)
                                        rightMax = yy;
                                }
                                scaleInfo.RightScaledCount++;
                            }
                            scaleInfo.PlotCount++;
                        }
                        catch { continue; }

                        // The x value is converted under the same category type as y. A failed x
                        // conversion skips only that point's x contribution.
                        try
                        {
                            Double xx = 0.0;
                            if (categoryType == ChartAxisCategoryType.DateTime)
                            {
                                if (x is DateTime)
                                {
                                    DateTime dtTemp = (DateTime)x;
                                    xx = (double)dtTemp.ToOADate();
                                }
                                else
                                    xx = ChartValuesConverters.ObjectToDouble(x);
                            }
                            else
                                xx = ChartValuesConverters.ObjectToDouble(x);

                            if (i == 0 && scaleInfo.XScaledCount == 0)
                            {
                                xMin = xx;
                                xMax = xx;
                            }
                            else
                            {
                                if (xx < xMin)
                                    xMin = xx;
                                if (xx > xMax)
                                    xMax = xx;
                            }
                            scaleInfo.XScaledCount++;
                        }
                        catch
                        { }
                    }
                }
            }

            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                scaleInfo.LeftMaxValue = leftMax;
                scaleInfo.LeftMinValue = leftMin;
            }

            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                scaleInfo.RightMaxValue = rightMax;
                scaleInfo.RightMinValue = rightMin;
            }

            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                ScaleInfo.MaxXValue = xMax;
                ScaleInfo.MinXValue = xMin;
            }

            if (scaleInfo.LeftScaledCount == 0)
            {
                scaleInfo.LeftMaxValue = scaleInfo.RightMaxValue;
                scaleInfo.LeftMinValue = scaleInfo.RightMinValue;
            }
            else if (scaleInfo.RightScaledCount == 0)
            {
                scaleInfo.RightMaxValue = scaleInfo.LeftMaxValue;
                scaleInfo.RightMinValue = scaleInfo.LeftMinValue;
            }

            // The x limits are part of the no-data check, so a missing x range also zeroes every
            // limit.
            if (ScaleInfo.LeftMaxValue == Double.NegativeInfinity || ScaleInfo.LeftMinValue == Double.PositiveInfinity
                || ScaleInfo.RightMaxValue == Double.NegativeInfinity || ScaleInfo.RightMinValue == Double.PositiveInfinity
                || ScaleInfo.MaxXValue == Double.NegativeInfinity || ScaleInfo.MinXValue == Double.PositiveInfinity)
            {
                ScaleInfo.LeftMaxValue = 0.0;
                ScaleInfo.LeftMinValue = 0.0;
                ScaleInfo.RightMaxValue = 0.0;
                ScaleInfo.RightMinValue = 0.0;
                ScaleInfo.MaxXValue = 0.0;
                ScaleInfo.MinXValue = 0.0;
                return ScaleInfo;
            }

            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                if (scaleInfo.LeftMaxValue != 0.0)
                {
                    if (scaleInfo.LeftMaxValue < 0.0)
                    {
                        scaleInfo.LeftMaxValue = 0.0;
                    }
                    else if (ScaleType == ChartScaleType.Linear)
                    {
                        if (!IsNormalized)
                            ScaleInfo.LeftMaxValue = GetClosestMaxValue(ScaleInfo.LeftMaxValue);
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (!IsNormalized)
                            ScaleInfo.LeftMaxValue = GetClosestLogValue(ScaleInfo.LeftMaxValue, LogarithmBase);
                    }
                }
                else if (ScaleType == ChartScaleType.Logarithmic)
                {
                    ScaleInfo.LeftMaxValue = 1.0;
                }

                // Unlike the category routine, a negative minimum is rounded outward whatever the
                // scale type, while a positive linear minimum still drops to 0.
                if (scaleInfo.LeftMinValue != 0.0)
                {
                    if (scaleInfo.LeftMinValue < 0.0)
                    {
                        if(!IsNormalized)
                        {
                            scaleInfo.LeftMinValue = GetClosestMaxValue(-scaleInfo.LeftMinValue);
                            scaleInfo.LeftMinValue = -scaleInfo.LeftMinValue;
                        }
                    }
                    else if (ScaleType == ChartScaleType.Linear)
                    {
                        scaleInfo.LeftMinValue = 0.0;
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (scaleInfo.LeftMinValue < 1.0)
                        {
                            if (!IsNormalized)
                                ScaleInfo.LeftMinValue = GetClosestLogValue(ScaleInfo.LeftMinValue, LogarithmBase);
                        }
                        else
                        {
                            ScaleInfo.LeftMinValue = 1.0;
                        }
                    }
                }
                else if (ScaleType == ChartScaleType.Logarithmic)
                {
                    ScaleInfo.LeftMinValue = 1.0;
                }

                // Equal linear limits widen by 1 on both sides here, e.g. 5..5 becomes 4..6.
                if (scaleInfo.LeftMinValue == scaleInfo.LeftMaxValue)
                {
                    if (ScaleType == ChartScaleType.Linear)
                    {
                        scaleInfo.LeftMaxValue += 1.0;
                        scaleInfo.LeftMinValue -= 1.0;
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {   
                        if (scaleInfo.LeftMaxValue == 1.0)
                        {
                            scaleInfo.LeftMaxValue = scaleInfo.LeftMaxValue * logarithmBase;
                        }
                        else
                        {
                            if (leftMin >= scaleInfo.LeftMinValue)
                                scaleInfo.LeftMaxValue = scaleInfo.LeftMaxValue * logarithmBase;
                            else
                                scaleInfo.LeftMinValue = scaleInfo.LeftMinValue / logarithmBase;
                        }
                    }
                }
            }
            else
            {
                if (ScaleType == ChartScaleType.Logarithmic)
                {
                    if (MaxValue <= 0)
                        MaxValue = leftMax;
                    if (MinValue <= 0)
                        MinValue = leftMin;
                }
                scaleInfo.LeftMaxValue = MaxValue;
                scaleInfo.LeftMinValue = MinValue;
            }
            double range = 0.0;
            range = scaleInfo.LeftMaxValue - scaleInfo.LeftMinValue;
            if (range != 0.0)
            {
                // The zero offset is |min| divided by the scaling. Limits -100..-50 over 300
                // pixels give 100/(50/300) = 600 pixels, beyond the axis end.
                scaleInfo.LeftScaling = range / (EndPoint.Y - StartPoint.Y);
                if (scaleInfo.LeftMinValue < 0.0)
                {
                    scaleInfo.LeftZeroOffset = Math.Abs(scaleInfo.LeftMinValue) / scaleInfo.LeftScaling;
                }
                else
                {
                    scaleInfo.LeftZeroOffset = 0.0;
                }
            }

            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                if (scaleInfo.RightMaxValue != 0.0)
                {
                    if (scaleInfo.RightMaxValue < 0.0)
                    {
                        scaleInfo.RightMaxValue = 0.0;
                    }
                    else if (ScaleType == ChartScaleType.Linear)
                    {
                        if (!IsNormalized)
                            ScaleInfo.RightMaxValue = GetClosestMaxValue(ScaleInfo.RightMaxValue);
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (!IsNormalized)
                            ScaleInfo.RightMaxValue = GetClosestLogValue(ScaleInfo.RightMaxValue, LogarithmBase);
                    }
                }
                else if (ScaleType == ChartScaleType.Logarithmic)
                {
                    ScaleInfo.RightMaxValue = 1.0;
                }

                if (scaleInfo.RightMinValue != 0.0)
                {
                    if (scaleInfo.RightMinValue < 0.0)
                    {
                        if (!IsNormalized)
                        {
                            scaleInfo.RightMinValue = GetClosestMaxValue(-scaleInfo.RightMinValue);
                            scaleInfo.RightMinValue = -scaleInfo.RightMinValue;
                        }
                    }
                    else if (ScaleType == ChartScaleType.Linear)
                    {
                        scaleInfo.RightMinValue = 0.0;
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (scaleInfo.RightMinValue < 1.0)
                        {
                            if (!IsNormalized)
                                ScaleInfo.RightMinValue = GetClosestLogValue(ScaleInfo.RightMinValue, LogarithmBase);
                        }
                        else
                        {
                            ScaleInfo.RightMinValue = 1.0;
                        }
                    }
                }
                else if (ScaleType == ChartScaleType.Logarithmic)
                {
                    ScaleInfo.RightMinValue = 1.0;
                }

                if (scaleInfo.RightMinValue == scaleInfo.RightMaxValue)
                {
                    if (ScaleType == ChartScaleType.Linear)
                    {
                        scaleInfo.RightMaxValue += 1.0;
                        scaleInfo.RightMinValue -= 1.0;
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (scaleInfo.RightMaxValue == 1.0)
                        {
                            scaleInfo.RightMaxValue = scaleInfo.RightMaxValue * logarithmBase;
                        }
                        else
                        {
                            if (rightMin >= scaleInfo.RightMinValue)
                                scaleInfo.RightMaxValue = scaleInfo.RightMaxValue * logarithmBase;
                            else
                                scaleInfo.RightMinValue = scaleInfo.RightMinValue / logarithmBase;
                        }
                    }
                }
            }
            else
            {
                if (ScaleType == ChartScaleType.Logarithmic)
                {
                    if (MaxValue <= 0)
                        MaxValue = leftMax;
                    if (MinValue <= 0)
                        MinValue = leftMin;
                }
                scaleInfo.RightMaxValue = MaxValue;
                scaleInfo.RightMinValue = MinValue;
            }
            range = 0.0;
            range = scaleInfo.RightMaxValue - scaleInfo.RightMinValue;
            if (range != 0.0)
            {
                scaleInfo.RightScaling = range / (EndPoint.Y - StartPoint.Y);
                if (scaleInfo.RightMinValue < 0.0)
                {
                    scaleInfo.RightZeroOffset = Math.Abs(scaleInfo.RightMinValue) / scaleInfo.RightScaling;
                }
                else
                {
                    scaleInfo.RightZeroOffset = 0.0;
                }
            }

            // The x range is rounded only on logarithmic axes. A linear x range keeps its data
            // limits, apart from a negative maximum becoming 0 and equal limits being widened.
            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                if (scaleInfo.MaxXValue != 0.0)
                {
                    if (scaleInfo.MaxXValue < 0.0)
                    {
                        scaleInfo.MaxXValue = 0.0;
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (!IsNormalized)
                        {
                            ScaleInfo.MaxXValue = GetClosestLogValue(ScaleInfo.MaxXValue, LogarithmBase);
                            // Rounding the maximum of a logarithmic x axis also sets its minimum
                            // to 1, which the checks below then see.
                            scaleInfo.MinXValue = 1.0;
                        }
                    }
                }

                if (scaleInfo.MinXValue != 0.0)
                {
                    // Negative x minima are left as they are.
                    if (scaleInfo.MinXValue >= 0.0 && ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (scaleInfo.MinXValue < 1.0)
                        {
                            if (!IsNormalized)
                                ScaleInfo.MinXValue = GetClosestLogValue(ScaleInfo.MinXValue, LogarithmBase);
                        }
                        else
                        {
                            ScaleInfo.MinXValue = 1.0;
                        }
                    }
                }
                else if (ScaleType == ChartScaleType.Logarithmic)
                {
                    ScaleInfo.MinXValue = 1.0;
                }

                if (scaleInfo.MinXValue == scaleInfo.MaxXValue)
                {
                    if (ScaleType == ChartScaleType.Linear)
                    {
                        scaleInfo.MaxXValue += 1.0;
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (leftMin >= scaleInfo.MinXValue)
                            scaleInfo.MaxXValue = scaleInfo.MaxXValue * logarithmBase;
                        else
                            scaleInfo.MinXValue = scaleInfo.MinXValue / logarithmBase;
                    }
                }
            }
            else
            {
                if (ScaleType == ChartScaleType.Logarithmic)
                {
                    if (MaxValue <= 0)
                        MaxValue = leftMax;
                    if (MinValue <= 0)
                        MinValue = leftMin;
                }
                // With a fixed range, the x limits also come from MinValue and MaxValue, the same
                // values given to the y limits.
                scaleInfo.MaxXValue = MaxValue;
                scaleInfo.MinXValue = MinValue;
            }
            range = 0.0;
            range = scaleInfo.MaxXValue - scaleInfo.MinXValue;
            if (range != 0.0)
            {
                // XScaling is value units per pixel of the X span: a range of 0..50 over 500
                // pixels gives 0.1.
                scaleInfo.XScaling = range / (EndPoint.X - StartPoint.X);
            }
            return scaleInfo;
        }

        /// <summary>
        /// Recalculates ScaleInfo from the given PlotSettingsCollection for
        ///  Histogram type of charts.
        /// </summary>
        /// <returns>return ScaleInfo</returns>
        protected ScaleInfo RecalcScaleInfoForHistogramChart()
        {
            if (plotSettingsCollection == null)
                return null;

            if (plotSettingsCollection.Count == 0)
            {
                if (scaleInfo == null)
                {
                    scaleInfo = new ScaleInfo();
                }
                return scaleInfo;
            }

            if (scaleInfo == null)
            {
                scaleInfo = new ScaleInfo();
            }
            else
            {
                scaleInfo.MaxValueCount = 0;
                scaleInfo.LeftScaledCount = 0;
                scaleInfo.RightScaledCount = 0;
                scaleInfo.XScaledCount = 0;
                scaleInfo.BarCount = 0;
                scaleInfo.PlotCount = 0;
            }

            double leftMax = double.NegativeInfinity;
            double leftMin = double.PositiveInfinity;
            double rightMax = double.NegativeInfinity;
            double rightMin = double.PositiveInfinity;
            double xMax = double.NegativeInfinity;
            double xMin = double.PositiveInfinity;
            foreach (PlotSettings ps in plotSettingsCollection)
            {
                if (ps.Visible == false)
                    continue;

                // Every visible plot must be HistogramPlotSettings. Items carry plain doubles, so
                // a point is skipped only when either value is NaN.
                HistogramPlotSettings lps = (HistogramPlotSettings)ps;
                if (lps.Items.Count > scaleInfo.MaxValueCount)
                {
                    scaleInfo.MaxValueCount = lps.Items.Count;
                }

                for (int i = 0; i < lps.Items.Count; i++)
                {
                    if (double.IsNaN(lps.Items[i].ValueY) == false && double.IsNaN(lps.Items[i].ValueX) == false)
                    {
                        try
                        {
                            Double yy = lps.Items[i].ValueY;

                            // Only plots on the left contribute y values. The right side receives
                            // none and ends up mirroring the left limits.
                            if (ps.Axis == AxisLinePosition.Left)
                            {
                                if (i == 0 && scaleInfo.LeftScaledCount == 0)
                                {
                                    leftMax = yy;
                                    leftMin = yy;
                                }
                                else
                                {
                                    if (yy < leftMin)
                                        leftMin = yy;
                                    if (yy > leftMax)
                                        leftMax = yy;
                                }
                                scaleInfo.LeftScaledCount++;
                            }
                            scaleInfo.PlotCount++;
                        }
                        catch { continue; }

                        // Every accepted point, whatever its plot's side, widens the x range.
                        try
                        {
                            Double xx = lps.Items[i].ValueX;

                            if (i == 0 && scaleInfo.XScaledCount == 0)
                            {
                                xMin = xx;
                                xMax = xx;
                            }
                            else
                            {
                                if (xx < xMin)
                                    xMin = xx;
                                if (xx > xMax)
                                    xMax = xx;
                            }
                            scaleInfo.XScaledCount++;
                        }
                        catch { }
                    }
                }
            }

            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                scaleInfo.LeftMaxValue = leftMax;
                scaleInfo.LeftMinValue = leftMin;
            }

            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                scaleInfo.RightMaxValue = rightMax;
                scaleInfo.RightMinValue = rightMin;
            }

            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                ScaleInfo.MaxXValue = xMax;
                ScaleInfo.MinXValue = xMin;
            }

            // Because RightScaledCount stays 0, the right limits are copied from the left ones
            // before rounding and keep the raw data values.
            if (scaleInfo.LeftScaledCount == 0)
            {
                scaleInfo.LeftMaxValue = scaleInfo.RightMaxValue;
                scaleInfo.LeftMinValue = scaleInfo.RightMinValue;
            }
            else if (scaleInfo.RightScaledCount == 0)
            {
                scaleInfo.RightMaxValue = scaleInfo.LeftMaxValue;
                scaleInfo.RightMinValue = scaleInfo.LeftMinValue;
            }

            if (ScaleInfo.LeftMaxValue == Double.NegativeInfinity || ScaleInfo.LeftMinValue == Double.PositiveInfinity
                || ScaleInfo.RightMaxValue == Double.NegativeInfinity || ScaleInfo.RightMinValue == Double.PositiveInfinity
                || ScaleInfo.MaxXValue == Double.NegativeInfinity || ScaleInfo.MinXValue == Double.PositiveInfinity)
            {
                ScaleInfo.LeftMaxValue = 0.0;
                ScaleInfo.LeftMinValue = 0.0;
                ScaleInfo.RightMaxValue = 0.0;
                ScaleInfo.RightMinValue = 0.0;
                ScaleInfo.MaxXValue = 0.0;
                ScaleInfo.MinXValue = 0.0;
                return ScaleInfo;
            }

            // Left rounding follows the XY rules; this routine has no rounding block for the right
            // side.
            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                if (scaleInfo.LeftMaxValue != 0.0)
                {
                    if (scaleInfo.LeftMaxValue < 0.0)
                    {
                        scaleInfo.LeftMaxValue = 0.0;
                    }
                    else if (ScaleType == ChartScaleType.Linear)
                    {
                        if (!IsNormalized)
                            ScaleInfo.LeftMaxValue = GetClosestMaxValue(ScaleInfo.LeftMaxValue);
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (!IsNormalized)
                            ScaleInfo.LeftMaxValue = GetClosestLogValue(ScaleInfo.LeftMaxValue, LogarithmBase);
                    }
                }
                else if (ScaleType == ChartScaleType.Logarithmic)
                {
                    ScaleInfo.LeftMaxValue = 1.0;
                }

                if (scaleInfo.LeftMinValue != 0.0)
                {
                    if (scaleInfo.LeftMinValue < 0.0)
                    {
                        if (!IsNormalized)
                        {
                            scaleInfo.LeftMinValue = GetClosestMaxValue(-scaleInfo.LeftMinValue);
                            scaleInfo.LeftMinValue = -scaleInfo.LeftMinValue;
                        }
                    }
                    else if (ScaleType == ChartScaleType.Linear)
                    {
                        scaleInfo.LeftMinValue = 0.0;
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (scaleInfo.LeftMinValue < 1.0)
                        {
                            if (!IsNormalized)
                                ScaleInfo.LeftMinValue = GetClosestLogValue(ScaleInfo.LeftMinValue, LogarithmBase);
                        }
                        else
                        {
                            ScaleInfo.LeftMinValue = 1.0;
                        }
                    }
                }
                else if (ScaleType == ChartScaleType.Logarithmic)
                {
                    ScaleInfo.LeftMinValue = 1.0;
                }

                if (scaleInfo.LeftMinValue == scaleInfo.LeftMaxValue)
                {
                    if (ScaleType == ChartScaleType.Linear)
                    {
                        scaleInfo.LeftMaxValue += 1.0;
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (scaleInfo.LeftMinValue == 1.0)
                        {
                            scaleInfo.LeftMaxValue = scaleInfo.LeftMaxValue * logarithmBase;
                        }
                        else
                        {
                            if (leftMin >= scaleInfo.LeftMinValue)
                                scaleInfo.LeftMaxValue = scaleInfo.LeftMaxValue * logarithmBase;
                            else
                                scaleInfo.LeftMinValue = scaleInfo.LeftMinValue / logarithmBase;
                        }
                    }
                }
            }
            else
            {
                if (ScaleType == ChartScaleType.Logarithmic)
                {
                    if (MaxValue <= 0)
                        MaxValue = leftMax;
                    if (MinValue <= 0)
                        MinValue = leftMin;
                }
                scaleInfo.LeftMaxValue = MaxValue;
                scaleInfo.LeftMinValue = MinValue;
            }
            double range = 0.0;
            range = scaleInfo.LeftMaxValue - scaleInfo.LeftMinValue;
            if (range != 0.0)
            {
                scaleInfo.LeftScaling = range / (EndPoint.Y - StartPoint.Y);
                if (scaleInfo.LeftMinValue < 0.0)
                {
                    scaleInfo.LeftZeroOffset = Math.Abs(scaleInfo.LeftMinValue) / scaleInfo.LeftScaling;
                }
                else
                {
                    scaleInfo.LeftZeroOffset = 0.0;
                }
            }

            if (axisAutoFixPlottingRange && !IsZoomRectangleMode)
            {
                if (scaleInfo.MaxXValue != 0.0)
                {
                    if (scaleInfo.MaxXValue < 0.0)
                    {
                        scaleInfo.MaxXValue = 0.0;
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (!IsNormalized)
                            ScaleInfo.MaxXValue = GetClosestLogValue(ScaleInfo.MaxXValue, LogarithmBase);
                    }
                }

                // A positive x minimum below 1 on a logarithmic axis is rounded down. From 1
                // upward it is kept as it is, whereas the XY routine sets it to 1.
                if (scaleInfo.MinXValue != 0.0)
                {
                    if (scaleInfo.MinXValue >= 0.0 && ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (scaleInfo.MinXValue < 1.0 && !IsNormalized)
                                ScaleInfo.MinXValue = GetClosestLogValue(ScaleInfo.MinXValue, LogarithmBase);
                    }
                }
                else if (ScaleType == ChartScaleType.Logarithmic)
                {
                    ScaleInfo.MinXValue = 1.0;
                }

                if (scaleInfo.MinXValue == scaleInfo.MaxXValue)
                {
                    if (ScaleType == ChartScaleType.Linear)
                    {
                        scaleInfo.MaxXValue += 1.0;
                    }
                    else if (ScaleType == ChartScaleType.Logarithmic)
                    {
                        if (leftMin >= scaleInfo.MinXValue)
                            scaleInfo.MaxXValue = scaleInfo.MaxXValue * logarithmBase;
                        else
                            scaleInfo.MinXValue = scaleInfo.MinXValue / logarithmBase;
                    }
                }
            }
            else
            {
                if (ScaleType == ChartScaleType.Logarithmic)
                {
                    if (MaxValue <= 0)
                        MaxValue = leftMax;
                    if (MinValue <= 0)
                        MinValue = leftMin;
                }
                scaleInfo.MaxXValue = MaxValue;
                scaleInfo.MinXValue = MinValue;
            }
            range = 0.0;
            range = scaleInfo.MaxXValue - scaleInfo.MinXValue;
            if (range != 0.0)
            {
                // Same x scaling as the XY routine: value units per pixel of the X span.
                scaleInfo.XScaling = range / (EndPoint.X - StartPoint.X);
            }
            return scaleInfo;
        }

        #endregion Protected methods
    }
    #endregion
}
