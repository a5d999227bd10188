/*
 * Hosts a TIRFCalibrationChart inside a WPF control: the chart draws the whole surface in
 * OnRender, and the control turns bound values and mouse input into calls on it. Axis, scale and
 * mode dependency properties are copied into the chart's axes, each followed by a NeedsRefresh
 * notice that Chart_PropertyChanged answers by marking the chart dirty and invalidating the
 * visual. Range changes made by the axes flow back the other way into the same properties. Left
 * press, move and release share the drag flags and reference points: a press picks picker drag,
 * caliper edit or zoom, and later moves continue that choice until release or leave. Theme colours
 * are reloaded from application resources whenever IsLightAppearance changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Diagnostics;
#pragma warning disable 1591

namespace Zenlelio.Micro.Acquisition.Controls
{
    using Application = System.Windows.Application;

    /// <summary>
    /// Interaktionslogik für TIRFCalibrationChartControl.xaml
    /// </summary>
    public partial class TIRFCalibrationChartControl : ExtendedUserControl
    {
        #region Private fields
        /// <summary>
        /// Set by a left press inside the plotting area that hits neither picker nor caliper. While
        /// it is true, moves with the left button held stretch the zoom rectangle from
        /// beginZoomPoint. It is passed to the chart on release or leave before being cleared.
        /// </summary>
        private bool doZoomRectangle;
        /// <summary>
        /// True from the press that creates or grabs the picker until release or leave; left-button
        /// moves shift the picker only while it is set.
        /// </summary>
        private bool doPickerMove;
        /// <summary>
        /// Spans the two clicks that build an X caliper: the first click in XCaliper mode with no
        /// tool sets it and the second clears it. Release and leave do not clear it, so creation
        /// survives the button going up between the clicks.
        /// </summary>
        private bool inCaliperCreationState;
        /// <summary>
        /// Set by a press in CaliperX mode on an existing caliper and cleared on every other accepted
        /// press, release and leave; while set, mouse moves with the left button held drag the
        /// grabbed part of the caliper.
        /// </summary>
        private bool doXCaliperMove;
        /// <summary>
        /// Part of the caliper grabbed by the press that started the current caliper drag.
        /// </summary>
        private ChartCaliperSensitiveArea caliperMoveArea = ChartCaliperSensitiveArea.None;
        /// <summary>
        /// Origin for drag deltas: each handler subtracts it from the new position and then stores
        /// the new position, so every step passes only the movement since the previous event.
        /// </summary>
        private Point refPoint = new Point(0, 0);
        /// <summary>
        /// Fixed corner of the zoom rectangle, captured on the press that starts the zoom.
        /// </summary>
        private Point beginZoomPoint = new Point(0, 0);
        /// <summary>
        /// X of the first caliper click; the second click compares its own X against it so the
        /// smaller value is passed first.
        /// </summary>
        private Point caliperStartPoint = new Point(0, 0);
        #endregion //Private fields

        #region .ctor

        public TIRFCalibrationChartControl()
        {
            InitializeComponent();

            // Registers the control with the diagnostics observer only when UI element tracking is
            // switched on.
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }

            // The chart and its event subscriptions exist before any property callback, size
            // change or render can reach Chart, which lets the handlers below use Chart without
            // null checks.
            InitChart();
        }
        #endregion //.ctor

        #region Public properties
        /// <summary>
        /// Drawing and hit testing are delegated to this object, which InitChart creates. If
        /// another instance is assigned from outside, the axis and chart handlers stay attached to
        /// the old one.
        /// </summary>
        public TIRFCalibrationChart Chart { get; set; }
        public ChartViewModel ChartView { get; set; }
        #endregion //Public properties

        #region Data-Binding properties
        /// <summary>
        /// Accepts any object, but DataChanged hands the value to the chart only when it is a
        /// ChartableObject.
        /// </summary>
        public static readonly DependencyProperty ChartDataProperty =
            DependencyProperty.Register("ChartData", typeof(object), typeof(TIRFCalibrationChartControl),
                                        new UIPropertyMetadata(null, Data_Changed));

        public object ChartData
        {
            get { return this.GetValue(ChartDataProperty); }
            // WPF bindings and styles write through SetValue directly and skip this setter, so the
            // forced refresh below runs only when code assigns ChartData. Data_Changed covers the
            // binding path, but only when the value actually differs.
            set
            {
                this.SetValue(ChartDataProperty, value);
                Chart.OnPropertyChanged("NeedsRefresh");  //Set refreshflag - Important, if data didn't change.
            }
        }
        /// <summary>
        /// Each of these properties routes changes through DependencyProperty_Changed, which
        /// dispatches on the registered name string, so a name here must match a case label there.
        /// </summary>
        public static readonly DependencyProperty XAxisScalingTypeProperty =
            DependencyProperty.Register("XAxisScalingType", typeof(AxisScalingType), typeof(TIRFCalibrationChartControl),
                new UIPropertyMetadata(AxisScalingType.Auto, DependencyProperty_Changed));

        public AxisScalingType XAxisScalingType
        {
            get { return (AxisScalingType)this.GetValue(XAxisScalingTypeProperty); }
            set { this.SetValue(XAxisScalingTypeProperty, value); }
        }

        /// <summary>
        /// Both X bounds and the Y minimum default to 0 and the Y maximum to 100. These defaults
        /// are not pushed into the axes, because change callbacks run only when a value changes.
        /// </summary>
        public static readonly DependencyProperty XAxisMaxValueProperty =
            DependencyProperty.Register("XAxisMaxValue", typeof(double), typeof(TIRFCalibrationChartControl),
                new UIPropertyMetadata(0.0, DependencyProperty_Changed));

        public double XAxisMaxValue
        {
            get { return (double)this.GetValue(XAxisMaxValueProperty); }
            set { this.SetValue(XAxisMaxValueProperty, value); }
        }

        public static readonly DependencyProperty XAxisMinValueProperty =
            DependencyProperty.Register("XAxisMinValue", typeof(double), typeof(TIRFCalibrationChartControl),
                new UIPropertyMetadata(0.0, DependencyProperty_Changed));

        public double XAxisMinValue
        {
            get { return (double)this.GetValue(XAxisMinValueProperty); }
            set { this.SetValue(XAxisMinValueProperty, value); }
        }
        public static readonly DependencyProperty YAxisScalingTypeProperty =
            DependencyProperty.Register("YAxisScalingType", typeof(AxisScalingType), typeof(TIRFCalibrationChartControl),
                new UIPropertyMetadata(AxisScalingType.Auto, DependencyProperty_Changed));

        public AxisScalingType YAxisScalingType
        {
            get { return (AxisScalingType)this.GetValue(YAxisScalingTypeProperty); }
            set { this.SetValue(YAxisScalingTypeProperty, value); }
        }

        public static readonly DependencyProperty YAxisMaxValueProperty =
            DependencyProperty.Register("YAxisMaxValue", typeof(double), typeof(TIRFCalibrationChartControl),
                new UIPropertyMetadata(100.0, DependencyProperty_Changed));

        public double YAxisMaxValue
        {
            get { return (double)this.GetValue(YAxisMaxValueProperty); }
            set { this.SetValue(YAxisMaxValueProperty, value); }
        }

        public static readonly DependencyProperty YAxisMinValueProperty =
            DependencyProperty.Register("YAxisMinValue", typeof(double), typeof(TIRFCalibrationChartControl),
                new UIPropertyMetadata(0.0, DependencyProperty_Changed));

        public double YAxisMinValue
        {
            get { return (double)this.GetValue(YAxisMinValueProperty); }
            set { this.SetValue(YAxisMinValueProperty, value); }
        }

        /// <summary>
        /// Copied into Chart.MeasurementMode. The mouse handlers also read it to decide whether a
        /// press creates a picker or starts a caliper.
        /// </summary>
        public static readonly DependencyProperty MeasurementModeProperty =
            DependencyProperty.Register("MeasurementMode", typeof(ChartMeasurementMode), typeof(TIRFCalibrationChartControl),
            new UIPropertyMetadata(ChartMeasurementMode.None, DependencyProperty_Changed));

        public ChartMeasurementMode MeasurementMode
        {
            get { return (ChartMeasurementMode)this.GetValue(MeasurementModeProperty); }
            set { this.SetValue(MeasurementModeProperty, value); }
        }

        /// <summary>
        /// The CLR wrapper below does not read this property's stored value. It returns the chart's
        /// current tool, or null when there is no chart.
        /// </summary>
        public static readonly DependencyProperty MeasurementToolProperty =
            DependencyProperty.Register("MeasurementTool", typeof(ChartMeasurementTool), typeof(TIRFCalibrationChartControl),
            new UIPropertyMetadata(null));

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

        /// <summary>
        /// Linear by default; each change copies the value into the matching axis ScaleType and
        /// requests a refresh.
        /// </summary>
        public static readonly DependencyProperty YScaleTypeProperty =
           DependencyProperty.Register("YScaleType", typeof(ChartScaleType), typeof(TIRFCalibrationChartControl),
               new UIPropertyMetadata(ChartScaleType.Linear, DependencyProperty_Changed));

        public ChartScaleType YScaleType
        {
            get { return (ChartScaleType)this.GetValue(YScaleTypeProperty); }
            set { this.SetValue(YScaleTypeProperty, value); }
        }
        public static readonly DependencyProperty XScaleTypeProperty =
          DependencyProperty.Register("XScaleType", typeof(ChartScaleType), typeof(TIRFCalibrationChartControl),
              new UIPropertyMetadata(ChartScaleType.Linear, DependencyProperty_Changed));
        public ChartScaleType XScaleType
        {
            get { return (ChartScaleType)this.GetValue(XScaleTypeProperty); }
            set { this.SetValue(XScaleTypeProperty, value); }
        }
        #endregion //Data-Binding properties

        #region Overrides
        /// <summary>
        /// The chart paints the whole control. Base rendering runs only when Chart is null, which
        /// the constructor rules out unless Chart is later set to null.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Chart != null)
            {
                Chart.Render(drawingContext);
            }
            else
                base.OnRender(drawingContext);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // The bounds start at the control's origin and match its new size, the same
            // coordinates that e.GetPosition(this) returns in the mouse handlers.
            Chart.BoundingRect = new Rect(0,0, sizeInfo.NewSize.Width, sizeInfo.NewSize.Height);
            Chart.OnPropertyChanged("NeedsRefresh");    //Set refreshflag - Important, if data didn't change.
            base.OnRenderSizeChanged(sizeInfo);
        }

        protected override void OnMouseRightButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from bubbling to ancestors. The
            // MouseRightButtonUp handler wired in XAML still receives the release, because that is
            // a separate event.
            e.Handled = true;
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // The property is matched by its name string, so renaming it stops the recolouring
            // without any compile error.
            if (e.Property.Name.Equals("IsLightAppearance") == true)
            {
                // re-load all brushes for each chart element
                if (Chart.XAxis != null)
                {
                    // Application.FindResource throws if a key is missing from the application
                    // resources. The as cast yields a null colour if a resource is not a Brush.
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

                // re-load chart elements
                Chart.LegendTypefaceFont.Color = Application.Current.FindResource("Chart_ScaleText") as Brush; 
            }
        }
        #endregion Overrides

        #region Private helpers
        /// <summary>
        /// Static callback required by the property metadata; it only forwards to the instance.
        /// </summary>
        private static void Data_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TIRFCalibrationChartControl curve = (TIRFCalibrationChartControl)d;
            curve.DataChanged();
        }
        /// <summary>
        /// Shared callback for the axis, mode and scale properties; a property whose name has no
        /// case is ignored.
        /// </summary>
        private static void DependencyProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TIRFCalibrationChartControl me = (TIRFCalibrationChartControl)d;
            switch (e.Property.Name)
            {
                case "XAxisScalingType":
                    me.XAxisScalingTypeChanged();
                    break;
                case "XAxisMaxValue":
                    me.XAxisMaxValueChanged();
                    break;
                case "XAxisMinValue":
                    me.XAxisMinValueChanged();
                    break;
                case "YAxisScalingType":
                    me.YAxisScalingTypeChanged();
                    break;
                case "YAxisMaxValue":
                    me.YAxisMaxValueChanged();
                    break;
                case "YAxisMinValue":
                    me.YAxisMinValueChanged();
                    break;
                case "MeasurementMode":
                    me.MeasurementModeChanged();
                    break;
                case "YScaleType":
                    me.YScaleTypeChanged();
                    break;
                case "XScaleType":
                    me.XScaleTypeChanged();
                    break;
                default:
                    break;
            }
        }

        // init data for chart showing
        private void InitChart()
        {
            // The axes are configured before their PropertyChanged handlers are attached, so this
            // setup does not echo back into the XAxis and YAxis dependency properties. The chart's
            // own handler is attached last. The chart starts with Rect.Empty until Loaded or a
            // size change gives it real bounds.
            Chart = new TIRFCalibrationChart(Rect.Empty);

            // remove existing event handlers
            Chart.XAxis.PropertyChanged -= new PropertyChangedEventHandler(XAxis_PropertyChanged);
            Chart.YAxis.PropertyChanged -= new PropertyChangedEventHandler(YAxis_PropertyChanged);
            Chart.PropertyChanged -= new PropertyChangedEventHandler(Chart_PropertyChanged);

            // chart parameters
            Chart.ShowLegend = true;
            Chart.LegendPosition = LegendPosition.Right;

            // X axis
            Chart.XAxis.DrawAxis = true;
            Chart.XAxis.AxisAutoFixTickSettings = true;
            Chart.XAxis.AxisDecimalPlaces = 2;
            Chart.XAxis.AxisAutoFixDecimalPlaces = true;
            Chart.XAxis.AxisAutoFixPlottingRange = true;

            // ticks: grid lines
            Chart.XAxis.AxisShowMajorTicks = true;
            Chart.XAxis.AxisShowMinorTicks = false;
            Chart.XAxis.MajorTickMarkType = TickDrawType.Markup;               
            Chart.XAxis.AxisShowMajorGrid = true;
            Chart.XAxis.AxisShowMinorGrid = false;

            Chart.XAxis.LogarithmBase = 10;
            Chart.XAxis.AxisCaptionText = "Distance";

            Chart.XAxis.PropertyChanged += new PropertyChangedEventHandler(XAxis_PropertyChanged);

            //Y axis
            Chart.YAxis.DrawAxis = true;
            Chart.YAxis.AxisAutoFixTickSettings = true;
            Chart.YAxis.AxisAutoFixDecimalPlaces = true;

            // ticks: grid lines
            Chart.YAxis.AxisShowMajorTicks = true;
            Chart.YAxis.MajorTickMarkType = TickDrawType.Markup;
            Chart.YAxis.AxisShowMinorTicks = false;
            Chart.YAxis.AxisShowMajorGrid = true;
            Chart.YAxis.AxisShowMinorGrid = false;            

            Chart.YAxis.AxisAutoFixPlottingRange = true;

            Chart.YAxis.LogarithmBase = 10;
            Chart.YAxis.AxisCaptionText = "Intensity"; 
            
            Chart.YAxis.PropertyChanged += new PropertyChangedEventHandler(YAxis_PropertyChanged);

            Chart.PropertyChanged += new PropertyChangedEventHandler(Chart_PropertyChanged);
        }

        /// <summary>
        /// Decides what a left press does, in order. A press outside the plotting area is ignored.
        /// Otherwise a tool is created if the mode asks for one and none exists, or a pending
        /// caliper is finished. If neither applies, the press acts on whatever the chart reports
        /// under the pointer: picker drag, caliper edit or zoom start.
        /// </summary>
        private void ProfileChartControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point curPos = e.GetPosition(this);
            // refPoint is updated even for presses outside the plotting area, so the next drag
            // delta is measured from this point.
            refPoint = curPos;
            Rect plottingRect = Chart.PlottingAreaBoundingRect;

            if (!plottingRect.Contains(curPos))
            {
                return;
            }
            // Every accepted press starts with no drag active; the branches below set at most one
            // flag.
            doZoomRectangle = false;
            doPickerMove = false;
            doXCaliperMove = false;

            ChartMeasurementMode currentMode = ChartMeasurementMode.None;
            ChartCaliperSensitiveArea caliperArea = ChartCaliperSensitiveArea.None;
            // Hit test: the chart reports which tool, if any, lies under the pointer and, for a
            // caliper, which part. The fallback branches below depend on these outputs.
            Chart.ProcessProfileMouseMove(curPos, out currentMode, out caliperArea);

            if (MeasurementMode == ChartMeasurementMode.Picker)
            {
                if (Chart.MeasurementTool == null)
                {
                    // The picker is created at the press point. Because refPoint already equals
                    // curPos, the following move passes a delta of 0, and doPickerMove lets the
                    // same drag keep moving it.
                    Chart.CreatePicker(curPos);
                    Chart.ProcessPickerMove(curPos.X - refPoint.X);
                    refPoint = curPos;
                    doPickerMove = true;
                    this.InvalidateVisual();
                    return;
                }
            }
            else if (MeasurementMode == ChartMeasurementMode.CaliperX)
            {
                // we have to create new caliper
                if (Chart.MeasurementTool == null)
                {
                    // First click of a two-click caliper; NaN stands in for the second edge until
                    // the next click supplies it.
                    inCaliperCreationState = true;
                    caliperStartPoint = curPos;

                    Chart.CreateXCaliper(curPos.X, double.NaN);
                    doXCaliperMove = false;
                    this.InvalidateVisual();
                    return;
                }
                // we have to finish caliper creation
                else if (inCaliperCreationState && Chart.MeasurementTool.MeasurementType == ChartMeasurementType.XCaliper)
                {
                    inCaliperCreationState = false;
                    // Puts the smaller X first. For example, a start of 200 and a second click at
                    // 120 give CreateXCaliper(120, 200).
                    if (caliperStartPoint.X < curPos.X)
                    {
                        Chart.CreateXCaliper(caliperStartPoint.X, curPos.X);
                    }
                    else
                    {
                        Chart.CreateXCaliper(curPos.X, caliperStartPoint.X);                        
                    }
                    doXCaliperMove = false;
                    this.InvalidateVisual();
                    return;
                }
            }
            // Reached when nothing was created above, including Picker or XCaliper mode with a
            // tool already present.
            if (currentMode == ChartMeasurementMode.Picker)
            {
                Chart.ProcessPickerMove(curPos.X - refPoint.X);
                refPoint = curPos;
                doPickerMove = true;
            }
            else if (currentMode == ChartMeasurementMode.CaliperX)
            {
                // On a press refPoint equals curPos, so all the deltas are 0 here.
                this.MoveCaliperPart(caliperArea, curPos);
                refPoint = curPos;
                caliperMoveArea = caliperArea;
                doXCaliperMove = true;
            }
            else
            {
                // start zoom rect
                plottingRect.Inflate(1.0, 1.0);
                // Inflate grows the rect by 1 on every side. The zoom starts at the press point,
                // which is kept as the fixed corner.
                if (plottingRect.Contains(curPos))
                {
                    Chart.BeginProfileZoomRectangle(curPos);
                    beginZoomPoint = curPos;
                    doZoomRectangle = true;
                }
            }
            this.InvalidateVisual();
        }

        /// <summary>
        /// Runs on every move, pressed or not. It resets the cursor, then either previews tool
        /// creation or updates the cursor and drags for an existing tool or a zoom. Outside the
        /// plotting area it only restores the default cursor.
        /// </summary>
        private void ProfileChartControl_MouseMove(object sender, MouseEventArgs e)
        {
            Point curPos = e.GetPosition(this);
            Rect plottingRect = Chart.PlottingAreaBoundingRect;

            // Null restores the inherited cursor. The branches below set Pen, SizeWE or Cross as
            // needed, so leaving the plotting area drops any special cursor.
            Cursor = null;
            // only do actions in plotting area
            if (!plottingRect.Contains(curPos))
            {
                return;
            }
            // creation of picker
            if (MeasurementMode == ChartMeasurementMode.Picker && Chart.MeasurementTool == null && !doZoomRectangle)
            {
                // With no picker yet and no zoom running, the pointer position goes to the chart
                // as a preview, and the Pen cursor shows that a click will create the tool.
                Cursor = Cursors.Pen;
                Chart.SetCurrentMeasureToolPos(curPos);
            }
            // creation of caliper
            else if ((MeasurementMode == ChartMeasurementMode.CaliperX || MeasurementMode == ChartMeasurementMode.CaliperY) &&
                (Chart.MeasurementTool == null || inCaliperCreationState) && !doZoomRectangle)
            {
                Cursor = Cursors.Pen;
                Chart.SetCurrentMeasureToolPos(curPos);
                if (inCaliperCreationState && (MeasurementMode == ChartMeasurementMode.CaliperX))
                {
                    // While the first caliper click is pending, the connector follows the pointer.
                    // X is measured from the first click and Y from the top of the plotting area.
                    // For example, a start X of 200, a pointer at (260, 150) and a plotting-area
                    // top of 20 give (60, 130).
                    Chart.SetCaliperConnectorPosition(curPos.X - caliperStartPoint.X, curPos.Y - plottingRect.Y);
                }
            }
            else
            {
                ChartMeasurementMode currentMode = ChartMeasurementMode.None;
                ChartCaliperSensitiveArea caliperArea = ChartCaliperSensitiveArea.None;
                Chart.ProcessProfileMouseMove(curPos, out currentMode, out caliperArea);

                // move picker on left button or picker move indicator
                if (doPickerMove || currentMode == ChartMeasurementMode.Picker)
                {
                    Cursor = Cursors.SizeWE;
                    // The SizeWE cursor shows over a picker even with no button down. Moving it
                    // needs both the button held and a drag begun by a press.
                    if (e.LeftButton == MouseButtonState.Pressed && doPickerMove)
                    {
                        Chart.ProcessPickerMove(curPos.X - refPoint.X);
                        refPoint = curPos;
                    }
                }
                // move caliper on left button or caliper mode detected
                else if (doXCaliperMove || currentMode == ChartMeasurementMode.CaliperX)
                {
                    // With the left button held after a press on a caliper, the grabbed part is
                    // moved by the delta since the previous event.
                    if (e.LeftButton == MouseButtonState.Pressed && doXCaliperMove)
                    {
                        this.MoveCaliperPart(caliperMoveArea, curPos);
                    }
                    refPoint = curPos;
                }
                // zoomrect
                else
                {
                    plottingRect.Inflate(1.0, 1.0);
                    if (plottingRect.Contains(curPos))
                    {
                        Cursor = Cursors.Cross;
                    }
                    // The rectangle is always passed from its fixed start corner to the current
                    // point, so it is rebuilt whole each time rather than grown by deltas.
                    if (e.LeftButton == MouseButtonState.Pressed && doZoomRectangle)
                    {
                        Chart.ProcessProfileMouseMoveWhileZoomRectangle(beginZoomPoint, curPos);
                        refPoint = curPos;
                    }
                }
            }            
            this.InvalidateVisual();
        }

        /// <summary>
        /// Moves the given part of the caliper by the delta from refPoint to curPos. The low or
        /// high line moves one edge, the connector's centre moves both edges by the same amount,
        /// and the connector line moves by the Y delta.
        /// </summary>
        private void MoveCaliperPart(ChartCaliperSensitiveArea area, Point curPos)
        {
            bool dummy = false;
            switch (area)
            {
                case ChartCaliperSensitiveArea.LowArea:
                    Chart.ProcessXCaliperMove(curPos.X - refPoint.X, 0, ref dummy);
                    break;
                case ChartCaliperSensitiveArea.HighArea:
                    Chart.ProcessXCaliperMove(0, curPos.X - refPoint.X, ref dummy);
                    break;
                case ChartCaliperSensitiveArea.ConnectorLineArea:
                    Chart.ProcessXConnectorMove(curPos.Y - refPoint.Y);
                    break;
                case ChartCaliperSensitiveArea.ConnectorCenterArea:
                    Chart.ProcessXCaliperMove(curPos.X - refPoint.X, curPos.X - refPoint.X, ref dummy);
                    break;
            }
        }

        /// <summary>
        /// Tells the chart the release point and whether a zoom drag was running, then ends all
        /// drags. The zoom flag must be read before it is cleared. inCaliperCreationState is left
        /// alone so the second caliper click can follow.
        /// </summary>
        private void ProfileChartControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point curPos = e.GetPosition(this);
            Chart.ProcessProfileLeftButtonUp(curPos, doZoomRectangle);
            doZoomRectangle = false;
            doPickerMove = false;
            doXCaliperMove = false;
            this.InvalidateVisual();
        }

        private void ProfileChartControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point curPos = e.GetPosition(this);
            // The chart handles the right-click itself; marking the event handled keeps it from
            // bubbling further.
            Chart.ProcessProfileRightButtonUp(curPos);
            e.Handled = true;
            this.InvalidateVisual(); 
        }

        /// <summary>
        /// Leaving the control is treated as a left release at the exit point. The chart gets the
        /// same call as on release, including whether a zoom was running, and no drag stays active
        /// after the pointer has gone.
        /// </summary>
        private void ProfileChartControl_MouseLeave(object sender, MouseEventArgs e)
        {
            Point curPos = e.GetPosition(this);
            Chart.ProcessProfileLeftButtonUp(curPos, doZoomRectangle);
            doZoomRectangle = false;
            doPickerMove = false;
            doXCaliperMove = false;
            this.InvalidateVisual();
        }

        /// <summary>
        /// A null value, or one that is not a ChartableObject, is ignored, so the chart keeps its
        /// previous data source.
        /// </summary>
        private void DataChanged()
        {
            ChartableObject chartData = ChartData as ChartableObject;
            if (chartData != null)
            {
                Chart.DataSource = chartData;
            }
        }

        /// <summary>
        /// FitToData and FitToPageRange both switch on the axis's automatic plotting range, and
        /// FitToPageRange also normalises it. Any other value turns both off, leaving the MinValue
        /// and MaxValue written by the handlers below in place.
        /// </summary>
        private void XAxisScalingTypeChanged()
        {
            switch (XAxisScalingType)
            {
                case AxisScalingType.Auto:
                    Chart.XAxis.IsNormalized = false;
                    Chart.XAxis.AxisAutoFixPlottingRange = true;
                    break;
                case AxisScalingType.Normalized:
                    Chart.XAxis.IsNormalized = true;
                    Chart.XAxis.AxisAutoFixPlottingRange = true;
                    break;
                default:
                    Chart.XAxis.IsNormalized = false;
                    Chart.XAxis.AxisAutoFixPlottingRange = false;
                    break;
            }
            Chart.OnPropertyChanged("NeedsRefresh");
        }
        private void XAxisMaxValueChanged()
        {
            Chart.XAxis.MaxValue = XAxisMaxValue;
            Chart.OnPropertyChanged("NeedsRefresh");
        }
        private void XAxisMinValueChanged()
        {
            Chart.XAxis.MinValue = XAxisMinValue;
            Chart.OnPropertyChanged("NeedsRefresh");
        }
        /// <summary>
        /// Same mapping as for the X axis, applied to the Y axis.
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
            Chart.YAxis.MaxValue = YAxisMaxValue;
            Chart.OnPropertyChanged("NeedsRefresh");
        }
        private void YAxisMinValueChanged()
        {
            Chart.YAxis.MinValue = YAxisMinValue;
            Chart.OnPropertyChanged("NeedsRefresh");
        }
        /// <summary>
        /// Passes the mode to the chart; the mouse handlers compare against the same
        /// MeasurementMode value to decide whether a press creates a tool.
        /// </summary>
        private void MeasurementModeChanged()
        {
            Chart.MeasurementMode = MeasurementMode;
            Chart.OnPropertyChanged("NeedsRefresh");
        }

        /// <summary>
        /// Copies ranges the axis settles on back into the dependency properties so bindings see
        /// them. Writing a property calls XAxisMaxValueChanged or XAxisMinValueChanged, which sets
        /// the same value on the axis. WPF runs that callback only when the value differs, so the
        /// round trip stops once both sides agree. The sender must be an XYAbscissaAxis, or the
        /// cast throws.
        /// </summary>
        private void XAxis_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            XYAbscissaAxis xAxis1 = (XYAbscissaAxis)sender;
            if (e.PropertyName.Equals("MaxValue"))
            {
                XAxisMaxValue = xAxis1.MaxValue;
            }
            if (e.PropertyName.Equals("MinValue"))
            {
                XAxisMinValue = xAxis1.MinValue;
            }
        }
        /// <summary>
        /// Same round trip for the Y axis; here the sender must be an OrdinateAxis.
        /// </summary>
        private void YAxis_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OrdinateAxis yAxis1 = (OrdinateAxis)sender;
            if (e.PropertyName.Equals("MaxValue"))
            {
                YAxisMaxValue = yAxis1.MaxValue;
            }
            if (e.PropertyName.Equals("MinValue"))
            {
                YAxisMinValue = yAxis1.MinValue;
            }
        }
        private void YScaleTypeChanged()
        {
            Chart.YAxis.ScaleType = YScaleType;
            Chart.OnPropertyChanged("NeedsRefresh");
        }
        private void XScaleTypeChanged()
        {
            Chart.XAxis.ScaleType = XScaleType;
            Chart.OnPropertyChanged("NeedsRefresh");
        }
        /// <summary>
        /// Only these two notifications mark the chart dirty and schedule a repaint; the
        /// NeedsRefresh notices requested throughout this class are handled here.
        /// </summary>
        private void Chart_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("NeedsRefresh") || e.PropertyName.Equals("ChartAreaColor"))
            {
                Chart.IsDirty = true;
                this.InvalidateVisual();
            }
        }
        /// <summary>
        /// Gives the chart real bounds once the control is laid out, since InitChart created it
        /// with Rect.Empty; later size changes go through OnRenderSizeChanged.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            Chart.BoundingRect = new Rect(0, 0, RenderSize.Width, RenderSize.Height);
        }
        #endregion //Private helpers

    }//end class TIRFCalibrationChartControl
}//end namespace Zenlelio.Micro.Acquisition.Controls
