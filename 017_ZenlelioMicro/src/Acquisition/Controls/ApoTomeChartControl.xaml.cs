/*
 * Hosts an ApoTomeChart and maps WPF dependency properties onto it, so the chart can be configured
 * through bindings. Every setting change goes through DependencyProperty_Changed to a small
 * handler. The handler copies the value into the chart or one of its axes and raises
 * "NeedsRefresh". Chart_PropertyChanged turns that event into a dirty flag and an
 * InvalidateVisual, and OnRender then hands drawing to the chart. Axis range changes made inside
 * the chart flow back into the min/max properties through the axis PropertyChanged handlers. Mouse
 * events are translated into chart calls that create, click and move measurement pickers.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
  #region usings

  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.ComponentModel;
  using Zenlelio.Micro.Data;
  using Zenlelio.Micro.Data.Views;

  #endregion

  public partial class ApoTomeChartControl : UserControl
  {
    #region types

    #region fields

    /// <summary>
    /// Changes go to Data_Changed rather than the shared dispatcher, because new data replaces the
    /// chart's data source instead of adjusting a setting.
    /// </summary>
    public static readonly DependencyProperty ChartDataProperty = DependencyProperty.Register("ChartData",
      typeof(object), typeof(ApoTomeChartControl), new UIPropertyMetadata(null, Data_Changed));

    /// <summary>
    /// Registered as object, but the XAxisScalingType wrapper casts the stored value to
    /// AxisScalingType.
    /// </summary>
    public static readonly DependencyProperty XAxisScalingTypeProperty = 
      DependencyProperty.Register("XAxisScalingType",
      typeof(object), typeof(ApoTomeChartControl), new UIPropertyMetadata(Data.AxisScalingType.Auto, DependencyProperty_Changed));

    public static readonly DependencyProperty XAxisMaxValueProperty = DependencyProperty.Register("XAxisMaxValue",
      typeof(double), typeof(ApoTomeChartControl), new UIPropertyMetadata(100.0, DependencyProperty_Changed));

    /// <summary>
    /// The 0 to 100 defaults live only in these properties; WPF does not run the change callback
    /// for a default value, so the axis keeps its own range until a value is actually set.
    /// </summary>
    public static readonly DependencyProperty XAxisMinValueProperty = DependencyProperty.Register("XAxisMinValue",
      typeof(double), typeof(ApoTomeChartControl), new UIPropertyMetadata(00.0, DependencyProperty_Changed));

    public static readonly DependencyProperty YAxisScalingTypeProperty = 
      DependencyProperty.Register("YAxisScalingType",
      typeof(object), typeof(ApoTomeChartControl), new UIPropertyMetadata(Data.AxisScalingType.Auto, DependencyProperty_Changed));

    public static readonly DependencyProperty YAxisMaxValueProperty = DependencyProperty.Register("YAxisMaxValue",
      typeof(double), typeof(ApoTomeChartControl), new UIPropertyMetadata(100.0, DependencyProperty_Changed));

    public static readonly DependencyProperty YAxisMinValueProperty = DependencyProperty.Register("YAxisMinValue",
      typeof(double), typeof(ApoTomeChartControl), new UIPropertyMetadata(00.0, DependencyProperty_Changed));

    public static readonly DependencyProperty BinSizeProperty = 
      DependencyProperty.Register("BinSize",
      typeof(int), typeof(ApoTomeChartControl), new UIPropertyMetadata(0, DependencyProperty_Changed));

    public static readonly DependencyProperty YScaleTypeProperty = 
      DependencyProperty.Register("YScaleType",
      typeof(ChartScaleType), typeof(ApoTomeChartControl), new UIPropertyMetadata(ChartScaleType.Linear, DependencyProperty_Changed));

    public static readonly DependencyProperty IsLogBinningProperty = 
      DependencyProperty.Register("IsLogBinning",
      typeof(bool), typeof(ApoTomeChartControl), new UIPropertyMetadata(false, DependencyProperty_Changed));

    public static readonly DependencyProperty MeasurementModeProperty = 
      DependencyProperty.Register("MeasurementMode",
      typeof(ChartMeasurementMode), typeof(ApoTomeChartControl), new UIPropertyMetadata(ChartMeasurementMode.None, DependencyProperty_Changed));

    /// <summary>
    /// No change callback is registered, and the MeasurementTool wrapper below reads the chart
    /// instead of this property.
    /// </summary>
    public static readonly DependencyProperty MeasurementToolProperty = 
      DependencyProperty.Register("MeasurementTool",
      typeof(ChartMeasurementTool), typeof(ApoTomeChartControl), new UIPropertyMetadata(null));

    /// <summary>
    /// The caption defaults must match the caption texts that InitChart writes, because the
    /// callback that copies a caption into the axis does not run for a default value.
    /// </summary>
    public static readonly DependencyProperty YAxisCaptionProperty = DependencyProperty.Register("YAxisCaption",
      typeof(string), typeof(ApoTomeChartControl), new UIPropertyMetadata("Frequency", DependencyProperty_Changed));

    public static readonly DependencyProperty XAxisCaptionProperty = DependencyProperty.Register("XAxisCaption",
      typeof(string), typeof(ApoTomeChartControl), new UIPropertyMetadata("Intensity", DependencyProperty_Changed));

    /// <summary>
    /// Last mouse position used as the origin for horizontal picker offsets in the left-button-down
    /// handler.
    /// </summary>
    private Point refPoint = new Point(0, 0);

    #endregion

    #region construction/cleanup

    #endregion

    #endregion

    #region methods

    /// <summary>
    /// InitChart must run in the constructor because the size, mouse and property handlers use
    /// Chart without a null check.
    /// </summary>
    public ApoTomeChartControl()
    {
      InitializeComponent();

      InitChart();
    }

    #region public

    public ApoTomeChart Chart { get; set; }

    public ChartViewModel ChartView { get; set; }

    /// <summary>
    /// Bindings and styles set the value through SetValue directly, so the extra NeedsRefresh in
    /// the setter only happens when code assigns ChartData.
    /// </summary>
    public object ChartData
    {
      get
      {
        return GetValue(ChartDataProperty);
      }
      set
      {
        SetValue(ChartDataProperty, value);
        Chart.OnPropertyChanged("NeedsRefresh");
      }
    }

    public string YAxisCaption
    {
      get { return (string)GetValue(YAxisCaptionProperty); }
      set { SetValue(YAxisCaptionProperty, value); }
    }

    public string XAxisCaption
    {
      get { return (string)GetValue(XAxisCaptionProperty); }
      set { SetValue(XAxisCaptionProperty, value); }
    }

    public AxisScalingType XAxisScalingType
    {
      get
      {
        return (AxisScalingType)GetValue(XAxisScalingTypeProperty);
      }
      set
      {
        SetValue(XAxisScalingTypeProperty, value);
      }
    }

    public double XAxisMaxValue
    {
      get
      {
        return (double)GetValue(XAxisMaxValueProperty);
      }
      set
      {
        SetValue(XAxisMaxValueProperty, value);
      }
    }

    public double XAxisMinValue
    {
      get
      {
        return (double)GetValue(XAxisMinValueProperty);
      }
      set
      {
        SetValue(XAxisMinValueProperty, value);
      }
    }

    public AxisScalingType YAxisScalingType
    {
      get
      {
        return (AxisScalingType)GetValue(YAxisScalingTypeProperty);
      }
      set
      {
        SetValue(YAxisScalingTypeProperty, value);
      }
    }

    public double YAxisMaxValue
    {
      get
      {
        return (double)GetValue(YAxisMaxValueProperty);
      }
      set
      {
        SetValue(YAxisMaxValueProperty, value);
      }
    }

    public double YAxisMinValue
    {
      get
      {
        return (double)GetValue(YAxisMinValueProperty);
      }
      set
      {
        SetValue(YAxisMinValueProperty, value);
      }
    }

    public int BinSize
    {
      get
      {
        return (int)GetValue(BinSizeProperty);
      }
      set
      {
        SetValue(BinSizeProperty, value);
      }
    }

    public ChartScaleType YScaleType
    {
      get
      {
        return (ChartScaleType)GetValue(ApoTomeChartControl.YScaleTypeProperty);
      }
      set
      {
        SetValue(YScaleTypeProperty, value);
      }
    }

    public bool IsLogBinning
    {
      get
      {
        return (bool)GetValue(IsLogBinningProperty);
      }
      set
      {
        SetValue(IsLogBinningProperty, value);
      }
    }

    public ChartMeasurementMode MeasurementMode
    {
      get
      {
        return (ChartMeasurementMode)GetValue(MeasurementModeProperty);
      }
      set
      {
        SetValue(MeasurementModeProperty, value);
      }
    }

    /// <summary>
    /// Returns the chart's current tool, or null before a chart exists or while no tool has been
    /// created.
    /// </summary>
    public ChartMeasurementTool MeasurementTool
    {
      get
      {
        if (Chart != null)
        {
          return Chart.MeasurementTool;
        }
        return null;
      }
    }

    #endregion

    #region protected

    /// <summary>
    /// The chart draws everything itself; the base rendering is used only when there is no chart.
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
      if (Chart != null)
      {
        Chart.Render(drawingContext);
      }

      else
      {
        base.OnRender(drawingContext);
      }
    }

    /// <summary>
    /// Keeps the chart's bounds equal to the control's new size and requests a redraw at that size.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      Chart.BoundingRect = new Rect(0, 0, sizeInfo.NewSize.Width, sizeInfo.NewSize.Height);
      Chart.OnPropertyChanged("NeedsRefresh");
      base.OnRenderSizeChanged(sizeInfo);
    }

    /// <summary>
    /// Marks the right-button press as handled so it goes no further up the element tree; the
    /// release is processed separately in HistogramChartControl_MouseRightButtonUp.
    /// </summary>
    protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
    {
      e.Handled = true;
    }

    /// <summary>
    /// On DP property changed
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);

      if (e.Property.Name.Equals("Foreground"))
      {
        if (Chart.XAxis != null)
        {
          Chart.XAxis.AxisCaptionTypefaceFont.Color = Application.Current.FindResource("Chart_ScaleText") as Brush;
          Chart.XAxis.AxisLabelsTypefaceFont.Color = Application.Current.FindResource("Chart_ScaleText") as Brush;
          Chart.XAxis.AxisMajorGridColor = Application.Current.FindResource("Chart_GridLine2") as Brush;
          Chart.XAxis.LineColor = Application.Current.FindResource("Chart_ScaleStroke1") as Brush;
        }

        if (Chart.YAxis != null)
        {
          Chart.YAxis.AxisCaptionTypefaceFont.Color = Application.Current.FindResource("Chart_ScaleText") as Brush;
          Chart.YAxis.AxisLabelsTypefaceFont.Color = Application.Current.FindResource("Chart_ScaleText") as Brush;
          Chart.YAxis.AxisMajorGridColor = Application.Current.FindResource("Chart_GridLine2") as Brush;
          Chart.YAxis.LineColor = Application.Current.FindResource("Chart_ScaleStroke1") as Brush;
        }

        Chart.LegendTypefaceFont.Color = Application.Current.FindResource("Chart_ScaleText") as Brush;
      }
    }

    #endregion

    #region private
    /// <summary>
    /// Static callback shared by all instances; anything other than this control is ignored.
    /// </summary>
    private static void Data_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ApoTomeChartControl chart = d as ApoTomeChartControl;

      if (chart != null)
      {
        chart.DataChanged();
      }
    }

    /// <summary>
    /// Routes each registered property by name to its handler. A property registered with this
    /// callback but missing from the switch would change silently.
    /// </summary>
    private static void DependencyProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ApoTomeChartControl chart = d as ApoTomeChartControl;

      if (chart != null)
      {
        switch (e.Property.Name)
        {
          case "XAxisScalingType":
            chart.XAxisScalingTypeChanged();
            break;

          case "XAxisMaxValue":
            chart.XAxisMaxValueChanged();
            break;

          case "XAxisMinValue":
            chart.XAxisMinValueChanged();
            break;

          case "YAxisScalingType":
            chart.YAxisScalingTypeChanged();
            break;

          case "YAxisMaxValue":
            chart.YAxisMaxValueChanged();
            break;

          case "YAxisMinValue":
            chart.YAxisMinValueChanged();
            break;

          case "BinSize":
            chart.BinSizeChanged();
            break;

          case "YScaleType":
            chart.YScaleTypeChanged();
            break;

          case "IsLogBinning":
            chart.IsLogBinningChanged();
            break;

          case "YAxisCaption":
            chart.YAxisCaptionChanged();
            break;

          case "XAxisCaption":
            chart.XAxisCaptionChanged();
            break;

          case "MeasurementMode":
            chart.MeasurementModeChanged();
            break;
        }
      }
    }
    
    /// <summary>
    /// Runs the chart's hit test first, so oldMode reports whether the press landed on an existing
    /// picker. sensitiveArea is not read afterwards.
    /// </summary>
    private void HistogramChartControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      Point pt = e.GetPosition(this);
      // refPoint is set to pt on entry, so every pt.X - refPoint.X in this handler evaluates to 0.
      // For example, a press at X = 240 moves the picker by 240 - 240 = 0.
      refPoint = pt;
      Rect rctPlottingArea = Chart.PlottingAreaBoundingRect;
      ChartMeasurementMode oldMode = ChartMeasurementMode.Normal;
      ChartCaliperSensitiveArea sensitiveArea = ChartCaliperSensitiveArea.None;

      Chart.ProcessHistogramMouseMove(pt, ref oldMode, ref sensitiveArea);

      if (this.MeasurementMode == ChartMeasurementMode.Picker)
      {
        // The first press in Pickers mode only creates a picker at the cursor and redraws, then
        // returns before any click or drag handling.
        if (Chart.MeasurementTool == null)
        {
          Chart.CreatePicker(pt);
          Chart.ProcessPickerMove(pt.X - refPoint.X);
          refPoint = pt;
          InvalidateVisual();
          return;
        }
        else if (Chart.MeasurementTool.MeasurementType == ChartMeasurementType.ChartPicker &&
          refPoint.X > rctPlottingArea.Left && refPoint.Y < rctPlottingArea.Bottom)
        {
          Chart.ProcessPickerClick(pt);
        }

      }

      // oldMode comes from the hit test above, so this applies to grabbing an existing picker even
      // when MeasurementMode is not Pickers.
      if (oldMode == ChartMeasurementMode.Picker)
      {
        Chart.ProcessPickerMove(pt.X - refPoint.X);
        refPoint = pt;
      }

      InvalidateVisual();
    }

    private void HistogramChartControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      Point pt = e.GetPosition(this);
      Chart.ProcessHistogramLeftButtonUp(pt, false);
      InvalidateVisual();
    }

    private void HistogramChartControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
      Point pt = e.GetPosition(this);
      Chart.ProcessHistogramRightButtonUp(pt);
      e.Handled = true;
      InvalidateVisual();
    }

    /// <summary>
    /// Leaving the control ends any drag the same way a release does, so a picker is not left
    /// grabbed when the pointer returns with the button up.
    /// </summary>
    private void HistogramChartControl_MouseLeave(object sender, MouseEventArgs e)
    {
      Point pt = e.GetPosition(this);
      Chart.ProcessHistogramLeftButtonUp(pt, false);
      InvalidateVisual();
    }

    /// <summary>
    /// The chart starts with an empty rectangle; real bounds are set in Control_Loaded and
    /// OnRenderSizeChanged.
    /// </summary>
    private void InitChart()
    {
      Chart = new ApoTomeChart(Rect.Empty);
      // Removing the handlers before adding them keeps exactly one subscription each if this
      // method is ever run again on the same chart.
      Chart.XAxis.PropertyChanged -= new PropertyChangedEventHandler(XAxis_PropertyChanged);
      Chart.YAxis.PropertyChanged -= new PropertyChangedEventHandler(YAxis_PropertyChanged);
      Chart.PropertyChanged -= new PropertyChangedEventHandler(Chart_PropertyChanged);
      Chart.ShowLegend = true;
      Chart.LegendPosition = LegendPosition.Bottom;

      Chart.XAxis.DrawAxis = true;
      Chart.XAxis.AxisAutoFixTickSettings = true;
      // The X axis keeps fixed decimal places on its labels, while the Y axis below lets the chart
      // choose them.
      Chart.XAxis.AxisAutoFixDecimalPlaces = false;

      Chart.XAxis.AxisShowMajorTicks = true;
      Chart.XAxis.MajorTickMarkType = TickDrawType.tdCross;
      Chart.XAxis.AxisShowMinorTicks = false;

      Chart.XAxis.AxisShowMajorGrid = true;
      Chart.XAxis.AxisShowMinorGrid = false;

      Chart.XAxis.AxisAutoFixPlottingRange = true;
      Chart.XAxis.AxisCaptionText = "Intensity";
      Chart.XAxis.LogarithmBase = 10;

      // Subscribing only after the X axis is configured means none of the setup assignments above
      // reach XAxis_PropertyChanged.
      Chart.XAxis.PropertyChanged += new PropertyChangedEventHandler(XAxis_PropertyChanged);

      Chart.YAxis.DrawAxis = true;
      Chart.YAxis.AxisAutoFixTickSettings = true;
      Chart.YAxis.AxisAutoFixDecimalPlaces = true;

      Chart.YAxis.AxisShowMajorTicks = true;
      Chart.YAxis.MajorTickMarkType = TickDrawType.tdCross;
      Chart.YAxis.AxisShowMinorTicks = false;

      Chart.YAxis.AxisShowMajorGrid = true;
      Chart.YAxis.AxisShowMinorGrid = false;

      Chart.YAxis.AxisAutoFixPlottingRange = true;
      Chart.YAxis.AxisCaptionText = "Frequency";
      Chart.YAxis.LogarithmBase = 10;

      Chart.YAxis.PropertyChanged += new PropertyChangedEventHandler(YAxis_PropertyChanged);

      // Subscribed last, so the setup above causes no invalidation.
      Chart.PropertyChanged += new PropertyChangedEventHandler(Chart_PropertyChanged);
    }

    /// <summary>
    /// Anything that is not a ChartableObject, null included, is ignored, and the chart keeps its
    /// previous data source.
    /// </summary>
    private void DataChanged()
    {
      if (ChartData is ChartableObject)
      {
        Chart.DataSource = ChartData as ChartableObject;
      }
    }

    /// <summary>
    /// Each branch sets the normalisation flag before DataChanged reassigns the data source. Manual
    /// does not reassign the data and does not push the current min/max properties. The axis keeps
    /// its last range until one of those values changes.
    /// </summary>
    private void XAxisScalingTypeChanged()
    {
      switch (XAxisScalingType)
      {
        case AxisScalingType.Auto:

          Chart.XAxis.IsNormalized = false;
          DataChanged();
          Chart.XAxis.AxisAutoFixPlottingRange = true;
          break;

        case AxisScalingType.Normalized:

          Chart.XAxis.IsNormalized = true;
          DataChanged();
          Chart.XAxis.AxisAutoFixPlottingRange = true;
          break;

        case AxisScalingType.Fixed:

          Chart.XAxis.IsNormalized = false;
          Chart.XAxis.AxisAutoFixPlottingRange = false;
          break;
      }

      Chart.OnPropertyChanged("NeedsRefresh");
    }

    /// <summary>
    /// In automatic modes the axis owns its range, and this property only mirrors it through
    /// XAxis_PropertyChanged. In Manual mode, setting 4095 writes 4095 to the axis. If the axis
    /// then reports MaxValue, the handler finds the values equal and writes nothing back, so the
    /// loop stops.
    /// </summary>
    private void XAxisMaxValueChanged()
    {
      if (!Chart.XAxis.AxisAutoFixPlottingRange && Chart.XAxis.MaxValue != XAxisMaxValue)
      {
        Chart.XAxis.MaxValue = XAxisMaxValue;
        Chart.OnPropertyChanged("NeedsRefresh");
      }
    }

    private void XAxisMinValueChanged()
    {
      if (!Chart.XAxis.AxisAutoFixPlottingRange && Chart.XAxis.MinValue != XAxisMinValue)
      {
        Chart.XAxis.MinValue = XAxisMinValue;
        Chart.OnPropertyChanged("NeedsRefresh");
      }
    }

    /// <summary>
    /// Unlike the X axis, the Y scaling does not reassign the data source. The default branch
    /// treats Manual and any other value as fixed range without normalisation.
    /// </summary>
    private void YAxisScalingTypeChanged()
    {
      switch (YAxisScalingType)
      {
        case AxisScalingType.Auto:

          Chart.YAxis.IsNormalized = false;
          Chart.YAxis.AxisAutoFixPlottingRange = true;
          break;

        case AxisScalingType.Normalized:

          Chart.YAxis.IsNormalized = true;
          Chart.YAxis.AxisAutoFixPlottingRange = true;
          break;

        default:

          Chart.YAxis.IsNormalized = false;
          Chart.YAxis.AxisAutoFixPlottingRange = false;
          break;
      }

      Chart.OnPropertyChanged("NeedsRefresh");
    }

    private void YAxisMaxValueChanged()
    {
      if (!Chart.YAxis.AxisAutoFixPlottingRange && Chart.YAxis.MaxValue != YAxisMaxValue)
      {
        Chart.YAxis.MaxValue = YAxisMaxValue;
        Chart.OnPropertyChanged("NeedsRefresh");
      }
    }

    private void YAxisMinValueChanged()
    {
      if (!Chart.YAxis.AxisAutoFixPlottingRange && Chart.YAxis.MinValue != YAxisMinValue)
      {
        Chart.YAxis.MinValue = YAxisMinValue;
        Chart.OnPropertyChanged("NeedsRefresh");
      }
    }

    /// <summary>
    /// The equality check avoids a redraw when the value is already applied; the chart uses the
    /// value as given, including 0.
    /// </summary>
    private void BinSizeChanged()
    {
      if (Chart.BinSize != BinSize)
      {
        Chart.BinSize = BinSize;
        Chart.OnPropertyChanged("NeedsRefresh");
      }
    }

    private void YScaleTypeChanged()
    {
      if (Chart.YAxis.ScaleType != YScaleType)
      {
        Chart.YAxis.ScaleType = YScaleType;
        Chart.OnPropertyChanged("NeedsRefresh");
      }
    }

    private void IsLogBinningChanged()
    {
      if (Chart.IsLogBinning != IsLogBinning)
      {
        Chart.IsLogBinning = IsLogBinning;
        Chart.OnPropertyChanged("NeedsRefresh");
      }
    }

    private void YAxisCaptionChanged()
    {
      if (Chart.YAxis.AxisCaptionText != YAxisCaption)
      {
        Chart.YAxis.AxisCaptionText = YAxisCaption;
        Chart.OnPropertyChanged("NeedsRefresh");
      }
    }

    private void XAxisCaptionChanged()
    {
      if (Chart.XAxis.AxisCaptionText != XAxisCaption)
      {
        Chart.XAxis.AxisCaptionText = XAxisCaption;
        Chart.OnPropertyChanged("NeedsRefresh");
      }
    }

    /// <summary>
    /// Copying the mode into the chart changes how its hit testing treats the mouse handlers'
    /// clicks.
    /// </summary>
    private void MeasurementModeChanged()
    {
      if (Chart.MeasurementMode != MeasurementMode)
      {
        Chart.MeasurementMode = MeasurementMode;
        Chart.OnPropertyChanged("NeedsRefresh");
      }
    }

    /// <summary>
    /// The only point where chart events become redraws; IsDirty tells Render to recompute its
    /// layout. Other property names are ignored.
    /// </summary>
    private void Chart_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName.Equals("NeedsRefresh") || e.PropertyName.Equals("ChartAreaColor"))
      {
        Chart.IsDirty = true;
        InvalidateVisual();
      }
    }

    /// <summary>
    /// The sender must be a HistogramAbscissaAxis, or the cast throws. Writing the property runs
    /// XAxisMaxValueChanged or XAxisMinValueChanged. Those push the value back only in Manual mode
    /// and only if it differs, which ends the round trip.
    /// </summary>
    private void XAxis_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      HistogramAbscissaAxis axis = (HistogramAbscissaAxis)sender;

      if (e.PropertyName.Equals("MaxValue") &&
        XAxisMaxValue != axis.MaxValue)
      {
        XAxisMaxValue = axis.MaxValue;
      }

      if (e.PropertyName.Equals("MinValue") &&
        XAxisMinValue != axis.MinValue)
      {
        XAxisMinValue = axis.MinValue;
      }
    }

    /// <summary>
    /// Mirror of XAxis_PropertyChanged for the ordinate axis; the sender must be an OrdinateAxis.
    /// </summary>
    private void YAxis_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      OrdinateAxis axis = (OrdinateAxis)sender;

      if (e.PropertyName.Equals("MaxValue") &&
        YAxisMaxValue != axis.MaxValue)
      {
        YAxisMaxValue = axis.MaxValue;
      }

      if (e.PropertyName.Equals("MinValue") &&
        YAxisMinValue != axis.MinValue)
      {
        YAxisMinValue = axis.MinValue;
      }
    }

    /// <summary>
    /// Sets the bounds from the laid-out size but raises no refresh; a size change or a setting
    /// change triggers the redraw.
    /// </summary>
    private void Control_Loaded(object sender, RoutedEventArgs e)
    {
      Chart.BoundingRect = new Rect(0, 0, this.RenderSize.Width, this.RenderSize.Height);
    }

    #endregion

    #endregion
  }
}
