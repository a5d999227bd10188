/*
 * Renders a bar chart as one Drawing inside an Image. Every shape is built in chart units, with
 * bar slots along x and scale values along y, and one LayoutTransform maps those units onto the
 * border's inner area. DisplayDrawing is the only redraw path: it counts the bars, builds the
 * transform, then rebuilds the background, the interior scale lines and the bars. It runs on
 * Loaded, on every size change, on any change of the five dependency properties once the control
 * is initialized, and on PropertyChanged of any subscribed bar.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.SmartSetup.ViewModels;

namespace Zenlelio.Micro.SmartSetup.Controls
{
	/// <summary>
	/// Interaction logic for BarChartControl.xaml
	/// </summary>
	public partial class BarChartControl : ExtendedUserControl
	{
		#region MEMBERS

		/// <summary>
		/// Fill and outline of the background rectangle; a pen of thickness 0 leaves no visible
		/// outline.
		/// </summary>
		private Brush bgBrush;
		private Pen bgPen;
		private Brush scaleBrush;
		private Pen scalePen;

		#endregion

		#region CONSTRUCTION

		/// <summary>
		/// Assigning BarChart here runs OnBarChartChanged, which subscribes to the bars but skips
		/// drawing because IsInitialized is still false; chartBorder and chartImage exist only
		/// after InitializeComponent.
		/// </summary>
		public BarChartControl()
		{
			// ViewModel if not set explicitly
			BarChart = new BarChart();

			bgBrush = ZenColorsObsolete.B18;
			bgPen = new Pen(Brushes.Black, 0);
			// Scale lines are stroked only, so they need no brush; the 0.02 thickness is in chart
			// units and is scaled by the transform along with the geometry.
			scaleBrush = null;
			scalePen = new Pen(ZenColorsObsolete.B17, 0.02);

			// Both events redraw because the transform depends on the border's actual size, which
			// is zero until layout.
			Loaded += BarChartControl_Loaded;
			SizeChanged += BarChartControl_SizeChanged;

			InitializeComponent();
		}
		#endregion

		#region PROPERTIES

		/// <summary>
		/// Horizontal layout of the bar slots in chart units; CalculateTotalWidth gives the full x
		/// extent.
		/// </summary>
		public BarChart.Placement Placement
		{
			get { return (BarChart.Placement)GetValue(PlacementProperty); }
			set { SetValue(PlacementProperty, value); }
		}

		/// <summary>
		/// ScaleMin to ScaleMax fills the inner height, and ScaleInterval spaces the grid lines.
		/// </summary>
		public BarChart.Scale Scale
		{
			get { return (BarChart.Scale)GetValue(ScaleProperty); }
			set { SetValue(ScaleProperty, value); }
		}

		/// <summary>
		/// Upwards negates the y scale in the transform; any other value keeps y growing downward.
		/// </summary>
		public BarChart.Orientation Orientation
		{
			get { return (BarChart.Orientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}

		/// <summary>
		/// SingleBars draws BarChart.Bars; any other value draws BarChart.MultiBars as stacked
		/// columns.
		/// </summary>
		public BarChart.Mode Mode
		{
			get { return (BarChart.Mode)GetValue(ModeProperty); }
			set { SetValue(ModeProperty, value); }
		}

		public BarChart BarChart
		{
			get { return (BarChart)GetValue(BarChartProperty); }
			set { SetValue(BarChartProperty, value); }
		}

		#endregion
		#region METHODS

		// Transformation from rectangle space to device space
		// (0,0) upper corner is top left corner of bounding rectangle
		// (w,h) lower corner is bottom right corner of bounding rectangle
		public MatrixTransform CreateTransformation(int barCount)
		{
			// rectangle space
			double fromMinY = 0.0;
			// Maps x: the total chart width is stretched over the border's inner width with no
			// offset, so 10 units onto 200 pixels gives scaleX 20.
			double fromMaxY = Placement.CalculateTotalWidth(barCount);
			double deltaY = fromMaxY - fromMinY;

			// device space
			double toMinY = 0.0;
			// Border thicknesses are subtracted so the scaled drawing fits inside the border.
			double toMaxY = chartBorder.ActualWidth - (chartBorder.BorderThickness.Left + chartBorder.BorderThickness.Right);
			double deltaX = toMaxY - toMinY;

			// scale
			double scaleX = deltaX / deltaY;

			// translation
			double translationX = toMinY - scaleX * fromMinY;

			// rectangle space
			double fromMinX = Scale.ScaleMin;
			// Maps y from ScaleMin..ScaleMax onto the inner height; ScaleMax must differ from
			// ScaleMin, as their difference is the divisor.
			double fromMaxX = Scale.ScaleMax;
			double deltaX2 = fromMaxX - fromMinX;

			// device space
			double toMinX = 0.0;
			double toMaxX = chartBorder.ActualHeight - (chartBorder.BorderThickness.Top + chartBorder.BorderThickness.Bottom);
			double deltaX3 = toMaxX - toMinX;

			// scale
			double direction = Orientation == BarChart.Orientation.Upwards ? -1 : +1;
			// With ScaleMin 0, ScaleMax 100 and height 50, Upwards gives scaleX2 -0.5, so 100
			// lands at -50; layout drops a LayoutTransform's translation and repositions the
			// flipped bounds, leaving the zero line at the bottom.
			double scaleX2 = direction * deltaX3 / deltaX2;

			// translation
			double translationX2 = toMinX - scaleX2 * fromMinX;

			// resulting transformation matrix
			Matrix matrix = new Matrix(
				scaleX, 0.0,
				0.0, scaleX2,
				translationX, translationX2);

			return new MatrixTransform(matrix);
		}

		/// <summary>
		/// Builds a fresh DrawingGroup each call; children paint in the order added, so bars cover
		/// scale lines, which cover the background.
		/// </summary>
		public Drawing CreateDrawing()
		{
			// get bar count to be placed
			int barCount = GetBarCount();

			DrawingGroup group = new DrawingGroup();

			// 1. draw background
			// ------------------

			Geometry bgGeometry = CreateBackgroundGeometry(barCount, Placement, Scale);
			// The background also fixes the drawing's bounds, which the DrawingImage takes as its
			// size.
			GeometryDrawing bgDrawing = new GeometryDrawing();
			bgDrawing.Geometry = bgGeometry;
			bgDrawing.Brush = bgBrush;
			bgDrawing.Pen = bgPen;

			group.Children.Add(bgDrawing);

			// 2. draw scales
			// ------------------

			Geometry scaleGeometry = CreateScaleGeometry(barCount, Placement, Scale);
			GeometryDrawing scaleDrawing = new GeometryDrawing();
			scaleDrawing.Geometry = scaleGeometry;
			scaleDrawing.Brush = scaleBrush;
			scaleDrawing.Pen = scalePen;

			group.Children.Add(scaleDrawing);

			// 3. draw bars
			// ------------------

			if (BarChart != null)
			{
				if (Mode == BarChart.Mode.SingleBars)
				{
					int barIndex = 0;
					foreach (Bar bar in BarChart.Bars)
					{
						Geometry barGeometry = CreateBarGeometry(barIndex, bar, Placement);

						GeometryDrawing barDrawing = new GeometryDrawing();
						barDrawing.Geometry = barGeometry;
						barDrawing.Brush = bar.Brush;
						barDrawing.Pen = bar.Pen;

						group.Children.Add(barDrawing);

						barIndex++;
					}
				}
				else
				{
					// Segments of one MultiBar share a slot; each starts at the running sum of
					// earlier segments' drawn heights, so heights 2 and 3 start at 0 and 2.
					int barIndex = 0;
					foreach (MultiBar bar in BarChart.MultiBars)
					{
						double offset = 0.0;
						foreach (Bar innerBar in bar.Bars)
						{
							Geometry barGeometry = CreateBarGeometry(barIndex, offset, innerBar, Placement);

							GeometryDrawing barDrawing = new GeometryDrawing();
							barDrawing.Geometry = barGeometry;
							barDrawing.Brush = innerBar.Brush;
							barDrawing.Pen = innerBar.Pen;

							group.Children.Add(barDrawing);

							offset += ((RectangleGeometry)barGeometry).Rect.Height;
						}

						barIndex++;
					}
				}
			}

			return group;
		}

		/// <summary>
		/// Transform comes first, from current sizes; the new drawing then replaces the old one on
		/// the image source.
		/// </summary>
		public void DisplayDrawing()
		{
			// get bar count to be placed
			int barCount = GetBarCount();

			// apply transformation
			MatrixTransform transformation = CreateTransformation(barCount);
			// As a LayoutTransform, the scaling takes part in layout, so the Image is measured at
			// its scaled size.
			chartImage.LayoutTransform = transformation;

			// create graphics
			Drawing drawing = CreateDrawing();
			chartDrawingImage.Drawing = drawing;
		}

		#endregion
		#region DEPENDENCY PROPERTIES

		/// <summary>
		/// The default Placement is one instance created with the metadata, shared by every control
		/// that sets none.
		/// </summary>
		public static readonly DependencyProperty PlacementProperty =
		DependencyProperty.Register("Placement", typeof(Zenlelio.Micro.SmartSetup.ViewModels.BarChart.Placement), typeof(BarChartControl),
		new FrameworkPropertyMetadata(new Zenlelio.Micro.SmartSetup.ViewModels.BarChart.Placement(), FrameworkPropertyMetadataOptions.AffectsRender, OnPlacementChanged));

		/// <summary>
		/// Each callback redraws only once IsInitialized is true, so values set during construction
		/// or markup loading do not touch chartBorder before it exists.
		/// </summary>
		static void OnPlacementChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			BarChartControl concreteObject = o as BarChartControl;
			if (concreteObject == null)
				return;

			if (concreteObject.IsInitialized)
				concreteObject.DisplayDrawing();
		}

		public static readonly DependencyProperty ScaleProperty =
		DependencyProperty.Register("Scale", typeof(Zenlelio.Micro.SmartSetup.ViewModels.BarChart.Scale), typeof(BarChartControl),
		new FrameworkPropertyMetadata(new Zenlelio.Micro.SmartSetup.ViewModels.BarChart.Scale(), FrameworkPropertyMetadataOptions.AffectsRender, OnScaleChanged));

		static void OnScaleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			BarChartControl concreteObject = o as BarChartControl;
			if (concreteObject == null)
				return;

			if (concreteObject.IsInitialized)
				concreteObject.DisplayDrawing();
		}

		public static readonly DependencyProperty OrientationProperty =
		DependencyProperty.Register("Orientation", typeof(Zenlelio.Micro.SmartSetup.ViewModels.BarChart.Orientation), typeof(BarChartControl),
		new FrameworkPropertyMetadata(Zenlelio.Micro.SmartSetup.ViewModels.BarChart.Orientation.Upwards, FrameworkPropertyMetadataOptions.AffectsRender, OnOrientationChanged));

		static void OnOrientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			BarChartControl concreteObject = o as BarChartControl;
			if (concreteObject == null)
				return;

			if (concreteObject.IsInitialized)
				concreteObject.DisplayDrawing();
		}

		public static readonly DependencyProperty ModeProperty =
		DependencyProperty.Register("Mode", typeof(Zenlelio.Micro.SmartSetup.ViewModels.BarChart.Mode), typeof(BarChartControl),
		new FrameworkPropertyMetadata(Zenlelio.Micro.SmartSetup.ViewModels.BarChart.Mode.SingleBars, FrameworkPropertyMetadataOptions.AffectsRender, OnModeChanged));

		static void OnModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			BarChartControl concreteObject = o as BarChartControl;
			if (concreteObject == null)
				return;

			if (concreteObject.IsInitialized)
				concreteObject.DisplayDrawing();
		}

		public static readonly DependencyProperty BarChartProperty =
		DependencyProperty.Register("BarChart", typeof(Zenlelio.Micro.SmartSetup.ViewModels.BarChart), typeof(BarChartControl),
		new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnBarChartChanged));

		static void OnBarChartChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			BarChartControl concreteObject = o as BarChartControl;
			if (concreteObject == null)
				return;

			// remove change from existing
			Zenlelio.Micro.SmartSetup.ViewModels.BarChart oldValue = e.OldValue as Zenlelio.Micro.SmartSetup.ViewModels.BarChart;
			// Detaching from the old bars stops them redrawing this control and keeping it
			// referenced.
			if (oldValue != null)
			{
				foreach (Bar bar in oldValue.Bars)
				{
					bar.PropertyChanged -= concreteObject.Bar_PropertyChanged;
				}

				foreach (MultiBar multiBar in oldValue.MultiBars)
				{
					foreach (Bar bar in multiBar.Bars)
					{
						bar.PropertyChanged -= concreteObject.Bar_PropertyChanged;
					}
				}
			}

			// attach change to existing
			Zenlelio.Micro.SmartSetup.ViewModels.BarChart newValue = e.NewValue as Zenlelio.Micro.SmartSetup.ViewModels.BarChart;
			// Only bars present at assignment are subscribed, in Bars and every MultiBar, whatever
			// the current Mode.
			if (newValue != null)
			{
				foreach (Bar bar in newValue.Bars)
				{
					bar.PropertyChanged += concreteObject.Bar_PropertyChanged;
				}

				foreach (MultiBar multiBar in newValue.MultiBars)
				{
					foreach (Bar bar in multiBar.Bars)
					{
						bar.PropertyChanged += concreteObject.Bar_PropertyChanged;
					}
				}
			}

			if (concreteObject.IsInitialized)
				concreteObject.DisplayDrawing();
		}

		#endregion
		#region STATIC

		private static Geometry CreateBarGeometry(int barIndex, Bar bar, BarChart.Placement placement)
		{
			return CreateBarGeometry(barIndex, 0.0, bar, placement);
		}

		/// <summary>
		/// x = BarMargin + barIndex * (BarWidth + BarSpacing): margin 1, width 2, spacing 0.5 and
		/// index 3 give 8.5; the rectangle rises from offset by the bar's value.
		/// </summary>
		private static Geometry CreateBarGeometry(int barIndex, double offset, Bar bar, BarChart.Placement placement)
		{
			RectangleGeometry geometry = new RectangleGeometry();

			// bounding rectangle
			Rect rect = new Rect();

			rect.X = placement.BarMargin + barIndex * (placement.BarWidth + placement.BarSpacing);
			rect.Y = offset;
			rect.Width = Math.Max(0.0, placement.BarWidth);

			double value;
			// bar.Mode picks which value, times Stretch, sets the height; negative results clamp
			// to zero, as width does.
			switch (bar.Mode)
			{
				case BarMode.Excitation:
					value = bar.ExcitationValue * bar.Stretch;
					break;
				case BarMode.Emission:
					value = bar.EmissionValue * bar.Stretch;
					break;
				default:
					value = bar.Value * bar.Stretch;
					break;
			}

			rect.Height = Math.Max(0.0, value);

			geometry.Rect = rect;

			return geometry;
		}

		private static Geometry CreateScaleGeometry(int barCount, BarChart.Placement placement, BarChart.Scale scale)
		{
			GeometryGroup geometry = new GeometryGroup();

			double x1 = 0.0;
			double x2 = placement.CalculateTotalWidth(barCount);

			bool startScale = true;
			// ScaleMin 0, ScaleMax 100, interval 25 draws lines at 25, 50 and 75; ScaleMin is
			// skipped, the 0.01 tolerance drops ScaleMax despite accumulated drift, and
			// ScaleInterval must be positive for the loop to end.
			for (double y = scale.ScaleMin; y <= scale.ScaleMax; y += scale.ScaleInterval)
			{
				if (startScale)
				{
					startScale = false;
					continue;
				}

				if (Math.Abs(y - scale.ScaleMax) < 0.01)
				{
					continue;
				}

				Point p1 = new Point(x1, y);
				Point p2 = new Point(x2, y);
				LineGeometry lg = new LineGeometry(p1, p2);

				geometry.Children.Add(lg);
			}

			return geometry;
		}

		/// <summary>
		/// Covers the whole chart width; its height spans the scale range from ScaleMin to
		/// ScaleMax.
		/// </summary>
		private static Geometry CreateBackgroundGeometry(int barCount, BarChart.Placement placement, BarChart.Scale scale)
		{
			RectangleGeometry geometry = new RectangleGeometry();

			// bounding rectangle
			Rect rect = new Rect();

			rect.X = 0.0;
			rect.Y = scale.ScaleMin;
			rect.Width = placement.CalculateTotalWidth(barCount);
			rect.Height = scale.ScaleMax - scale.ScaleMin;

			geometry.Rect = rect;

			return geometry;
		}

		#endregion
		#region EVENT HANDLERS

		/// <summary>
		/// First draw with real sizes, since the constructor skipped drawing.
		/// </summary>
		void BarChartControl_Loaded(object sender, RoutedEventArgs e)
		{
			DisplayDrawing();
		}

		private void BarChartControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			DisplayDrawing();
		}

		/// <summary>
		/// Any property change on any subscribed bar rebuilds the whole drawing.
		/// </summary>
		private void Bar_PropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			DisplayDrawing();
		}

		#endregion
		#region PRIVATE

		/// <summary>
		/// Slot count: 0 with no chart, the Bars count in SingleBars, the MultiBars count in
		/// MultiBars, and 0 for any other Mode.
		/// </summary>
		private int GetBarCount()
		{
			int barCount;
			if (BarChart == null)
			{
				barCount = 0;
			}
			else if (Mode == BarChart.Mode.SingleBars)
			{
				barCount = BarChart.Bars.Count<Bar>();
			}
			else if (Mode == BarChart.Mode.MultiBars)
			{
				barCount = BarChart.MultiBars.Count<MultiBar>();
			}
			else
			{
				barCount = 0;
			}

			return barCount;
		}
		#endregion
	}
}
