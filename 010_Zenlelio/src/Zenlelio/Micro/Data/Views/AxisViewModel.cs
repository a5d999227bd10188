/*
 * Holds every setting of one chart axis and moves those settings between three places: the bound
 * settings controls, an XML store, and a ChartAxis. The constructor fills the option lists the
 * controls show and preselects their defaults. Each "...Item" property turns a list choice into
 * the matching typed setting, and several setters keep dependent values in step, such as range
 * bounds, tick step, enable flags and tick mark types. LoadFromXml and SaveToXml mirror each other
 * element by element, InitFromAxis reads a chart axis into the model, and UpdateAxis writes it
 * back in one batch. The two font view models are subscribed in the constructor and are released
 * by DisposeViewModel.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data.Views
{
   /// <summary>
   /// ViewModel class for axis.
   /// </summary>
   [DataContextEntryAttribute("AxisViewModel")]
   public class AxisViewModel : BindableObject, IXPersistable
   {

      #region private fields
      /// <summary>
      /// Set by the constructor and by LoadFromXml. UpdateAxis does not copy it; it picks the X or
      /// Y path from the runtime type of the ChartAxis instead.
      /// </summary>
      private AxisType axisType;
      /// <summary>
      /// There is no public setter, so only the constructor and LoadFromXml change it, and
      /// LoadFromXml writes this field directly.
      /// </summary>
      private AxisLinePosition axisLinePosition;
      private bool drawAxis = true;

      /// <summary>
      /// True selects grid display and false selects tick display. The AxisShowStyle setter always
      /// drives visibleAxisStyleTick to the opposite value.
      /// </summary>
      private bool axisShowStyle = true;
      private bool visibleAxisStyleTick = false;
      /// <summary>
      /// Null means the theme default: the SelectedAxisColor getter then looks up the
      /// Chart_ScaleStroke1 resource. SaveToXml stores this raw field, not the resolved brush.
      /// </summary>
      private Brush selectedAxisColor;
      /// <summary>
      /// The AxisCaption setter copies its value into axisCaptionVisible, so the two differ only
      /// when AxisCaptionVisible is assigned on its own afterwards.
      /// </summary>
      private bool axisCaption = true;
      private bool axisCaptionVisible = true;
      private string axisCaptionText = "Axis";
      private TypefaceFontViewModel axisCaptionTypefaceFontViewModel = new TypefaceFontViewModel();
      private HorizontalAlignment axisCaptionHorizontalAlignment = HorizontalAlignment.Center;
      /// <summary>
      /// The empty initial item is replaced in the constructor by the Center entry of
      /// axisCaptionHorizontalAlignmentItems. The vertical alignment item below gets the same
      /// treatment.
      /// </summary>
      private MetadataListItem axisCaptionHorizontalAlignmentItem = new MetadataListItem();
      private MetadataListItemCollection axisCaptionHorizontalAlignmentItems;
      private VerticalAlignment axisCaptionVerticalAlignment = VerticalAlignment.Center;
      private MetadataListItem axisCaptionVerticalAlignmentItem = new MetadataListItem();
      private MetadataListItemCollection axisCaptionVerticalAlignmentItems;
      private bool axisCaptionAutoFix;
      /// <summary>
      /// Holds one of the two invariant Value strings of axisCaptionOrientationListItems,
      /// "Vertical" or "Horizontal", never the localized display text. SetAxisProperty and
      /// UpdateOrdinateAxis pass it to the ordinate axis unchanged.
      /// </summary>
      private string axisCaptionOrientation = "Vertical";
      private MetadataListItem axisCaptionOrientationListItem;
      private MetadataListItemCollection axisCaptionOrientationListItems;
      private bool showAxisLabels = true;
      /// <summary>
      /// Label rotation in degrees. The list offers 0, 90, -90, 45 and -45, and the
      /// AxisLabelsOrientation setter reselects the list entry that matches the angle.
      /// </summary>
      private double axisLabelsOrientation;
      private MetadataListItem axisLabelsOrientationListItem;
      private MetadataListItemCollection axisLabelsOrientationListItems;
      private LineDrawStyle selectedAxisLineStyle = LineDrawStyle.Solid;
      private MetadataListItem lineDrawStyleListItem;
      private MetadataListItemCollection lineDrawStyleListItems;
      private TypefaceFontViewModel axisLabelsTypefaceFontViewModel = new TypefaceFontViewModel();

      private bool axisShowMajorTicks = true;
      private bool axisShowMinorTicks = false;
      private TickDrawType majorTickMarkType = TickDrawType.tdOutside;
      /// <summary>
      /// Minor ticks start hidden, so their mark type is None even though minorTickTypeItem starts
      /// at Inside. Turning AxisShowMinorTicks on copies Inside from that item.
      /// </summary>
      private TickDrawType minorTickMarkType = TickDrawType.tdNone;
      private MetadataListItem majorTickTypeItem = new MetadataListItem();
      private MetadataListItemCollection majorTickTypeItems;
      private MetadataListItem minorTickTypeItem;
      private MetadataListItemCollection minorTickTypeItems;


      private bool axisAutoFixPlottingRange = true;
      /// <summary>
      /// The plotting range is stored as plain doubles. DateTimeMin and DateTimeMax read and write
      /// the same two fields as OLE Automation dates when the axis shows dates.
      /// </summary>
      private double minValue;
      private double maxValue;
      /// <summary>
      /// The four bounds feed the range editors. The MaxValue setter keeps upperBoundForMinValue at
      /// max - 1 and the MinValue setter keeps lowerBoundForMaxValue at min + 1. The two outer
      /// bounds stay open at Double.MinValue and Double.MaxValue.
      /// </summary>
      private double upperBoundForMinValue;
      private double lowerBoundForMinValue = Double.MinValue;
      private double upperBoundForMaxValue = Double.MaxValue;
      private double lowerBoundForMaxValue;

      private bool axisAutoFixTickSettings = true;
      private int minorTick;
      private double majorTick;
      /// <summary>
      /// This value is derived and is never saved. Both MinValue and MaxValue reset it to a tenth
      /// of the range width, so any value assigned directly lasts only until the range changes.
      /// </summary>
      private double majorTickStep;
      private double majorTickMaxValue;
      /// <summary>
      /// Recomputed from the chosen date/time interval by the DateTimeMajorTicksInterval setter. It
      /// stays 0 until that setter first runs.
      /// </summary>
      private int dateTimeMajorTickMaxValue;
      private bool autoFixStartPoint = true;
      /// <summary>
      /// AxisStartPoint returns this only while autoFixStartPoint is false; otherwise the getter
      /// returns minValue.
      /// </summary>
      private double axisStartPoint;

      /// <summary>
      /// While true, axisUnitFormat follows the selected unitFormatType entry. Setting it to false
      /// clears axisUnitFormat to an empty string.
      /// </summary>
      private bool axisAutoFixUnitFormat = true;
      private bool axisAutoFixDecimalPlaces = true;
      private int axisDecimalPlaces = 3;
      private bool axisValuesWithZeros;
      private ChartScaleType scaleType;
      private MetadataListItem scaleTypeItem = new MetadataListItem();
      private MetadataListItemCollection scaleTypeItems;
      /// <summary>
      /// This flag is false for a date/time category. It gates all four AxisEnableEdit... flags,
      /// and the ScaleCategoryItem setter rewrites it.
      /// </summary>
      private bool visibilityScaleType = true;
      private double logarithmBase = 10;

      private ChartAxisCategoryType categoryType;
      private MetadataListItem scaleCategoryItem = new MetadataListItem();
      private MetadataListItemCollection scaleCategoryItems;

      private ChartDateTimeType dateTimeType;
      private MetadataListItemCollection dateTimeTypeItems;
      private MetadataListItem dateTimeTypeItem = new MetadataListItem();

      private ChartDateTimeMajorTicksInterval dateTimeMajorTicksInterval;
      private MetadataListItemCollection dateTimeMajorTicksIntervalItems;
      private MetadataListItem dateTimeMajorTicksIntervalItem = new MetadataListItem();
      /// <summary>
      /// UpdateAxis copies this to the axis only when tick settings are manual and the category is
      /// date/time.
      /// </summary>
      private int dateTimeMajorTick = 1;

      private bool axisShowMinorGrid;
      private bool axisShowMajorGrid = true;
      /// <summary>
      /// 0.5 is one of the values in axisGridStrokeThicknessListItems, so the lookup in LoadFromXml
      /// finds an entry when the default is loaded.
      /// </summary>
      private double axisMajorGridStrokeThickness = 0.5;
      private LineDrawStyle axisMajorGridStyle = LineDrawStyle.Dash;
      private MetadataListItem axisGridDrawStyleListItem;
      private MetadataListItemCollection axisGridDrawStyleListItems;
      private MetadataListItem axisGridStrokeThicknessListItem;
      private MetadataListItemCollection axisGridStrokeThicknessListItems;
      /// <summary>
      /// Null falls back to the Chart_GridLine2 theme resource in the AxisMajorGridColor getter.
      /// </summary>
      private Brush axisMajorGridColor;

      private MetadataListItem unitFormatType = new MetadataListItem();
      private MetadataListItemCollection unitFormatTypes;
      /// <summary>
      /// Starts as "µm" and becomes empty when AxisAutoFixUnitFormat is turned off. SaveToXml
      /// writes it only in that manual state.
      /// </summary>
      private string axisUnitFormat = "µm";

      /// <summary>
      /// Starts false here, but LoadFromXml uses true when the stored element is missing.
      /// </summary>
      private bool showSeriesName;

      #endregion

      #region Construction
      /// <summary>
      /// Initializes a new instance of the <see cref="AxisViewModel"/> class.
      /// </summary>
      public AxisViewModel(string axisCaptionText, AxisType axisType, AxisLinePosition axisLinePosition)
      {
         // Both fonts start as the application font family at size 10 and are replaced when XML or
         // an axis is loaded.
         axisCaptionTypefaceFontViewModel.TypefaceFont = new TypefaceFont(new Typeface(ApplicationOptions.FontFamily), 10, null);
         axisLabelsTypefaceFontViewModel.TypefaceFont = new TypefaceFont(new Typeface(ApplicationOptions.FontFamily), 10, null);
         // Both font view models share one forwarding handler. DisposeViewModel removes these
         // subscriptions.
         axisCaptionTypefaceFontViewModel.PropertyChanged += TypefaceFont_PropertyChanged;
         axisLabelsTypefaceFontViewModel.PropertyChanged += TypefaceFont_PropertyChanged;
         // The constructor assigns fields rather than properties, so no PropertyChanged fires
         // during construction.
         this.axisCaptionText = axisCaptionText;
         this.axisType = axisType;
         this.axisLinePosition = axisLinePosition;
         // Initialize various lists
         Localizer localizer = Localizer.Instance;
         // Each style entry carries the dash array from SharedResources.GetDashStyle next to the
         // enum value and text. Entry 0 is Solid, which matches the selectedAxisLineStyle default.
         this.lineDrawStyleListItems = new MetadataListItemCollection();
         this.lineDrawStyleListItems.Add(new MetadataListItem(LineDrawStyle.Solid, "Solid", "ChartLineDrawStyle_Solid", SharedResources.GetDashStyle(LineDrawStyle.Solid).Dashes));
         this.lineDrawStyleListItems.Add(new MetadataListItem(LineDrawStyle.Dash, "Dash", "ChartLineDrawStyle_Dash", SharedResources.GetDashStyle(LineDrawStyle.Dash).Dashes));
         this.lineDrawStyleListItems.Add(new MetadataListItem(LineDrawStyle.Dot, "Dotted", "ChartLineDrawStyle_Dotted", SharedResources.GetDashStyle(LineDrawStyle.Dot).Dashes));
         this.lineDrawStyleListItems.Add(new MetadataListItem(LineDrawStyle.DashDot, "DashDot", "ChartLineDrawStyle_DashDot", SharedResources.GetDashStyle(LineDrawStyle.DashDot).Dashes));
         this.lineDrawStyleListItem = this.lineDrawStyleListItems[0];
         //init the grid draw style.
         this.axisGridDrawStyleListItems = new MetadataListItemCollection();
         this.axisGridDrawStyleListItems.Add(new MetadataListItem(LineDrawStyle.Solid, "Solid", "ChartLineDrawStyle_Solid", SharedResources.GetDashStyle(LineDrawStyle.Solid).Dashes));
         this.axisGridDrawStyleListItems.Add(new MetadataListItem(LineDrawStyle.Dash, "Dash", "ChartLineDrawStyle_Dash", SharedResources.GetDashStyle(LineDrawStyle.Dash).Dashes));
         this.axisGridDrawStyleListItems.Add(new MetadataListItem(LineDrawStyle.Dot, "Dotted", "ChartLineDrawStyle_Dotted", SharedResources.GetDashStyle(LineDrawStyle.Dot).Dashes));
         this.axisGridDrawStyleListItems.Add(new MetadataListItem(LineDrawStyle.DashDot, "DashDot", "ChartLineDrawStyle_DashDot", SharedResources.GetDashStyle(LineDrawStyle.DashDot).Dashes));
         this.axisGridDrawStyleListItem = this.axisGridDrawStyleListItems[1];

         // The major and minor lists hold the same three mark types but are separate collections.
         // Neither contains None; None comes only from turning the ticks off. Index 1 (Outside)
         // matches the majorTickMarkType default.
         this.majorTickTypeItems = new MetadataListItemCollection();
         this.majorTickTypeItems.Add(new MetadataListItem(TickDrawType.tdInside, localizer.GetString("DataTableListViewControl_Inside", "Inside")));
         this.majorTickTypeItems.Add(new MetadataListItem(TickDrawType.tdOutside, localizer.GetString("DataTableListViewControl_Outside", "Outside")));
         this.majorTickTypeItems.Add(new MetadataListItem(TickDrawType.tdCross, localizer.GetString("DataTableListViewControl_Across", "Across")));
         this.majorTickTypeItem = this.majorTickTypeItems[1];
         this.minorTickTypeItems = new MetadataListItemCollection();
         this.minorTickTypeItems.Add(new MetadataListItem(TickDrawType.tdInside, localizer.GetString("DataTableListViewControl_Inside", "Inside")));
         this.minorTickTypeItems.Add(new MetadataListItem(TickDrawType.tdOutside, localizer.GetString("DataTableListViewControl_Outside", "Outside")));
         this.minorTickTypeItems.Add(new MetadataListItem(TickDrawType.tdCross, localizer.GetString("DataTableListViewControl_Across", "Across")));
         this.minorTickTypeItem = this.minorTickTypeItems[0];

         // These localized words are fetched once and reused for both the label orientation list
         // and the caption orientation list.
         string horizontal = localizer.GetString("DataTableListViewControl_Horizontal", "Horizontal");
         string vertical = localizer.GetString("DataTableListViewControl_Vertical", "Vertical");
         string diagonal = localizer.GetString("DataTableListViewControl_Diagonal", "Diagonal");
         // The last argument of each entry is the angle in degrees. The order 0, +90, -90, +45,
         // -45 is hard-coded in the AxisLabelsOrientation setter and in the LoadFromXml switch, so
         // reordering this list breaks both lookups.
         this.axisLabelsOrientationListItems = new MetadataListItemCollection();
         this.axisLabelsOrientationListItems.Add(new MetadataListItem(LabelsOrientation.Horizontal, horizontal + " 0", horizontal + " 0", 0));
         this.axisLabelsOrientationListItems.Add(new MetadataListItem(LabelsOrientation.Vertical, vertical + " +90", vertical + " +90", 90));
         this.axisLabelsOrientationListItems.Add(new MetadataListItem(LabelsOrientation.Vertical, vertical + " -90", vertical + " -90", -90));
         this.axisLabelsOrientationListItems.Add(new MetadataListItem(LabelsOrientation.Diagonal, diagonal + " +45", diagonal + " +45", 45));
         this.axisLabelsOrientationListItems.Add(new MetadataListItem(LabelsOrientation.Diagonal, diagonal + " -45", diagonal + " -45", -45));
         this.axisLabelsOrientationListItem = this.axisLabelsOrientationListItems[0];

         // Index 1 is Center on both caption alignment lists, which matches the Center defaults of
         // the alignment fields.
         this.axisCaptionHorizontalAlignmentItems = new MetadataListItemCollection();
         this.axisCaptionHorizontalAlignmentItems.Add(new MetadataListItem(HorizontalAlignment.Left, localizer.GetString("DataTableListViewControl_Left", "Left")));
         this.axisCaptionHorizontalAlignmentItems.Add(new MetadataListItem(HorizontalAlignment.Center, localizer.GetString("DataTableListViewControl_Center", "Center")));
         this.axisCaptionHorizontalAlignmentItems.Add(new MetadataListItem(HorizontalAlignment.Right, localizer.GetString("DataTableListViewControl_Right", "Right")));
         this.axisCaptionHorizontalAlignmentItem = this.axisCaptionHorizontalAlignmentItems[1];

         this.axisCaptionVerticalAlignmentItems = new MetadataListItemCollection();
         this.axisCaptionVerticalAlignmentItems.Add(new MetadataListItem(VerticalAlignment.Top, localizer.GetString("OverlayFormatChooser_Top", "Top")));
         this.axisCaptionVerticalAlignmentItems.Add(new MetadataListItem(VerticalAlignment.Center, localizer.GetString("DataTableListViewControl_Center", "Center")));
         this.axisCaptionVerticalAlignmentItems.Add(new MetadataListItem(VerticalAlignment.Bottom, localizer.GetString("OverlayFormatChooser_Bottom", "Bottom")));
         this.axisCaptionVerticalAlignmentItem = this.axisCaptionVerticalAlignmentItems[1];

         // Each entry's Value is the invariant string that is saved and passed to the axis, and
         // its display text is localized. Index 0, "Vertical", matches the field default.
         this.axisCaptionOrientationListItems = new MetadataListItemCollection();
         this.axisCaptionOrientationListItems.Add(new MetadataListItem("Vertical", vertical));
         this.axisCaptionOrientationListItems.Add(new MetadataListItem("Horizontal", horizontal));
         this.axisCaptionOrientationListItem = this.axisCaptionOrientationListItems[0];

         // The loop produces 40 entries from 0.25 to 10 in steps of 0.25. Because 0.25 is exact in
         // binary, the running sum reaches exactly 10 and includes it. Labels use the current
         // culture, so a comma culture shows "0,25 px".
         this.axisGridStrokeThicknessListItems = new MetadataListItemCollection();
         for (double value = 0.25; value <= 10; value += 0.25)
         {
            this.axisGridStrokeThicknessListItems.Add(new MetadataListItem(value, value.ToString() + " px"));
         }
         // The selected entry starts at the first value, 0.25 px. The thickness field keeps its
         // own 0.5 default until an entry is chosen.
         this.axisGridStrokeThicknessListItem = this.axisGridStrokeThicknessListItems[0];

         this.scaleTypeItems = new MetadataListItemCollection();
         this.scaleTypeItems.Add(new MetadataListItem(ChartScaleType.Linear, localizer.GetString("DataTableListViewControl_Linear", "Linear")));
         this.scaleTypeItems.Add(new MetadataListItem(ChartScaleType.Logarithmic, localizer.GetString("DataTableListViewControl_Logarithmic", "Logarithmic")));
         this.scaleTypeItem = this.scaleTypeItems[0];

         // The ByNumber text falls back to "Number". The ScaleCategoryItem setter compares the
         // item's Value with ByNumber to decide VisibilityScaleType.
         this.scaleCategoryItems = new MetadataListItemCollection();
         this.scaleCategoryItems.Add(new MetadataListItem(ChartAxisCategoryType.ByNumber, localizer.GetString("DataTableListViewControl_ByNumber", "Number")));
         this.scaleCategoryItems.Add(new MetadataListItem(ChartAxisCategoryType.ByDateTime, localizer.GetString("DataTableListViewControl_ByDateTime", "Date and Time")));
         this.scaleCategoryItem = this.scaleCategoryItems[0];

         this.dateTimeTypeItems = new MetadataListItemCollection();
         this.dateTimeTypeItems.Add(new MetadataListItem(ChartDateTimeType.ByDateTime, localizer.GetString("DataTableListViewControl_ByDateTime", "Date and Time")));
         this.dateTimeTypeItems.Add(new MetadataListItem(ChartDateTimeType.ByDate, localizer.GetString("DataTableListViewControl_ByDate", "Date only")));
         this.dateTimeTypeItems.Add(new MetadataListItem(ChartDateTimeType.ByTime, localizer.GetString("DataTableListViewControl_ByTime", "Time only")));
         this.dateTimeTypeItem = this.dateTimeTypeItems[0];

         // Year is preselected here as an item only. DateTimeMajorTickMaxValue is derived only
         // when the DateTimeMajorTicksInterval property is assigned, which the constructor never
         // does.
         this.dateTimeMajorTicksIntervalItems = new MetadataListItemCollection();
         this.dateTimeMajorTicksIntervalItems.Add(new MetadataListItem(ChartDateTimeMajorTicksInterval.Year, localizer.GetString("DateControl_Year", "Year")));
         this.dateTimeMajorTicksIntervalItems.Add(new MetadataListItem(ChartDateTimeMajorTicksInterval.Month, localizer.GetString("DateControl_Month", "Month")));
         this.dateTimeMajorTicksIntervalItems.Add(new MetadataListItem(ChartDateTimeMajorTicksInterval.Day, localizer.GetString("DateControl_Day", "Day")));
         this.dateTimeMajorTicksIntervalItems.Add(new MetadataListItem(ChartDateTimeMajorTicksInterval.Hour, localizer.GetString("TimeControl_Hour", "Hour")));
         this.dateTimeMajorTicksIntervalItems.Add(new MetadataListItem(ChartDateTimeMajorTicksInterval.Minute, localizer.GetString("TimeControl_Minute", "Minute")));
         this.dateTimeMajorTicksIntervalItems.Add(new MetadataListItem(ChartDateTimeMajorTicksInterval.Second, localizer.GetString("TimeControl_Second", "Second")));
         this.dateTimeMajorTicksIntervalItem = this.dateTimeMajorTicksIntervalItems[0];

         // Each unit entry uses the unit symbol as both its Value and its text. The entries are
         // grouped as lengths, areas, volumes, liquid volumes and times, and lookups compare
         // against these exact strings.
         this.unitFormatTypes = new MetadataListItemCollection();
         this.unitFormatTypes.Add(new MetadataListItem("nm", "nm"));
         this.unitFormatTypes.Add(new MetadataListItem("µm", "µm"));
         this.unitFormatTypes.Add(new MetadataListItem("mm", "mm"));
         this.unitFormatTypes.Add(new MetadataListItem("cm", "cm"));
         this.unitFormatTypes.Add(new MetadataListItem("m", "m"));
         this.unitFormatTypes.Add(new MetadataListItem("mil", "mil"));
         this.unitFormatTypes.Add(new MetadataListItem("inch", "inch"));

         this.unitFormatTypes.Add(new MetadataListItem("nm²", "nm²"));
         this.unitFormatTypes.Add(new MetadataListItem("µm²", "µm²"));
         this.unitFormatTypes.Add(new MetadataListItem("mm²", "mm²"));
         this.unitFormatTypes.Add(new MetadataListItem("cm²", "cm²"));
         this.unitFormatTypes.Add(new MetadataListItem("m²", "m²"));
         this.unitFormatTypes.Add(new MetadataListItem("mil²", "mil²"));
         this.unitFormatTypes.Add(new MetadataListItem("inch²", "inch²"));

         this.unitFormatTypes.Add(new MetadataListItem("nm³", "nm³"));
         this.unitFormatTypes.Add(new MetadataListItem("µm³", "µm³"));
         this.unitFormatTypes.Add(new MetadataListItem("mm³", "mm³"));
         this.unitFormatTypes.Add(new MetadataListItem("cm³", "cm³"));
         this.unitFormatTypes.Add(new MetadataListItem("m³", "m³"));
         this.unitFormatTypes.Add(new MetadataListItem("mil³", "mil³"));
         this.unitFormatTypes.Add(new MetadataListItem("inch³", "inch³"));

         this.unitFormatTypes.Add(new MetadataListItem("pl", "pl"));
         this.unitFormatTypes.Add(new MetadataListItem("nl", "nl"));
         this.unitFormatTypes.Add(new MetadataListItem("µl", "µl"));
         this.unitFormatTypes.Add(new MetadataListItem("ml", "ml"));
         this.unitFormatTypes.Add(new MetadataListItem("cl", "cl"));
         this.unitFormatTypes.Add(new MetadataListItem("dl", "dl"));
         this.unitFormatTypes.Add(new MetadataListItem("l", "l"));

         this.unitFormatTypes.Add(new MetadataListItem("ms", "ms"));
         this.unitFormatTypes.Add(new MetadataListItem("s", "s"));
         this.unitFormatTypes.Add(new MetadataListItem("min", "min"));
         this.unitFormatTypes.Add(new MetadataListItem("h", "h"));
         this.unitFormatTypes.Add(new MetadataListItem("d", "d"));

         // This goes through the property setter, so axisUnitFormat is taken from the found entry.
         // If the lookup yields null, the setter does nothing and the field keeps its "µm"
         // initializer.
         this.UnitFormatType = this.unitFormatTypes.GetAtValue("µm");
      }
      #endregion

      #region  Model Properties
      /// <summary>
      /// The type of axis, X or Y.
      /// </summary>
      public AxisType AxisType
      {
         // This setter raises no PropertyChanged, so bindings on AxisType do not refresh when
         // LoadFromXml changes it.
         get { return axisType; }
         set { axisType = value; }
      }

      /// <summary>
      /// The position of the axis line.
      /// </summary>
      public AxisLinePosition AxisLinePosition
      {
         get { return this.axisLinePosition; }
      }

      /// <summary>
      /// Draw the entire axis or not.
      /// </summary>
      public bool DrawAxis
      {
         get { return this.drawAxis; }
         set
         {
            this.drawAxis = value;
            this.OnPropertyChanged("DrawAxis");
         }
      }
      /// <summary>
      /// The minimum value bound on axis.
      /// </summary>
      public double MinValue
      {
         get { return this.minValue; }
         set
         {
            // Every write also moves the range editors and the tick step. For example, with max
            // 100, setting min 20 gives LowerBoundForMaxValue 21 and MajorTickStep |100 - 20| / 10
            // = 8, and any step set by hand is replaced.
            this.minValue = value;
           
            this.LowerBoundForMaxValue = value + 1;
            this.MajorTickStep = Math.Abs(this.maxValue - this.minValue) / 10.0;
            this.OnPropertyChanged("MinValue");
         }
      }

      /// <summary>
      /// The maximum value bound on axis.
      /// </summary>
      public double MaxValue
      {
         get { return this.maxValue; }
         set
         {
            // For example, with min 20, setting max 100 gives UpperBoundForMinValue 99,
            // MajorTickStep 8 and MajorTickMaxValue 100. The one-unit gap is fixed and does not
            // depend on the scale of the range.
            this.maxValue = value;
            
            this.UpperBoundForMinValue = value - 1;
            this.MajorTickStep = Math.Abs(this.maxValue - this.minValue) / 10.0;
            this.MajorTickMaxValue = value;
            this.OnPropertyChanged("MaxValue");
         }
      }

      /// <summary>
      /// The Upper Bound value of min value for the Range control
      /// </summary>
      public double UpperBoundForMinValue
      {
         get { return this.upperBoundForMinValue; }
         set
         {
            this.upperBoundForMinValue = value;
            this.OnPropertyChanged("UpperBoundForMinValue");
         }
      }
      /// <summary>
      /// The lower bound value of min value for the Range control
      /// </summary>
      public double LowerBoundForMinValue
      {
         get { return this.lowerBoundForMinValue; }
         set
         {
            this.lowerBoundForMinValue = value;
            this.OnPropertyChanged("LowerBoundForMinValue");
         }
      }

      /// <summary>
      /// The upper bound value of max value for the Range control
      /// </summary>
      public double UpperBoundForMaxValue
      {
         get { return this.upperBoundForMaxValue; }
         set
         {
            this.upperBoundForMaxValue = value;
            this.OnPropertyChanged("UpperBoundForMaxValue");
         }
      }

      /// <summary>
      /// The lower bound value of max value for the Range control
      /// </summary>
      public double LowerBoundForMaxValue
      {
         get { return this.lowerBoundForMaxValue; }
         set
         {
            this.lowerBoundForMaxValue = value;
            this.OnPropertyChanged("LowerBoundForMaxValue");
         }
      }

      /// <summary>
      /// Major tick setting.
      /// </summary>
      public double MajorTick
      {
         get { return this.majorTick; }
         set
         {
            this.majorTick = value;
            this.OnPropertyChanged("MajorTick");
         }
      }

      /// <summary>
      /// Minor tick setting.
      /// </summary>
      public int MinorTick
      {
         get { return this.minorTick; }
         set
         {
            this.minorTick = value;
            this.OnPropertyChanged("MinorTick");
         }
      }

      /// <summary>
      /// The step of major tick value.
      /// </summary>
      public double MajorTickStep
      {
         get { return this.majorTickStep; }
         set
         {
            this.majorTickStep = value;
            this.OnPropertyChanged("MajorTickStep");
         }
      }

      /// <summary>
      /// The maximum of major tick value.
      /// </summary>
      public double MajorTickMaxValue
      {
         get { return this.majorTickMaxValue; }
         set
         {
            this.majorTickMaxValue = value;
            this.OnPropertyChanged("MajorTickMaxValue");
         }
      }

      /// <summary>
      /// The maximum of major tick value for date time.
      /// </summary>
      public int DateTimeMajorTickMaxValue
      {
         get { return this.dateTimeMajorTickMaxValue; }
         set
         {
            this.dateTimeMajorTickMaxValue = value;
            this.OnPropertyChanged("DateTimeMajorTickMaxValue");
         }
      }

      /// <summary>
      /// The start point of axis.
      /// </summary>
      public double AxisStartPoint
      {
         get
         {
            // Under an automatic start point the stored value is ignored, but the setter still
            // stores it, so turning auto off exposes the last stored value. The MinValue setter
            // raises no AxisStartPoint change.
            if (this.AutoFixStartPoint)
            {
               return this.minValue;
            }
            else
            {
               return this.axisStartPoint;
            }
         }

         set
         {
            this.axisStartPoint = value;
            this.OnPropertyChanged("AxisStartPoint");
         }
      }

      /// <summary>
      /// The caption text of axis.
      /// </summary>
      public string AxisCaptionText
      {
         get { return this.axisCaptionText; }
         set
         {
            // Unlike most setters here, this one skips equal values, so assigning the same caption
            // raises nothing.
            if (this.axisCaptionText != value)
            {
               this.axisCaptionText = value;
               this.OnPropertyChanged("AxisCaptionText");
            }
         }
      }

      public bool ShowSeriesName
      {
         get { return this.showSeriesName; }
         set
         {
            this.showSeriesName = value;
            this.OnPropertyChanged("ShowSeriesName");
         }
      }

      /// <summary>
      /// Draw the axis caption or it can still need its space but not drawn.
      /// </summary>
      public bool AxisCaptionVisible
      {
         get { return this.axisCaptionVisible; }
         set
         {
            this.axisCaptionVisible = value;
            this.OnPropertyChanged("AxisCaptionVisible");
         }
      }

      /// <summary>
      /// Draw the axis caption or not.
      /// </summary>
      public bool AxisCaption
      {
         get { return this.axisCaption; }
         set
         {
            // The derived AxisCaptionVisible change is raised before the AxisCaption notification
            // itself.
            this.axisCaption = value;
            if (this.axisCaption == true)
            {
               this.AxisCaptionVisible = true;
            }
            else
            {
               this.AxisCaptionVisible = false;
            }
            this.OnPropertyChanged("AxisCaption");
         }
      }

      /// <summary>
      /// Draw the axis labels or not.
      /// </summary>
      public bool ShowAxisLabels
      {
         get { return this.showAxisLabels; }
         set
         {
            this.showAxisLabels = value;
            this.OnPropertyChanged("ShowAxisLabels");
         }
      }

      /// <summary>
      /// The type face for the caption.
      /// </summary>
      public TypefaceFontViewModel AxisCaptionTypefaceFontViewModel
      {
         get { return this.axisCaptionTypefaceFontViewModel; }
      }

      public MetadataListItem AxisCaptionHorizontalAlignmentItem
      {
         get { return this.axisCaptionHorizontalAlignmentItem; }
         set
         {
            // A null selection is ignored, so the previous item and alignment stay. The cast
            // requires the item's Value to be a HorizontalAlignment, as every entry built in the
            // constructor is.
            if (value != null)
            {
               this.axisCaptionHorizontalAlignmentItem = value;
               this.AxisCaptionHorizontalAlignment = (HorizontalAlignment)value.Value;
               this.OnPropertyChanged("AxisCaptionHorizontalAlignmentItem");
            }
         }
      }

      public MetadataListItemCollection AxisCaptionHorizontalAlignmentItems
      {
         get { return this.axisCaptionHorizontalAlignmentItems; }
      }

      public MetadataListItem AxisCaptionVerticalAlignmentItem
      {
         get { return this.axisCaptionVerticalAlignmentItem; }
         set
         {
            // Like the horizontal case: null is ignored, and the item's Value must unbox to
            // VerticalAlignment.
            if (value != null)
            {
               this.axisCaptionVerticalAlignmentItem = value;
               this.AxisCaptionVerticalAlignment = (VerticalAlignment)value.Value;
               this.OnPropertyChanged("AxisCaptionVerticalAlignmentItem");
            }
         }
      }

      public MetadataListItemCollection AxisCaptionVerticalAlignmentItems
      {
         get { return this.axisCaptionVerticalAlignmentItems; }
      }

      /// <summary>
      /// The horizontal alignment of axis caption
      /// </summary>
      public HorizontalAlignment AxisCaptionHorizontalAlignment
      {
         get { return this.axisCaptionHorizontalAlignment; }
         set
         {
            // Assigning the alignment directly does not reselect the list item. LoadFromXml
            // therefore sets the enum and then looks up the matching item.
            this.axisCaptionHorizontalAlignment = value;
            this.OnPropertyChanged("AxisCaptionHorizontalAlignment");
         }
      }

      /// <summary>
      /// The vertical alignment of axis caption
      /// </summary>
      public VerticalAlignment AxisCaptionVerticalAlignment
      {
         get { return this.axisCaptionVerticalAlignment; }
         set
         {
            this.axisCaptionVerticalAlignment = value;
            this.OnPropertyChanged("AxisCaptionVerticalAlignment");
         }
      }

      /// <summary>
      /// Set the layout value of caption automatically.
      /// </summary>
      public bool AxisCaptionAutoFix
      {
         get { return this.axisCaptionAutoFix; }
         set
         {
            this.axisCaptionAutoFix = value;
            this.OnPropertyChanged("AxisCaptionAutoFix");
         }
      }
      /// <summary>
      /// The orientation of the vertical axis caption
      /// </summary>
      public string AxisCaptionOrientation
      {
         get { return this.axisCaptionOrientation; }
         set
         {
            this.axisCaptionOrientation = value;
            this.OnPropertyChanged("AxisCaptionOrientation");
         }
      }

      public MetadataListItemCollection AxisCaptionOrientationListItems
      {
         get { return this.axisCaptionOrientationListItems; }
      }


      public MetadataListItem AxisCaptionOrientationListItem
      {
         get { return this.axisCaptionOrientationListItem; }
         set
         {
            // The string Value is applied before the item is kept. An item with a null Value is
            // still selected, but the orientation string keeps its previous value.
            if (value != null)
            {
               if (value.Value != null)
               {
                  this.AxisCaptionOrientation = (string)value.Value;
               }
               this.axisCaptionOrientationListItem = value;
               this.OnPropertyChanged("AxisCaptionOrientationListItem");
            }
         }
      }
      /// <summary>
      /// The type face for axis labels;
      /// </summary>
      public TypefaceFontViewModel AxisLabelsTypefaceFontViewModel
      {
         get { return this.axisLabelsTypefaceFontViewModel; }
      }
      public MetadataListItemCollection AxisLabelsOrientationListItems
      {
         get { return this.axisLabelsOrientationListItems; }
      }
      public MetadataListItem AxisLabelsOrientationListItem
      {
         get { return this.axisLabelsOrientationListItem; }
         set
         {
            // The item's DisplayValue is cast to LabelsOrientation and converted to a double, then
            // goes through AxisLabelsOrientation. That setter overwrites
            // axisLabelsOrientationListItem again with the entry found for the resulting angle.
            if (value != null)
            {
               this.axisLabelsOrientationListItem = value;
               this.AxisLabelsOrientation = Convert.ToDouble((LabelsOrientation)value.DisplayValue);
               this.OnPropertyChanged("AxisLabelsOrientationListItem");
            }
         }
      }
      /// <summary>
      /// The negative of angle from vertical
      /// </summary>
      public double AxisLabelsOrientation
      {
         get { return this.axisLabelsOrientation; }
         set
         {
            // Comparisons are exact on doubles. Any angle other than the five listed, for example
            // 30, selects entry 0 ("Horizontal 0") while the field keeps 30. The item field is
            // written directly, so no AxisLabelsOrientationListItem notification fires from here.
            this.axisLabelsOrientation = value;
            int itemIndex = 0;
            if (this.axisLabelsOrientation == 0)
            {
               itemIndex = 0;
            }
            else if (this.axisLabelsOrientation == 90)
            {
               itemIndex = 1;
            }
            else if (this.axisLabelsOrientation == -90)
            {
               itemIndex = 2;
            }
            else if (this.axisLabelsOrientation == 45)
            {
               itemIndex = 3;
            }
            else if (this.axisLabelsOrientation == -45)
            {
               itemIndex = 4;
            }
            this.axisLabelsOrientationListItem = this.axisLabelsOrientationListItems[itemIndex];
            this.OnPropertyChanged("AxisLabelsOrientation");
         }
      }
      public MetadataListItemCollection LineDrawStyleListItems
      {
         get { return this.lineDrawStyleListItems; }
      }
      public MetadataListItem LineDrawStyleListItem
      {
         get { return this.lineDrawStyleListItem; }
         set
         {
            if (value != null)
            {
               // The style is applied before the item is stored, and the cast requires the item's
               // Value to be a LineDrawStyle.
               this.SelectedAxisLineStyle = (LineDrawStyle)value.Value;
               this.lineDrawStyleListItem = value;
               this.OnPropertyChanged("LineDrawStyleListItem");
            }
         }
      }
      public LineDrawStyle SelectedAxisLineStyle
      {
         get { return this.selectedAxisLineStyle; }
         set
         {
            this.selectedAxisLineStyle = value;
            this.OnPropertyChanged("SelectedAxisLineStyle");
         }
      }

      /// <summary>
      /// Gets or sets the selected axis color. Initial value is Chart_ScaleStroke1.
      /// </summary>
      public Brush SelectedAxisColor
      {
         get
         {
            // The theme fallback is looked up on every get. TryFindResource returns null when the
            // key is missing, and the as cast also gives null for a resource that is not a Brush.
            return this.selectedAxisColor ?? System.Windows.Application.Current.TryFindResource("Chart_ScaleStroke1") as Brush;
         }
         set
         {
            this.selectedAxisColor = value;
            this.OnPropertyChanged("SelectedAxisColor");
         }
      }

      /// <summary>
      /// true means show the grid, false means show the tick.
      /// </summary>
      public bool AxisShowStyle
      {
         get { return this.axisShowStyle; }
         set
         {
            this.axisShowStyle = value;
            // The two flags are always kept opposite here. LoadFromXml later loads
            // VisibleAxisStyleTick on its own and can break that pairing.
            if (this.axisShowStyle)
            {
               this.VisibleAxisStyleTick = false;
            }
            else
            {
               this.VisibleAxisStyleTick = true;
            }
            this.OnPropertyChanged("AxisShowStyle");
         }
      }
      public bool VisibleAxisStyleTick
      {
         get { return this.visibleAxisStyleTick; }
         set
         {
            this.visibleAxisStyleTick = value;
            this.OnPropertyChanged("VisibleAxisStyleTick");
         }
      }
      // ticks
      public bool AxisShowMajorTicks
      {
         get { return this.axisShowMajorTicks; }
         set
         {
            this.axisShowMajorTicks = value;
            // Hiding major ticks forces the mark type to None. Showing them again restores the
            // type of the still-selected item. For example, choose Across, hide (None), show
            // (Across).
            if (this.axisShowMajorTicks == false)
            {
               this.MajorTickMarkType = TickDrawType.tdNone;
            }
            else
            {
               this.MajorTickMarkType = (TickDrawType)this.MajorTickTypeItem.Value;
            }
            this.OnPropertyChanged("AxisShowMajorTicks");
         }
      }
      public bool AxisShowMinorTicks
      {
         get { return this.axisShowMinorTicks; }
         set
         {
            this.axisShowMinorTicks = value;
            // Same rule for minor ticks. With the constructor defaults, turning them on yields
            // Inside because minorTickTypeItem starts at index 0.
            if (this.axisShowMinorTicks == false)
            {
               this.MinorTickMarkType = TickDrawType.tdNone;
            }
            else
            {
               this.MinorTickMarkType = (TickDrawType)this.MinorTickTypeItem.Value;
            }
            this.OnPropertyChanged("AxisShowMinorTicks");
         }
      }
      public TickDrawType MajorTickMarkType
      {
         get { return this.majorTickMarkType; }
         set
         {
            this.majorTickMarkType = value;
            this.OnPropertyChanged("MajorTickMarkType");
         }
      }
      public TickDrawType MinorTickMarkType
      {
         get { return this.minorTickMarkType; }
         set
         {
            this.minorTickMarkType = value;
            this.OnPropertyChanged("MinorTickMarkType");
         }
      }

      public MetadataListItem MajorTickTypeItem
      {
         get { return this.majorTickTypeItem; }
         set
         {
            if (value != null)
            {
               // The item's type is applied even while AxisShowMajorTicks is false, so choosing an
               // item with ticks hidden replaces None. The item notification is raised before the
               // mark type notification.
               this.majorTickTypeItem = value;
               this.OnPropertyChanged("MajorTickTypeItem");
               this.MajorTickMarkType = (TickDrawType)this.majorTickTypeItem.Value;
            }
         }
      }
      public MetadataListItemCollection MajorTickTypeItems
      {
         get { return this.majorTickTypeItems; }
      }
      public MetadataListItem MinorTickTypeItem
      {
         get { return this.minorTickTypeItem; }
         set
         {
            if (value != null)
            {
               // Same as the major item: the type is applied regardless of AxisShowMinorTicks.
               this.minorTickTypeItem = value;
               this.OnPropertyChanged("MinorTickTypeItem");
               this.MinorTickMarkType = (TickDrawType)this.minorTickTypeItem.Value;
            }
         }
      }
      public MetadataListItemCollection MinorTickTypeItems
      {
         get { return this.minorTickTypeItems; }
      }
      /// <summary>
      /// The thickness of axis grid line.
      /// </summary>
      public double AxisMajorGridStrokeThickness
      {
         get { return this.axisMajorGridStrokeThickness; }
         set
         {
            this.axisMajorGridStrokeThickness = value;
            this.OnPropertyChanged("AxisMajorGridStrokeThickness");
         }
      }

      /// <summary>
      /// The draw style of axis grid line.
      /// </summary>
      public LineDrawStyle AxisMajorGridStyle
      {
         get { return this.axisMajorGridStyle; }
         set
         {
            this.axisMajorGridStyle = value;
            this.OnPropertyChanged("AxisMajorGridStyle");
         }
      }
      /// <summary>
      /// The color of axis grid line.
      /// </summary>
      public Brush AxisMajorGridColor
      {
         get
         {
            return this.axisMajorGridColor ?? System.Windows.Application.Current.TryFindResource("Chart_GridLine2") as Brush;
         }
         set
         {
            this.axisMajorGridColor = value;
            this.OnPropertyChanged("AxisMajorGridColor");
         }
      }
      public bool AxisShowMajorGrid
      {
         get { return this.axisShowMajorGrid; }
         set
         {
            this.axisShowMajorGrid = value;
            this.OnPropertyChanged("AxisShowMajorGrid");
         }
      }
      public bool AxisShowMinorGrid
      {
         get { return this.axisShowMinorGrid; }
         set
         {
            this.axisShowMinorGrid = value;
            this.OnPropertyChanged("AxisShowMinorGrid");
         }
      }
      public MetadataListItemCollection AxisGridStrokeThicknessListItems
      {
         get { return this.axisGridStrokeThicknessListItems; }
      }

      public MetadataListItem AxisGridStrokeThicknessListItem
      {
         get { return this.axisGridStrokeThicknessListItem; }
         set
         {
            if (value != null)
            {
               // Writes the thickness field directly and raises only AxisMajorGridStrokeThickness,
               // not an item notification. An item with a null Value is stored without changing
               // the thickness.
               if (value.Value != null)
               {
                  this.axisMajorGridStrokeThickness = (double)value.Value;
               }
               this.axisGridStrokeThicknessListItem = value;
               this.OnPropertyChanged("AxisMajorGridStrokeThickness");
            }
         }
      }
      public MetadataListItemCollection AxisGridDrawStyleListItems
      {
         get { return this.axisGridDrawStyleListItems; }
      }

      public MetadataListItem AxisGridDrawStyleListItem
      {
         get { return this.axisGridDrawStyleListItem; }
         set
         {
            if (value != null)
            {
               // Writes the style field directly, raising AxisMajorGridStyle rather than an item
               // notification. The cast requires a LineDrawStyle Value.
               this.axisMajorGridStyle = (LineDrawStyle)value.Value;
               this.axisGridDrawStyleListItem = value;
               this.OnPropertyChanged("AxisMajorGridStyle");
            }
         }
      }
      /// <summary>
      /// Plottingrange Auto section contains minvalue and maxvalue
      /// </summary>
      public bool AxisAutoFixPlottingRange
      {
         get { return this.axisAutoFixPlottingRange; }
         set
         {
            // The derived AxisEnableEditPlottingRange flag is raised as well, because its getter
            // reads this field.
            this.axisAutoFixPlottingRange = value;
            this.OnPropertyChanged("AxisAutoFixPlottingRange");
            this.OnPropertyChanged("AxisEnableEditPlottingRange");
         }
      }

      /// <summary>
      /// Test the MinValue and MaxValue properties whether enable or not
      /// </summary>
      public bool AxisEnableEditPlottingRange
      {
         get
         {
            // With auto off and a number category (VisibilityScaleType true), this gives true.
            // With auto off and a date category, the second term gives true even though
            // VisibilityScaleType is false. With auto on, it is always false. The CategoryType
            // setter does not raise this flag; ScaleCategoryItem does, through
            // VisibilityScaleType.
            return (!this.axisAutoFixPlottingRange && this.visibilityScaleType) || (!this.axisAutoFixPlottingRange && this.categoryType == ChartAxisCategoryType.ByDateTime);
         }
      }
      /// <summary>
      /// Axis tick setting auto section contains major tick and minor tick properties
      /// </summary>
      public bool AxisAutoFixTickSettings
      {
         get { return this.axisAutoFixTickSettings; }
         set
         {
            this.axisAutoFixTickSettings = value;
            this.OnPropertyChanged("AxisAutoFixTickSettings");
         }
      }
      /// <summary>
      /// A wrapper over the MinValue to supoort binding with DateTime values as required for charts
      /// </summary>
      public DateTime DateTimeMin
      {
         get
         {
            // The locals shadow the fields: here they hold the OLE date limits of DateTime, while
            // the field is read through this. The value is clamped because DateTime.FromOADate
            // throws outside that range, so a far-out min such as -1e9 returns DateTime.MinValue.
            double minValue, maxValue, adjustedMinValue;
            minValue = DateTime.MinValue.ToOADate();
            maxValue = DateTime.MaxValue.ToOADate();
            adjustedMinValue = this.minValue;
            adjustedMinValue = Math.Max(adjustedMinValue, minValue);
            adjustedMinValue = Math.Min(adjustedMinValue, maxValue);
            return DateTime.FromOADate(adjustedMinValue);

         }
         set
         {
            // This goes through the MinValue setter, so LowerBoundForMaxValue and MajorTickStep
            // are recalculated from the new date.
            this.MinValue = value.ToOADate();
            this.OnPropertyChanged("DateTimeMin");
         }
      }
      /// <summary>
      /// A wrapper over MaxValue to support binding with DateTime values as required for charts
      /// </summary>
      public DateTime DateTimeMax
      {
         get
         {
            double minValue, maxValue, adjustedMaxValue;
            minValue = DateTime.MinValue.ToOADate();
            maxValue = DateTime.MaxValue.ToOADate();
            adjustedMaxValue = this.maxValue;
            // A NaN maximum is mapped to OLE date 0 before clamping, so the getter returns a valid
            // DateTime instead of passing NaN to FromOADate.
            if (Double.IsNaN(adjustedMaxValue))
            {
               adjustedMaxValue = 0;
            }
            adjustedMaxValue = Math.Max(adjustedMaxValue, minValue);
            adjustedMaxValue = Math.Min(adjustedMaxValue, maxValue);

            DateTime dt1 = DateTime.FromOADate(adjustedMaxValue);

            return dt1;
         }
         set
         {
            // Through the MaxValue setter, so UpperBoundForMinValue, MajorTickStep and
            // MajorTickMaxValue follow the new date.
            this.MaxValue = value.ToOADate();
            this.OnPropertyChanged("DateTimeMax");
         }
      }

      /// <summary>
      /// Axis tick setting auto section contains start point properties
      /// </summary>
      public bool AutoFixStartPoint
      {
         get { return this.autoFixStartPoint; }
         set
         {
            this.autoFixStartPoint = value;
            this.OnPropertyChanged("AutoFixStartPoint");
            this.OnPropertyChanged("AxisEnableEditStartPoint");
         }
      }

      /// <summary>
      /// Test the StartPoint properties whether enable or not
      /// </summary>
      public bool AxisEnableEditStartPoint
      {
         get
         {
            // The start point is editable only when it is not automatic and the axis shows
            // numbers.
            return (!this.autoFixStartPoint && this.visibilityScaleType);
         }
      }

      /// <summary>
      /// Unit format and decimalplaces Auto section contains UnitFormat and DecimalPlaces properties
      /// </summary>
      public bool AxisAutoFixUnitFormat
      {
         get { return this.axisAutoFixUnitFormat; }
         set
         {
            this.axisAutoFixUnitFormat = value;
            // Turning auto on restores the unit from the still-selected unitFormatType entry, and
            // turning it off empties the string. Both write the field, and no AxisUnitFormat
            // notification is raised.
            if (this.axisAutoFixUnitFormat)
            {
               this.axisUnitFormat = (string)this.unitFormatType.Value;
            }
            else
            {
               this.axisUnitFormat = string.Empty;
            }
            this.OnPropertyChanged("AxisAutoFixUnitFormat");
            this.OnPropertyChanged("AxisEnableEditUnitFormat");
         }
      }

      /// <summary>
      /// Test the UnitFormat properties whether enable or not
      /// </summary>
      public bool AxisEnableEditUnitFormat
      {
         get
         {
            return (!this.axisAutoFixUnitFormat && this.visibilityScaleType);
         }
      }

      /// <summary>
      /// Unit format and decimalplaces Auto section contains UnitFormat and DecimalPlaces properties
      /// </summary>
      public bool AxisAutoFixDecimalPlaces
      {
         get { return this.axisAutoFixDecimalPlaces; }
         set
         {
            // This guard and the one in AxisDecimalPlaces raise nothing when the value does not
            // change.
            if (this.axisAutoFixDecimalPlaces != value)
            {
               this.axisAutoFixDecimalPlaces = value;
               this.OnPropertyChanged("AxisAutoFixDecimalPlaces");
               this.OnPropertyChanged("AxisEnableEditDecimalPlaces");
            }
         }
      }

      /// <summary>
      /// Test the DecimalPlaces properties whether enable or not
      /// </summary>
      public bool AxisEnableEditDecimalPlaces
      {
         get
         {
            return (!this.axisAutoFixDecimalPlaces && this.visibilityScaleType);
         }
      }

      /// <summary>
      /// Unit format and decimalplaces Auto section contains UnitFormat and DecimalPlaces properties
      /// </summary>
      public int AxisDecimalPlaces
      {
         get { return this.axisDecimalPlaces; }
         set
         {
            if (this.axisDecimalPlaces != value)
            {
               this.axisDecimalPlaces = value;
               this.OnPropertyChanged("AxisDecimalPlaces");
            }
         }
      }

      /// <summary>
      /// The property indicates that whether the last 0 value will be displayed as axis max value.
      /// </summary>
      public bool AxisValuesWithZeros
      {
         get { return this.axisValuesWithZeros; }
         set
         {
            if (this.axisValuesWithZeros != value)
            {
               this.axisValuesWithZeros = value;
               this.OnPropertyChanged("AxisValuesWithZeros");
            }
         }
      }
      public MetadataListItemCollection ScaleTypeItems
      {
         get { return this.scaleTypeItems; }
      }
      public MetadataListItem ScaleTypeItem
      {
         get { return this.scaleTypeItem; }
         set
         {
            if (value != null)
            {
               this.scaleTypeItem = value;
               // The cast requires a ChartScaleType Value. ScaleType raises its own notification
               // before ScaleTypeItem.
               this.ScaleType = (ChartScaleType)value.Value;
               this.OnPropertyChanged("ScaleTypeItem");
            }
         }
      }

      public bool VisibilityScaleType
      {
         get { return this.visibilityScaleType; }
         set
         {
            // All four enable flags read this field, so each of them is raised here.
            this.visibilityScaleType = value;
            this.OnPropertyChanged("VisibilityScaleType");
            this.OnPropertyChanged("AxisEnableEditPlottingRange");
            this.OnPropertyChanged("AxisEnableEditStartPoint");
            this.OnPropertyChanged("AxisEnableEditUnitFormat");
            this.OnPropertyChanged("AxisEnableEditDecimalPlaces");
         }
      }

      public MetadataListItemCollection ScaleCategoryItems
      {
         get { return this.scaleCategoryItems; }
      }
      public MetadataListItem ScaleCategoryItem
      {
         get { return this.scaleCategoryItem; }
         set
         {
            if (value != null)
            {
               this.scaleCategoryItem = value;
               // CategoryType is set from the item's Value, and VisibilityScaleType is true only
               // when that Value is ByNumber.
               this.CategoryType = (ChartAxisCategoryType)value.Value;

               if ((ChartAxisCategoryType)value.Value == ChartAxisCategoryType.ByNumber)
               {
                  this.VisibilityScaleType = true;
               }
               else
               {
                  this.VisibilityScaleType = false;
               }
               this.OnPropertyChanged("ScaleCategoryItem");
            }
         }

      }
      public MetadataListItemCollection DateTimeTypeItems
      {
         get { return this.dateTimeTypeItems; }
      }
      public MetadataListItem DateTimeTypeItem
      {
         get { return this.dateTimeTypeItem; }
         set
         {
            if (value != null)
            {
               this.dateTimeTypeItem = value;
               // Cast from the item's Value, so the selected item and DateTimeType always agree
               // after this setter.
               this.DateTimeType = (ChartDateTimeType)value.Value;
               this.OnPropertyChanged("DateTimeTypeItem");
            }
         }

      }
      public MetadataListItemCollection DateTimeMajorTicksIntervalItems
      {
         get { return this.dateTimeMajorTicksIntervalItems; }
      }
      public MetadataListItem DateTimeMajorTicksIntervalItem
      {
         get { return this.dateTimeMajorTicksIntervalItem; }
         set
         {
            if (value != null)
            {
               this.dateTimeMajorTicksIntervalItem = value;
               // Goes through the property, so DateTimeMajorTickMaxValue is recomputed for the
               // chosen interval.
               this.DateTimeMajorTicksInterval = (ChartDateTimeMajorTicksInterval)value.Value;
               this.OnPropertyChanged("DateTimeMajorTicksIntervalItem");
            }
         }
      }

      /// <summary>
      /// The type of unit
      /// </summary>
      public MetadataListItemCollection UnitFormatTypes
      {
         get { return this.unitFormatTypes; }
      }
      /// <summary>
      /// The value of unit 
      /// </summary>
      public MetadataListItem UnitFormatType
      {
         get { return this.unitFormatType; }
         set
         {
            if (value != null)
            {
               // The chosen unit is copied into axisUnitFormat even while AxisAutoFixUnitFormat is
               // false, replacing the empty manual string. Only AxisUnitFormat is raised, not
               // UnitFormatType.
               this.unitFormatType = value;
               if (value.Value != null)
               {
                  this.axisUnitFormat = (string)value.Value;
               }
               this.OnPropertyChanged("AxisUnitFormat");
            }
         }

      }
      /// <summary>
      /// The property gets or sets the unit format of axis.
      /// </summary>
      public string AxisUnitFormat
      {
         get { return this.axisUnitFormat; }
         set
         {
            // A free string not checked against unitFormatTypes, and the selected unit item is
            // left unchanged.
            this.axisUnitFormat = value;
            this.OnPropertyChanged("AxisUnitFormat");
         }
      }

      /// <summary>
      /// The scale type of Y axis, ChartScaleType of Linear or Logarithmic
      /// </summary>
      public ChartScaleType ScaleType
      {
         get { return this.scaleType; }
         set
         {
            this.scaleType = value;
            this.OnPropertyChanged("ScaleType");
         }
      }

      /// <summary>
      /// The category type of axis, ChartAxisCategoryType of ByDateTime or ByNumber.
      /// </summary>
      public ChartAxisCategoryType CategoryType
      {
         get { return this.categoryType; }
         set
         {
            this.categoryType = value;
            this.OnPropertyChanged("CategoryType");
         }
      }

      public ChartDateTimeType DateTimeType
      {
         get { return this.dateTimeType; }
         set
         {
            this.dateTimeType = value;
            this.OnPropertyChanged("DateTimeType");
         }
      }
      public ChartDateTimeMajorTicksInterval DateTimeMajorTicksInterval
      {
         get { return this.dateTimeMajorTicksInterval; }
         set
         {
            this.dateTimeMajorTicksInterval = value;
            this.OnPropertyChanged("DateTimeMajorTicksInterval");
            // Upper limits per interval: Year 100, Month 12, Day 31, Hour 23, Minute 59, Second
            // 59. Any other enum value keeps 1. The interval notification fires before the limit
            // changes.
            int tickMaxValue = 1;
            switch (this.dateTimeMajorTicksInterval)
            {
               case ChartDateTimeMajorTicksInterval.Year:
                  tickMaxValue = 100;
                  break;
               case ChartDateTimeMajorTicksInterval.Month:
                  tickMaxValue = 12;
                  break;
               case ChartDateTimeMajorTicksInterval.Day:
                  tickMaxValue = 31;
                  break;
               case ChartDateTimeMajorTicksInterval.Hour:
                  tickMaxValue = 23;
                  break;
               case ChartDateTimeMajorTicksInterval.Minute:
                  tickMaxValue = 59;
                  break;
               case ChartDateTimeMajorTicksInterval.Second:
                  tickMaxValue = 59;
                  break;
            }
            this.DateTimeMajorTickMaxValue = tickMaxValue;
         }
      }
      public int DateTimeMajorTick
      {
         get { return this.dateTimeMajorTick; }
         set
         {
            this.dateTimeMajorTick = value;
            this.OnPropertyChanged("DateTimeMajorTick");
         }
      }
      public double LogarithmBase
      {
         get { return this.logarithmBase; }
         set
         {
            this.logarithmBase = value;
            this.OnPropertyChanged("LogarithmBase");
         }
      }

      #endregion

      #region IXPersistable

      void IXPersistable.LoadFromXml(IXStorage st)
      {
         // Properties are assigned in an order that several setters depend on, and every missing
         // element falls back to the given default. The AxisType setter raises no notification.
         this.AxisType = PropertyConverter.GetEnumFromString<AxisType>(st.GetElementValue("AxisType", null), Data.AxisType.Ordinate);
         // AxisLinePosition has no setter, so the field is written directly.
         this.axisLinePosition = PropertyConverter.GetEnumFromString<AxisLinePosition>(st.GetElementValue("AxisLinePosition", null), AxisLinePosition.Left);
         this.DrawAxis = st.GetElementValue("DrawAxis", true);
         // The auto flag is loaded before the range values, which are always loaded whatever the
         // flag.
         this.AxisAutoFixPlottingRange = st.GetElementValue("AxisAutoFixPlottingRange", true);
         // Min is loaded before max, and each setter recalculates from both fields. For example,
         // loading min 0 and then max 100 ends with MajorTickStep 10, LowerBoundForMaxValue 1,
         // UpperBoundForMinValue 99 and MajorTickMaxValue 100.
         this.MinValue = st.GetElementValue("MinValue", (double)0);
         this.MaxValue = st.GetElementValue("MaxValue", (double)0);

         this.AxisAutoFixTickSettings = st.GetElementValue("AxisAutoFixTickSettings", true);
         this.MajorTick = st.GetElementValue("MajorTick", (double)0);
         this.MinorTick = st.GetElementValue("MinorTick", 0);

         this.AutoFixStartPoint = st.GetElementValue("AutoFixStartPoint", true);
         // The stored start point is applied even when AutoFixStartPoint is true. The getter then
         // still returns MinValue.
         this.AxisStartPoint = st.GetElementValue("AxisStartPoint", (double)0);

         // A missing caption element loads as an empty string, not the text given to the
         // constructor.
         this.AxisCaptionText = st.GetElementValue("AxisCaptionText", string.Empty);
         // The AxisCaption setter also sets AxisCaptionVisible, so the visible flag is not stored
         // separately.
         this.AxisCaption = st.GetElementValue("AxisCaption", true);
         this.ShowSeriesName = st.GetElementValue("ShowSeriesName", true);
         IXStorage element = st.GetElement("AxisCaptionTypefaceFont");
         // LoadElementData fills the existing TypefaceFont object of the caption font view model,
         // so the view model instance and its subscription stay the same.
         element.LoadElementData(this.axisCaptionTypefaceFontViewModel.TypefaceFont);
         this.AxisCaptionHorizontalAlignment = PropertyConverter.GetEnumFromString<HorizontalAlignment>(st.GetElementValue("AxisCaptionHorizontalAlignment", null), HorizontalAlignment.Center);
         // The enum is loaded first and the item is then looked up from it, so the stored value
         // and the list selection agree. The vertical alignment below follows the same order.
         this.AxisCaptionHorizontalAlignmentItem = this.axisCaptionHorizontalAlignmentItems.GetAtValue(this.axisCaptionHorizontalAlignment);
         this.AxisCaptionVerticalAlignment = PropertyConverter.GetEnumFromString<VerticalAlignment>(st.GetElementValue("AxisCaptionVerticalAlignment", null), VerticalAlignment.Center);
         this.AxisCaptionVerticalAlignmentItem = this.axisCaptionVerticalAlignmentItems.GetAtValue(this.axisCaptionVerticalAlignment);
         this.AxisCaptionAutoFix = st.GetElementValue("AxisCaptionAutoFix", true);
         this.AxisCaptionOrientation = st.GetElementValue("AxisCaptionOrientation", "Vertical");
         this.AxisCaptionOrientationListItem = this.axisCaptionOrientationListItems.GetAtValue(this.axisCaptionOrientation);

         this.ShowAxisLabels = st.GetElementValue("ShowAxisLabels", true);
         IXStorage element1 = st.GetElement("AxisLabelTypefaceFont");
         element1.LoadElementData(this.axisLabelsTypefaceFontViewModel.TypefaceFont);
         // The (int) cast truncates, so 45.9 becomes 45 and selects entry 3, and unlisted angles
         // select entry 0. Setting the item then feeds its DisplayValue back through
         // AxisLabelsOrientation, so the final angle comes from the list entry, not the stored
         // number.
         this.AxisLabelsOrientation = st.GetElementValue("AxisLabelsOrientation", (double)0);
         int itemIndex = 0;
         switch ((int)this.axisLabelsOrientation)
         {
            case 0:
               itemIndex = 0;
               break;
            case 90:
               itemIndex = 1;
               break;
            case -90:
               itemIndex = 2;
               break;
            case 45:
               itemIndex = 3;
               break;
            case -45:
               itemIndex = 4;
               break;

         }
         this.AxisLabelsOrientationListItem = this.axisLabelsOrientationListItems[itemIndex];

         // An unreadable style falls back to Solid. The LineDrawStyleListItem setter then
         // reassigns the same style from the found entry.
         this.SelectedAxisLineStyle = PropertyConverter.GetLineDrawStyleFromInvariantString(st.GetElementValue("SelectedAxisLineStyle", string.Empty), LineDrawStyle.Solid);
         this.LineDrawStyleListItem = this.lineDrawStyleListItems.GetAtValue(this.selectedAxisLineStyle);
         // A missing color loads as null, so the getter falls back to the theme brush.
         this.SelectedAxisColor = PropertyConverter.GetBrushFromInvariantString(st.GetElementValue("SelectedAxisColor", null), null);
         // AxisShowStyle first sets VisibleAxisStyleTick to its opposite, and the next line then
         // overwrites it with the stored value.
         this.AxisShowStyle = st.GetElementValue("AxisShowStyle", true);
         this.VisibleAxisStyleTick = st.GetElementValue("VisibleAxisStyleTick", false);
         // The show flags derive mark types from the current items, then the stored mark types
         // overwrite them. None is not in either list; if the lookup yields null, the item setter
         // keeps the previous item.
         this.AxisShowMajorTicks = st.GetElementValue("AxisShowMajorTicks", true);
         this.AxisShowMinorTicks = st.GetElementValue("AxisShowMinorTicks", false);
         this.MajorTickMarkType = PropertyConverter.GetEnumFromString<TickDrawType>(st.GetElementValue("MajorTickMarkType", null), TickDrawType.tdOutside);
         this.MajorTickTypeItem = this.majorTickTypeItems.GetAtValue(this.majorTickMarkType);
         this.MinorTickMarkType = PropertyConverter.GetEnumFromString<TickDrawType>(st.GetElementValue("MinorTickMarkType", null), TickDrawType.tdNone);
         this.MinorTickTypeItem = this.minorTickTypeItems.GetAtValue(this.minorTickMarkType);

         this.AxisMajorGridStrokeThickness = st.GetElementValue("AxisMajorGridStrokeThickness", 0.5);
         // Writes the item field directly, so the selection changes without any notification and
         // without rewriting the thickness.
         this.axisGridStrokeThicknessListItem = this.axisGridStrokeThicknessListItems.GetAtValue(this.axisMajorGridStrokeThickness);
         this.AxisMajorGridStyle = PropertyConverter.GetLineDrawStyleFromInvariantString(st.GetElementValue("AxisMajorGridStyle", string.Empty), LineDrawStyle.Dash);
         this.AxisGridDrawStyleListItem = this.axisGridDrawStyleListItems.GetAtValue(this.axisMajorGridStyle);
         this.AxisMajorGridColor = PropertyConverter.GetBrushFromInvariantString(st.GetElementValue("AxisMajorGridColor", null), null);
         this.AxisShowMajorGrid = st.GetElementValue("AxisShowMajorGrid", true);
         this.AxisShowMinorGrid = st.GetElementValue("AxisShowMinorGrid", false);

         // With auto on, the unit comes from whatever item is selected at this point, which after
         // construction is µm; no unit is read from XML. With auto off, the stored string is
         // applied and the matching item is selected, and that item's Value overwrites the string
         // again.
         this.AxisAutoFixUnitFormat = st.GetElementValue("AxisAutoFixUnitFormat", true);
         if (!this.axisAutoFixUnitFormat)
         {
            this.AxisUnitFormat = st.GetElementValue("AxisUnitFormat", "µm");
            this.UnitFormatType = this.unitFormatTypes.GetAtValue(this.axisUnitFormat);
         }
         this.AxisAutoFixDecimalPlaces = st.GetElementValue("AxisAutoFixDecimalPlaces", true);
         this.AxisDecimalPlaces = st.GetElementValue("AxisDecimalPlaces", 3);
         this.AxisValuesWithZeros = st.GetElementValue("AxisValuesWithZeros", false);
         // The ScaleCategoryItem assignment a few lines below rewrites VisibilityScaleType from
         // the category item's Text, so the loaded value does not survive.
         this.VisibilityScaleType = st.GetElementValue("VisibilityScaleType", true);
         this.ScaleType = PropertyConverter.GetEnumFromString<ChartScaleType>(st.GetElementValue("ScaleType", null), ChartScaleType.Linear);
         this.ScaleTypeItem = scaleTypeItems.GetAtValue(this.scaleType);
         this.LogarithmBase = st.GetElementValue("LogarithmBase", (double)10);
         this.CategoryType = PropertyConverter.GetEnumFromString<ChartAxisCategoryType>(st.GetElementValue("CategoryType", null), ChartAxisCategoryType.ByNumber);
         this.ScaleCategoryItem = scaleCategoryItems.GetAtValue(this.categoryType);
         this.DateTimeType = PropertyConverter.GetEnumFromString<ChartDateTimeType>(st.GetElementValue("DateTimeType", null), ChartDateTimeType.ByDateTime);
         // Loaded through the property, so DateTimeMajorTickMaxValue is rebuilt rather than read
         // from XML.
         this.DateTimeMajorTicksInterval = PropertyConverter.GetEnumFromString<ChartDateTimeMajorTicksInterval>(st.GetElementValue("DateTimeMajorTicksInterval", null), ChartDateTimeMajorTicksInterval.Year);
         this.DateTimeMajorTick = st.GetElementValue("DateTimeMajorTick", 1);
      }

      void IXPersistable.SaveToXml(IXStorage st)
      {
         // Backing fields are written, not getter results, so null colors and the raw start point
         // are stored as they are. Derived values (range bounds, MajorTickStep, MajorTickMaxValue,
         // DateTimeMajorTickMaxValue, AxisCaptionVisible) are not written; LoadFromXml rebuilds
         // them through setters.
         st.AddElementValue("AxisType", this.axisType);
         st.AddElementValue("AxisLinePosition", this.axisLinePosition);
         st.AddElementValue("DrawAxis", this.drawAxis);
         st.AddElementValue("AxisAutoFixPlottingRange", this.axisAutoFixPlottingRange);
         st.AddElementValue("MinValue", this.minValue);
         st.AddElementValue("MaxValue", this.maxValue);
         st.AddElementValue("AxisAutoFixTickSettings", this.axisAutoFixTickSettings);
         st.AddElementValue("MajorTick", this.majorTick);
         st.AddElementValue("MinorTick", this.minorTick);

         st.AddElementValue("AutoFixStartPoint", this.autoFixStartPoint);
         // The raw field is stored even while AutoFixStartPoint is true, when the getter would
         // return MinValue instead.
         st.AddElementValue("AxisStartPoint", this.axisStartPoint);

         st.AddElementValue("AxisCaptionText", this.axisCaptionText);
         st.AddElementValue("AxisCaption", this.axisCaption);
         st.AddElementValue("ShowSeriesName", this.showSeriesName);

         // The font is saved as a nested element whose name LoadFromXml reads back with
         // GetElement. The label font below uses "AxisLabelTypefaceFont".
         IXStorage element = st.AddElement("AxisCaptionTypefaceFont");
         element.SaveElementData(this.AxisCaptionTypefaceFontViewModel.TypefaceFont);

         st.AddElementValue("AxisCaptionHorizontalAlignment", this.axisCaptionHorizontalAlignment);
         st.AddElementValue("AxisCaptionVerticalAlignment", this.axisCaptionVerticalAlignment);
         st.AddElementValue("AxisCaptionAutoFix", this.axisCaptionAutoFix);
         st.AddElementValue("AxisCaptionOrientation", this.axisCaptionOrientation);

         st.AddElementValue("ShowAxisLabels", this.showAxisLabels);
         IXStorage element1 = st.AddElement("AxisLabelTypefaceFont");
         element1.SaveElementData(this.AxisLabelsTypefaceFontViewModel.TypefaceFont);
         st.AddElementValue("AxisLabelsOrientation", this.axisLabelsOrientation);


         st.AddElementValue("SelectedAxisLineStyle", this.selectedAxisLineStyle);
         st.AddElementValue("SelectedAxisColor", this.selectedAxisColor);

         st.AddElementValue("AxisShowStyle", this.axisShowStyle);
         st.AddElementValue("VisibleAxisStyleTick", this.visibleAxisStyleTick);
         st.AddElementValue("AxisShowMajorTicks", this.axisShowMajorTicks);
         st.AddElementValue("AxisShowMinorTicks", this.axisShowMinorTicks);
         st.AddElementValue("MajorTickMarkType", this.MajorTickMarkType);
         st.AddElementValue("MinorTickMarkType", this.MinorTickMarkType);
         st.AddElementValue("AxisMajorGridStrokeThickness", this.axisMajorGridStrokeThickness);
         st.AddElementValue("AxisMajorGridStyle", this.axisMajorGridStyle);
         st.AddElementValue("AxisMajorGridColor", this.axisMajorGridColor);
         st.AddElementValue("AxisShowMajorGrid", this.axisShowMajorGrid);
         st.AddElementValue("AxisShowMinorGrid", this.axisShowMinorGrid);
         st.AddElementValue("AxisAutoFixUnitFormat", this.axisAutoFixUnitFormat);
         // The unit string is stored only in manual mode, which matches LoadFromXml reading it
         // only when AxisAutoFixUnitFormat is false.
         if (!this.axisAutoFixUnitFormat)
         {
            st.SetElementValue("AxisUnitFormat", this.axisUnitFormat);
         }
         st.AddElementValue("AxisAutoFixDecimalPlaces", this.axisAutoFixDecimalPlaces);
         st.AddElementValue("AxisDecimalPlaces", this.axisDecimalPlaces);
         st.AddElementValue("AxisValuesWithZeros", this.axisValuesWithZeros);
         st.AddElementValue("VisibilityScaleType", this.visibilityScaleType);
         st.AddElementValue("ScaleType", this.scaleType);
         st.AddElementValue("LogarithmBase", this.logarithmBase);
         st.AddElementValue("CategoryType", this.categoryType);
         st.AddElementValue("DateTimeType", this.dateTimeType);
         st.AddElementValue("DateTimeMajorTicksInterval", this.dateTimeMajorTicksInterval);
         st.AddElementValue("DateTimeMajorTick", this.dateTimeMajorTick);

      }
      #endregion

      #region Command

      /// <summary>
      /// Shows the tick.
      /// </summary>
      public void ShowTick()
      {
         // Each command sets one flag through its property, so derived flags and enable
         // notifications fire as they would from a binding.
         this.AxisShowStyle = false;
      }

      /// <summary>
      /// Shows the grid.
      /// </summary>
      public void ShowGrid()
      {
         this.AxisShowStyle = true;
      }

      /// <summary>
      /// Shows the caption auto.
      /// </summary>
      public void ShowCaptionAuto()
      {
         // ShowCaptionAuto clears AxisCaptionAutoFix, and ShowCaptionFixed sets it.
         this.AxisCaptionAutoFix = false;
      }

      /// <summary>
      /// Shows the caption fixed.
      /// </summary>
      public void ShowCaptionFixed()
      {
         this.AxisCaptionAutoFix = true;
      }
      /// <summary>
      /// Shows the plottingrange auto.
      /// </summary>
      public void PlottingRangeAuto()
      {
         this.AxisAutoFixPlottingRange = true;
      }
      /// <summary>
      /// Shows the plottingrange fixed.
      /// </summary>
      public void PlottingRangeFixed()
      {
         this.AxisAutoFixPlottingRange = false;
      }
      /// <summary>
      /// Shows the tick settings auto.
      /// </summary>
      public void TickSettingsAuto()
      {
         this.AxisAutoFixTickSettings = true;
      }

      /// <summary>
      /// Shows the tick settings fixed.
      /// </summary>
      public void TickSettingsFixed()
      {
         this.AxisAutoFixTickSettings = false;
      }

      /// <summary>
      /// Shows the start point auto.
      /// </summary>
      public void StartPointAuto()
      {
         this.AutoFixStartPoint = true;
      }

      /// <summary>
      /// Shows the start point fixed.
      /// </summary>
      public void StartPointFixed()
      {
         this.AutoFixStartPoint = false;
      }

      /// <summary>
      /// Shows the decimal places auto.
      /// </summary>
      public void DecimalPlacesAuto()
      {
         this.AxisAutoFixDecimalPlaces = true;
      }

      /// <summary>
      /// Shows the decimal places fixed.
      /// </summary>
      public void DecimalPlacesFixed()
      {
         this.AxisAutoFixDecimalPlaces = false;
      }

      /// <summary>
      /// Shows the unit format auto.
      /// </summary>
      public void UnitFormatAuto()
      {
         this.AxisAutoFixUnitFormat = true;
      }

      /// <summary>
      /// Shows the unit format fixed.
      /// </summary>
      public void UnitFormatFixed()
      {
         this.AxisAutoFixUnitFormat = false;
      }
      #endregion

      #region Event Handlers
      /// <summary>
      /// Handles the PropertyChanged event of the font control
      /// </summary>
      /// <param name="sender">The source of the event. </param>
      /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
      public void TypefaceFont_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         // The font view model's property name is re-raised as if this object had changed. Both
         // fonts share this handler, so a listener cannot tell which font changed.
         this.OnPropertyChanged(e.PropertyName);
      }
      #endregion

      #region Internal Methods
      /// <summary>
      /// Update the axis by the axis view model setting.
      /// </summary>
      /// <param name="axis">conditional chart axis.</param>
      public void UpdateAxis(ChartAxis axis)
      {
         // A null axis is ignored and nothing is changed.
         if (axis == null)
         {
            return;
         }
         // Automatic tick updates stay off while the properties are copied. At the end they are
         // turned back on and recalculated once.
         axis.StopAutoUpdateTicks = true;

         axis.DrawAxis = this.DrawAxis;
         axis.LineStyle = this.SelectedAxisLineStyle;
         // The getters are used here, so null colors reach the axis as the resolved theme brushes.
         axis.LineColor = this.SelectedAxisColor;
         axis.AxisMajorGridColor = this.AxisMajorGridColor;

         axis.AxisCaption = this.AxisCaption;
         axis.AxisCaptionText = this.AxisCaptionText;
         axis.AxisCaptionTypefaceFont = this.AxisCaptionTypefaceFontViewModel.TypefaceFont;

         axis.ShowAxisLabels = this.ShowAxisLabels;
         axis.LabelsOrientation = this.AxisLabelsOrientation;
         axis.AxisLabelsTypefaceFont = this.AxisLabelsTypefaceFontViewModel.TypefaceFont;

         axis.AxisShowMajorGrid = this.AxisShowMajorGrid;
         axis.AxisShowMinorGrid = this.AxisShowMinorGrid;
         axis.AxisShowMajorTicks = this.AxisShowMajorTicks;
         axis.AxisShowMinorTicks = this.AxisShowMinorTicks;
         axis.MajorTickMarkType = this.MajorTickMarkType;
         axis.MinorTickMarkType = this.MinorTickMarkType;

         // CategoryType is set early because the date/time checks below read it back from the
         // axis.
         axis.CategoryType = this.CategoryType;

         axis.AxisAutoFixTickSettings = this.AxisAutoFixTickSettings;
         // Manual tick values are copied only when the axis is not auto-fixing ticks. The
         // date/time interval and step are copied only for a date/time category.
         if (axis.AxisAutoFixTickSettings == false)
         {
            if (axis.CategoryType == ChartAxisCategoryType.ByDateTime)
            {
               axis.DateTimeMajorTicksInterval = this.DateTimeMajorTicksInterval;
               axis.DateTimeMajorTick = this.DateTimeMajorTick;
            }
            axis.DateTimeType = this.DateTimeType;
            axis.MajorTick = this.MajorTick;
            axis.MinorTick = this.MinorTick;
            // Under an automatic start point, the AxisStartPoint getter returns MinValue, so that
            // value is what reaches the axis.
            axis.AxisStartPoint = this.AxisStartPoint;
         }
         if (axis.CategoryType == ChartAxisCategoryType.ByDateTime)
         {
            axis.DateTimeType = this.DateTimeType;
         }
         axis.AxisAutoFixPlottingRange = this.AxisAutoFixPlottingRange;
         // The range is copied here only in manual mode. For an ordinate axis, UpdateOrdinateAxis
         // later copies it in auto mode as well.
         if (axis.AxisAutoFixPlottingRange == false)
         {
            axis.MinValue = this.MinValue;
            axis.MaxValue = this.MaxValue;
         }
         axis.AxisAutoFixDecimalPlaces = this.AxisAutoFixDecimalPlaces;
         axis.AxisDecimalPlaces = this.AxisDecimalPlaces;
         axis.AxisValuesWithZeros = this.AxisValuesWithZeros;
         axis.AutoFixStartPoint = this.AutoFixStartPoint;
         // The start point is assigned again after AutoFixStartPoint, in every tick mode.
         axis.AxisStartPoint = this.AxisStartPoint;
         axis.CategoryType = this.CategoryType;
         axis.ScaleType = this.ScaleType;
         axis.LogarithmBase = this.logarithmBase;

         axis.AxisAutoFixUnitFormat = this.AxisAutoFixUnitFormat;
         // In auto mode the unit string is left to the axis.
         if (axis.AxisAutoFixUnitFormat == false)
         {
            axis.AxisUnitFormat = this.AxisUnitFormat;
         }
         axis.StopAutoUpdateTicks = false;
         axis.AutoCalculateTickSettings();
         // The exact type is compared, so a type derived from AbscissaAxis takes the ordinate
         // branch, where the OrdinateAxis cast decides whether anything happens.
         if (axis.GetType() == typeof(AbscissaAxis))
         {
            this.UpdateAbscissaAxis(axis);
         }
         else
         {
            this.UpdateOrdinateAxis(axis);
         }
      }

      /// <summary>
      /// Initializes the view from axis.
      /// </summary>
      /// <param name="axis">The axis.</param>
      public void InitFromAxis(ChartAxis axis)
      {
         // Reads a chart axis back into this model through the property setters, so dependent
         // values and notifications follow as if the user had chosen them.
         this.DrawAxis = axis.DrawAxis;
         this.SelectedAxisLineStyle = axis.LineStyle;
         this.SelectedAxisColor = axis.LineColor;
         // The AxisCaption setter also sets AxisCaptionVisible from the same flag.
         this.AxisCaption = axis.AxisCaption;
         this.AxisCaptionText = axis.AxisCaptionText;
         this.AxisCaptionTypefaceFontViewModel.TypefaceFont = axis.AxisCaptionTypefaceFont;

         this.ShowAxisLabels = axis.ShowAxisLabels;
         // Goes through the AxisLabelsOrientation setter, so an unlisted angle keeps its value but
         // selects entry 0 in the list.
         this.AxisLabelsOrientation = axis.LabelsOrientation;
         this.AxisLabelsTypefaceFontViewModel.TypefaceFont = axis.AxisLabelsTypefaceFont;

         this.AxisShowMajorGrid = axis.AxisShowMajorGrid;
         this.AxisShowMinorGrid = axis.AxisShowMinorGrid;
         // The show flags first derive mark types from the current list items. The next two lines
         // then replace them with the axis's own types.
         this.AxisShowMajorTicks = axis.AxisShowMajorTicks;
         this.AxisShowMinorTicks = axis.AxisShowMinorTicks;
         this.MajorTickMarkType = axis.MajorTickMarkType;
         this.MinorTickMarkType = axis.MinorTickMarkType;

         // Scale, range, tick and unit settings are read only from these two axis types. Any other
         // axis leaves them unchanged.
         if (axis is XYAbscissaAxis || axis is OrdinateAxis)
         {
            this.AxisAutoFixTickSettings = axis.AxisAutoFixTickSettings;
            if (axis.AxisAutoFixTickSettings == false)
            {
               if (axis.CategoryType == ChartAxisCategoryType.ByDateTime)
               {
                  this.DateTimeMajorTicksInterval = axis.DateTimeMajorTicksInterval;
                  this.DateTimeMajorTick = axis.DateTimeMajorTick;
               }
               this.MajorTick = axis.MajorTick;
               this.MinorTick = axis.MinorTick;
               this.AxisStartPoint = axis.AxisStartPoint;
            }
            if (axis.CategoryType == ChartAxisCategoryType.ByDateTime)
            {
               this.DateTimeType = axis.DateTimeType;
            }
            this.AxisAutoFixPlottingRange = axis.AxisAutoFixPlottingRange;
            if (axis.AxisAutoFixPlottingRange == false)
            {
               // Min and max go through their setters, so bounds and MajorTickStep are recomputed
               // from the axis range.
               this.MinValue = axis.MinValue;
               this.MaxValue = axis.MaxValue;
            }
            this.AxisAutoFixDecimalPlaces = axis.AxisAutoFixDecimalPlaces;
            this.AxisDecimalPlaces = axis.AxisDecimalPlaces;
            this.AxisValuesWithZeros = axis.AxisValuesWithZeros;
            this.AutoFixStartPoint = axis.AutoFixStartPoint;
            this.AxisStartPoint = axis.AxisStartPoint;
            this.CategoryType = axis.CategoryType;
            this.ScaleType = axis.ScaleType;
            this.LogarithmBase = axis.LogarithmBase;

            this.AxisAutoFixUnitFormat = axis.AxisAutoFixUnitFormat;
            // AxisAutoFixUnitFormat has just rewritten axisUnitFormat from the selected item or to
            // empty. The axis's own unit string then replaces that in both modes.
            this.AxisUnitFormat = axis.AxisUnitFormat;
         }
      }

      /// <summary>
      /// Sets the axis property.
      /// </summary>
      /// <param name="caxis">The caxis.</param>
      /// <param name="propertyName">Name of the property.</param>
      public void SetAxisProperty(ChartAxis caxis, string propertyName)
      {
         if (caxis == null)
         {
            return;
         }

         // The exact type is checked: only a plain OrdinateAxis takes the first branch, and
         // everything else is tried as an AbscissaAxis.
         if (caxis.GetType() == typeof(OrdinateAxis))
         {
            OrdinateAxis axis = caxis as OrdinateAxis;
            if (axis == null)
            {
               return;
            }
            // Only these property names are mapped. Any other name leaves the axis unchanged.
            switch (propertyName)
            {
               case "AxisCaptionVerticalAlignment":
                  axis.Alignment = this.AxisCaptionVerticalAlignment;
                  break;
               case "AxisCaptionOrientation":
                  axis.AxisCaptionOrientation = this.AxisCaptionOrientation;
                  break;
            }
         }
         else
         {
            AbscissaAxis axis = caxis as AbscissaAxis;
            if (axis == null)
            {
               return;
            }
            switch (propertyName)
            {
               case "AxisCaptionHorizontalAlignment":
                  axis.Alignment = this.AxisCaptionHorizontalAlignment;
                  break;
            }
         }
      }

      /// <summary>
      /// Disposes the view model.
      /// </summary>
      public void DisposeViewModel()
      {
         // Removes the handlers added in the constructor. Both fields are always assigned there,
         // so each check passes unless a field is cleared elsewhere.
         if (this.axisCaptionTypefaceFontViewModel != null)
         {
            this.axisCaptionTypefaceFontViewModel.PropertyChanged -= TypefaceFont_PropertyChanged;
         }
         if (this.axisLabelsTypefaceFontViewModel != null)
         {
            this.axisLabelsTypefaceFontViewModel.PropertyChanged -= TypefaceFont_PropertyChanged;
         }
      }

      #endregion

      #region Private Methods
      /// <summary>
      /// Updates the ordinate axis by the view model.
      /// </summary>
      /// <param name="axis">The axis.</param>
      private void UpdateOrdinateAxis(ChartAxis axis)
      {
         OrdinateAxis yAxis = axis as OrdinateAxis;
         if (yAxis == null)
         {
            return;
         }
         // Every update copies the vertical alignment and the caption orientation string to the Y
         // axis.
         yAxis.Alignment = this.AxisCaptionVerticalAlignment;
         yAxis.AxisCaptionOrientation = this.AxisCaptionOrientation;
         // In auto range mode the model's range is still pushed to the Y axis, after UpdateAxis
         // skipped it for that mode.
         if (yAxis.AxisAutoFixPlottingRange)
         {
            yAxis.MinValue = this.MinValue;
            yAxis.MaxValue = this.MaxValue;
         }
      }

      /// <summary>
      /// Updates the abscissa axis.
      /// </summary>
      /// <param name="axis">The axis.</param>
      private void UpdateAbscissaAxis(ChartAxis axis)
      {
         AbscissaAxis xAxis = axis as AbscissaAxis;
         if (xAxis == null)
         {
            return;
         }
         // Only the horizontal caption alignment is copied to the X axis; the vertical alignment
         // is not used here.
         xAxis.Alignment = this.AxisCaptionHorizontalAlignment;
      }
      #endregion
   }

}
