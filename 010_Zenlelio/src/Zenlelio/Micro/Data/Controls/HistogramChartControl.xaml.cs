/*
 * Hosts an image-intensity histogram chart on a WPF Canvas and keeps it in step with the
 * dependency properties that callers bind. Drawing, hit testing, zooming and caliper geometry are
 * all done by the chart object built in InitChart; this canvas forwards data, settings and mouse
 * input to it. Each property-change callback pushes one setting into the chart and then signals
 * "NeedsRefresh", which Chart_PropertyChanged turns into IsDirty plus InvalidateVisual, so
 * OnRender redraws. Axis range changes also flow back the other way, from the chart's axes into
 * the Min/Max properties. A small set of fields carries drag state from a mouse press, through the
 * moves, to the release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Zenlelio.Micro.Data.Views;

using Rect = System.Windows.Rect;
using Point = System.Windows.Point;

namespace Zenlelio.Micro.Data.Controls
{
	/// <summary>
	/// Interaction logic for HistogramChartControl.xaml
	/// </summary>
	public partial class HistogramChartControl : Canvas
	{
		#region ChartDataProperty
		/// <summary>
		/// Takes any object, but DataChanged passes it to the chart only when it is a
		/// ChartableObject; this property is the only one with its own callback, Data_Changed,
		/// rather than the shared dispatcher.
		/// </summary>
		public static readonly DependencyProperty ChartDataProperty =
			DependencyProperty.Register("ChartData",
										typeof(object),
										typeof(HistogramChartControl),
										new UIPropertyMetadata(null,
															   Data_Changed));
		#endregion

		#region XAxisScalingTypeProperty
		/// <summary>
		/// Chooses between automatic, normalized and custom X ranges (see XAxisScalingTypeChanged);
		/// the default Normal keeps the X axis auto-ranged.
		/// </summary>
		public static readonly DependencyProperty XAxisScalingTypeProperty =
			 DependencyProperty.Register("XAxisScalingType",
										 typeof(object),
										 typeof(HistogramChartControl),
										 new UIPropertyMetadata(AxisScalingType.Normal,
																DependencyProperty_Changed));
		#endregion

		#region XAxisMaxValueProperty
		/// <summary>
		/// Applied to the chart's X axis only while its automatic range is off (Custom scaling);
		/// while the range is automatic, the axis writes its computed maximum back into this
		/// property.
		/// </summary>
		public static readonly DependencyProperty XAxisMaxValueProperty =
			DependencyProperty.Register("XAxisMaxValue",
										typeof(double),
										typeof(HistogramChartControl),
										new UIPropertyMetadata(100.00,
															   DependencyProperty_Changed));
		#endregion

		#region XAxisMinValueProperty
		public static readonly DependencyProperty XAxisMinValueProperty =
			DependencyProperty.Register("XAxisMinValue",
										typeof(double),
										typeof(HistogramChartControl),
										new UIPropertyMetadata(0.00,
															   DependencyProperty_Changed));
		#endregion

		#region YAxisScalingTypeProperty
		/// <summary>
		/// Same role as the X scaling type, but a change never reassigns the data source.
		/// </summary>
		public static readonly DependencyProperty YAxisScalingTypeProperty =
			 DependencyProperty.Register("YAxisScalingType",
										 typeof(object),
										 typeof(HistogramChartControl),
										 new UIPropertyMetadata(AxisScalingType.Normal,
																DependencyProperty_Changed));
		#endregion

		#region YAxisMaxValueProperty
		public static readonly DependencyProperty YAxisMaxValueProperty =
			DependencyProperty.Register("YAxisMaxValue",
										typeof(double),
										typeof(HistogramChartControl),
										new UIPropertyMetadata(100.00,
															   DependencyProperty_Changed));
		#endregion

		#region YAxisMinValueProperty
		public static readonly DependencyProperty YAxisMinValueProperty =
			DependencyProperty.Register("YAxisMinValue",
										typeof(double),
										typeof(HistogramChartControl),
										new UIPropertyMetadata(0.00,
															   DependencyProperty_Changed));
		#endregion

		#region BinSizeProperty
		/// <summary>
		/// Forwarded unchanged to the chart's BinSize; the default 0 is passed on as is.
		/// </summary>
		public static readonly DependencyProperty BinSizeProperty =
		DependencyProperty.Register("BinSize",
									typeof(int),
									typeof(HistogramChartControl),
									new UIPropertyMetadata(0,
														   DependencyProperty_Changed));
		#endregion

		#region YScaleTypeProperty
		public static readonly DependencyProperty YScaleTypeProperty =
		DependencyProperty.Register("YScaleType",
									typeof(ChartScaleType),
									typeof(HistogramChartControl),
									new UIPropertyMetadata(ChartScaleType.Linear,
														   DependencyProperty_Changed));
		#endregion

		#region IsLogBinningProperty
		/// <summary>
		/// Forwarded to the chart's IsLogBinning on change; the binning itself is done by the
		/// chart.
		/// </summary>
		public static readonly DependencyProperty IsLogBinningProperty =
		DependencyProperty.Register("IsLogBinning",
									typeof(bool),
									typeof(HistogramChartControl),
									new UIPropertyMetadata(false,
														   DependencyProperty_Changed));
		#endregion 

		#region MeasurementModeProperty
		/// <summary>
		/// Measurement mode makes a left click start or finish an X caliper instead of a zoom
		/// rectangle (see the mouse handlers).
		/// </summary>
		public static readonly DependencyProperty MeasurementModeProperty =
		DependencyProperty.Register("MeasurementMode",
									typeof(ChartMeasurementMode),
									typeof(HistogramChartControl),
									new UIPropertyMetadata(ChartMeasurementMode.Normal,
														   DependencyProperty_Changed));
		#endregion 

		#region MeasurementToolProperty
		/// <summary>
		/// Registered without a change callback, so the shared dispatcher never sees it; the CLR
		/// property below reads the chart's tool instead.
		/// </summary>
		public static readonly DependencyProperty MeasurementToolProperty =
			DependencyProperty.Register("MeasurementTool",
										typeof(ChartMeasurementTool),
										typeof(HistogramChartControl),
										new UIPropertyMetadata());
		#endregion

		#region YAxisCaptionProperty
		/// <summary>
		/// The default caption matches the text InitChart writes to the Y axis, so the first change
		/// callback has nothing to correct.
		/// </summary>
		public static readonly DependencyProperty YAxisCaptionProperty =
		DependencyProperty.Register("YAxisCaption",
									typeof(string),
									typeof(HistogramChartControl),
									new UIPropertyMetadata("Frequency",
														   DependencyProperty_Changed));
		#endregion

		#region XAxisCaptionProperty
		public static readonly DependencyProperty XAxisCaptionProperty =
		DependencyProperty.Register("XAxisCaption",
									typeof(string),
									typeof(HistogramChartControl),
									new UIPropertyMetadata("Intensity",
														   DependencyProperty_Changed));
		#endregion

		#region ChannelTransparencyProperty
		/// <summary>
		/// Used as the area opacity of every channel's plot settings, in the 0 to 1 range that WPF
		/// opacities use; the default 1.0 means fully opaque channels.
		/// </summary>
		public static readonly DependencyProperty ChannelTransparencyProperty =
		DependencyProperty.Register("ChannelTransparency",
									typeof(double),
									typeof(HistogramChartControl),
									new UIPropertyMetadata(1.0,
														   DependencyProperty_Changed));
		#endregion

		#region Private Variables
		/// <summary>
		/// Overlay shown while a zoom is dragged; it is a child of this canvas and is added on
		/// press and removed on release.
		/// </summary>
		private Rectangle zoomRectangle = null;
		/// <summary>
		/// True from a press inside the plot area until release or leave; it selects the zoom
		/// branch in MouseMove and tells the chart whether a release ends a zoom.
		/// </summary>
		private bool doZoomRectangle = false;
		/// <summary>
		/// Last pointer position handled, so caliper drags move by the change since the previous
		/// event rather than since the press.
		/// </summary>
		private Point refPoint = new Point(0, 0);
		/// <summary>
		/// Fixed corner of the zoom rectangle; the opposite corner follows the pointer.
		/// </summary>
		private Point beginZoomPoint = new Point(0, 0);
		/// <summary>
		/// Set by the first click that creates a caliper and cleared by the second click; button-up
		/// does not clear it, so a caliper is made with two separate clicks, not one drag.
		/// </summary>
		private bool inCaliperCreationState = false;
		/// <summary>
		/// X of the first creation click; with the second click it gives the caliper's two edges.
		/// </summary>
		private Point caliperStartPoint = new Point(0, 0);
		/// <summary>
		/// True while a press is moving a caliper; MouseMove applies drag deltas only while it is
		/// set.
		/// </summary>
		private bool doXCaliperMove = false;
		/// <summary>
		/// Caliper part grabbed at the press (left edge, right edge, connector or whole), kept for
		/// the drag because the part under the pointer can change as it moves.
		/// </summary>
		private ChartCaliperSensitiveArea caliperSensArea = ChartCaliperSensitiveArea.None;
		#endregion

		#region Implementation

		/// <summary>
		/// Built by InitChart; null only when the factory returned null, in which case OnRender
		/// falls back to the plain canvas.
		/// </summary>
		public ImageHistogramChart Chart { get; set; }

		public ChartViewModel ChartView { get; set; }

		/// <summary>
		/// WPF bindings and styles set the value through SetValue and skip this setter, so the
		/// redraw request here only runs for direct code assignments; Data_Changed still fires
		/// either way.
		/// </summary>
		public object ChartData
		{
			get
			{
				return this.GetValue(ChartDataProperty);
			}
			set
			{
				this.SetValue(ChartDataProperty, value);
				this.Chart.OnPropertyChanged("NeedsRefresh");
			}
		}

		#region YAxisCaption
		/// <summary>
		/// Gets or Sets the YAxisCaption.
		/// </summary>
		public string YAxisCaption
		{
			get
			{
				return (string)this.GetValue(YAxisCaptionProperty);
			}
			set
			{
				this.SetValue(YAxisCaptionProperty, value);
			}
		}
		#endregion

		#region XAxisCaption
		/// <summary>
		/// Gets or Sets the XAxisCaption.
		/// </summary>
		public string XAxisCaption
		{
			get
			{
				return (string)this.GetValue(XAxisCaptionProperty);
			}
			set
			{
				this.SetValue(XAxisCaptionProperty, value);
			}
		}
		#endregion

		#region XAxisScalingType
		/// <summary>
		/// Gets or Sets the XAxisScalingType.
		/// </summary>
		public AxisScalingType XAxisScalingType
		{
			get
			{
				return (AxisScalingType)this.GetValue(XAxisScalingTypeProperty);
			}
			set
			{
				this.SetValue(XAxisScalingTypeProperty, value);
			}
		}
		#endregion

		#region XAxisMaxValue
		/// <summary>
		/// Gets or sets the XAxisMaxValue.
		/// </summary>
		public double XAxisMaxValue
		{
			get
			{
				return (double)this.GetValue(XAxisMaxValueProperty);
			}
			set
			{
				this.SetValue(XAxisMaxValueProperty, value);
			}
		}
		#endregion

		#region XAxisMinValue
		/// <summary>
		/// Gets or sets the XAxisMinValue.
		/// </summary>
		public double XAxisMinValue
		{
			get
			{
				return (double)this.GetValue(XAxisMinValueProperty);
			}
			set
			{
				this.SetValue(XAxisMinValueProperty, value);
			}
		}
		#endregion

		#region YAxisScalingType
		/// <summary>
		/// Gets or Sets the YAxisScalingType.
		/// </summary>
		public AxisScalingType YAxisScalingType
		{
			get
			{
				return (AxisScalingType)this.GetValue(YAxisScalingTypeProperty);
			}
			set
			{
				this.SetValue(YAxisScalingTypeProperty, value);
			}
		}
		#endregion

		#region YAxisMaxValue
		/// <summary>
		/// Gets or sets the YAxisMaxValue.
		/// </summary>
		public double YAxisMaxValue
		{
			get
			{
				return (double)this.GetValue(YAxisMaxValueProperty);
			}
			set
			{
				this.SetValue(YAxisMaxValueProperty, value);
			}
		}
		#endregion

		#region YAxisMinValue
		/// <summary>
		/// Gets or sets the YAxisMinValue.
		/// </summary>
		public double YAxisMinValue
		{
			get
			{
				return (double)this.GetValue(YAxisMinValueProperty);
			}
			set
			{
				this.SetValue(YAxisMinValueProperty, value);
			}
		}
		#endregion

		#region BinSize
		/// <summary>
		/// Gets or sets the BinSize.
		/// </summary>
		public int BinSize
		{
			get
			{
				return (int)this.GetValue(BinSizeProperty);
			}
			set
			{
				this.SetValue(BinSizeProperty, value);
			}
		}
		#endregion

		#region YScaleType
		/// <summary>
		/// Gets or sets the YScaleType.
		/// </summary>
		public ChartScaleType YScaleType
		{
			get
			{
				return (ChartScaleType)this.GetValue(YScaleTypeProperty);
			}
			set
			{
				this.SetValue(YScaleTypeProperty, value);
			}
		}
		#endregion

		#region IsLogBinning
		/// <summary>
		/// Gets or sets the IsLogBinning.
		/// </summary>
		public bool IsLogBinning
		{
			get
			{
				return (bool)this.GetValue(IsLogBinningProperty);
			}
			set
			{
				this.SetValue(IsLogBinningProperty, value);
			}
		}
		#endregion

		#region MeasurementMode
		/// <summary>
		/// Gets or sets the MeasurementMode.
		/// </summary>
		public ChartMeasurementMode MeasurementMode
		{
			get
			{
				return (ChartMeasurementMode)this.GetValue(MeasurementModeProperty);
			}
			set
			{
				this.SetValue(MeasurementModeProperty, value);
			}
		}
		#endregion 

		#region MeasurementTool
		/// <summary>
		/// Gets the MeasurementTool.
		/// </summary>
		public ChartMeasurementTool MeasurementTool
		{
			// Returns the caliper that the chart owns, or null when there is no chart; the mouse
			// handlers read a null tool as "no caliper yet".
			get
			{
				if (this.Chart != null)
				{
					return this.Chart.MeasurementTool;
				}

				return null;
			}
		}
		#endregion 
		
		#region ChannelTransparency
public double ChannelTransparency
{
	get
	{
		return (double)this.GetValue(ChannelTransparencyProperty);
	}
	set
	{
		this.SetValue(ChannelTransparencyProperty, value);
	}
}
		#endregion

        /// <summary>
        /// InitChart must run here so Chart exists before any property callback, size change or
        /// mouse event dereferences it.
        /// </summary>
        public HistogramChartControl()
        {
			InitializeComponent();
			InitChart();
		}

		#region Overrides

		/// <summary>
		/// The chart draws the whole control itself; the base Canvas rendering (background only) is
		/// used only when no chart could be created.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			if (this.Chart != null)
			{
				this.Chart.Render(drawingContext);
			}
			else
			{
				base.OnRender(drawingContext);
			}
		}

		/// <summary>
		/// Gives the chart the new full-control bounds before asking for a redraw, so the plotting
		/// area and axes are laid out for the current size.
		/// </summary>
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			Size newSize = sizeInfo.NewSize;
			this.Chart.BoundingRect = new Rect(0, 0, newSize.Width, newSize.Height);
			this.Chart.OnPropertyChanged("NeedsRefresh");
			base.OnRenderSizeChanged(sizeInfo);
		}

		/// <summary>
		/// Marks right-button presses as handled so they do not bubble to parent elements; the
		/// matching MouseRightButtonUp is a separate event and still reaches this control.
		/// </summary>
		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// A Foreground change serves as the cue that the theme changed: every axis and legend
		/// brush is read again from the application resources.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property.Name.Equals("Foreground"))
			{
				if (this.Chart.XAxis != null)
				{
					// FindResource throws when a key is missing, and the "as Brush" cast yields
					// null when the resource is not a brush.
					this.Chart.XAxis.AxisCaptionTypefaceFont.Color = System.Windows.Application.Current.FindResource("Chart_ScaleText") as System.Windows.Media.Brush;
					this.Chart.XAxis.AxisLabelsTypefaceFont.Color = System.Windows.Application.Current.FindResource("Chart_ScaleText") as System.Windows.Media.Brush;
					this.Chart.XAxis.AxisMajorGridColor = System.Windows.Application.Current.FindResource("Chart_GridLine2") as System.Windows.Media.Brush;
					this.Chart.XAxis.LineColor = System.Windows.Application.Current.FindResource("Chart_ScaleStroke1") as System.Windows.Media.Brush;
				}

				if (this.Chart.YAxis != null)
				{
					this.Chart.YAxis.AxisCaptionTypefaceFont.Color = System.Windows.Application.Current.FindResource("Chart_ScaleText") as System.Windows.Media.Brush;
					this.Chart.YAxis.AxisLabelsTypefaceFont.Color = System.Windows.Application.Current.FindResource("Chart_ScaleText") as System.Windows.Media.Brush;
					this.Chart.YAxis.AxisMajorGridColor = System.Windows.Application.Current.FindResource("Chart_GridLine2") as System.Windows.Media.Brush;
					this.Chart.YAxis.LineColor = System.Windows.Application.Current.FindResource("Chart_ScaleStroke1") as System.Windows.Media.Brush;
				}

				// The legend font is recoloured even when both axes are null, so this line assumes
				// the chart itself exists.
				this.Chart.LegendTypefaceFont.Color = System.Windows.Application.Current.FindResource("Chart_ScaleText") as System.Windows.Media.Brush;
			}
		}

		#endregion

		#region DependencyProperty_Changed

		/// <summary>
		/// Static because WPF metadata needs a static callback; d is always the control whose
		/// ChartData changed.
		/// </summary>
		private static void Data_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			HistogramChartControl chart = (HistogramChartControl)d;
			chart.DataChanged();
		}

		/// <summary>
		/// Routes every property registered with this callback to its instance handler by the
		/// registered name; a new property needs a case here whose string matches its Register
		/// name, or its changes are silently ignored.
		/// </summary>
		private static void DependencyProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			HistogramChartControl chart = (HistogramChartControl)d;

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
				case "ChannelTransparency":
				  chart.ChannelTransparencyChanged();
				  break;

				
			}
		}

		#endregion

		#region Mouse Events

		/// <summary>
		/// Hit-tests first, then chooses one of three actions in priority order: finishing or
		/// starting a caliper in measurement mode, grabbing a part of an existing caliper, or
		/// beginning a zoom rectangle.
		/// </summary>
		private void HistogramChartControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Point pt = e.GetPosition(this);
			this.refPoint = pt;
			Rect plotBnd = this.Chart.PlottingAreaBoundingRect;

			// Clears drag state left from an earlier press, so a press that starts nothing cannot
			// cause stray moves later.
			this.doZoomRectangle = false;
			this.doXCaliperMove = false;

			ChartMeasurementMode measurementMode = ChartMeasurementMode.Normal;
			ChartCaliperSensitiveArea sensitiveArea = ChartCaliperSensitiveArea.None;
			// Used as a hit test: the chart reports through the ref arguments whether the pointer
			// is over a caliper and which part; both start at Normal/None.
			this.Chart.ProcessHistogramMouseMove(pt, ref measurementMode, ref sensitiveArea);

			if (this.MeasurementMode == ChartMeasurementMode.MeasurementMode)
			{
				// With no caliper yet, the first click creates one with only a start edge (NaN
				// marks the missing end) and enters creation state; MouseMove then draws it
				// following the pointer.
				if (this.Chart.MeasurementTool == null)
				{
					this.inCaliperCreationState = true;
					this.caliperStartPoint = pt;
					this.Chart.CreateXCaliper(pt.X, double.NaN);
					this.doXCaliperMove = true;
					this.Chart.OnPropertyChanged("NeedsRefresh");
					return;
				}
				else
				{
					if (this.inCaliperCreationState)
					{
						if (this.Chart.MeasurementTool.MeasurementType == ChartMeasurementType.XCaliper)
						{
							this.inCaliperCreationState = false;
							// The edges are passed in ascending X: a start at 300 and a second
							// click at 120 give CreateXCaliper(120, 300), so the left edge always
							// has the smaller X.
							if (this.caliperStartPoint.X < pt.X)
							{
								this.Chart.CreateXCaliper(this.caliperStartPoint.X, pt.X);
							}
							else
							{
								this.Chart.CreateXCaliper(pt.X, this.caliperStartPoint.X);
							}
							this.doXCaliperMove = true;
							this.Chart.OnPropertyChanged("NeedsRefresh");
							return;
						}
					}
				}
			}

			// Reached when the pointer is over an existing caliper; refPoint was set to pt at the
			// top, so these deltas are zero and the press only latches which part is being
			// dragged.
			if (measurementMode == ChartMeasurementMode.MeasurementMode)
			{
				switch (sensitiveArea)
				{
					case ChartCaliperSensitiveArea.Left:
						{
							bool vertLineOrderChanged = false;
							this.Chart.ProcessXCaliperMove(pt.X - this.refPoint.X, 0, ref vertLineOrderChanged);
							break;
						}
					case ChartCaliperSensitiveArea.Right:
						{
							bool vertLineOrderChanged = false;
							this.Chart.ProcessXCaliperMove(0, pt.X - this.refPoint.X, ref vertLineOrderChanged);
							break;
						}
					case ChartCaliperSensitiveArea.Connector:
						{
							this.Chart.ProcessXConnectorMove(pt.Y - refPoint.Y);
							break;
						}
					case ChartCaliperSensitiveArea.Whole:
						{
							bool vertLineOrderChanged = false;
							this.Chart.ProcessXCaliperMove(pt.X - this.refPoint.X, pt.X - this.refPoint.X, ref vertLineOrderChanged);
							break;
						}
				}

				this.refPoint = pt;
				this.doXCaliperMove = true;
				// Remembered so MouseMove keeps dragging this part even if the pointer's hit-test
				// result changes during the drag.
				this.caliperSensArea = sensitiveArea;
			}
			else
			{
				// Removes an overlay left on the canvas from an earlier drag before a new one is
				// made.
				if (this.zoomRectangle != null)
				{
					if (this.Children.Contains(this.zoomRectangle))
					{
						this.Children.Remove(this.zoomRectangle);
					}
				}

				// The bounds are grown by one pixel on every side so that a press exactly on the
				// plot border still starts a zoom.
				plotBnd.Inflate(1, 1);
				if (plotBnd.Contains(pt))
				{
					this.Chart.BeginHistogramZoomRectangle(pt);
					
					this.beginZoomPoint = pt;
					this.doZoomRectangle = true;
					this.zoomRectangle = new Rectangle();
					// No Canvas.Left or Canvas.Top is set, so the left and top margins alone place
					// the overlay at the press point; it starts at zero size.
					this.zoomRectangle.Margin = new System.Windows.Thickness(beginZoomPoint.X,
																			 beginZoomPoint.Y,
																			 beginZoomPoint.X,
																			 beginZoomPoint.Y);
					this.zoomRectangle.Stroke = System.Windows.Media.Brushes.DarkGray;
					this.zoomRectangle.StrokeThickness = 1;
					this.zoomRectangle.Width = 0.00;
					this.zoomRectangle.Height = 0.00;
					this.zoomRectangle.Fill = System.Windows.Media.Brushes.Gray;
					this.zoomRectangle.Opacity = 0.5;
					this.Children.Add(this.zoomRectangle);
					// Handled only when a zoom actually starts; other presses keep routing.
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Sets the cursor for whatever is under the pointer and carries on the current gesture:
		/// drawing a new caliper, dragging a caliper part, or resizing the zoom rectangle.
		/// </summary>
		private void HistogramChartControl_MouseMove(object sender, MouseEventArgs e)
		{
			Point pt = e.GetPosition(this);
			Rect plotBnd = this.Chart.PlottingAreaBoundingRect;

			// The cursor is reset on every move and then set again by whichever branch applies, so
			// leaving a sensitive spot restores the default cursor.
			this.Cursor = null;

			// Uses the bounds without the one-pixel margin, so moves over the border or outside
			// the plot update nothing, including an active drag.
			if (!plotBnd.Contains(pt))
			{
				return;
			}

			if (this.MeasurementMode == ChartMeasurementMode.MeasurementMode)
			{
				// While a caliper is missing or half-made, the pointer draws it instead of
				// hit-testing, unless a zoom drag is in progress.
				if (this.Chart.MeasurementTool == null || this.inCaliperCreationState == true)
				{
					if (!this.doZoomRectangle)
					{
						this.Cursor = System.Windows.Input.Cursors.Pen;
						this.Chart.SetCurrentMeasureToolPos(pt);

						if (this.inCaliperCreationState && this.MeasurementMode == ChartMeasurementMode.MeasurementMode)
						{
							// The connector offset is taken from the start click's X and the plot
							// top: start X 200, pointer (260, 150) and plot top 40 give (60, 110).
							this.Chart.SetCaliperConnectorPosition(pt.X - this.caliperStartPoint.X, pt.Y - plotBnd.Y);
						}

						this.Chart.OnPropertyChanged("NeedsRefresh");
						return;
					}
				}
			}


			ChartMeasurementMode measurementMode = ChartMeasurementMode.Normal;
			ChartCaliperSensitiveArea sensitiveArea = ChartCaliperSensitiveArea.None;
			this.Chart.ProcessHistogramMouseMove(pt, ref measurementMode, ref sensitiveArea);

		// Entered, unless a zoom rectangle is being dragged, while a caliper drag is active or
		// while hovering over a caliper; every event here ends in a redraw and returns before the
		// zoom code.
		if (!this.doZoomRectangle && (this.doXCaliperMove || measurementMode == ChartMeasurementMode.MeasurementMode))
		{
			// This first switch sets the cursor from what is under the pointer now; the second
			// one, keyed on the part latched at the press, applies the drag and may set the cursor
			// again.
			switch (sensitiveArea)
			{
				case ChartCaliperSensitiveArea.Left:
				  this.Cursor = System.Windows.Input.Cursors.SizeWE;
				  break;

				case ChartCaliperSensitiveArea.Right:
				  this.Cursor = System.Windows.Input.Cursors.SizeWE;
				  break;

				case ChartCaliperSensitiveArea.Connector:
				  this.Cursor = System.Windows.Input.Cursors.SizeNS;
				  break;
				case ChartCaliperSensitiveArea.Whole:
				  this.Cursor = System.Windows.Input.Cursors.SizeAll;
				  break;
			}
		
			switch (this.caliperSensArea)
			{
				case ChartCaliperSensitiveArea.Left:
				  {
					this.Cursor = System.Windows.Input.Cursors.SizeWE;
					// Deltas are taken from refPoint, which is moved at the end of this block, so
					// each event applies only its own step: refPoint X 100 and pointer X 104 move
					// the edge by 4 pixels.
					if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
					  {
						if (this.doXCaliperMove == true)
						{
						  bool vertLineOrderChanged = false;
						  this.Chart.ProcessXCaliperMove(pt.X - this.refPoint.X, 0, ref vertLineOrderChanged);

						  //
						  // when the order of the trasient caliper has changed, then between left and right sensitive areas
						  // must be switched, because the roles were changed!
						  //
						  if (vertLineOrderChanged)
						  {
							this.caliperSensArea = ChartCaliperSensitiveArea.Right;
						  }
						}
					  }
					break;
				  }

				case ChartCaliperSensitiveArea.Right:
				  {
					this.Cursor = System.Windows.Input.Cursors.SizeWE;
					if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
					  {
						if (this.doXCaliperMove == true)
						{
						  bool vertLineOrderChanged = false;
						  this.Chart.ProcessXCaliperMove(0, pt.X - this.refPoint.X,  ref vertLineOrderChanged);

						  //
						  // when the order of the trasient caliper has changed, then between left and right sensitive areas
						  // must be switched, because the roles were changed!
						  //
						  if (vertLineOrderChanged)
						  {
							// Same swap as in the Left case, in the other direction, so that later
							// deltas move the edge now on the left.
							this.caliperSensArea = ChartCaliperSensitiveArea.Left;
						  }
						}
					  }
					break;
				  }

				  case ChartCaliperSensitiveArea.Connector:
				  {
					this.Cursor = System.Windows.Input.Cursors.SizeNS;
					if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
					  {
						if (this.doXCaliperMove == true)
						{
						  this.Chart.ProcessXConnectorMove(pt.Y - this.refPoint.Y);
						}
					  }
					break;
				  }

				case ChartCaliperSensitiveArea.Whole:
				  {
					this.Cursor = System.Windows.Input.Cursors.SizeAll;
					if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
					  {
						if (this.doXCaliperMove == true)
						{
						  bool vertLineOrderChanged = false;
						  // Both edges get the same delta, so the caliper moves sideways and keeps
						  // its width.
						  this.Chart.ProcessXCaliperMove(pt.X - this.refPoint.X, pt.X - this.refPoint.X, ref vertLineOrderChanged);
						}
					  }
					break;
				  }
			}
			
			this.refPoint = pt;
			this.Chart.OnPropertyChanged("NeedsRefresh");	
			return;
		}


  // Zoom feedback below uses the bounds grown by one pixel, the same test as the press that
  // started it.
  plotBnd.Inflate(1, 1);
  if (plotBnd.Contains(pt))
  {
	this.Cursor = System.Windows.Input.Cursors.Cross;
  }

  if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
  {
	if (this.doZoomRectangle)
	{
	  Point endZoomPoint = pt;
	  // spanX and spanY are the top-left corner, while width and height hold the right and bottom
	  // edge coordinates, not sizes: begin (50, 80) with pointer (20, 120) gives a corner at (20,
	  // 80) and a size of 30 by 40.
	  double spanX = Math.Min(this.beginZoomPoint.X, endZoomPoint.X);
	  double spanY = Math.Min(this.beginZoomPoint.Y, endZoomPoint.Y);
	  double width  = Math.Max(this.beginZoomPoint.X, endZoomPoint.X);
	  double height = Math.Max(this.beginZoomPoint.Y, endZoomPoint.Y);
					  
	  this.zoomRectangle.Margin = new System.Windows.Thickness(spanX, spanY, width, height);
					  
	  this.zoomRectangle.Width = Math.Abs(width - spanX);
	  this.zoomRectangle.Height = Math.Abs(height - spanY);
	  // The chart gets the zoom corners along with the overlay update; the canvas only draws the
	  // grey rectangle.
	  this.Chart.ProcessHistogramMouseMoveWhileZoomRectangle(this.beginZoomPoint, pt);
	  this.refPoint = pt;
	  e.Handled = true;
	}
  }
  
		}

		/// <summary>
		/// Lets the chart finish the gesture, passing whether a zoom rectangle was being dragged,
		/// then clears all drag state; creation state is kept so that the next click can complete a
		/// new caliper.
		/// </summary>
		private void HistogramChartControl_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Point pt = e.GetPosition(this);

			this.Chart.ProcessHistogramLeftButtonUp(pt, this.doZoomRectangle);

			this.Children.Remove(this.zoomRectangle);

			this.doZoomRectangle = false;
			this.doXCaliperMove = false;

			this.caliperSensArea = ChartCaliperSensitiveArea.None;
			this.Chart.OnPropertyChanged("NeedsRefresh");
			e.Handled = true;
		}


		/// <summary>
		/// Right-click handling is left entirely to the chart at the release point, followed by a
		/// redraw.
		/// </summary>
		private void HistogramChartControl_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Point pt = e.GetPosition(this);

			this.Chart.ProcessHistogramRightButtonUp(pt);
			e.Handled = true;
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Leaving the control is treated like a left-button release, so a drag cannot continue
		/// with a stale refPoint when the pointer returns.
		/// </summary>
		private void HistogramChartControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			Point pt = e.GetPosition(this);
			this.Chart.ProcessHistogramLeftButtonUp(pt, this.doZoomRectangle);

			if (this.zoomRectangle != null)
			{
				this.Children.Remove(this.zoomRectangle);
			}

			this.doZoomRectangle = false;
			this.doXCaliperMove = false;
			this.caliperSensArea = ChartCaliperSensitiveArea.None;
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}
		#endregion

		#region HistogramChart specific implementation

		/// <summary>
		/// Unsubscribes before subscribing so the handlers are never attached twice to the same
		/// chart objects; if the factory returns null, Chart stays null and nothing is configured.
		/// </summary>
		private void InitChart()
		{
			this.Chart = (ImageHistogramChart)ChartFactory.CreateChart(ChartType.Histogram);

			if (this.Chart == null)
			{
				return;
			}

			this.Chart.XAxis.PropertyChanged       -= this.XAxis_PropertyChanged;
			this.Chart.YAxis.PropertyChanged       -= this.YAxis_PropertyChanged;
			this.Chart.PlotSettingsCollection.PropertyChanged -= this.PlotSettingsCollection_PropertyChanged;
			this.Chart.PropertyChanged      -= this.Chart_PropertyChanged;

			this.Chart.ShowLegend = true;
			this.Chart.LegendPosition = LegendPosition.Bottom;

			this.Chart.XAxis.DrawAxis = true;
			this.Chart.XAxis.AxisAutoFixTickSettings = true;
			this.Chart.XAxis.AxisAutoFixDecimalPlaces= false;
			this.Chart.XAxis.AxisShowMajorTicks = true;
			this.Chart.XAxis.MajorTickMarkType = TickDrawType.InsideXScaleStroke;
			this.Chart.XAxis.AxisShowMinorTicks = false;
			this.Chart.XAxis.AxisShowMajorGrid = true;
			this.Chart.XAxis.AxisShowMinorGrid = false;
			this.Chart.XAxis.AxisAutoFixPlottingRange = true;
			// These captions equal the defaults of the caption properties, so chart and properties
			// agree before any change callback runs.
			this.Chart.XAxis.AxisCaptionText = "Intensity";
			this.Chart.XAxis.LogarithmBase = 10;

			this.Chart.YAxis.DrawAxis = true;
			this.Chart.YAxis.AxisAutoFixTickSettings = true;
			this.Chart.YAxis.AxisAutoFixDecimalPlaces = true;
			this.Chart.YAxis.AxisShowMajorTicks = true;
			this.Chart.YAxis.MajorTickMarkType = TickDrawType.InsideXScaleStroke;
			this.Chart.YAxis.AxisShowMinorTicks = false;
			this.Chart.YAxis.AxisShowMajorGrid = true;
			this.Chart.YAxis.AxisShowMinorGrid = false;
			this.Chart.YAxis.AxisAutoFixPlottingRange = true;
			this.Chart.YAxis.AxisCaptionText = "Frequency";
			this.Chart.YAxis.LogarithmBase = 10;

			// Setup event handling for the axis changes to reflect the autoscaling.
			this.Chart.XAxis.PropertyChanged += this.XAxis_PropertyChanged;
			this.Chart.YAxis.PropertyChanged += this.YAxis_PropertyChanged;
			this.Chart.PlotSettingsCollection.PropertyChanged += this.PlotSettingsCollection_PropertyChanged;
			this.Chart.PropertyChanged += this.Chart_PropertyChanged;
		}

		/// <summary>
		/// Any value that is not a ChartableObject, including null, leaves the previous data source
		/// on the chart.
		/// </summary>
		private void DataChanged()
		{
			ChartableObject data = this.ChartData as ChartableObject;
			if (data != null)
			{
				this.Chart.DataSource = data;
			}
		}

		/// <summary>
		/// Normal and Normalized change how the data is scaled, so the source is reassigned to
		/// rebuild the plots and the range returns to automatic; Custom only turns off automatic
		/// ranging, so the Min/Max properties take effect.
		/// </summary>
		private void XAxisScalingTypeChanged()
		{
			switch (this.XAxisScalingType)
			{
				case AxisScalingType.Normal:
					this.Chart.XAxis.IsNormalized = false;
					this.DataChanged();
					this.Chart.XAxis.AxisAutoFixPlottingRange = true;
					break;
				case AxisScalingType.Normalized:
					this.Chart.XAxis.IsNormalized = true;
					this.DataChanged();
					this.Chart.XAxis.AxisAutoFixPlottingRange = true;
					break;
				case AxisScalingType.Custom:
					this.Chart.XAxis.IsNormalized = false;
					this.Chart.XAxis.AxisAutoFixPlottingRange = false;
					break;
			}

			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Applied only under a custom range. Under an automatic range the flow runs the other way:
		/// the axis raises MaxValue, XAxis_PropertyChanged copies it here, and this callback does
		/// nothing. The equality checks keep both directions from echoing back and forth.
		/// </summary>
		private void XAxisMaxValueChanged()
		{
			if (!this.Chart.XAxis.AxisAutoFixPlottingRange)
			{
				if (this.Chart.XAxis.MaxValue != this.XAxisMaxValue)
				{
					this.Chart.XAxis.MaxValue = this.XAxisMaxValue;
				}
				this.Chart.OnPropertyChanged("NeedsRefresh");
			}
		}

		private void XAxisMinValueChanged()
		{
			if (!this.Chart.XAxis.AxisAutoFixPlottingRange)
			{
				if (this.Chart.XAxis.MinValue != this.XAxisMinValue)
				{
					this.Chart.XAxis.MinValue = this.XAxisMinValue;
				}
				this.Chart.OnPropertyChanged("NeedsRefresh");
			}
		}

		/// <summary>
		/// Unlike the X axis, the data source is not reassigned here; any value other than Normal
		/// or Normalized falls to the default case and acts as Custom.
		/// </summary>
		private void YAxisScalingTypeChanged()
		{
			switch (this.YAxisScalingType)
			{
				case AxisScalingType.Normal:
					this.Chart.YAxis.IsNormalized = false;
					this.Chart.YAxis.AxisAutoFixPlottingRange = true;
					break;
				case AxisScalingType.Normalized:
					this.Chart.YAxis.IsNormalized = true;
					this.Chart.YAxis.AxisAutoFixPlottingRange = true;
					break;
				default:
					this.Chart.YAxis.IsNormalized = false;
					this.Chart.YAxis.AxisAutoFixPlottingRange = false;
					break;
			}

			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		private void YAxisMaxValueChanged()
		{
			if (!this.Chart.YAxis.AxisAutoFixPlottingRange)
			{
				if (this.Chart.YAxis.MaxValue != this.YAxisMaxValue)
				{
					this.Chart.YAxis.MaxValue = this.YAxisMaxValue;
				}
				this.Chart.OnPropertyChanged("NeedsRefresh");
			}
		}

		private void YAxisMinValueChanged()
		{
			if (!this.Chart.YAxis.AxisAutoFixPlottingRange)
			{
				if (this.Chart.YAxis.MinValue != this.YAxisMinValue)
				{
					this.Chart.YAxis.MinValue = this.YAxisMinValue;
				}
				this.Chart.OnPropertyChanged("NeedsRefresh");
			}
		}

		/// <summary>
		/// The chart is written only when the value differs, but a redraw is asked for in either
		/// case.
		/// </summary>
		private void BinSizeChanged()
		{
			if (this.Chart.BinSize != this.BinSize)
			{
				this.Chart.BinSize = this.BinSize;
			}

			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		private void YScaleTypeChanged()
		{
			if (this.Chart.YAxis.ScaleType != this.YScaleType)
			{
				this.Chart.YAxis.ScaleType = this.YScaleType;
			}

			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		private void IsLogBinningChanged()
		{
			if (this.Chart.IsLogBinning != this.IsLogBinning)
			{
				this.Chart.IsLogBinning = this.IsLogBinning;
			}
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		private void YAxisCaptionChanged()
		{
			if (this.Chart.YAxis.AxisCaptionText != this.YAxisCaption)
			{
				this.Chart.YAxis.AxisCaptionText = this.YAxisCaption;
			}
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		private void XAxisCaptionChanged()
		{
			if (this.Chart.XAxis.AxisCaptionText != this.XAxisCaption)
			{
				this.Chart.XAxis.AxisCaptionText = this.XAxisCaption;
			}
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

	  

		private void MeasurementModeChanged()
		{
			if (this.Chart.MeasurementMode != this.MeasurementMode)
			{
				this.Chart.MeasurementMode = this.MeasurementMode;
			}

			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Only these two names cause a redraw; IsDirty tells the chart to rebuild its drawing, and
		/// InvalidateVisual makes WPF call OnRender.
		/// </summary>
		private void Chart_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("NeedsRefresh") || e.PropertyName.Equals("ChartAreaColor"))
			{
				this.Chart.IsDirty = true;
				this.InvalidateVisual();
			}
		}

		/// <summary>
		/// Copies the axis's own range changes into the dependency properties, so bound controls
		/// show the range the chart picked when autoscaling.
		/// </summary>
		void XAxis_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The cast assumes the chart's X axis is a HistogramAbscissaAxis and throws if it is
			// not.
			HistogramAbscissaAxis axis = (HistogramAbscissaAxis)sender;

			if (e.PropertyName.Equals("MaxValue"))
			{
				if (this.XAxisMaxValue != axis.MaxValue)
				{
					this.SetCurrentValue(XAxisMaxValueProperty, axis.MaxValue);
				}
			}

			if (e.PropertyName.Equals("MinValue"))
			{
				if (this.XAxisMinValue != axis.MinValue)
				{
					this.SetCurrentValue(XAxisMinValueProperty, axis.MinValue);
				}
			}
		}

		void YAxis_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			OrdinateAxis axis = (OrdinateAxis)sender;

			if (e.PropertyName.Equals("MaxValue"))
			{
				if (this.YAxisMaxValue != axis.MaxValue)
				{
					this.SetCurrentValue(YAxisMaxValueProperty, axis.MaxValue);
				}
			}

			if (e.PropertyName.Equals("MinValue"))
			{
				if (this.YAxisMinValue != axis.MinValue)
				{
					this.SetCurrentValue(YAxisMinValueProperty, axis.MinValue);
				}
			}
		}

		/// <summary>
		/// Every plot setting is cast to HistogramPlotSettings, so a plot of any other settings
		/// type throws InvalidCastException here.
		/// </summary>
		private void ChannelTransparencyChanged()
		{
		  foreach(PlotSettings plotSettings in this.Chart.PlotSettingsCollection)
		  {
			HistogramPlotSettings histPlotSettings = (HistogramPlotSettings)plotSettings;
			if (histPlotSettings.AreaAppearanceOpacity != this.ChannelTransparency)
			{
			  histPlotSettings.AreaAppearanceOpacity = this.ChannelTransparency;
			}
		  }

		  this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Reapplies the current transparency whenever the settings collection reports a change, so
		/// channels added later take the same opacity as existing ones.
		/// </summary>
		private void PlotSettingsCollection_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
		 PlotSettingsCollection collection = (PlotSettingsCollection)sender;

		  foreach(PlotSettings plotSettings in collection)
		  {
			HistogramPlotSettings histPlotSettings = (HistogramPlotSettings)plotSettings;
			if (histPlotSettings.AreaAppearanceOpacity != this.ChannelTransparency)
			{
			  histPlotSettings.AreaAppearanceOpacity = this.ChannelTransparency;
			}
		  }

		}

		/// <summary>
		/// Sizes the chart from the rendered size at load without asking for a redraw; later size
		/// changes go through OnRenderSizeChanged.
		/// </summary>
		private void Control_Loaded(object sender, RoutedEventArgs e)
		{
			this.Chart.BoundingRect = new Rect(0, 0, this.RenderSize.Width, this.RenderSize.Height);
		}
		#endregion
		#endregion

	}
}
