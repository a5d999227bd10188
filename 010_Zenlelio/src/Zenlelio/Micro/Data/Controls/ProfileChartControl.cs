/*
 * Hosts an ImageProfileChart inside a WPF control: the control owns the chart object, passes it
 * the drawing context in OnRender and keeps its bounding rectangle matched to the control's size.
 * Bindable properties flow into the chart's axes through DependencyProperty_Changed and the
 * per-property handlers, and axis PropertyChanged events copy range changes back, with equality
 * checks ending each round trip. Every change ends in Chart.OnPropertyChanged("NeedsRefresh"),
 * which Chart_PropertyChanged turns into IsDirty plus InvalidateVisual, so all redraws go through
 * that one path. The mouse handlers share drag flags and reference points: a left press chooses
 * zoom, picker, caliper creation or a caliper drag, moves apply incremental deltas, and button up
 * or leaving the control ends the gesture and clears the flags.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Data.Views;
using System.Windows.Media;


namespace Zenlelio.Micro.Data.Controls
{
    using Application = System.Windows.Application;
	/// <summary>
	/// Interaction logic for ProfileChartControl.xaml
	/// </summary>
	public partial class ProfileChartControl : UserControl
	{
		#region Properties

		/// <summary>
		/// The chart that draws the whole control and owns the axes and the measurement tool;
		/// InitChart creates it from the constructor, and every handler and property callback below
		/// works on it.
		/// </summary>
		public ImageProfileChart Chart { get; set; }
		public ChartViewModel ChartView { get; set; }

		/// <summary>
		/// Bindings and direct SetValue calls skip this CLR setter and reach the dependency
		/// property itself, so they get to the chart only through Data_Changed; the extra refresh
		/// here runs only when code assigns ChartData.
		/// </summary>
		public object ChartData
		{
			get { return GetValue(ChartDataProperty); }
			set
			{
				SetValue(ChartDataProperty, value);
				Chart.OnPropertyChanged("NeedsRefresh");
			}
		}

		/// <summary>
		/// Data_Changed runs on every change of the value, from the wrapper, SetValue or a binding,
		/// and hands the new value to DataChanged.
		/// </summary>
		public static readonly DependencyProperty ChartDataProperty =
			DependencyProperty.Register("ChartData", typeof(object),
			typeof(ProfileChartControl), new UIPropertyMetadata(null, 
				new PropertyChangedCallback(Data_Changed)));

		public AxisScalingType XAxisScalingType
		{
			get { return (AxisScalingType)GetValue(XAxisScalingTypeProperty); }
			set { SetValue(XAxisScalingTypeProperty, value);}
		}

		/// <summary>
		/// Starts as AutoScale; XAxisScalingTypeChanged turns the choice into the axis IsNormalized
		/// and AxisAutoFixPlottingRange flags.
		/// </summary>
		public static readonly DependencyProperty XAxisScalingTypeProperty =
			DependencyProperty.Register("XAxisScalingType", typeof(AxisScalingType),
			typeof(ProfileChartControl), new UIPropertyMetadata(AxisScalingType.AutoScale, 
				new PropertyChangedCallback(DependencyProperty_Changed)));

		public double XAxisMaxValue
		{
			get { return (double)GetValue(XAxisMaxValueProperty); }
			set { SetValue(XAxisMaxValueProperty, value); }
		}

		/// <summary>
		/// Range changes that the X axis reports through PropertyChanged are copied back here by
		/// XAxis_PropertyChanged, so a binding sees the range the chart actually uses.
		/// </summary>
		public static readonly DependencyProperty XAxisMaxValueProperty =
			DependencyProperty.Register("XAxisMaxValue", typeof(double),
			typeof(ProfileChartControl), new UIPropertyMetadata(0.0, 
				new PropertyChangedCallback(DependencyProperty_Changed)));

		public double XAxisMinValue
		{
			get { return (double)GetValue(XAxisMinValueProperty); }
			set { SetValue(XAxisMinValueProperty, value); }
		}

		public static readonly DependencyProperty XAxisMinValueProperty =
			DependencyProperty.Register("XAxisMinValue", typeof(double),
			typeof(ProfileChartControl), new UIPropertyMetadata(0.0,
				new PropertyChangedCallback(DependencyProperty_Changed)));


		public AxisScalingType YAxisScalingType
		{
			get { return (AxisScalingType)GetValue(YAxisScalingTypeProperty); }
			set { SetValue(YAxisScalingTypeProperty, value); }
		}

		public static readonly DependencyProperty YAxisScalingTypeProperty =
			DependencyProperty.Register("YAxisScalingType", typeof(AxisScalingType),
			typeof(ProfileChartControl), new UIPropertyMetadata(AxisScalingType.AutoScale, 
				new PropertyChangedCallback(DependencyProperty_Changed)));

		public double YAxisMaxValue
		{
			get { return (double)GetValue(YAxisMaxValueProperty); }
			set { SetValue(YAxisMaxValueProperty, value); }
		}

		/// <summary>
		/// The Y range defaults to 0..100, while the X range defaults to 0..0.
		/// </summary>
		public static readonly DependencyProperty YAxisMaxValueProperty =
			DependencyProperty.Register("YAxisMaxValue", typeof(double),
			typeof(ProfileChartControl), new UIPropertyMetadata(100.0,
				new PropertyChangedCallback(DependencyProperty_Changed)));

		public double YAxisMinValue
		{
			get { return (double)GetValue(YAxisMinValueProperty); }
			set { SetValue(YAxisMinValueProperty, value); }
		}

		public static readonly DependencyProperty YAxisMinValueProperty =
			DependencyProperty.Register("YAxisMinValue", typeof(double),
			typeof(ProfileChartControl), new UIPropertyMetadata(0.0,
				new PropertyChangedCallback(DependencyProperty_Changed)));


		public ChartMeasurementMode MeasurementMode
		{
			get { return (ChartMeasurementMode)GetValue(MeasurementModeProperty); }
			set { SetValue(MeasurementModeProperty, value); }
		}

		/// <summary>
		/// Decides what a left press creates when no tool exists: a picker for Intensity, a caliper
		/// for XCaliper or YCaliper; under None a press only drags a tool already placed or starts
		/// a zoom rectangle.
		/// </summary>
		public static readonly DependencyProperty MeasurementModeProperty =
			DependencyProperty.Register("MeasurementMode", typeof(ChartMeasurementMode),
			typeof(ProfileChartControl), new UIPropertyMetadata(ChartMeasurementMode.None,
				new PropertyChangedCallback(DependencyProperty_Changed)));

		public ChartMeasurementTool MeasurementTool
		{
			// Returns the chart's current tool, or null when there is no chart; null also tells
			// the mouse handlers that a new tool may be created.
			get
			{
                if (this.Chart != null)
                    return Chart.MeasurementTool;
                else
                    return null;
			}
		}

		public static readonly DependencyProperty MeasurementToolProperty =
			DependencyProperty.Register("MeasurementTool", typeof(ChartMeasurementTool),
			typeof(ProfileChartControl), new UIPropertyMetadata(null));

		public ChartScaleType YScaleType
		{
			get { return (ChartScaleType)GetValue(YScaleTypeProperty); }
			set { SetValue(YScaleTypeProperty, value); }
		}

		/// <summary>
		/// Both scale types go straight to the axis ScaleType; InitChart sets the logarithm base of
		/// both axes to 10.
		/// </summary>
		public static readonly DependencyProperty YScaleTypeProperty =
			DependencyProperty.Register("YScaleType", typeof(ChartScaleType),
			typeof(ProfileChartControl), new UIPropertyMetadata(ChartScaleType.Linear,
				new PropertyChangedCallback(DependencyProperty_Changed)));

		public ChartScaleType XScaleType
		{
			get { return (ChartScaleType)GetValue(XScaleTypeProperty); }
			set { SetValue(XScaleTypeProperty, value); }
		}

		public static readonly DependencyProperty XScaleTypeProperty =
			DependencyProperty.Register("XScaleType", typeof(ChartScaleType),
			typeof(ProfileChartControl), new UIPropertyMetadata(ChartScaleType.Linear,
				new PropertyChangedCallback(DependencyProperty_Changed)));

		public string YAxisCaption
		{
			get { return (string)GetValue(YAxisCaptionProperty); }
			set { SetValue(YAxisCaptionProperty, value); }
		}

		/// <summary>
		/// Property-changed callbacks don't run for default values, so InitChart writes the same
		/// "Intensity" and "Distance" texts onto the axes itself.
		/// </summary>
		public static readonly DependencyProperty YAxisCaptionProperty =
			DependencyProperty.Register("YAxisCaption", typeof(string),
			typeof(ProfileChartControl), new UIPropertyMetadata("Intensity",
				new PropertyChangedCallback(DependencyProperty_Changed)));

		public string XAxisCaption
		{
			get { return (string)GetValue(XAxisCaptionProperty); }
			set { SetValue(XAxisCaptionProperty, value); }
		}

		public static readonly DependencyProperty XAxisCaptionProperty =
			DependencyProperty.Register("XAxisCaption", typeof(string),
			typeof(ProfileChartControl), new UIPropertyMetadata("Distance",
				new PropertyChangedCallback(DependencyProperty_Changed)));



		#endregion
		#region Methods

		/// <summary>
		/// InitializeComponent wires the Loaded and mouse events declared in the XAML, and
		/// InitChart then builds the chart before any of those events can fire.
		/// </summary>
		public ProfileChartControl()
		{
			InitializeComponent();
			InitChart();
		}

		/// <summary>
		/// The chart paints the whole control into the drawing context; the base rendering is used
		/// only when no chart exists.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			if (Chart != null)
				Chart.Render(drawingContext);
			else
				base.OnRender(drawingContext);
		}

		/// <summary>
		/// Keeps the chart's bounding rectangle equal to the new size, origin 0,0, and requests a
		/// refresh so the plot is laid out again at that size.
		/// </summary>
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			Size size = sizeInfo.NewSize;
			Chart.BoundingRect = new Rect(0, 0, sizeInfo.NewSize.Width, sizeInfo.NewSize.Height);
			Chart.OnPropertyChanged("NeedsRefresh");
			base.OnRenderSizeChanged(sizeInfo);
		}

		/// <summary>
		/// Marking the press handled stops the right-button-down routed event from bubbling to
		/// ancestor elements; the release is handled in ProfileChartControl_MouseRightButtonUp.
		/// </summary>
		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// A Foreground change is taken as a theme change: the axis caption, label, grid and line
		/// brushes and the legend font are read again from the application resources, and
		/// FindResource throws if one of these keys is missing.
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

		/// <summary>
		/// Static callback required by the dependency property metadata; it casts back to the
		/// owning control and forwards to the instance method.
		/// </summary>
		private static void Data_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ProfileChartControl chartDisplayControl = (ProfileChartControl)d;
			chartDisplayControl.DataChanged();
		}

		/// <summary>
		/// One shared callback for all bindable chart settings, dispatched by property name; a new
		/// property that uses this callback needs its own case here, otherwise the default case
		/// ignores it.
		/// </summary>
		private static void DependencyProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ProfileChartControl pcd = (ProfileChartControl)d;
			switch (e.Property.Name)
			{
				case "XAxisScalingType":
					pcd.XAxisScalingTypeChanged();
					break;
				case "XAxisMaxValue":
					pcd.XAxisMaxValueChanged();
					break;
				case "XAxisMinValue":
					pcd.XAxisMinValueChanged();
					break;
				case "YAxisScalingType":
					pcd.YAxisScalingTypeChanged();
					break;
				case "YAxisMaxValue":
					pcd.YAxisMaxValueChanged();
					break;
				case "YAxisMinValue":
					pcd.YAxisMinValueChanged();
					break;
				case "MeasurementMode":
					pcd.MeasurementModeChanged();
					break;
				case "YScaleType":
					pcd.YScaleTypeChanged();
					break;
				case "XScaleType":
					pcd.XScaleTypeChanged();
					break;
				case "YAxisCaption":
					pcd.YAxisCaptionChanged();
					break;
				case "XAxisCaption":
					pcd.XAxisCaptionChanged();
					break;
				default:
					break;
			}
		}

   
		/// <summary>
		/// If the factory returns no chart the method stops early and leaves Chart null.
		/// </summary>
		private void InitChart()
		{
			Chart = (ImageProfileChart)ChartFactory.CreateChart(ChartType.ImageProfileLine);
			if (Chart == null)
				return;

        Chart.XAxis.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(XAxis_PropertyChanged);
        Chart.YAxis.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(YAxis_PropertyChanged);
        Chart.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Chart_PropertyChanged);
				
				// Legend shown below the plot; the axes below get auto tick spacing, auto decimals
				// and an auto plotting range, with major ticks and major grid lines only.
				Chart.ShowLegend = true;
				Chart.LegendPosition = LegendPosition.Bottom;

				// محور افقی
				Chart.XAxis.DrawAxis = true;
				Chart.XAxis.AxisAutoFixTickSettings = true;
				Chart.XAxis.AxisDecimalPlaces = 2;
				Chart.XAxis.AxisAutoFixDecimalPlaces = true;
				Chart.XAxis.AxisAutoFixPlottingRange = true;
				Chart.XAxis.AxisShowMajorTicks = true;
				Chart.XAxis.AxisShowMinorTicks = false;
				Chart.XAxis.MajorTickMarkType = TickDrawType.AfterScale;
				Chart.XAxis.AxisShowMajorGrid = true;
				Chart.XAxis.AxisShowMinorGrid = false;
				Chart.XAxis.LogarithmBase = 10.0;
                Chart.XAxis.AxisCaptionText = "Distance";
				// From here on, range changes made by the X axis are mirrored into XAxisMaxValue
				// and XAxisMinValue.
				Chart.XAxis.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(XAxis_PropertyChanged);

				 //محور عمودی
				Chart.YAxis.DrawAxis = true;
				Chart.YAxis.AxisAutoFixTickSettings = true;
				Chart.YAxis.AxisAutoFixDecimalPlaces = true;
				Chart.YAxis.AxisShowMajorTicks = true;
				Chart.YAxis.MajorTickMarkType = TickDrawType.AfterScale;
				Chart.YAxis.AxisShowMinorTicks = false;
				Chart.YAxis.AxisShowMajorGrid = true;
				Chart.YAxis.AxisShowMinorGrid = false;
				Chart.YAxis.AxisAutoFixPlottingRange = true;
				Chart.YAxis.LogarithmBase = 10.0;
                Chart.YAxis.AxisCaptionText = "Intensity";
				Chart.YAxis.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(YAxis_PropertyChanged);

				// سایر ابزارها
				Chart.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Chart_PropertyChanged);
		}

		/// <summary>
		/// Chooses the gesture for this press: creating a picker or caliper when the mode asks for
		/// one, dragging the part of an existing tool under the pointer, or starting a zoom
		/// rectangle inside the plot area.
		/// </summary>
		private void ProfileChartControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Point mousePoint = e.GetPosition(this);
			refPoint = mousePoint;
			Rect plottingRect = Chart.PlottingAreaBoundingRect;

			// All drag flags are cleared first so only the branch chosen below can start a drag.
			doZoomRectangle = false;
			doPickerMove = false;
			doXCaliperMove = false;
			doYCaliperMove = false;

			ChartMeasurementMode chartAreaType = ChartMeasurementMode.None;
			ChartCaliperSensitiveArea caliperSensitiveAreaName = ChartCaliperSensitiveArea.None;
			// Hit-tests the pointer once; chartAreaType names the tool under it and
			// caliperSensitiveAreaName the caliper part, and both are used only if no new tool is
			// created below.
			Chart.ProcessProfileMouseMove(mousePoint, out chartAreaType, out caliperSensitiveAreaName);

			if (MeasurementMode == ChartMeasurementMode.Intensity)
			{
				if (Chart.MeasurementTool == null)
				{
					Chart.CreatePicker(mousePoint);	// ابزار اندازه گیری جدید
					// refPoint was just set to mousePoint, so this passes a shift of zero and the
					// new picker stays where it was created.
					Chart.ProcessPickerMove(mousePoint.X - refPoint.X);
					refPoint = mousePoint;
					doPickerMove = true;
					InvalidateVisual();
					return;
				}
			}
			else if (MeasurementMode == ChartMeasurementMode.CaliperX)
			{
				// First caliper click: the caliper is created with only its start edge, NaN
				// standing for the missing end, and creation mode stays on until a second click.
				if (Chart.MeasurementTool == null)
				{
					inCaliperCreationState = true;
					caliperStartPoint = mousePoint;
					Chart.CreateXCaliper(mousePoint.X, double.NaN);
					doXCaliperMove = true;
					doYCaliperMove = false;
					InvalidateVisual();
					return;
				}
				else if (inCaliperCreationState)
				{
					// The second click completes the caliper only while the tool still reports the
					// Point measurement type.
					if (Chart.MeasurementTool.MeasurementType == ChartMeasurementType.Point)
					{
						inCaliperCreationState = false;

						// Edges are passed in ascending X order: a start at 200 and a click at 150
						// give CreateXCaliper(150, 200).
						if (caliperStartPoint.X < mousePoint.X)
							Chart.CreateXCaliper(caliperStartPoint.X, mousePoint.X);
						else
							Chart.CreateXCaliper(mousePoint.X, caliperStartPoint.X);
						

						doXCaliperMove = true;
						doYCaliperMove = false;
						InvalidateVisual();
						return;
					}
				}
			}
			else if (MeasurementMode == ChartMeasurementMode.CaliperY)
			{
				if (Chart.MeasurementTool == null)
				{
					inCaliperCreationState = true;
					caliperStartPoint = mousePoint;
					Chart.CreateYCaliper(mousePoint.Y, double.NaN);
					doYCaliperMove = true;
					doXCaliperMove = false;
					InvalidateVisual();
					return;
				}
				else if (inCaliperCreationState)
				{
					// For the Y caliper the second click completes it only while the tool reports
					// the Line measurement type.
					if (Chart.MeasurementTool.MeasurementType == ChartMeasurementType.Line)
					{
						inCaliperCreationState = false;

						// The larger Y, the lower point on screen, is passed first: a start at 80
						// and a click at 120 give CreateYCaliper(120, 80).
						if (caliperStartPoint.Y > mousePoint.Y)
							Chart.CreateYCaliper(caliperStartPoint.Y, mousePoint.Y);
						else
							Chart.CreateYCaliper(mousePoint.Y, caliperStartPoint.Y);

						doYCaliperMove = true;
						doXCaliperMove = false;
						InvalidateVisual();
						return;
					}
				}
			}

			// Pressing on an existing picker starts a horizontal drag; the shift is zero here and
			// real movement comes from MouseMove.
			if (chartAreaType == ChartMeasurementMode.Intensity)
			{
				Chart.ProcessPickerMove(mousePoint.X - refPoint.X);
				refPoint = mousePoint;
				doPickerMove = true;
			}
			else if (chartAreaType == ChartMeasurementMode.CaliperX)
			{
				// The hook, connector or whole line under the pointer decides which edges the
				// later drag moves; the shifts applied here are zero because refPoint equals the
				// press point.
				switch (caliperSensitiveAreaName)
				{
					case ChartCaliperSensitiveArea.LeftHook:
						bool leftMoved = false;
						Chart.ProcessXCaliperMove(mousePoint.X - refPoint.X, 0.0, ref leftMoved);
						break;
					case ChartCaliperSensitiveArea.RightHook:
						bool rightMoved = false;
						Chart.ProcessXCaliperMove(0.0, mousePoint.X - refPoint.X, ref rightMoved);
						break;
					case ChartCaliperSensitiveArea.ConnectorLineArea:
						Chart.ProcessXConnectorMove(mousePoint.Y - refPoint.Y);
						break;
					case ChartCaliperSensitiveArea.WholeLine:
						bool moved = false;
						Chart.ProcessXCaliperMove(mousePoint.X - refPoint.X, mousePoint.X - refPoint.X, ref moved);
						break;
				}

				// caliperSensArea remembers the grabbed part so MouseMove keeps dragging it even
				// after the pointer leaves that part.
				refPoint = mousePoint;
				doXCaliperMove = true;
				doYCaliperMove = false;
				caliperSensArea = caliperSensitiveAreaName;
			}
			else if (chartAreaType == ChartMeasurementMode.CaliperY)
			{
				switch (caliperSensitiveAreaName)
				{
					case ChartCaliperSensitiveArea.LeftHook:
						bool upMoved = false;
						Chart.ProcessYCaliperMove(mousePoint.Y - refPoint.Y, 0.0, ref upMoved);
						break;
					case ChartCaliperSensitiveArea.RightHook:
						bool downMoved = false;
						Chart.ProcessYCaliperMove(0.0, mousePoint.Y - refPoint.Y, ref downMoved);
						break;
					case ChartCaliperSensitiveArea.ConnectorLineArea:
						Chart.ProcessYConnectorMove(mousePoint.X - refPoint.X);
						break;
					case ChartCaliperSensitiveArea.WholeLine:
						bool moved = false;
						Chart.ProcessYCaliperMove(mousePoint.Y - refPoint.Y, mousePoint.Y - refPoint.Y, ref moved);
						break;
				}

				refPoint = mousePoint;
				doYCaliperMove = true;
				doXCaliperMove = false;
				caliperSensArea = caliperSensitiveAreaName;
			}
			else
			{
				// The plot area is grown by one pixel on each side so a press right on its border
				// still starts a zoom.
				plottingRect.Inflate(1, 1);
				if (plottingRect.Contains(mousePoint))
				{
					Chart.BeginProfileZoomRectangle(mousePoint);
					beginZoomPoint = mousePoint;
					doZoomRectangle = true;
				}
			}

			InvalidateVisual();//render
		}

		/// <summary>
		/// Sets the cursor for what lies under the pointer and, while the left button is held,
		/// applies the active drag as the shift since the previous move.
		/// </summary>
		private void ProfileChartControl_MouseMove(object sender, MouseEventArgs e)
		{
			Point mousePoint = e.GetPosition(this);
			Rect plottingRect = Chart.PlottingAreaBoundingRect;
			// The cursor falls back to the default; outside the plot area the method returns
			// before any drag step or redraw.
			Cursor = null;

			if (!plottingRect.Contains(mousePoint))
				return;

			// Before a picker exists, the pen cursor shows and the chart tracks the pointer as a
			// preview of where a click will place it.
			if (MeasurementMode == ChartMeasurementMode.Intensity && Chart.MeasurementTool == null && doZoomRectangle == false)
			{
				Cursor = Cursors.Pen;
				Chart.SetCurrentMeasureToolPos(mousePoint);
			}
			else if ((MeasurementMode == ChartMeasurementMode.CaliperX || MeasurementMode == ChartMeasurementMode.CaliperY) && 
				(Chart.MeasurementTool == null || inCaliperCreationState) && doZoomRectangle == false)
			{
				Cursor = Cursors.Pen;
				Chart.SetCurrentMeasureToolPos(mousePoint);

				// During caliper creation the connector follows the pointer: for an X caliper
				// started at X 200, a pointer at (260, 150) with the plot top at 40 gives
				// SetCaliperConnectorPosition(60, 110).
				if (inCaliperCreationState)
				{
					if (MeasurementMode == ChartMeasurementMode.CaliperX)
						Chart.SetCaliperConnectorPosition(mousePoint.X - caliperStartPoint.X, mousePoint.Y - plottingRect.Top);
					else if (MeasurementMode == ChartMeasurementMode.CaliperY)
						Chart.SetCaliperConnectorPosition(mousePoint.X - plottingRect.Left, mousePoint.Y - caliperStartPoint.Y);
				}
			}
			else
			{
				ChartMeasurementMode chartAreaType = ChartMeasurementMode.None;
				ChartCaliperSensitiveArea caliperSensitiveAreaName = ChartCaliperSensitiveArea.None;
				Chart.ProcessProfileMouseMove(mousePoint, out chartAreaType, out caliperSensitiveAreaName);

				// A picker drag continues while doPickerMove is set even if the pointer is no
				// longer over the picker; hovering over it only changes the cursor.
				if (doPickerMove || chartAreaType == ChartMeasurementMode.Intensity)
				{
					Cursor = Cursors.SizeWE;
					if (e.LeftButton == MouseButtonState.Pressed && doPickerMove)
					{
						Chart.ProcessPickerMove(mousePoint.X - refPoint.X);
						refPoint = mousePoint;
					}
				}
				else if (doXCaliperMove || chartAreaType == ChartMeasurementMode.CaliperX)
				{
					// First the cursor reflects the part under the pointer; the second switch then
					// overrides it with the part grabbed at press time, which is None unless a
					// drag is active.
					switch (caliperSensitiveAreaName)
					{
						case ChartCaliperSensitiveArea.LeftHook:
							Cursor = Cursors.SizeWE;
							break;
						case ChartCaliperSensitiveArea.RightHook:
							Cursor = Cursors.SizeWE;
							break;
						case ChartCaliperSensitiveArea.ConnectorLineArea:
							Cursor = Cursors.SizeNS;
							break;
						case ChartCaliperSensitiveArea.WholeLine:
							Cursor = Cursors.SizeAll;
							break;
					}

					switch (caliperSensArea)
					{
						case ChartCaliperSensitiveArea.LeftHook:
							Cursor = Cursors.SizeWE;
							if (e.LeftButton == MouseButtonState.Pressed && doXCaliperMove)
							{
								bool leftMoved = false;
								Chart.ProcessXCaliperMove(mousePoint.X - refPoint.X, 0.0, ref leftMoved);
								// When ProcessXCaliperMove reports through leftMoved, the tracked
								// part switches to the right hook, so later moves are applied to
								// the other edge; the right hook case does the reverse.
								if (leftMoved)
									caliperSensArea = ChartCaliperSensitiveArea.RightHook;
							}
							break;
						case ChartCaliperSensitiveArea.RightHook:
							Cursor = Cursors.SizeWE;
							if (e.LeftButton == MouseButtonState.Pressed && doXCaliperMove)
							{
								bool rightMoved = false;
								Chart.ProcessXCaliperMove(0, mousePoint.X - refPoint.X, ref rightMoved);
								if (rightMoved)
									caliperSensArea = ChartCaliperSensitiveArea.LeftHook;
							}
							break;
						case ChartCaliperSensitiveArea.ConnectorLineArea:
							Cursor = Cursors.SizeNS;
							if (e.LeftButton == MouseButtonState.Pressed && doXCaliperMove)
							{
								Chart.ProcessXConnectorMove(mousePoint.Y - refPoint.Y);
							}
							break;
						case ChartCaliperSensitiveArea.WholeLine:
							Cursor = Cursors.SizeAll;
							if (e.LeftButton == MouseButtonState.Pressed && doXCaliperMove)
							{
								bool moved = false;
								Chart.ProcessXCaliperMove(mousePoint.X - refPoint.X, mousePoint.X - refPoint.X, ref moved);
							}
							break;
					}

					// refPoint moves on every step, so each call gets only the shift since the
					// last event: from 100 to 103 passes 3, not the distance from the press.
					refPoint = mousePoint;
				}
				else if (doYCaliperMove || chartAreaType == ChartMeasurementMode.CaliperY)
				{
					// Same scheme as the X caliper with the axes swapped: hooks move vertically
					// and the connector horizontally, so the cursors are swapped too.
					switch (caliperSensitiveAreaName)
					{
						case ChartCaliperSensitiveArea.LeftHook:
							Cursor = Cursors.SizeNS;
							break;
						case ChartCaliperSensitiveArea.RightHook:
							Cursor = Cursors.SizeNS;
							break;
						case ChartCaliperSensitiveArea.ConnectorLineArea:
							Cursor = Cursors.SizeWE;
							break;
						case ChartCaliperSensitiveArea.WholeLine:
							Cursor = Cursors.SizeAll;
							break;
					}

					switch (caliperSensArea)
					{
						case ChartCaliperSensitiveArea.LeftHook:
							Cursor = Cursors.SizeNS;
							if (e.LeftButton == MouseButtonState.Pressed && doYCaliperMove)
							{
								bool upMoved = false;
								Chart.ProcessYCaliperMove(mousePoint.Y - refPoint.Y, 0.0, ref upMoved);
								// When ProcessYCaliperMove reports through upMoved, later moves
								// are applied to the other hook, as with the X caliper.
								if (upMoved)
									caliperSensArea = ChartCaliperSensitiveArea.RightHook;
							}
							break;
						case ChartCaliperSensitiveArea.RightHook:
							Cursor = Cursors.SizeNS;
							if (e.LeftButton == MouseButtonState.Pressed && doYCaliperMove)
							{
								bool downMoved = false;
								Chart.ProcessYCaliperMove(0, mousePoint.Y - refPoint.Y, ref downMoved);
								if (downMoved)
									caliperSensArea = ChartCaliperSensitiveArea.LeftHook;
							}
							break;
						case ChartCaliperSensitiveArea.ConnectorLineArea:
							Cursor = Cursors.SizeWE;
							if (e.LeftButton == MouseButtonState.Pressed && doYCaliperMove)
							{
								Chart.ProcessYConnectorMove(mousePoint.X - refPoint.X);
							}
							break;
						case ChartCaliperSensitiveArea.WholeLine:
							Cursor = Cursors.SizeAll;
							if (e.LeftButton == MouseButtonState.Pressed && doYCaliperMove)
							{
								bool moved = false;
								Chart.ProcessYCaliperMove(mousePoint.Y - refPoint.Y, mousePoint.Y - refPoint.Y, ref moved);
							}
							break;
					}

					refPoint = mousePoint;
				}
				else
				{
					plottingRect.Inflate(1, 1);
					if (plottingRect.Contains(mousePoint))
						Cursor = Cursors.Cross;

					// The zoom rectangle always runs from the fixed press point beginZoomPoint to
					// the current pointer, not from refPoint.
					if (e.LeftButton == MouseButtonState.Pressed && doZoomRectangle)
					{
						Chart.ProcessProfileMouseMoveWhileZoomRectangle(beginZoomPoint, mousePoint);

						refPoint = mousePoint;
					}
				}
			}

			InvalidateVisual();//render
		}

		/// <summary>
		/// Ends any gesture: the chart gets the release point and whether a zoom rectangle was
		/// being drawn, then every drag flag and the grabbed caliper part are cleared.
		/// </summary>
		private void ProfileChartControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			Point mousePoint = e.GetPosition(this);
			Chart.ProcessProfileLeftButtonUp(mousePoint, doZoomRectangle);

			doZoomRectangle = false;
			doPickerMove = false;
			doXCaliperMove = false;
			doYCaliperMove = false;
			caliperSensArea = ChartCaliperSensitiveArea.None;

			InvalidateVisual();//render
		}

		/// <summary>
		/// Passes the release point to the chart and marks the event handled so it stops bubbling
		/// to ancestor elements.
		/// </summary>
		private void ProfileChartControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			Point mousePoint = e.GetPosition(this);
			Chart.ProcessProfileRightButtonUp(mousePoint);
			e.Handled = true;
			InvalidateVisual();//render
		}

		/// <summary>
		/// Leaving the control finishes a gesture exactly as a left release does, so no zoom
		/// rectangle or drag stays active while the pointer is outside.
		/// </summary>
		private void ProfileChartControl_MouseLeave(object sender, MouseEventArgs e)
		{
			//خروج از حالت تولید زوم مستطیلی به محض خروج ماوس از ناحیه صفحه نمایش ایم نمودار
			Point mousePoint = e.GetPosition(this);
			Chart.ProcessProfileLeftButtonUp(mousePoint, doZoomRectangle);

			doZoomRectangle = false;
			doPickerMove = false;
			doXCaliperMove = false;
			doYCaliperMove = false;
			caliperSensArea = ChartCaliperSensitiveArea.None;

			InvalidateVisual();//render
		}

		/// <summary>
		/// Only a ChartableObject is passed to the chart; null or any other type leaves the
		/// previous DataSource in place.
		/// </summary>
		private void DataChanged()
		{
			ChartableObject data = ChartData as ChartableObject;
			if (data != null)
				Chart.DataSource = data;
		}

		/// <summary>
		/// AutoScale and Normalized both let the axis fit its own range, Normalized also turning on
		/// normalization; any other value fixes the range so XAxisMinValue and XAxisMaxValue apply.
		/// </summary>
		private void XAxisScalingTypeChanged()
		{
			switch (XAxisScalingType)
			{
				case AxisScalingType.AutoScale:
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

		/// <summary>
		/// The equality check, together with the one in XAxis_PropertyChanged, ends the round trip:
		/// setting 50 here makes the axis report MaxValue, the handler finds 50 already stored, and
		/// nothing is set again.
		/// </summary>
		private void XAxisMaxValueChanged()
		{
			if (Chart.XAxis.MaxValue != XAxisMaxValue)
				Chart.XAxis.MaxValue = XAxisMaxValue;
			Chart.OnPropertyChanged("NeedsRefresh");
		}

		private void XAxisMinValueChanged()
		{
			Chart.XAxis.MinValue = XAxisMinValue;
			Chart.OnPropertyChanged("NeedsRefresh");
		}

		private void YAxisScalingTypeChanged()
		{
			switch (YAxisScalingType)
			{
				case AxisScalingType.AutoScale:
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
			if (Chart.YAxis.MaxValue != YAxisMaxValue)
				Chart.YAxis.MaxValue = YAxisMaxValue;
			Chart.OnPropertyChanged("NeedsRefresh");
		}

		private void YAxisMinValueChanged()
		{
			if (Chart.YAxis.MinValue != YAxisMinValue)
				Chart.YAxis.MinValue = YAxisMinValue;
			Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// The chart keeps its own copy of the mode, which is updated only when it differs.
		/// </summary>
		private void MeasurementModeChanged()
		{
			if (Chart.MeasurementMode != MeasurementMode)
				Chart.MeasurementMode = MeasurementMode;
			Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Copies axis range changes back into the bindable properties; an axis that sets its
		/// MaxValue to 80 makes XAxisMaxValue 80, whose callback then finds the axis already at 80
		/// and only requests a refresh.
		/// </summary>
		private void XAxis_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			XYAbscissaAxis axis = (XYAbscissaAxis)sender;
			string propertyName = e.PropertyName;
			if (e.PropertyName.Equals("MaxValue"))
			{
				if (XAxisMaxValue != axis.MaxValue)
					XAxisMaxValue = axis.MaxValue;
			}

			if (e.PropertyName.Equals("MinValue"))
			{
				if (XAxisMinValue != axis.MinValue)
					XAxisMinValue = axis.MinValue;
			}
		}

		private void YAxis_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			OrdinateAxis axis = (OrdinateAxis)sender;
			string propertyName = e.PropertyName;
			if (e.PropertyName.Equals("MaxValue"))
			{
				if (YAxisMaxValue != axis.MaxValue)
					YAxisMaxValue = axis.MaxValue;
			}

			if (e.PropertyName.Equals("MinValue"))
			{
				if (YAxisMinValue != axis.MinValue)
					YAxisMinValue = axis.MinValue;
			}
		}

		/// <summary>
		/// Assigned without a comparison, and a refresh is always requested.
		/// </summary>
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
		/// Caption changes go to the axis only when the text differs, followed by a refresh.
		/// </summary>
		private void YAxisCaptionChanged()
		{
			if (Chart.YAxis.AxisCaptionText != YAxisCaption)
				Chart.YAxis.AxisCaptionText = YAxisCaption;
			Chart.OnPropertyChanged("NeedsRefresh");
		}

		private void XAxisCaptionChanged()
		{
			if (Chart.XAxis.AxisCaptionText != XAxisCaption)
				Chart.XAxis.AxisCaptionText = XAxisCaption;
			Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Every refresh request in this control ends here: the chart is marked dirty so its next
		/// Render rebuilds the plot, and InvalidateVisual schedules OnRender; other chart property
		/// names are ignored.
		/// </summary>
		private void Chart_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("NeedsRefresh") || e.PropertyName.Equals("ChartAreaColor"))
			{
				Chart.IsDirty = true;
				InvalidateVisual();
			}
		}

		/// <summary>
		/// Sets the chart's bounding rectangle from the size WPF has assigned to the control at
		/// load time, alongside the updates made in OnRenderSizeChanged.
		/// </summary>
		private void Control_Loaded(object sender, RoutedEventArgs e)
		{
			Chart.BoundingRect = new Rect(0, 0, RenderSize.Width, RenderSize.Height);
		}

		#endregion

		#region Fields

		/// <summary>
		/// True from a press inside the plot area that starts a zoom until the button is released
		/// or the pointer leaves the control.
		/// </summary>
		private bool doZoomRectangle;
		/// <summary>
		/// Last pointer position seen by a press or move, the base for the incremental shifts
		/// passed to the chart.
		/// </summary>
		private Point refPoint = new Point(0,0);
		/// <summary>
		/// Fixed corner of the zoom rectangle, set at the press that started it.
		/// </summary>
		private Point beginZoomPoint = new Point(0,0);

		private bool doPickerMove;
		/// <summary>
		/// True between the first and second click that create a caliper; caliperStartPoint holds
		/// the first click.
		/// </summary>
		private bool inCaliperCreationState;
		private Point caliperStartPoint = new Point(0,0);

		/// <summary>
		/// Exactly one of the X and Y caliper drag flags is set while a caliper drag is active, and
		/// both are cleared on release or leave.
		/// </summary>
		private bool doXCaliperMove;
        private bool doYCaliperMove;
        /// <summary>
        /// Caliper part grabbed at press time, None when no caliper drag is active.
        /// </summary>
        private ChartCaliperSensitiveArea caliperSensArea;

		#endregion
	}
}
