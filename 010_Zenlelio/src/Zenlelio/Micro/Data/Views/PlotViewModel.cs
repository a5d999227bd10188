/*
 * Holds the state of a series settings panel and moves it between the panel and the selected plot
 * series of a chart. Most settings come as three parts: a typed value, a selected list entry and a
 * list of choices. The entry setters unbox the chosen entry's value into the typed property, which
 * raises the change notification. InitFromSelectedPlots or AttachPlot load values from plot
 * settings, often by writing fields directly so that no notification fires. UpdateChart pushes a
 * change back: it dispatches on the chart type, reads the value by name through GetProperty and
 * passes it to SetProperty on every selected series.
 */
namespace Zenlelio.Micro.Data.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    using Zenlelio.Micro.Graphics;

    /// <summary>
    /// Encapsulates the viewmodel data of the plot series settings.
    /// </summary>
    [Micro.Reflection.DataContextEntryAttribute("PlotViewModel")]
    public class PlotViewModel : BindableObject
    {
        /// <summary>
        /// Copied from the loaded plot settings. The Key and Name setters call Equals on the stored
        /// string, so this field must not be null when either setter runs.
        /// </summary>
        private string key = string.Empty;

        private string name = string.Empty;

        /// <summary>
        /// Typed half of the plot type choice. The constructor starts it at Bar to match the first
        /// entry of plotTypeItems, and the loaders overwrite it from the series settings.
        /// </summary>
        private CategoryPlotType plotType = CategoryPlotType.Bar;

        /// <summary>
        /// Selected entry of plotTypeItems. The loaders assign it directly after a GetAtValue
        /// lookup, so it changes without pushing anything into PlotType or raising a notification.
        /// </summary>
        private MetadataListItem plotTypeItem;

        /// <summary>
        /// Choice list for the plot type. The loaders replace it with a new collection for each
        /// chart type: Bar and Line for category charts, Line and Scatter for XY charts, and a
        /// single Pie or Donut entry.
        /// </summary>
        private MetadataListItemCollection plotTypeItems;

        /// <summary>
        /// Y axis the series is drawn against. UpdateCategoryChart and UpdateXYChart also switch
        /// the chart's left and right axes on or off from this value.
        /// </summary>
        private AxisLinePosition axis;

        private MetadataListItem axisItem;

        private MetadataListItemCollection axisItems;

        /// <summary>
        /// Series visibility. Its choice list holds Yes for true and No for false, so each bool
        /// maps to exactly one entry.
        /// </summary>
        private bool visible;

        private MetadataListItem visibleItem;

        private MetadataListItemCollection visibleItems;

        /// <summary>
        /// Series colour, which starts as the shared transparent brush. The SeriesColor getter
        /// applies the opacity to any brush except that exact instance, so the default stays
        /// untouched.
        /// </summary>
        private Brush seriesColor = Brushes.Transparent;

        private bool showValues;

        private bool showPercent;

        private bool showCaption = true;

        /// <summary>
        /// Line fill style. Its choice list offers the six hatch patterns plus Solid and None.
        /// </summary>
        private FillStyle lineFillStyle = FillStyle.None;

        /// <summary>
        /// Created with the field and filled in the constructor. Each time SeriesColor is set while
        /// PlotType is Line, the list is cleared and refilled with preview brushes in the new
        /// colour.
        /// </summary>
        private MetadataListItemCollection lineFillStyleListItems = new MetadataListItemCollection();

        private MetadataListItem lineFillStyleListItem;

        /// <summary>
        /// Opacity that the SeriesColor getter stamps onto the series brush, on the WPF scale from
        /// 0 (transparent) to 1 (opaque). At the default 0.5, a red series colour is returned at
        /// half strength.
        /// </summary>
        private double areaAppearanceOpacity = 0.5;

        /// <summary>
        /// Line width in pixels. Its choice list offers only multiples of 0.25 from 0.25 to 10, so
        /// only values on that grid have a matching entry.
        /// </summary>
        private double strokeThickness = 1.0;

        private MetadataListItem strokeThicknessListItem;

        private MetadataListItemCollection strokeThicknessListItems;

        /// <summary>
        /// Width of the standard deviation bar lines, kept on the same 0.25 to 10 pixel grid as the
        /// line width.
        /// </summary>
        private double stDevStrokeThickness = 1.0;

        // Stores line width stuff for StDev bar
        private MetadataListItem stDevStrokeThicknessListItem;

        private MetadataListItemCollection stDevStrokeThicknessListItems;

        /// <summary>
        /// Width of the error bar lines, kept on the same 0.25 to 10 pixel grid as the other two
        /// widths.
        /// </summary>
        private double stErrStrokeThickness = 1.0;

        private MetadataListItem stErrStrokeThicknessListItem;

        private MetadataListItemCollection stErrStrokeThicknessListItems;

        /// <summary>
        /// Line draw style for line series. For bar series, InitFromSelectedPlots loads the bar's
        /// border style into this field, so the one picker serves both.
        /// </summary>
        private LineDrawStyle lineStyle = LineDrawStyle.Solid;

        private MetadataListItem lineStyleListItem;

        private MetadataListItemCollection lineStyleListItems;

        /// <summary>
        /// Position of value labels for bar and line series. The default AboveVertical matches
        /// entry 1 of valuesTextDirectionListItems, the entry the constructor selects.
        /// </summary>
        private ValuesTextPosition selectedTextDirection = ValuesTextPosition.AboveVertical;

        private MetadataListItem valuesTextDirectionListItem;

        private MetadataListItemCollection valuesTextDirectionListItems;

        private MetadataListItem seriesValuesTextDirectionListItem;

        private MetadataListItemCollection seriesValuesTextDirectionListItems;

        /// <summary>
        /// Position of series value labels on bar series. The default InsideHorizontal matches
        /// entry 0 of seriesValuesTextDirectionListItems, the entry the constructor selects.
        /// </summary>
        private SeriesValuesTextPosition selectedSeriesTextDirection = SeriesValuesTextPosition.InsideHorizontal;

        /// <summary>
        /// False means automatic marker type and true means fixed. MarkerTypeAuto and
        /// MarkerTypeFixed toggle it.
        /// </summary>
        private bool showMarkerType = false;

        private bool showMarker = true;

        /// <summary>
        /// Marker form kept as a plain number and passed through as is. No list in this class maps
        /// it to names.
        /// </summary>
        private int selectedMarkTypeForm;

        private int markTypeSize = 4;

        /// <summary>
        /// True means decimal places are chosen automatically. DecimalPlacesAuto and
        /// DecimalPlacesFixed toggle it, and decimalPlaces holds the count, 3 by default.
        /// </summary>
        private bool autoFixDecimalPlaces = true;

        private int decimalPlaces = 3;

        private bool valuesWithZeros;

        /// <summary>
        /// Border line style of bar series. It is copied in from BarPlotSettings and written back
        /// by name through GetProperty.
        /// </summary>
        private LineDrawStyle borderStyle;

        /// <summary>
        /// Fill style for bar series. The loaders also store a pie or donut slice's SliceFillStyle
        /// here, so slices share the bar fill picker.
        /// </summary>
        private FillStyle barFillStyle;

        private MetadataListItemCollection barFillStyleListItems = new MetadataListItemCollection();

        private MetadataListItem barFillStyleListItem;

        private bool drawHighBarInBack;

        /// <summary>
        /// Overlap and gap factors of the bars. Only the bar branches of the loaders read them from
        /// the settings.
        /// </summary>
        private double barOverlapFactor;

        private double barGapFactor;

        private bool showSeriesName;

        /// <summary>
        /// Pie geometry: start angle, explosion and radius, with the radius defaulting to 100. Only
        /// the slice branches of the loaders read these from the settings.
        /// </summary>
        private double pieStartAngle;

        private double pieExplosion;

        private double pieRadius = 100.0;

        /// <summary>
        /// Donut hole size, 10 by default. Neither loader reads it from the settings, so it changes
        /// only through its setter.
        /// </summary>
        private int donutHoleSize = 10;

        private MetadataListItem pieValuesTextDirectionListItem;

        private MetadataListItemCollection pieValuesTextDirectionListItems;

        /// <summary>
        /// Position of pie value labels. Until a slice series is loaded, it holds the enum's
        /// default value.
        /// </summary>
        private PieValuesTextPosition selectedPieValuesTextDirection;

        /// <summary>
        /// Choice lists for the error bar and standard deviation types. Both are created here and
        /// replaced with filled collections in the constructor.
        /// </summary>
        private MetadataListItemCollection errorBarsItems = new MetadataListItemCollection();

        private MetadataListItemCollection stDevItems = new MetadataListItemCollection();

        /// <summary>
        /// Error bar type: None, OneSided or BothSides. The loaders set it through the property, so
        /// loading raises a notification.
        /// </summary>
        private StDevErrorBarsType errorBars = StDevErrorBarsType.None;

        private MetadataListItem errorBarsItem;

        private StDevErrorBarsType stDev = StDevErrorBarsType.None;

        private MetadataListItem stDevItem;

        /// <summary>
        /// Choice lists for the source of the bar values: Fixed or FromColumns, one list for
        /// standard deviation and one for error bars.
        /// </summary>
        private MetadataListItemCollection sourceForValuesStDevItems = new MetadataListItemCollection();

        private MetadataListItemCollection sourceForValuesErrBarsItems = new MetadataListItemCollection();

        /// <summary>
        /// User-entered magnitudes for the standard deviation and error bars, both 100 by default.
        /// They are copied from bar or line settings on load.
        /// </summary>
        private double stDevValue = 100.0;

        private double errorBarsValue = 100.0;

        /// <summary>
        /// Colours of the standard deviation and error bar lines, white by default. Their setters
        /// store the brush as given, with no cloning or opacity handling.
        /// </summary>
        private Brush stDevLineColor = Brushes.White;

        private Brush stErrLineColor = Brushes.White;

        /// <summary>
        /// Whether the standard deviation and error bars end in caps. Both default to true.
        /// </summary>
        private bool stDevBarsWithCaps = true;

        private bool stErrBarsWithCaps = true;

        private SourceForValuesType sourceForValuesStDev;

        private SourceForValuesType sourceForValuesErrBars;

        private MetadataListItem sourceForValuesStDevItem;

        private MetadataListItem sourceForValuesErrBarsItem;

        /// <summary>
        /// Master switch for showing standard deviation and error bars together. It is read from
        /// the base PlotSettings on load.
        /// </summary>
        private bool showStDevAndErr;

        /// <summary>
        /// Initializes a new instance of the PlotViewModel class.
        /// </summary>
        public PlotViewModel()
        {
            // Area and bar plot type items
            this.plotTypeItems = new MetadataListItemCollection();
            // Labels come from Localizer, with the English text as the fallback. The loaders
            // rebuild the same two entries whenever they replace this list for a category chart.
            string barSetting = Localizer.Instance.GetString("SeriesSettingsControl_Bar", "Bar");
            string lineSetting = Localizer.Instance.GetString("SeriesSettingsControl_Line", "Line");
            this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Bar, barSetting));
            this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Line, lineSetting));
            // Entry 0 is Bar, the same as the plotType value set on the next line, so the picker
            // and the value agree from the start.
            this.plotTypeItem = this.plotTypeItems[0];
            this.plotType = CategoryPlotType.Bar;

            // Axis items
            this.axisItems = new MetadataListItemCollection();
            string leftYAxisSetting = Localizer.Instance.GetString("SeriesSettingsControl_LeftYAxis", "Left Y Axis");
            string rigthYAxisSetting = Localizer.Instance.GetString("SeriesSettingsControl_RightYAxis", "Right Y Axis");
            // Entry values are boxed AxisLinePosition values. AxisItem's setter unboxes them into
            // Axis, and GetAtValue can find an entry from an axis value.
            this.axisItems.Add(new MetadataListItem(AxisLinePosition.Left, leftYAxisSetting));
            this.axisItems.Add(new MetadataListItem(AxisLinePosition.Right, rigthYAxisSetting));
            this.axisItem = this.axisItems[0];
            this.axis = AxisLinePosition.Left;

            // Visible items
            this.visibleItems = new MetadataListItemCollection();
            string yesSetting = Localizer.Instance.GetString("SeriesSettingsControl_Yes", "Yes");
            string noSetting = Localizer.Instance.GetString("SeriesSettingsControl_No", "No");
            // Entry values are boxed bools. VisibleItem's setter unboxes them straight into
            // Visible, and GetAtValue finds the entry for true or false.
            this.visibleItems.Add(new MetadataListItem(true, yesSetting));
            this.visibleItems.Add(new MetadataListItem(false, noSetting));
            this.visibleItem = this.visibleItems[0];
            this.visible = true;

            // For Line fill style: the fulll list include non-solid styles and None style
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.UpwardsDiagonal, "Upwards Diagonal", "OverlayFormatChooser_UpwardsDiagonal"));
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.Cross, "Cross", "OverlayFormatChooser_Cross"));
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.DiagonalCross, "Diagonal Cross", "OverlayFormatChooser_DiagonalCross"));
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.DownwardsDiagonal, "Downwards Diagonal", "OverlayFormatChooser_DownwardsDiagonal"));
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.HorizontalLine, "Horizontal Line", "OverlayFormatChooser_HorizontalLine"));
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.VerticalLine, "Vertical Line", "OverlayFormatChooser_VerticalLine"));
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.Solid, "Solid", "OverlayFormatChooser_Solid"));
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.None, "None", "OverlayFormatChooser_None"));
            // Index 6 is the Solid entry.
            this.lineFillStyleListItem = this.lineFillStyleListItems[6];

            // For Bar fill style
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.UpwardsDiagonal, "Upwards Diagonal", "OverlayFormatChooser_UpwardsDiagonal"));
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.Cross, "Cross", "OverlayFormatChooser_Cross"));
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.DiagonalCross, "Diagonal Cross", "OverlayFormatChooser_DiagonalCross"));
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.DownwardsDiagonal, "Downwards Diagonal", "OverlayFormatChooser_DownwardsDiagonal"));
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.HorizontalLine, "Horizontal Line", "OverlayFormatChooser_HorizontalLine"));
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.VerticalLine, "Vertical Line", "OverlayFormatChooser_VerticalLine"));
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.Solid, "Solid", "OverlayFormatChooser_Solid"));
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.None, "None", "OverlayFormatChooser_None"));
            // Index 6 is the Solid entry here as well. Its value is FillStyle.Solid, while the
            // barFillStyle field still holds the enum default.
            this.barFillStyleListItem = this.barFillStyleListItems[6];

            // Series customize text position items
            this.seriesValuesTextDirectionListItems = new MetadataListItemCollection();
            // The third argument of each entry is a resource key. Each value is a boxed
            // SeriesValuesTextPosition, so SeriesValuesTextDirectionListItem can unbox it.
            this.seriesValuesTextDirectionListItems.Add(new MetadataListItem(SeriesValuesTextPosition.InsideHorizontal, "Inside Horizontal", "BarChartSettingsControl_InsideHorizontal"));
            this.seriesValuesTextDirectionListItems.Add(new MetadataListItem(SeriesValuesTextPosition.InsideVertical, "Inside Vertical", "BarChartSettingsControl_InsideVertical"));
            this.seriesValuesTextDirectionListItems.Add(new MetadataListItem(SeriesValuesTextPosition.OutsideLeftCenter, "Outside Left Center", "BarChartSettingsControl_OutsideLeftCenter"));
            this.seriesValuesTextDirectionListItems.Add(new MetadataListItem(SeriesValuesTextPosition.OutsideRightCenter, "Outside Right Center", "BarChartSettingsControl_OutsideRightCenter"));
            this.seriesValuesTextDirectionListItem = this.seriesValuesTextDirectionListItems[0];

            // Values text position items
            this.valuesTextDirectionListItems = new MetadataListItemCollection();
            this.valuesTextDirectionListItems.Add(new MetadataListItem(ValuesTextPosition.AboveHorizontal, "Above Horizontal", "LineChartSettingsControl_AboveHorizontal"));
            this.valuesTextDirectionListItems.Add(new MetadataListItem(ValuesTextPosition.AboveVertical, "Above Vertical", "LineChartSettingsControl_AboveVertical"));
            this.valuesTextDirectionListItems.Add(new MetadataListItem(ValuesTextPosition.InsideVertical, "Inside Vertical", "LineChartSettingsControl_InsideVertical"));
            this.valuesTextDirectionListItems.Add(new MetadataListItem(ValuesTextPosition.Stacked, "Stacked", "LineChartSettingsControl_Stacked"));
            // Index 1 is AboveVertical, the same as the selectedTextDirection default.
            this.valuesTextDirectionListItem = this.valuesTextDirectionListItems[1];

            // Line and stDev width items
            this.strokeThicknessListItems = new MetadataListItemCollection();
            // Steps of 0.25 are exact in binary floating point, so the loop produces 40 values
            // (0.25, 0.5, …, 10.0) with no drift and stops exactly at 10.0. Entry n holds (n + 1)
            // × 0.25; for example, index 3 is 1.0.
            for (double i = 0.25; i <= 10.0; i += 0.25)
            {
                // The label uses double.ToString with the current culture. It reads "0.25 px" in
                // English but "0,25 px" under a culture with a decimal comma.
                this.strokeThicknessListItems.Add(new MetadataListItem(i, i.ToString() + " px"));
            }

            // Entry 0 is 0.25 px.
            this.strokeThicknessListItem = this.strokeThicknessListItems[0];

            // A separate collection with the same values as the line width list, so each width
            // picker has its own entries and selection.
            this.stDevStrokeThicknessListItems = new MetadataListItemCollection();
            for (double i = 0.25; i <= 10.0; i += 0.25)
            {
                this.stDevStrokeThicknessListItems.Add(new MetadataListItem(i, i.ToString() + " px"));
            }

            this.stDevStrokeThicknessListItem = this.stDevStrokeThicknessListItems[0];

            this.stErrStrokeThicknessListItems = new MetadataListItemCollection();
            for (double i = 0.25; i <= 10.0; i += 0.25)
            {
                this.stErrStrokeThicknessListItems.Add(new MetadataListItem(i, i.ToString() + " px"));
            }

            this.stErrStrokeThicknessListItem = this.stErrStrokeThicknessListItems[0];

            // Line style items
            this.lineStyleListItems = new MetadataListItemCollection();
            // The first four entries carry the dash array from SharedResources.GetDashStyle so the
            // picker can preview each pattern. None gets no dash array.
            this.lineStyleListItems.Add(new MetadataListItem(LineDrawStyle.Solid, "Solid", "ImageOverlayAppearanceOptionsControl_LineStyleSolid", SharedResources.GetDashStyle(LineDrawStyle.Solid).Dashes));
            this.lineStyleListItems.Add(new MetadataListItem(LineDrawStyle.Dash, "Dash", "ImageOverlayAppearanceOptionsControl_LineStyleDash", SharedResources.GetDashStyle(LineDrawStyle.Dash).Dashes));
            this.lineStyleListItems.Add(new MetadataListItem(LineDrawStyle.Dot, "Dot", "ImageOverlayAppearanceOptionsControl_LineStyleDot", SharedResources.GetDashStyle(LineDrawStyle.Dot).Dashes));
            this.lineStyleListItems.Add(new MetadataListItem(LineDrawStyle.DashDot, "DashDot", "ImageOverlayAppearanceOptionsControl_LineStyleDashDot", SharedResources.GetDashStyle(LineDrawStyle.DashDot).Dashes));
            this.lineStyleListItems.Add(new MetadataListItem(LineDrawStyle.None, "None", "ImageOverlayAppearanceOptionsControl_LineStyleNone"));
            this.lineStyleListItem = this.lineStyleListItems[0];

            // Pie values tdirection item
            this.pieValuesTextDirectionListItems = new MetadataListItemCollection();
            this.pieValuesTextDirectionListItems.Add(new MetadataListItem(PieValuesTextPosition.Outside, "Outside ", "PieChartSettingsControl_Outside"));
            this.pieValuesTextDirectionListItems.Add(new MetadataListItem(PieValuesTextPosition.Center, "Center ", "PieChartSettingsControl_Center"));
            this.pieValuesTextDirectionListItems.Add(new MetadataListItem(PieValuesTextPosition.Inside, "Inside ", "PieChartSettingsControl_Inside"));
            // Index 1 is Center.
            this.pieValuesTextDirectionListItem = this.pieValuesTextDirectionListItems[1];

            // Source for values of StDev
            this.sourceForValuesStDevItems = new MetadataListItemCollection();
            // These two localized labels are shared by the standard deviation and error bar source
            // lists. Each list still gets its own MetadataListItem objects.
            string fixedState = Localizer.Instance.GetString("ChartErrorBarsControl_Fixed", "Fixed");
            string formColumns = Localizer.Instance.GetString("ChartErrorBarsControl_FromColumns", "From Columns");
            this.sourceForValuesStDevItems.Add(new MetadataListItem(SourceForValuesType.Fixed, fixedState));
            this.sourceForValuesStDevItems.Add(new MetadataListItem(SourceForValuesType.FromColumns, formColumns));
            this.sourceForValuesStDevItem = this.sourceForValuesStDevItems[0];

            // Source for values of error bars
            this.sourceForValuesErrBarsItems = new MetadataListItemCollection();
            this.sourceForValuesErrBarsItems.Add(new MetadataListItem(SourceForValuesType.Fixed, fixedState));
            this.sourceForValuesErrBarsItems.Add(new MetadataListItem(SourceForValuesType.FromColumns, formColumns));
            this.sourceForValuesErrBarsItem = this.sourceForValuesErrBarsItems[0];

            // EBType
            this.errorBarsItems = new MetadataListItemCollection();
            // The three labels are built once and reused for both the error bar list and the
            // standard deviation list.
            string noneErrBar = Localizer.Instance.GetString("ChartErrorBarsControl_None", "None");
            string oneSidedErrBar = Localizer.Instance.GetString("ChartErrorBarsControl_OneSided", "One Sided");
            string twoSidedErrBar = Localizer.Instance.GetString("ChartErrorBarsControl_TwoSided", "Two Sided");
            this.errorBarsItems.Add(new MetadataListItem(StDevErrorBarsType.None, noneErrBar));
            this.errorBarsItems.Add(new MetadataListItem(StDevErrorBarsType.OneSided, oneSidedErrBar));
            this.errorBarsItems.Add(new MetadataListItem(StDevErrorBarsType.TwoSided, twoSidedErrBar));
            this.errorBarsItem = this.errorBarsItems[0];

            // STDEV
            this.stDevItems = new MetadataListItemCollection();
            // Same values and labels as errorBarsItems but a separate collection, so each picker
            // keeps its own selection.
            this.stDevItems.Add(new MetadataListItem(StDevErrorBarsType.None, noneErrBar));
            this.stDevItems.Add(new MetadataListItem(StDevErrorBarsType.OneSided, oneSidedErrBar));
            this.stDevItems.Add(new MetadataListItem(StDevErrorBarsType.TwoSided, twoSidedErrBar));
            this.stDevItem = this.stDevItems[0];
        }

        /// <summary>
        /// Gets or sets key
        /// </summary>
        public string Key
        {
            get
            {
                return this.key;
            }

            set
            {
                // Re-setting the same text raises no notification. The call is made on the stored
                // string, so that string must not be null.
                if (!this.key.Equals(value))
                {
                    this.key = value;
                    this.OnPropertyChanged("Key");
                }
            }
        }

        /// <summary>
        /// Gets or sets name
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                // Same rule as Key: equal text is ignored, and the stored name must not be null.
                if (!this.name.Equals(value))
                {
                    this.name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Gets or sets plot type
        /// </summary>
        public CategoryPlotType PlotType
        {
            get
            {
                return this.plotType;
            }

            set
            {
                // Notifies only on a real change. PlotTypeItem's setter reaches this path, while
                // the loaders write the field directly or go through this setter.
                if (this.plotType != value)
                {
                    this.plotType = value;
                    this.OnPropertyChanged("PlotType");
                }
            }
        }

        /// <summary>
        /// Gets or sets plot type item
        /// </summary>
        public MetadataListItem PlotTypeItem
        {
            get
            {
                return this.plotTypeItem;
            }

            set
            {
                // When no entry is selected yet, a copy built from the given entry's value and
                // text is stored, and neither PlotType nor any notification changes. A null value
                // is ignored in every case.
                if (this.plotTypeItem == null && value != null)
                {
                    this.plotTypeItem = new MetadataListItem(value.Value, value.Text);
                }
                else if (value != null)
                {
                    // Only an entry that differs by Equals goes on. It is stored, unboxed into
                    // PlotType (which raises PlotType changed), and then PlotTypeItem changed is
                    // raised, in that order.
                    if (!this.plotTypeItem.Equals(value))
                    {
                        this.plotTypeItem = value;
                        // The cast unboxes, so the entry's value must be a boxed CategoryPlotType.
                        // Every entry in plotTypeItems is built that way.
                        this.PlotType = (CategoryPlotType)this.plotTypeItem.Value;

                        this.OnPropertyChanged("PlotTypeItem");
                    }
                }
            }
        }

        /// <summary>
        /// Gets plot type items
        /// </summary>
        public MetadataListItemCollection PlotTypeItems
        {
            get
            {
                return this.plotTypeItems;
            }
        }

        /// <summary>
        /// Gets or sets axis
        /// </summary>
        public AxisLinePosition Axis
        {
            get
            {
                return this.axis;
            }

            set
            {
                if (this.axis != value)
                {
                    this.axis = value;
                    this.OnPropertyChanged("Axis");
                }
            }
        }

        /// <summary>
        /// Gets or sets axis item
        /// </summary>
        public MetadataListItem AxisItem
        {
            get
            {
                return this.axisItem;
            }

            set
            {
                // Same pattern as PlotTypeItem: the first entry is stored as a copy with no side
                // effects, later entries that differ update Axis and notify, and null is ignored.
                if (this.axisItem == null && value != null)
                {
                    this.axisItem = new MetadataListItem(value.Value, value.Text);
                }
                else if (value != null)
                {
                    if (!this.axisItem.Equals(value))
                    {
                        this.axisItem = value;
                        // The entry value must be a boxed AxisLinePosition. The cast throws
                        // InvalidCastException for any other type.
                        this.Axis = (AxisLinePosition)this.axisItem.Value;

                        this.OnPropertyChanged("AxisItem");
                    }
                }
            }
        }

        /// <summary>
        /// Gets axis items
        /// </summary>
        public MetadataListItemCollection AxisItems
        {
            get
            {
                return this.axisItems;
            }
        }

        /// <summary>
        /// Gets or sets whether is visible or not
        /// </summary>
        public bool Visible
        {
            get
            {
                return this.visible;
            }

            set
            {
                if (this.visible != value)
                {
                    this.visible = value;
                    this.OnPropertyChanged("Visible");
                }
            }
        }

        /// <summary>
        /// Gets or sets visible item
        /// </summary>
        public MetadataListItem VisibleItem
        {
            get
            {
                return this.visibleItem;
            }

            set
            {
                // Same pattern as PlotTypeItem. Picking No unboxes false into Visible and raises
                // Visible changed before VisibleItem changed.
                if (this.visibleItem == null && value != null)
                {
                    this.visibleItem = new MetadataListItem(value.Value, value.Text);
                }
                else if (value != null)
                {
                    if (!this.visibleItem.Equals(value))
                    {
                        this.visibleItem = value;
                        this.Visible = (bool)this.visibleItem.Value;

                        this.OnPropertyChanged("VisibleItem");
                    }
                }
            }
        }

        /// <summary>
        /// Gets visible items
        /// </summary>
        public MetadataListItemCollection VisibleItems
        {
            get
            {
                return this.visibleItems;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether show values or not
        /// </summary>
        public bool ShowValues
        {
            get
            {
                return this.showValues;
            }

            set
            {
                if (this.showValues != value)
                {
                    this.showValues = value;
                    this.OnPropertyChanged("ShowValues");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether show stDev and error bars or not
        /// </summary>
        public bool ShowStDevAndErr
        {
            get
            {
                return this.showStDevAndErr;
            }

            set
            {
                if (this.showStDevAndErr != value)
                {
                    this.showStDevAndErr = value;
                    this.OnPropertyChanged("ShowStDevAndErr");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether show percent or not
        /// </summary>
        public bool ShowPercent
        {
            get
            {
                return this.showPercent;
            }

            set
            {
                if (this.showPercent != value)
                {
                    this.showPercent = value;
                    this.OnPropertyChanged("ShowPercent");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether show caption or not
        /// </summary>
        public bool ShowCaption
        {
            get
            {
                return this.showCaption;
            }

            set
            {
                if (this.showCaption != value)
                {
                    this.showCaption = value;
                    this.OnPropertyChanged("ShowCaption");
                }
            }
        }

        /// <summary>
        /// Gets or sets line fill Style
        /// </summary>
        public FillStyle LineFillStyle
        {
            get
            {
                return this.lineFillStyle;
            }

            set
            {
                if (this.lineFillStyle != value)
                {
                    this.lineFillStyle = value;
                    this.OnPropertyChanged("LineFillStyle");
                }
            }
        }

        /// <summary>
        /// Gets or sets Bar fill Style
        /// </summary>
        public FillStyle BarFillStyle
        {
            get
            {
                return this.barFillStyle;
            }

            set
            {
                if (this.barFillStyle != value)
                {
                    this.barFillStyle = value;
                    this.OnPropertyChanged("BarFillStyle");
                }
            }
        }

        /// <summary>
        /// Gets FillStyle items
        /// </summary>
        public MetadataListItemCollection LineFillStyleListItems
        {
            get
            {
                return this.lineFillStyleListItems;
            }
        }

        /// <summary>
        /// Gets or sets FillStyle item
        /// </summary>
        public MetadataListItem LineFillStyleListItem
        {
            get
            {
                return this.lineFillStyleListItem;
            }

            set
            {
                // Null is ignored. An entry with a null value is still stored and announced but
                // leaves LineFillStyle unchanged. Any non-null entry raises the notification, even
                // when it is the same entry.
                if (value != null)
                {
                    if (value.Value != null)
                    {
                        this.LineFillStyle = (FillStyle)value.Value;
                    }

                    this.lineFillStyleListItem = value;
                    this.OnPropertyChanged("LineFillStyleListItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets plot tranparency let the fill become tranparency
        /// </summary>
        public double AreaAppearanceOpacity
        {
            get
            {
                return this.areaAppearanceOpacity;
            }

            set
            {
                // There is no equality check, so every set rebuilds the brush and notifies. For
                // example, at 0.5 with a red series brush, SeriesColor already reads back a clone
                // at 0.5; that clone is cloned again and passed to the SeriesColor setter, which
                // raises SeriesColor changed and rebuilds the fill preview list.
                this.areaAppearanceOpacity = value;
                if (this.SeriesColor != null && this.seriesColor != Brushes.Transparent)
                {
                    Brush oldBrush = this.SeriesColor;
                    // Predefined WPF brushes are frozen and their Opacity cannot be changed.
                    // CloneCurrentValue gives a modifiable copy, so Opacity can be assigned on the
                    // next line.
                    this.SeriesColor = oldBrush.CloneCurrentValue();
                    this.SeriesColor.Opacity = value;
                }

                this.OnPropertyChanged("AreaAppearanceOpacity");
            }
        }

        /// <summary>
        /// Gets FillStyle items
        /// </summary>
        public MetadataListItemCollection BarFillStyleListItems
        {
            get
            {
                return this.barFillStyleListItems;
            }
        }

        /// <summary>
        /// Gets or sets FillStyle item
        /// </summary>
        public MetadataListItem BarFillStyleListItem
        {
            get
            {
                return this.barFillStyleListItem;
            }

            set
            {
                // Same pattern as LineFillStyleListItem. The entry is stored and announced, and a
                // non-null value is unboxed into BarFillStyle first.
                if (value != null)
                {
                    if (value.Value != null)
                    {
                        this.BarFillStyle = (FillStyle)value.Value;
                    }

                    this.barFillStyleListItem = value;
                    this.OnPropertyChanged("BarFillStyleListItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets series color
        /// </summary>
        public Brush SeriesColor
        {
            get
            {
                // Each read of a non-null brush other than the shared transparent one replaces the
                // field with a modifiable clone that carries the current AreaAppearanceOpacity.
                // The returned brush therefore always shows the opacity setting. The transparent
                // test compares references, so only that exact instance is skipped.
                if (this.seriesColor != null && this.seriesColor != Brushes.Transparent)
                {
                    Brush oldBrush = this.seriesColor;
                    this.seriesColor = oldBrush.CloneCurrentValue();
                    this.seriesColor.Opacity = this.AreaAppearanceOpacity;
                }

                return this.seriesColor;
            }

            set
            {
                // The brush is stored without cloning or an equality check, the change is
                // announced, and then the fill list for the current plot type is rebuilt so its
                // previews show the new colour. Because the choice of list depends on PlotType,
                // PlotType must already hold the series type when a colour is loaded.
                this.seriesColor = value;
                this.OnPropertyChanged("SeriesColor");

                // Every plot type except Line and Scatter rebuilds the bar fill list. That
                // includes bar, slice and donut.
                if (this.PlotType != CategoryPlotType.Line && this.PlotType != CategoryPlotType.Scatter)
                {
                    // remember the current index
                    int index = this.barFillStyleListItems.IndexOf(this.BarFillStyleListItem);

                    // recreate the fill item list
                    this.barFillStyleListItems.Clear();
                    // Each entry gets a preview brush from FillBrush.Create, using the series
                    // colour with dark grey as the second brush and the entry's own style.
                    this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.UpwardsDiagonal, "Upwards Diagonal", "FillStyle_UpwardsDiagonal", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.UpwardsDiagonal)));
                    this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.Cross, "Cross", "FillStyle_Cross", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.Cross)));
                    this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.DiagonalCross, "Diagonal Cross", "FillStyle_DiagonalCross", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.DiagonalCross)));
                    this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.DownwardsDiagonal, "Downwards Diagonal", "FillStyle_DownwardsDiagonal", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.DownwardsDiagonal)));
                    this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.HorizontalLine, "Horizontal Line", "FillStyle_HorizontalLine", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.HorizontalLine)));
                    this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.VerticalLine, "Vertical Line", "FillStyle_VerticalLine", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.VerticalLine)));
                    this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.Solid, "Solid", "FillStyle_Solid", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.Solid)));
                    this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.None, "None", "FillStyle_None", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.None)));

                    // then retrieve the item at the old index
                    if (index != -1)
                    {
                        // Selecting through the property keeps BarFillStyle in step and raises the
                        // notification. When the old selection was not in the list, the index is
                        // -1 and the field keeps pointing at the removed entry.
                        this.BarFillStyleListItem = this.BarFillStyleListItems[index];
                    }
                }
                else
                {
                    // Same rebuild for the line fill list when the series is a line or scatter. The
                    // selected position is kept the same way.
                    int index = this.lineFillStyleListItems.IndexOf(this.LineFillStyleListItem);

                    // recreate the fill item list
                    this.lineFillStyleListItems.Clear();
                    this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.UpwardsDiagonal, "Upwards Diagonal", "FillStyle_UpwardsDiagonal", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.UpwardsDiagonal)));
                    this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.Cross, "Cross", "FillStyle_Cross", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.Cross)));
                    this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.DiagonalCross, "Diagonal Cross", "FillStyle_DiagonalCross", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.DiagonalCross)));
                    this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.DownwardsDiagonal, "Downwards Diagonal", "FillStyle_DownwardsDiagonal", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.DownwardsDiagonal)));
                    this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.HorizontalLine, "Horizontal Line", "FillStyle_HorizontalLine", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.HorizontalLine)));
                    this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.VerticalLine, "Vertical Line", "FillStyle_VerticalLine", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.VerticalLine)));
                    this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.Solid, "Solid", "FillStyle_Solid", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.Solid)));
                    this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.None, "None", "FillStyle_None", FillBrush.Create(this.seriesColor, Brushes.DarkGray, FillStyle.None)));

                    if (index != -1)
                    {
                        this.LineFillStyleListItem = this.LineFillStyleListItems[index];
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets value stroke thickness, the width of line width
        /// </summary>
        public double StrokeThickness
        {
            get
            {
                return this.strokeThickness;
            }

            set
            {
                // Exact comparison works here because the offered values are exact multiples of
                // 0.25.
                if (this.strokeThickness != value)
                {
                    this.strokeThickness = value;
                    this.OnPropertyChanged("StrokeThickness");
                }
            }
        }

        /// <summary>
        /// Gets line stroke thickness item
        /// </summary>
        public MetadataListItemCollection StrokeThicknessListItems
        {
            get
            {
                return this.strokeThicknessListItems;
            }
        }

        /// <summary>
        /// Gets or sets line stroke thickness item
        /// </summary>
        public MetadataListItem StrokeThicknessListItem
        {
            get
            {
                return this.strokeThicknessListItem;
            }

            set
            {
                // Null is ignored. A non-null value is unboxed as a double, which matches the
                // boxed doubles the constructor loops store; any other numeric type would throw
                // InvalidCastException.
                if (value != null)
                {
                    if (value.Value != null)
                    {
                        this.StrokeThickness = (double)value.Value;
                    }

                    this.strokeThicknessListItem = value;
                    this.OnPropertyChanged("StrokeThicknessListItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets value strDev stroke thickness, the width of line width
        /// </summary>
        public double StDevStrokeThickness
        {
            get
            {
                return this.stDevStrokeThickness;
            }

            set
            {
                if (this.stDevStrokeThickness != value)
                {
                    this.stDevStrokeThickness = value;
                    this.OnPropertyChanged("StDevStrokeThickness");
                }
            }
        }

        /// <summary>
        /// Gets strDev stroke thickness item
        /// </summary>
        public MetadataListItemCollection StDevStrokeThicknessListItems
        {
            get
            {
                return this.stDevStrokeThicknessListItems;
            }
        }

        /// <summary>
        /// Gets or sets strDev stroke thickness item
        /// </summary>
        public MetadataListItem StDevStrokeThicknessListItem
        {
            get
            {
                return this.stDevStrokeThicknessListItem;
            }

            set
            {
                // Same pattern as StrokeThicknessListItem, feeding StDevStrokeThickness from its
                // own list.
                if (value != null)
                {
                    if (value.Value != null)
                    {
                        this.StDevStrokeThickness = (double)value.Value;
                    }

                    this.stDevStrokeThicknessListItem = value;
                    this.OnPropertyChanged("StDevStrokeThicknessListItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets value strErr stroke thickness, the width of line width
        /// </summary>
        public double StErrStrokeThickness
        {
            get
            {
                return this.stErrStrokeThickness;
            }

            set
            {
                if (this.stErrStrokeThickness != value)
                {
                    this.stErrStrokeThickness = value;
                    this.OnPropertyChanged("StErrStrokeThickness");
                }
            }
        }

        /// <summary>
        /// Gets strErr stroke thickness item
        /// </summary>
        public MetadataListItemCollection StErrStrokeThicknessListItems
        {
            get
            {
                return this.stErrStrokeThicknessListItems;
            }
        }

        /// <summary>
        /// Gets or sets strErr stroke thickness item
        /// </summary>
        public MetadataListItem StErrStrokeThicknessListItem
        {
            get
            {
                return this.stErrStrokeThicknessListItem;
            }

            set
            {
                // Same pattern again, feeding StErrStrokeThickness from its own list.
                if (value != null)
                {
                    if (value.Value != null)
                    {
                        this.StErrStrokeThickness = (double)value.Value;
                    }

                    this.stErrStrokeThicknessListItem = value;
                    this.OnPropertyChanged("StErrStrokeThicknessListItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets line style
        /// </summary>
        public LineDrawStyle LineStyle
        {
            get
            {
                return this.lineStyle;
            }

            set
            {
                if (this.lineStyle != value)
                {
                    this.lineStyle = value;
                    this.OnPropertyChanged("LineStyle");
                }
            }
        }

        /// <summary>
        /// Gets or sets line style item
        /// </summary>
        public MetadataListItem LineStyleListItem
        {
            get
            {
                return this.lineStyleListItem;
            }

            set
            {
                // A change is decided by reference comparison, not by Equals. Unlike the other
                // entry setters, null is accepted and stored, which clears the selection and
                // leaves LineStyle as it was.
                if (!object.ReferenceEquals(this.lineStyleListItem, value))
                {
                    this.lineStyleListItem = value;
                    // The entry notification fires before LineStyle is updated, so a handler of
                    // LineStyleListItem changed still reads the old LineStyle.
                    this.OnPropertyChanged("LineStyleListItem");

                    if (this.lineStyleListItem != null)
                    {
                        // The entry value must be a boxed LineDrawStyle. Every entry in
                        // lineStyleListItems holds one.
                        this.LineStyle = (LineDrawStyle)this.lineStyleListItem.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets line style items
        /// </summary>
        public MetadataListItemCollection LineStyleListItems
        {
            get
            {
                return this.lineStyleListItems;
            }
        }

        /// <summary>
        /// Gets or sets bar overlap factor of the bar chart
        /// </summary>
        public double BarOverlapFactor
        {
            get
            {
                return this.barOverlapFactor;
            }

            set
            {
                // Exact double comparison: any different value, however small the difference,
                // notifies.
                if (this.barOverlapFactor != value)
                {
                    this.barOverlapFactor = value;
                    this.OnPropertyChanged("BarOverlapFactor");
                }
            }
        }

        /// <summary>
        /// Gets or sets bar gap factor of the bar chart
        /// </summary>
        public double BarGapFactor
        {
            get
            {
                return this.barGapFactor;
            }

            set
            {
                if (this.barGapFactor != value)
                {
                    this.barGapFactor = value;
                    this.OnPropertyChanged("BarGapFactor");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether show seriess name in pie chart
        /// </summary>
        public bool ShowSeriesName
        {
            get
            {
                return this.showSeriesName;
            }

            set
            {
                if (this.showSeriesName != value)
                {
                    this.showSeriesName = value;
                    this.OnPropertyChanged("ShowSeriesName");
                }
            }
        }

        /// <summary>
        /// Gets or sets selected pie values text direction
        /// </summary>
        public PieValuesTextPosition SelectedPieValuesTextDirection
        {
            get
            {
                return this.selectedPieValuesTextDirection;
            }

            set
            {
                if (this.selectedPieValuesTextDirection != value)
                {
                    this.selectedPieValuesTextDirection = value;
                    this.OnPropertyChanged("SelectedPieValuesTextDirection");
                }
            }
        }

        /// <summary>
        /// Gets or sets pie start angle
        /// </summary>
        public double PieStartAngle
        {
            get
            {
                return this.pieStartAngle;
            }

            set
            {
                if (this.pieStartAngle != value)
                {
                    this.pieStartAngle = value;
                    this.OnPropertyChanged("PieStartAngle");
                }
            }
        }

        /// <summary>
        /// Gets or sets pie explosion
        /// </summary>
        public double PieExplosion
        {
            get
            {
                return this.pieExplosion;
            }

            set
            {
                if (this.pieExplosion != value)
                {
                    this.pieExplosion = value;
                    this.OnPropertyChanged("PieExplosion");
                }
            }
        }

        /// <summary>
        /// Gets or sets pie radius
        /// </summary>
        public double PieRadius
        {
            get
            {
                return this.pieRadius;
            }

            set
            {
                if (this.pieRadius != value)
                {
                    this.pieRadius = value;
                    this.OnPropertyChanged("PieRadius");
                }
            }
        }

        /// <summary>
        /// Gets or sets donut hole size
        /// </summary>
        public int DonutHoleSize
        {
            get
            {
                return this.donutHoleSize;
            }

            set
            {
                // Neither loader writes this field, so this setter is the only path by which the
                // hole size changes.
                if (this.donutHoleSize != value)
                {
                    this.donutHoleSize = value;
                    this.OnPropertyChanged("DonutHoleSize");
                }
            }
        }

        /// <summary>
        /// Gets or sets line draw style of chart border
        /// </summary>
        public LineDrawStyle BorderStyle
        {
            get
            {
                return this.borderStyle;
            }

            set
            {
                if (this.borderStyle != value)
                {
                    this.borderStyle = value;
                    this.OnPropertyChanged("BorderStyle");
                }
            }
        }

        /// <summary>
        /// Gets or sets selected values text direction
        /// </summary>
        public ValuesTextPosition SelectedTextDirection
        {
            get
            {
                return this.selectedTextDirection;
            }

            set
            {
                if (this.selectedTextDirection != value)
                {
                    this.selectedTextDirection = value;
                    this.OnPropertyChanged("SelectedTextDirection");
                }
            }
        }

        /// <summary>
        /// Gets or sets selected series values text direction
        /// </summary>
        public SeriesValuesTextPosition SelectedSeriesTextDirection
        {
            get
            {
                return this.selectedSeriesTextDirection;
            }

            set
            {
                if (this.selectedSeriesTextDirection != value)
                {
                    this.selectedSeriesTextDirection = value;
                    this.OnPropertyChanged("SelectedSeriesTextDirection");
                }
            }
        }

        /// <summary>
        /// Gets values text direction items
        /// </summary>
        public MetadataListItemCollection ValuesTextDirectionListItems
        {
            get
            {
                return this.valuesTextDirectionListItems;
            }
        }

        /// <summary>
        /// Gets or sets values text direction 
        /// </summary>
        public MetadataListItem ValuesTextDirectionListItem
        {
            get
            {
                return this.valuesTextDirectionListItem;
            }

            set
            {
                // Null is ignored. The field is written before SelectedTextDirection changes, so
                // handlers of SelectedTextDirection changed already see the new entry.
                if (value != null)
                {
                    this.valuesTextDirectionListItem = value;
                    if (value.Value != null)
                    {
                        // The entry value must be a boxed ValuesTextPosition. All four entries
                        // built in the constructor are.
                        this.SelectedTextDirection = (ValuesTextPosition)value.Value;
                    }

                    this.valuesTextDirectionListItem = value;
                    this.OnPropertyChanged("ValuesTextDirectionListItem");
                }
            }
        }

        /// <summary>
        /// Gets pie values text direction items
        /// </summary>
        public MetadataListItemCollection PieValuesTextDirectionListItems
        {
            get
            {
                return this.pieValuesTextDirectionListItems;
            }
        }

        /// <summary>
        /// Gets or sets pie values text direction item
        /// </summary>
        public MetadataListItem PieValuesTextDirectionListItem
        {
            get
            {
                return this.pieValuesTextDirectionListItem;
            }

            set
            {
                if (value != null)
                {
                    // Null is ignored. The entry is stored before SelectedPieValuesTextDirection
                    // changes; the value must be a boxed PieValuesTextPosition.
                    this.pieValuesTextDirectionListItem = value;
                    if (value.Value != null)
                    {
                        this.SelectedPieValuesTextDirection = (PieValuesTextPosition)value.Value;
                    }

                    this.pieValuesTextDirectionListItem = value;
                    this.OnPropertyChanged("PieValuesTextDirectionListItem");
                }
            }
        }

        /// <summary>
        /// Gets series values text direction items
        /// </summary>
        public MetadataListItemCollection SeriesValuesTextDirectionListItems
        {
            get
            {
                return this.seriesValuesTextDirectionListItems;
            }
        }

        /// <summary>
        /// Gets or sets series values text direction item
        /// </summary>
        public MetadataListItem SeriesValuesTextDirectionListItem
        {
            get
            {
                return this.seriesValuesTextDirectionListItem;
            }

            set
            {
                if (value != null)
                {
                    // Same order as ValuesTextDirectionListItem. The entry is stored first, then
                    // unboxed into SelectedSeriesTextDirection, which notifies on a real change.
                    this.seriesValuesTextDirectionListItem = value;
                    if (value.Value != null)
                    {
                        this.SelectedSeriesTextDirection = (SeriesValuesTextPosition)value.Value;
                    }

                    this.seriesValuesTextDirectionListItem = value;
                    this.OnPropertyChanged("SeriesValuesTextDirectionListItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether show marker type or not
        /// </summary>
        public bool ShowMarkerType
        {
            get
            {
                return this.showMarkerType;
            }

            set
            {
                if (this.showMarkerType != value)
                {
                    this.showMarkerType = value;
                    this.OnPropertyChanged("ShowMarkerType");
                }
            }
        }

        /// <summary>
        /// Gets or sets selected mark type form
        /// </summary>
        public int SelectedMarkTypeForm
        {
            get
            {
                return this.selectedMarkTypeForm;
            }

            set
            {
                // The number is passed to the series unchanged through GetProperty. Only the line
                // branch of InitFromSelectedPlots loads it.
                if (this.selectedMarkTypeForm != value)
                {
                    this.selectedMarkTypeForm = value;
                    this.OnPropertyChanged("SelectedMarkTypeForm");
                }
            }
        }

        /// <summary>
        /// Gets or sets mark type size
        /// </summary>
        public int MarkTypeSize
        {
            get
            {
                return this.markTypeSize;
            }

            set
            {
                if (this.markTypeSize != value)
                {
                    this.markTypeSize = value;
                    this.OnPropertyChanged("MarkTypeSize");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether show decimal places automaticly
        /// </summary>
        public bool AutoFixDecimalPlaces
        {
            get
            {
                return this.autoFixDecimalPlaces;
            }

            set
            {
                if (this.autoFixDecimalPlaces != value)
                {
                    this.autoFixDecimalPlaces = value;
                    this.OnPropertyChanged("AutoFixDecimalPlaces");
                }
            }
        }

        /// <summary>
        /// Gets or sets decimal places 
        /// </summary>
        public int DecimalPlaces
        {
            get
            {
                return this.decimalPlaces;
            }

            set
            {
                if (this.decimalPlaces != value)
                {
                    this.decimalPlaces = value;
                    this.OnPropertyChanged("DecimalPlaces");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether show values with zeros
        /// </summary>
        public bool ValuesWithZeros
        {
            get
            {
                return this.valuesWithZeros;
            }

            set
            {
                if (this.valuesWithZeros != value)
                {
                    this.valuesWithZeros = value;
                    this.OnPropertyChanged("ValuesWithZeros");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether draw high bar in back
        /// </summary>
        public bool DrawHighBarInBack
        {
            get
            {
                return this.drawHighBarInBack;
            }

            set
            {
                // Unlike most setters here, this one notifies on every set, even when the value is
                // unchanged.
                this.drawHighBarInBack = value;
                this.OnPropertyChanged("DrawHighBarInBack");
            }
        }

        /// <summary>
        /// Gets or sets whether has a marker, also for scatter chart
        /// </summary>
        public bool ShowMarker
        {
            get
            {
                return this.showMarker;
            }

            set
            {
                if (this.showMarker != value)
                {
                    this.showMarker = value;
                    this.OnPropertyChanged("ShowMarker");
                }
            }
        }

        /// <summary>
        /// Gets or sets standard deviation (STDEV) settings
        /// </summary>
        public StDevErrorBarsType StDev
        {
            get
            {
                return this.stDev;
            }

            set
            {
                if (this.stDev != value)
                {
                    this.stDev = value;
                    this.OnPropertyChanged("StDev");
                }
            }
        }

        /// <summary>
        /// Gets stDev items
        /// </summary>
        public MetadataListItemCollection StDevItems
        {
            get
            {
                return this.stDevItems;
            }
        }

        /// <summary>
        /// Gets or sets stDev item
        /// </summary>
        public MetadataListItem StDevItem
        {
            get
            {
                return this.stDevItem;
            }

            set
            {
                // Null is ignored. Otherwise the entry is stored, its value is unboxed into StDev
                // (so it must be a StDevErrorBarsType), and StDevItem changed is raised on every
                // set.
                if (value != null)
                {
                    this.stDevItem = value;
                    this.StDev = (StDevErrorBarsType)value.Value;
                    this.OnPropertyChanged("StDevItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets Error BarsType settings
        /// </summary>
        public StDevErrorBarsType ErrorBars
        {
            get
            {
                return this.errorBars;
            }

            set
            {
                if (this.errorBars != value)
                {
                    this.errorBars = value;
                    this.OnPropertyChanged("ErrorBars");
                }
            }
        }

        /// <summary>
        /// Gets errorBars items
        /// </summary>
        public MetadataListItemCollection ErrorBarsItems
        {
            get
            {
                return this.errorBarsItems;
            }
        }

        /// <summary>
        /// Gets or sets error BarsType item
        /// </summary>
        public MetadataListItem ErrorBarsItem
        {
            get
            {
                return this.errorBarsItem;
            }

            set
            {
                // Same as StDevItem: a non-null entry is stored, unboxed into ErrorBars and
                // announced on every set.
                if (value != null)
                {
                    this.errorBarsItem = value;
                    this.ErrorBars = (StDevErrorBarsType)value.Value;
                    this.OnPropertyChanged("ErrorBarsItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets source for values for StDev item
        /// </summary>
        public SourceForValuesType SourceForValuesStDev
        {
            get
            {
                return this.sourceForValuesStDev;
            }

            set
            {
                if (this.sourceForValuesStDev != value)
                {
                    this.sourceForValuesStDev = value;
                    this.OnPropertyChanged("SourceForValuesStDev");
                }
            }
        }

        /// <summary>
        /// Gets SourceForValues type items
        /// </summary>
        public MetadataListItemCollection SourceForValuesStDevItems
        {
            get
            {
                return this.sourceForValuesStDevItems;
            }
        }

        /// <summary>
        /// Gets or sets SourceForValues type item
        /// </summary>
        public MetadataListItem SourceForValuesStDevItem
        {
            get
            {
                return this.sourceForValuesStDevItem;
            }

            set
            {
                // A non-null entry is stored and unboxed into SourceForValuesStDev, so its value
                // must be a SourceForValuesType.
                if (value != null)
                {
                    this.sourceForValuesStDevItem = value;
                    this.SourceForValuesStDev = (SourceForValuesType)value.Value;
                    this.OnPropertyChanged("SourceForValuesStDevItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets source for values for error bars item
        /// </summary>
        public SourceForValuesType SourceForValuesErrBars
        {
            get
            {
                return this.sourceForValuesErrBars;
            }

            set
            {
                if (this.sourceForValuesErrBars != value)
                {
                    this.sourceForValuesErrBars = value;
                    this.OnPropertyChanged("SourceForValuesErrBars");
                }
            }
        }

        /// <summary>
        /// Gets SourceForValues type items
        /// </summary>
        public MetadataListItemCollection SourceForValuesErrBarsItems
        {
            get
            {
                return this.sourceForValuesErrBarsItems;
            }
        }

        /// <summary>
        /// Gets or sets SourceForValues type item
        /// </summary>
        public MetadataListItem SourceForValuesErrBarsItem
        {
            get
            {
                return this.sourceForValuesErrBarsItem;
            }

            set
            {
                // A non-null entry is stored and unboxed into SourceForValuesErrBars, so its value
                // must be a SourceForValuesType.
                if (value != null)
                {
                    this.sourceForValuesErrBarsItem = value;
                    this.SourceForValuesErrBars = (SourceForValuesType)value.Value;
                    this.OnPropertyChanged("SourceForValuesErrBarsItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets stDev Value defined by user
        /// </summary>
        public double StDevValue
        {
            get
            {
                return this.stDevValue;
            }

            set
            {
                // The value is stored only when it differs, but the notification is raised on
                // every set.
                if (this.stDevValue != value)
                {
                    this.stDevValue = value;
                }

                this.OnPropertyChanged("StDevValue");
            }
        }

        /// <summary>
        /// Gets or sets error Bars Value defined by user
        /// </summary>
        public double ErrorBarsValue
        {
            get
            {
                return this.errorBarsValue;
            }

            set
            {
                // Same as StDevValue: stored on change, announced on every set.
                if (this.errorBarsValue != value)
                {
                    this.errorBarsValue = value;
                }

                this.OnPropertyChanged("ErrorBarsValue");
            }
        }

        /// <summary>
        /// Gets or sets stDev line color
        /// </summary>
        public Brush StDevLineColor
        {
            get
            {
                return this.stDevLineColor;
            }

            set
            {
                // The brush is stored as given. Unlike SeriesColor, no opacity is applied to it.
                this.stDevLineColor = value;
                this.OnPropertyChanged("StDevLineColor");
            }
        }

        /// <summary>
        /// Gets or sets stErr line color
        /// </summary>
        public Brush StErrLineColor
        {
            get
            {
                return this.stErrLineColor;
            }

            set
            {
                this.stErrLineColor = value;
                this.OnPropertyChanged("StErrLineColor");
            }
        }

        /// <summary>
        /// Gets or sets whether show stDev caps
        /// </summary>
        public bool StDevBarsWithCaps
        {
            get
            {
                return this.stDevBarsWithCaps;
            }

            set
            {
                // Stored on change, announced on every set. StErrBarsWithCaps below behaves the
                // same way.
                if (this.stDevBarsWithCaps != value)
                {
                    this.stDevBarsWithCaps = value;
                }

                this.OnPropertyChanged("StDevBarsWithCaps");
            }
        }

        /// <summary>
        /// Gets or sets whether show stErr caps
        /// </summary>
        public bool StErrBarsWithCaps
        {
            get
            {
                return this.stErrBarsWithCaps;
            }

            set
            {
                if (this.stErrBarsWithCaps != value)
                {
                    this.stErrBarsWithCaps = value;
                }

                this.OnPropertyChanged("StErrBarsWithCaps");
            }
        }

        /// <summary>
        /// Marker type is automatic
        /// </summary>
        public void MarkerTypeAuto()
        {
            // Automatic marker type is the false state of ShowMarkerType. The setter notifies only
            // when the state actually changes.
            this.ShowMarkerType = false;
        }

        /// <summary>
        /// Marker type is fixed
        /// </summary>
        public void MarkerTypeFixed()
        {
            this.ShowMarkerType = true;
        }

        /// <summary>
        /// Decimal places floating
        /// </summary>
        public void DecimalPlacesAuto()
        {
            // Automatic decimal places is the true state of AutoFixDecimalPlaces.
            // DecimalPlacesFixed sets it back to false.
            this.AutoFixDecimalPlaces = true;
        }

        /// <summary>
        /// Decimal places is fixed
        /// </summary>
        public void DecimalPlacesFixed()
        {
            this.AutoFixDecimalPlaces = false;
        }

        /// <summary>
        /// Update chart property
        /// </summary>
        /// <param name="c">chart</param>
        /// <param name="propertyName">property name</param>
        public void UpdateChart(Chart c, string propertyName)
        {
            // Dispatches on the chart's selected type. Chart types not listed here fall through,
            // so nothing is written and DataChanged is not raised. Each handler also returns early
            // when the chart object is not the class it expects.
            switch (c.SelectedChartType)
            {
                case ChartType.Pie:
                    this.UpdatePieChart(c, propertyName);
                    break;

                case ChartType.Donut:
                    this.UpdateDonutChart(c, propertyName);
                    break;

                case ChartType.StackedBar:
                    this.UpdateStackedBarChart(c, propertyName);
                    break;

                case ChartType.XY:
                    this.UpdateXYChart(c, propertyName);
                    break;

                case ChartType.Frequency:
                case ChartType.StackedArea:
                    // Frequency and stacked area charts share the category path. Only that path
                    // can switch a series between bar and line settings objects.
                    this.UpdateCategoryChart(c, propertyName);
                    break;
            }
        }

        /// <summary>
        /// Update Category chart type property 
        /// </summary>
        /// <param name="c">chart</param>
        /// <param name="propertyName">property name</param>
        private void UpdateCategoryChart(Chart c, string propertyName)
        {
            // The as cast yields null for any other chart class. The method then returns without
            // touching the chart.
            CategoryChart xyChart = c as CategoryChart;

            if (xyChart == null)
            {
                return;
            }

            PlotSettingsCollection plotSettingsCollection = xyChart.ChartPlotSettingsCollection;
            // An indexed loop is used because a plot type change replaces the entry at position i.
            // Reusing the same index keeps the series in its place in the collection order.
            for (int i = 0; i < plotSettingsCollection.Count; i++)
            {
                PlotSettings plotSettings = plotSettingsCollection[i];

                // Only selected series are written. When several are selected, each receives the
                // same value from this view model.
                if (plotSettings.Selected)
                {
                    if (propertyName.Equals("PlotType"))
                    {
                        LinePlotSettings lineSettings = null;
                        BarPlotSettings barSettings = null;

                        // When the series already has the requested type, nothing is replaced. The
                        // value format string is still rebuilt below.
                        if (plotSettings.PlotType != this.PlotType)
                        {
                            // Switching to Bar assumes the current entry is a LinePlotSettings.
                            // Any other class makes the cast throw InvalidCastException.
                            if (this.PlotType == CategoryPlotType.Bar)
                            {
                                lineSettings = (LinePlotSettings)plotSettings;
                                barSettings = new BarPlotSettings();

                                // The line's geometries are cleared before its properties are
                                // copied into the new bar settings. CopyPropertiesFromLine also
                                // receives the series index i.
                                lineSettings.ClearGeometries();

                                barSettings.CopyPropertiesFromLine(lineSettings, i);

                                // RemoveAt followed by Insert at the same index puts the
                                // replacement into the slot the old settings held.
                                plotSettingsCollection.RemoveAt(i);
                                plotSettingsCollection.Insert(i, barSettings);
                            }
                            else
                            {
                                barSettings = (BarPlotSettings)plotSettings;
                                lineSettings = new LinePlotSettings();

                                // For bar to line, the properties are copied first and then the
                                // geometries of the new line settings are cleared.
                                lineSettings.CopyPropertiesFromBar(barSettings);
                                lineSettings.ClearGeometries();

                                plotSettingsCollection.RemoveAt(i);
                                plotSettingsCollection.Insert(i, lineSettings);
                            }
                        }
                    }
                    else if (propertyName == "Axis")
                    {
                        // Moving to the left axis: only the left axis is drawn at first, and the
                        // series is moved before the scan so the scan sees its new axis. The right
                        // axis comes back when any series, this one included, is on another axis
                        // or hidden. Example: all series on the left and visible leaves only the
                        // left axis drawn.
                        if (this.Axis == AxisLinePosition.Left)
                        {
                            xyChart.YAxisLeft.DrawAxis = true;
                            xyChart.YAxisRight.DrawAxis = false;

                            object value = this.GetProperty(propertyName);
                            plotSettings.SetProperty(propertyName, value);

                            foreach (PlotSettings settings in plotSettingsCollection)
                            {
                                if (settings.Axis != AxisLinePosition.Left || !settings.Visible)
                                {
                                    xyChart.YAxisRight.DrawAxis = true;
                                }
                            }

                            // Axis values are reinitialized only after the axis flags and the
                            // series axis are settled.
                            xyChart.InitAxesValues();
                        }
                        else
                        {
                            // Moving to the right axis: only the right axis is drawn at first. The
                            // left axis comes back when any series is not on the right, regardless
                            // of visibility. Example: one series left and one right means both
                            // axes are drawn.
                            xyChart.YAxisRight.DrawAxis = true;
                            xyChart.YAxisLeft.DrawAxis = false;

                            object value = this.GetProperty(propertyName);
                            plotSettings.SetProperty(propertyName, value);

                            foreach (PlotSettings settings in plotSettingsCollection)
                            {
                                if (settings.Axis != AxisLinePosition.Right)
                                {
                                    xyChart.YAxisLeft.DrawAxis = true;
                                }
                            }

                            xyChart.InitAxesValues();
                        }
                    }
                    else if (propertyName == "Visible")
                    {
                        // Visibility is written first so the scan below counts the new state. Both
                        // axes then start off, and each is drawn only when at least one visible
                        // series uses it. Example: A on the left and visible, B on the right and
                        // hidden gives a left axis only.
                        object value = this.GetProperty(propertyName);
                        plotSettings.SetProperty(propertyName, value);

                        xyChart.YAxisRight.DrawAxis = false;
                        xyChart.YAxisLeft.DrawAxis = false;

                        foreach (PlotSettings settings in plotSettingsCollection)
                        {
                            if (settings.Axis == AxisLinePosition.Left && settings.Visible)
                            {
                                xyChart.YAxisLeft.DrawAxis = true;
                            }
                            else if (settings.Axis == AxisLinePosition.Right && settings.Visible)
                            {
                                xyChart.YAxisRight.DrawAxis = true;
                            }
                        }
                    }
                    else
                    {
                        // Every other property goes straight through GetProperty and SetProperty
                        // by name.
                        object value = this.GetProperty(propertyName);
                        plotSettings.SetProperty(propertyName, value);
                    }

                    // Runs for each selected series after any property change, not only after
                    // decimal-related ones.
                    plotSettings.CreateValueFormatString();
                }
            }

            // DataChanged is raised on the chart once after the loop, even when no series was
            // selected.
            xyChart.OnPropertyChanged("DataChanged");
        }

        /// <summary>
        /// Update XY chart type property 
        /// </summary>
        /// <param name="c">chart</param>
        /// <param name="propertyName">property name</param>
        public void UpdateXYChart(Chart c, string propertyName)
        {
            // Unlike the other per-type handlers, this one is public. The as cast returns early
            // for any chart that is not an XYChart.
            XYChart xyChart = c as XYChart;

            if (xyChart == null)
            {
                return;
            }

            PlotSettingsCollection plotSettingsCollection = xyChart.ChartPlotSettingsCollection;

            foreach (PlotSettings plotSettings in plotSettingsCollection)
            {
                if (plotSettings.Selected)
                {
                    List<object> xValues = new List<object>();
                    List<object> yValues = new List<object>();

                    LinePlotSettings settings = (LinePlotSettings)plotSettings;

                    foreach (LineItem item in settings.Items)
                    {
                        yValues.Add(item.ItemValueY);
                        xValues.Add(item.ItemValueX);
                    }

                    List<LineItem> oldItems = new List<LineItem>();
                    int minCount = Math.Min(yValues.Count, xValues.Count);
                    for (int i = 0; i < minCount; i++)
                    {
                        oldItems.Add(new LineItem(new Point(), xValues[i], yValues[i]));
                    }

                    // Axis changes follow the same rules as in UpdateCategoryChart. The series is
                    // moved first, the other axis is re-enabled from the scan, and axis values are
                    // reinitialized.
                    if (propertyName == "Axis")
                    {
                        if (this.Axis == AxisLinePosition.Left)
                        {
                            xyChart.YAxisLeft.DrawAxis = true;
                            xyChart.YAxisRight.DrawAxis = false;

                            object value = this.GetProperty(propertyName);
                            plotSettings.SetProperty(propertyName, value);

                            foreach (PlotSettings ps in plotSettingsCollection)
                            {
                                // The right axis is drawn again when any series is off the left
                                // axis or hidden. This mirrors the category chart path.
                                if (ps.Axis != AxisLinePosition.Left || !ps.Visible)
                                {
                                    xyChart.YAxisRight.DrawAxis = true;
                                }
                            }

                            xyChart.InitAxesValues();
                        }
                        else
                        {
                            xyChart.YAxisRight.DrawAxis = true;
                            xyChart.YAxisLeft.DrawAxis = false;

                            object value = this.GetProperty(propertyName);
                            plotSettings.SetProperty(propertyName, value);

                            foreach (PlotSettings ps in plotSettingsCollection)
                            {
                                // The left axis is drawn again when any series is not on the right
                                // axis.
                                if (ps.Axis != AxisLinePosition.Right)
                                {
                                    xyChart.YAxisLeft.DrawAxis = true;
                                }
                            }

                            xyChart.InitAxesValues();
                        }
                    }
                    else if (propertyName == "Visible")
                    {
                        // Same visibility rule as for category charts. Each axis is drawn only
                        // when a visible series uses it.
                        object value = this.GetProperty(propertyName);
                        plotSettings.SetProperty(propertyName, value);

                        xyChart.YAxisRight.DrawAxis = false;
                        xyChart.YAxisLeft.DrawAxis = false;

                        foreach (PlotSettings ps in plotSettingsCollection)
                        {
                            if (ps.Axis == AxisLinePosition.Left && ps.Visible)
                            {
                                xyChart.YAxisLeft.DrawAxis = true;
                            }
                            else if (ps.Axis == AxisLinePosition.Right && ps.Visible)
                            {
                                xyChart.YAxisRight.DrawAxis = true;
                            }
                        }
                    }
                    else
                    {
                        // All other names are copied by name, with no type switching; XY charts
                        // cannot change plot type here.
                        object value = this.GetProperty(propertyName);
                        plotSettings.SetProperty(propertyName, value);
                    }

                    plotSettings.CreateValueFormatString();
                }
            }

            // DataChanged is raised once after every selected series has been written.
            xyChart.OnPropertyChanged("DataChanged");
        }

        /// <summary>
        /// Update stacked bar chart type property 
        /// </summary>
        /// <param name="c">chart</param>
        /// <param name="propertyName">property name</param>
        private void UpdateStackedBarChart(Chart c, string propertyName)
        {
            StackedBarChart stackedBarChart = c as StackedBarChart;

            if (stackedBarChart == null)
            {
                return;
            }

            PlotSettingsCollection plotSettingsCollection = stackedBarChart.ChartPlotSettingsCollection;

            foreach (PlotSettings plotSettings in plotSettingsCollection)
            {
                if (plotSettings.Selected)
                {
                    // Every property goes through GetProperty and SetProperty. This path has no
                    // plot type switch and no axis flag handling.
                    object value = this.GetProperty(propertyName);
                    plotSettings.SetProperty(propertyName, value);

                    plotSettings.CreateValueFormatString();
                }
            }

            // Axis values are reinitialized once after all selected series are written, and only
            // then is DataChanged raised.
            stackedBarChart.InitAxesValues();

            stackedBarChart.OnPropertyChanged("DataChanged");
        }

        /// <summary>
        /// Update pie type  chart property 
        /// </summary>
        /// <param name="c">chart</param>
        /// <param name="propertyName">property name</param>
        private void UpdatePieChart(Chart c, string propertyName)
        {
            PieChart pieChart = c as PieChart;

            if (pieChart == null)
            {
                return;
            }

            foreach (PlotSettings plotSettings in pieChart.ChartPlotSettingsCollection)
            {
                if (plotSettings.Selected)
                {
                    // Pie charts take every property by name for each selected series. Axes and
                    // plot type are not touched.
                    object value = this.GetProperty(propertyName);
                    plotSettings.SetProperty(propertyName, value);

                    plotSettings.CreateValueFormatString();
                }
            }

            pieChart.OnPropertyChanged("DataChanged");
        }

        /// <summary>
        /// Update donut type chart property 
        /// </summary>
        /// <param name="c">chart</param>
        /// <param name="propertyName">property name</param>
        private void UpdateDonutChart(Chart c, string propertyName)
        {
            DonutChart donutChart = c as DonutChart;

            if (donutChart == null)
            {
                return;
            }

            foreach (PlotSettings plotSettings in donutChart.ChartPlotSettingsCollection)
            {
                if (plotSettings.Selected)
                {
                    // Same as the pie path, for DonutChart instances.
                    object value = this.GetProperty(propertyName);
                    plotSettings.SetProperty(propertyName, value);

                    plotSettings.CreateValueFormatString();
                }
            }

            donutChart.OnPropertyChanged("DataChanged");
        }

        /// <summary>
        /// Get property object by property name
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <returns>property object</returns>
        public object GetProperty(string propertyName)
        {
            // Names not handled below leave the result null. The update methods pass the result
            // straight to SetProperty, so a name missing from this switch arrives there as null.
            object result = null;
            // Reads the fields, not the property getters, so value types come back boxed.
            // SeriesColor returns the stored brush without the getter's fresh opacity clone.
            switch (propertyName)
            {
                case "Key":
                    result = this.key;
                    break;

                case "Name":
                    result = this.name;
                    break;

                case "PlotType":
                    result = this.plotType;
                    break;

                case "Axis":
                    result = this.axis;
                    break;

                case "Visible":
                    result = this.visible;
                    break;

                case "ShowValues":
                    result = this.showValues;
                    break;

                case "ShowStDevAndErr":
                    result = this.showStDevAndErr;
                    break;

                case "ShowPercent":
                    result = this.showPercent;
                    break;

                case "ShowCaption":
                    result = this.showCaption;
                    break;

                case "LineFillStyle":
                    result = this.lineFillStyle;
                    break;

                case "BarFillStyle":
                    result = this.barFillStyle;
                    break;

                case "AreaAppearanceOpacity":
                    result = this.areaAppearanceOpacity;
                    break;

                case "SeriesColor":
                    result = this.seriesColor;
                    break;

                case "StrokeThickness":
                    result = this.strokeThickness;
                    break;

                case "StDevStrokeThickness":
                    result = this.stDevStrokeThickness;
                    break;

                case "StErrStrokeThickness":
                    result = this.stErrStrokeThickness;
                    break;

                case "LineStyle":
                    result = this.lineStyle;
                    break;

                case "BarOverlapFactor":
                    result = this.barOverlapFactor;
                    break;

                case "BarGapFactor":
                    result = this.barGapFactor;
                    break;

                case "ShowSeriesName":
                    result = this.showSeriesName;
                    break;

                case "SelectedPieValuesTextDirection":
                    result = this.selectedPieValuesTextDirection;
                    break;

                case "PieStartAngle":
                    result = this.pieStartAngle;
                    break;

                case "PieExplosion":
                    result = this.pieExplosion;
                    break;

                case "PieRadius":
                    result = this.pieRadius;
                    break;

                case "DonutHoleSize":
                    result = this.donutHoleSize;
                    break;

                case "BorderStyle":
                    result = this.borderStyle;
                    break;

                case "SelectedTextDirection":
                    result = this.selectedTextDirection;
                    break;

                case "SelectedSeriesTextDirection":
                    result = this.selectedSeriesTextDirection;
                    break;

                case "ShowMarkerType":
                    result = this.showMarkerType;
                    break;

                case "SelectedMarkTypeForm":
                    result = this.selectedMarkTypeForm;
                    break;

                case "MarkTypeSize":
                    result = this.markTypeSize;
                    break;

                case "AutoFixDecimalPlaces":
                    result = this.autoFixDecimalPlaces;
                    break;

                case "DecimalPlaces":
                    result = this.decimalPlaces;
                    break;

                case "ValuesWithZeros":
                    result = this.valuesWithZeros;
                    break;

                case "DrawHighBarInBack":
                    result = this.drawHighBarInBack;
                    break;

                case "ShowMarker":
                    result = this.showMarker;
                    break;

                case "StDev":
                    result = this.stDev;
                    break;

                case "ErrorBars":
                    result = this.errorBars;
                    break;

                case "SourceForValuesStDev":
                    result = this.sourceForValuesStDev;
                    break;

                case "SourceForValuesErrBars":
                    result = this.sourceForValuesErrBars;
                    break;

                case "StDevValue":
                    result = this.stDevValue;
                    break;

                case "ErrorBarsValue":
                    result = this.errorBarsValue;
                    break;

                case "StDevLineColor":
                    result = this.stDevLineColor;
                    break;

                case "StErrLineColor":
                    result = this.stErrLineColor;
                    break;

                case "StDevBarsWithCaps":
                    result = this.stDevBarsWithCaps;
                    break;

                case "StErrBarsWithCaps":
                    result = this.stErrBarsWithCaps;
                    break;

                // These three names return the selected list entry rather than the double width.
                case "StrokeThicknessListItem":
                    result = this.strokeThicknessListItem;
                    break;

                case "StDevStrokeThicknessListItem":
                    result = this.stDevStrokeThicknessListItem;
                    break;

                case "StErrStrokeThicknessListItem":
                    result = this.stErrStrokeThicknessListItem;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Attach a plot
        /// </summary>
        /// <param name="settings">plot settings</param>
        public void AttachPlot(PlotSettings settings)
        {
            // Key, name, type, axis and visibility are written to fields directly, so none of them
            // raises a notification. settings must not be null.
            this.key = settings.Key;
            this.name = settings.Name;

            // The plot type choice list is rebuilt: Bar and Line for category charts, Line and
            // Scatter for XY charts. Other chart types keep the current list.
            if (settings.ChartType == ChartType.Frequency || settings.ChartType == ChartType.StackedArea)
            {
                this.plotTypeItems = new MetadataListItemCollection();
                string barSetting = Localizer.Instance.GetString("SeriesSettingsControl_Bar", "Bar");
                string lineSetting = Localizer.Instance.GetString("SeriesSettingsControl_Line", "Line");
                this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Bar, barSetting));
                this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Line, lineSetting));
            }
            else if (settings.ChartType == ChartType.XY)
            {
                this.plotTypeItems = new MetadataListItemCollection();
                string scatterSetting = Localizer.Instance.GetString("SeriesSettingsControl_Scatterplot", "Scatterplot");
                string lineSetting = Localizer.Instance.GetString("SeriesSettingsControl_Line", "Line");
                this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Line, lineSetting));
                this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Scatter, scatterSetting));
            }

            // plotType is set here, before SeriesColor is assigned below, so the colour setter
            // rebuilds the fill list that matches the loaded series.
            this.plotType = settings.PlotType;
            // Finds the entry whose value equals the loaded type in the list just rebuilt.
            this.plotTypeItem = this.plotTypeItems.GetAtValue(this.plotType);
            this.axis = settings.Axis;
            this.axisItem = this.axisItems.GetAtValue(this.axis);
            this.visible = settings.Visible;
            this.visibleItem = this.visibleItems.GetAtValue(this.visible);

            // Assigned through the properties. The colour rebuilds the fill previews and notifies,
            // and the opacity setter then re-applies the loaded opacity to a clone of that brush.
            this.SeriesColor = settings.SeriesColor;
            this.AreaAppearanceOpacity = settings.AreaAppearanceOpacity;

            // The plot type decides which settings subclass the object is cast to. A settings
            // object of a different class throws InvalidCastException.
            if (settings.PlotType == CategoryPlotType.Bar)
            {
                BarPlotSettings u = (BarPlotSettings)settings;

                this.borderStyle = u.BorderStyle;
                this.barFillStyle = u.BarFillStyle;

                this.barOverlapFactor = u.BarOverlapFactor;
                this.barGapFactor = u.BarGapFactor;
            }
            else if (settings.PlotType == CategoryPlotType.Line || settings.PlotType == CategoryPlotType.Scatter)
            {
                // Line and scatter series share LinePlotSettings. Their widths, styles and fill
                // entries are looked up in the constructor's lists and written without
                // notification.
                LinePlotSettings u = (LinePlotSettings)settings;
                this.showValues = u.ShowValues;
                this.showCaption = u.ShowCaption;
                this.strokeThickness = u.StrokeThickness;
                this.strokeThicknessListItem = this.StrokeThicknessListItems.GetAtValue(this.strokeThickness);
                this.lineStyle = u.LineStyle;
                this.lineFillStyle = u.LineFillStyle;
                this.lineStyleListItem = this.LineStyleListItems.GetAtValue(this.lineStyle);
                this.lineFillStyleListItem = this.LineFillStyleListItems.GetAtValue(this.lineFillStyle);

                this.showMarkerType = u.ShowMarkerType;
                this.showMarker = u.ShowMarker;

                this.markTypeSize = u.MarkTypeSize;

                // Sets the colour again from the same settings object, which rebuilds the bar or
                // line fill list once more.
                this.SeriesColor = u.SeriesColor;
            }
            else if (settings.PlotType == CategoryPlotType.Slice)
            {
                // Slice series use property setters, so these assignments notify. SliceColor
                // replaces the series colour, and SliceFillStyle is held in BarFillStyle.
                SlicePlotSettings u = (SlicePlotSettings)settings;

                this.pieStartAngle = u.PieStartAngle;
                this.pieExplosion = u.PieExplosion;
                this.pieRadius = u.PieRadius;
                this.ShowSeriesName = u.ShowSeriesName;

                this.SeriesColor = u.SliceColor;

                this.ShowValues = u.ShowValues;
                this.BarFillStyle = u.SliceFillStyle;
                this.ShowPercent = u.ShowSeriesPercentage;
                this.SelectedPieValuesTextDirection = u.SelectedPieValuesTextDirection;
            }
            else
            {
                // Any other plot type, such as a donut, is read as SlicePlotSettings with the same
                // fields as a slice.
                SlicePlotSettings u = (SlicePlotSettings)settings;

                this.pieStartAngle = u.PieStartAngle;
                this.pieExplosion = u.PieExplosion;
                this.pieRadius = u.PieRadius;
                this.ShowSeriesName = u.ShowSeriesName;

                this.SeriesColor = u.SliceColor;

                this.ShowValues = u.ShowValues;
                this.BarFillStyle = u.SliceFillStyle;
                this.ShowPercent = u.ShowSeriesPercentage;
                this.SelectedPieValuesTextDirection = u.SelectedPieValuesTextDirection;
            }
        }

        /// <summary>
        /// Initialize view from selected plots
        /// </summary>
        /// <param name="selectedPlots">selected plots</param> 
        public void InitFromSelectedPlots(PlotSettingsCollection selectedPlots)
        {
            // One selected series loads everything. Several load only type, visibility and axis
            // from the first series. An empty collection leaves the view model unchanged.
            if (selectedPlots.Count == 1)
            {
                PlotSettings plotSettings = selectedPlots[0];
                this.key = plotSettings.Key;
                this.name = plotSettings.Name;

                // The choice list depends on the chart type. Pie and donut charts get a single
                // entry with untranslated text.
                if (plotSettings.ChartType == ChartType.Frequency || plotSettings.ChartType == ChartType.StackedArea)
                {
                    this.plotTypeItems = new MetadataListItemCollection();
                    string barSetting = Localizer.Instance.GetString("SeriesSettingsControl_Bar", "Bar");
                    string lineSetting = Localizer.Instance.GetString("SeriesSettingsControl_Line", "Line");
                    this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Bar, barSetting));
                    this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Line, lineSetting));
                }
                else if (plotSettings.ChartType == ChartType.XY)
                {
                    this.plotTypeItems = new MetadataListItemCollection();
                    string scatterSetting = Localizer.Instance.GetString("SeriesSettingsControl_Scatterplot", "Scatterplot");
                    string lineSetting = Localizer.Instance.GetString("SeriesSettingsControl_Line", "Line");
                    this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Line, lineSetting));
                    this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Scatter, scatterSetting));
                }
                else if (plotSettings.ChartType == ChartType.Pie)
                {
                    this.plotTypeItems = new MetadataListItemCollection();
                    this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Slice, "Pie"));
                }
                else if (plotSettings.ChartType == ChartType.Donut)
                {
                    this.plotTypeItems = new MetadataListItemCollection();
                    this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Donut, "Donut"));
                }

                // Type, visibility and axis are written to fields with their entries looked up
                // directly, so they raise no notifications.
                this.plotType = plotSettings.PlotType;
                this.plotTypeItem = this.plotTypeItems.GetAtValue(this.plotType);

                this.visible = plotSettings.Visible;
                this.visibleItem = this.visibleItems.GetAtValue(this.visible);

                this.axis = plotSettings.Axis;
                this.axisItem = this.axisItems.GetAtValue(this.axis);

                // From here on, most values go through property setters so bound controls are told
                // about the change.
                this.Name = plotSettings.Name;
                this.OnPropertyChanged("Name");
                this.ShowValues = plotSettings.ShowValues;
                this.ShowStDevAndErr = plotSettings.ShowStDevAndErr;
                this.StDev = plotSettings.StDev;
                this.ErrorBars = plotSettings.ErrorBars;
                this.AutoFixDecimalPlaces = plotSettings.AutoFixDecimalPlaces;
                this.DecimalPlaces = plotSettings.DecimalPlaces;
                this.ValuesWithZeros = plotSettings.ValuesWithZeros;

                // The colour is set before the opacity, so the opacity clone starts from the
                // loaded brush. The branches below load both again from the typed settings.
                this.SeriesColor = plotSettings.SeriesColor;

                this.AreaAppearanceOpacity = plotSettings.AreaAppearanceOpacity;

                if (plotSettings.PlotType == CategoryPlotType.Bar)
                {
                    BarPlotSettings u = (BarPlotSettings)plotSettings;

                    // The typed value is set first, then the matching entry is selected through
                    // its setter. That setter writes the same value again and raises the entry
                    // notification.
                    this.SelectedTextDirection = u.SelectedTextDirection;
                    this.ValuesTextDirectionListItem = this.ValuesTextDirectionListItems.GetAtValue(this.SelectedTextDirection);

                    this.SelectedSeriesTextDirection = u.SelectedSeriesTextDirection;
                    this.SeriesValuesTextDirectionListItem = this.SeriesValuesTextDirectionListItems.GetAtValue(this.SelectedSeriesTextDirection);

                    this.strokeThickness = u.StrokeThickness;
                    this.strokeThicknessListItem = this.StrokeThicknessListItems.GetAtValue(this.strokeThickness);

                    this.stDevStrokeThickness = u.StDevStrokeThickness;
                    this.stDevStrokeThicknessListItem = this.StDevStrokeThicknessListItems.GetAtValue(this.stDevStrokeThickness);

                    this.stErrStrokeThickness = u.StErrStrokeThickness;
                    this.stErrStrokeThicknessListItem = this.StErrStrokeThicknessListItems.GetAtValue(this.stErrStrokeThickness);

                    // A bar has no line style of its own, so its border style fills the line style
                    // picker.
                    this.lineStyle = u.BorderStyle;
                    this.lineStyleListItem = this.LineStyleListItems.GetAtValue(this.lineStyle);

                    this.showPercent = u.ShowPercent;
                    this.showValues = u.ShowValues;

                    this.borderStyle = u.BorderStyle;

                    // SeriesColor rebuilds the bar fill list first, so the lookup two lines down
                    // selects an entry from the fresh list and the reselection inside the setter
                    // is overridden.
                    this.SeriesColor = u.SeriesColor;
                    this.BarFillStyle = u.BarFillStyle;
                    this.BarFillStyleListItem = this.BarFillStyleListItems.GetAtValue(this.BarFillStyle);
                    this.AreaAppearanceOpacity = u.AreaAppearanceOpacity;

                    this.barOverlapFactor = u.BarOverlapFactor;
                    this.barGapFactor = u.BarGapFactor;

                    // These entries are looked up from StDev and ErrorBars, which were set from
                    // the same settings object before this branch.
                    this.stDevItem = this.StDevItems.GetAtValue(this.StDev);
                    this.errorBarsItem = this.ErrorBarsItems.GetAtValue(this.ErrorBars);

                    this.stDevValue = u.StDevValue;
                    this.errorBarsValue = u.ErrorBarsValue;

                    this.stDevLineColor = u.StDevLineColor;

                    this.stErrLineColor = u.StErrLineColor;

                    this.stDevBarsWithCaps = u.StDevBarsWithCaps;
                    this.stErrBarsWithCaps = u.StErrBarsWithCaps;

                    // StDev
                    this.sourceForValuesStDev = u.SourceForValuesStDev;
                    // The source entry is looked up with the SourceForValuesStDev getter, which
                    // returns the field just written.
                    this.sourceForValuesStDevItem = this.SourceForValuesStDevItems.GetAtValue(this.SourceForValuesStDev);

                    // EBType
                    this.sourceForValuesErrBars = u.SourceForValuesErrBars;
                    this.sourceForValuesErrBarsItem = this.SourceForValuesErrBarsItems.GetAtValue(this.SourceForValuesErrBars);

                    this.ShowStDevAndErr = u.ShowStDevAndErr;
                    this.ErrorBars = u.ErrorBars;
                    this.StDev = u.StDev;
                }
                else if (plotSettings.PlotType == CategoryPlotType.Line || plotSettings.PlotType == CategoryPlotType.Scatter)
                {
                    // Line and scatter series load label position, widths, styles, markers and
                    // error bar settings from LinePlotSettings.
                    LinePlotSettings u = (LinePlotSettings)plotSettings;

                    this.SelectedTextDirection = u.SelectedTextDirection;
                    // The entry for the loaded position is chosen through its setter, which
                    // notifies after the value is applied.
                    this.ValuesTextDirectionListItem = this.ValuesTextDirectionListItems.GetAtValue(this.SelectedTextDirection);
                    this.showCaption = u.ShowCaption;
                    this.strokeThickness = u.StrokeThickness;
                    this.strokeThicknessListItem = this.StrokeThicknessListItems.GetAtValue(this.strokeThickness);
                    this.stDevStrokeThickness = u.StDevStrokeThickness;
                    this.stDevStrokeThicknessListItem = this.StDevStrokeThicknessListItems.GetAtValue(this.stDevStrokeThickness);
                    this.stErrStrokeThickness = u.StErrStrokeThickness;
                    this.stErrStrokeThicknessListItem = this.StErrStrokeThicknessListItems.GetAtValue(this.stErrStrokeThickness);
                    this.lineStyle = u.LineStyle;
                    this.lineFillStyle = u.LineFillStyle;
                    this.lineStyleListItem = this.LineStyleListItems.GetAtValue(this.lineStyle);
                    this.lineFillStyleListItem = this.LineFillStyleListItems.GetAtValue(this.lineFillStyle);

                    this.showMarkerType = u.ShowMarkerType;
                    this.showMarker = u.ShowMarker;
                    // Marker form goes through its property and notifies. Marker type, visibility
                    // and size are written to fields without notification.
                    this.SelectedMarkTypeForm = u.SelectedMarkTypeForm;
                    this.markTypeSize = u.MarkTypeSize;

                    // Sets the colour again so the line fill previews match the loaded series,
                    // since PlotType is Line or Scatter at this point.
                    this.SeriesColor = u.SeriesColor;

                    this.stDevItem = this.StDevItems.GetAtValue(this.StDev);
                    this.errorBarsItem = this.ErrorBarsItems.GetAtValue(this.ErrorBars);

                    this.stDevValue = u.StDevValue;
                    this.errorBarsValue = u.ErrorBarsValue;

                    this.stDevLineColor = u.StDevLineColor;

                    this.stErrLineColor = u.StErrLineColor;

                    this.stDevBarsWithCaps = u.StDevBarsWithCaps;
                    this.stErrBarsWithCaps = u.StErrBarsWithCaps;

                    // StDev
                    this.sourceForValuesStDev = u.SourceForValuesStDev;
                    this.sourceForValuesStDevItem = this.SourceForValuesStDevItems.GetAtValue(this.SourceForValuesStDev);

                    // EBType
                    this.sourceForValuesErrBars = u.SourceForValuesErrBars;
                    this.sourceForValuesErrBarsItem = this.SourceForValuesErrBarsItems.GetAtValue(this.SourceForValuesErrBars);

                    this.ShowStDevAndErr = u.ShowStDevAndErr;
                    this.ErrorBars = u.ErrorBars;
                    this.StDev = u.StDev;
                }
                else if (plotSettings.PlotType == CategoryPlotType.Slice)
                {
                    // Slice series load pie geometry and label settings, with the slice colour
                    // taking over as the series colour.
                    SlicePlotSettings u = (SlicePlotSettings)plotSettings;

                    this.pieStartAngle = u.PieStartAngle;
                    this.pieExplosion = u.PieExplosion;
                    this.pieRadius = u.PieRadius;
                    this.ShowSeriesName = u.ShowSeriesName;

                    this.SeriesColor = u.SliceColor;

                    this.ShowValues = u.ShowValues;
                    this.BarFillStyle = u.SliceFillStyle;
                    // The fill entry is chosen after SeriesColor has rebuilt the bar fill list, so
                    // it comes from the fresh list with the slice's colour.
                    this.BarFillStyleListItem = this.BarFillStyleListItems.GetAtValue(this.BarFillStyle);
                    this.AreaAppearanceOpacity = u.AreaAppearanceOpacity;
                    this.ShowPercent = u.ShowSeriesPercentage;
                    this.SelectedPieValuesTextDirection = u.SelectedPieValuesTextDirection;
                    // The label position entry is looked up from the value set just before and
                    // selected through its setter.
                    this.PieValuesTextDirectionListItem = this.PieValuesTextDirectionListItems.GetAtValue(this.SelectedPieValuesTextDirection);
                }
                else
                {
                    // Any other plot type, such as a donut, is loaded exactly like a slice.
                    SlicePlotSettings u = (SlicePlotSettings)plotSettings;

                    this.pieStartAngle = u.PieStartAngle;
                    this.pieExplosion = u.PieExplosion;
                    this.pieRadius = u.PieRadius;
                    this.ShowSeriesName = u.ShowSeriesName;

                    this.SeriesColor = u.SliceColor;

                    this.ShowValues = u.ShowValues;
                    this.BarFillStyle = u.SliceFillStyle;
                    this.BarFillStyleListItem = this.BarFillStyleListItems.GetAtValue(this.BarFillStyle);
                    this.AreaAppearanceOpacity = u.AreaAppearanceOpacity;
                    this.ShowPercent = u.ShowSeriesPercentage;
                    this.SelectedPieValuesTextDirection = u.SelectedPieValuesTextDirection;
                    this.PieValuesTextDirectionListItem = this.PieValuesTextDirectionListItems.GetAtValue(this.SelectedPieValuesTextDirection);
                }
            }
            else if (selectedPlots.Count > 1)
            {
                // For category charts, the plot type, axis and visibility lists are all rebuilt
                // before the values are looked up in them.
                if (selectedPlots[0].ChartType == ChartType.Frequency || selectedPlots[0].ChartType == ChartType.StackedArea)
                {
                    this.plotTypeItems = new MetadataListItemCollection();
                    string barSetting = Localizer.Instance.GetString("SeriesSettingsControl_Bar", "Bar");
                    string lineSetting = Localizer.Instance.GetString("SeriesSettingsControl_Line", "Line");
                    this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Bar, barSetting));
                    this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Line, lineSetting));

                    this.axisItems = new MetadataListItemCollection();
                    string leftYAxisSetting = Localizer.Instance.GetString("SeriesSettingsControl_LeftYAxis", "Left Y Axis");
                    string rigthYAxisSetting = Localizer.Instance.GetString("SeriesSettingsControl_RightYAxis", "Right Y Axis");
                    this.axisItems.Add(new MetadataListItem(AxisLinePosition.Left, leftYAxisSetting));
                    this.axisItems.Add(new MetadataListItem(AxisLinePosition.Right, rigthYAxisSetting));

                    this.visibleItems = new MetadataListItemCollection();
                    string yesSetting = Localizer.Instance.GetString("SeriesSettingsControl_Yes", "Yes");
                    string noSetting = Localizer.Instance.GetString("SeriesSettingsControl_No", "No");
                    this.visibleItems.Add(new MetadataListItem(true, yesSetting));
                    this.visibleItems.Add(new MetadataListItem(false, noSetting));
                }
                else if (selectedPlots[0].ChartType == ChartType.XY)
                {
                    this.plotTypeItems = new MetadataListItemCollection();
                    string scatterSetting = Localizer.Instance.GetString("SeriesSettingsControl_Scatterplot", "Scatterplot");
                    string lineSetting = Localizer.Instance.GetString("SeriesSettingsControl_Line", "Line");
                    this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Line, lineSetting));
                    this.plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Scatter, scatterSetting));
                }

                // Values come from the first selected series and go through property setters, so
                // they notify. All other settings keep whatever an earlier load left.
                this.PlotType = selectedPlots[0].PlotType;
                this.plotTypeItem = new MetadataListItem();
                // The entry is looked up in the current list for the first series' type.
                this.plotTypeItem = this.PlotTypeItems.GetAtValue(this.PlotType);

                this.Visible = selectedPlots[0].Visible;
                this.visibleItem = new MetadataListItem();
                // The visibility entry is found from the bool just set.
                this.visibleItem = this.VisibleItems.GetAtValue(this.Visible);

                this.Axis = selectedPlots[0].Axis;
                this.axisItem = new MetadataListItem();
                // The axis entry is found from the axis value just set.
                this.axisItem = this.AxisItems.GetAtValue(this.Axis);
            }
        }
    }
}
