/*
 * Renders curves, grid and labels by drawing straight into the control's own OnRender drawing
 * context, not through child elements, so every frame is rebuilt from the dependency properties
 * and the two scroll bars. All properties are registered with AffectsRender, and the scroll and
 * Shift+wheel handlers either change Zoom or call InvalidateVisual, so every input ends in one
 * OnRender pass. That pass turns Zoom and the scroll values into a pixel offset and draws the
 * plane, headers and gridlines. It then closes each curve to a zero baseline, maps it to pixels,
 * clips it with four ClipPolygon passes built on GetNumerator and GetScaleForIntersection, and
 * fills and strokes it.
 */
namespace Zenlelio.Micro.Processing.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.Windows.Markup;
	using System.Windows.Media;
	using Zenlelio.Micro.Application;
	using Zenlelio.Micro.CoreControls;
	using Zenlelio.Micro.Diagnostics;
	using CyriTix.ViewModels;

	/// <summary>
	/// This Control shows data of the current layer of an image. Slider and samples per pixel can be changed.
	/// </summary>
	/// <icwh>284</icwh>
	public partial class Graph : UserControl, IComponentConnector
	{
		#region GraphDefinitionsSourceProperty

		/// <summary>
		/// GraphDefinitionsSourceProperty
		/// </summary>
		public static readonly DependencyProperty GraphDefinitionsSourceProperty = DependencyProperty.Register(
		   "GraphDefinitionsSource",
		   typeof(object),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// The graph definitions
		/// </summary>
		/// <icwd>100185C7-B610-4487-A0D7-018D31F5D555</icwd>
		public object GraphDefinitionsSource
		{
			// OnRender draws curves only when this value is a List<GraphDefinition>; any other
			// object, including other collections, leaves the plot without curves. Only a new
			// value triggers the AffectsRender repaint, so adding points to the same list in place
			// does not redraw by itself.
			get { return GetValue(GraphDefinitionsSourceProperty); }
			set { SetValue(GraphDefinitionsSourceProperty, value); }
		}

		#endregion

		#region HeaderXProperty

		/// <summary>
		/// HeaderXProperty
		/// </summary>
		public static readonly DependencyProperty HeaderXProperty = DependencyProperty.Register(
		   "HeaderX",
		   typeof(string),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(String.Empty, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// The label for the abscissa
		/// </summary>
		/// <icwd>{1DE57959-A4E8-4196-B10E-3C748FD51DC6}</icwd>
		public string HeaderX
		{
			// Drawn centred above the plot at the top edge of the control, and only while
			// IsScaleEnabled is true; null or empty draws nothing.
			get { return (string)GetValue(HeaderXProperty); }
			set { SetValue(HeaderXProperty, value); }
		}

		#endregion

		#region HeaderYProperty

		/// <summary>
		/// HeaderYProperty
		/// </summary>
		public static readonly DependencyProperty HeaderYProperty = DependencyProperty.Register(
		   "HeaderY",
		   typeof(string),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(String.Empty, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// The label for the ordinate
		/// </summary>
		/// <icwd>{787C7F65-F045-46CC-A4E7-D42A20291B54}</icwd>
		public string HeaderY
		{
			// Drawn rotated to read bottom to top, centred on the vertical middle of the plot at
			// the left edge of the control, and only while IsScaleEnabled is true.
			get { return (string)GetValue(HeaderYProperty); }
			set { SetValue(HeaderYProperty, value); }
		}

		#endregion

		#region IsGridEnabledProperty

		/// <summary>
		/// IsGridEnabledProperty
		/// </summary>
		public static readonly DependencyProperty IsGridEnabledProperty = DependencyProperty.Register(
		   "IsGridEnabled",
		   typeof(bool),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// Show a grid above the graph
		/// </summary>
		/// <icwd>{8F16FE40-9123-49D7-9A00-690E1991F75B}</icwd>
		public bool IsGridEnabled
		{
			// Gates the light and bold gridlines and also every tick label on both axes, because
			// the labels are drawn inside the gridline code; with it false no axis numbers appear
			// even if IsScaleEnabled is true.
			get { return (bool)GetValue(IsGridEnabledProperty); }
			set { SetValue(IsGridEnabledProperty, value); }
		}

		#endregion

		#region IsNodesEnabledProperty

		/// <summary>
		/// IsNodesEnabledProperty
		/// </summary>
		public static readonly DependencyProperty IsNodesEnabledProperty = DependencyProperty.Register(
		   "IsNodesEnabled",
		   typeof(bool),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// Whether nodes of the graph are enabled
		/// </summary>
		/// <icwd>100185C7-B610-4487-A0D7-018D31F5D555</icwd>
		public bool IsNodesEnabled
		{
			get { return (bool)GetValue(IsNodesEnabledProperty); }
			set { SetValue(IsNodesEnabledProperty, value); }
		}

		#endregion

		#region IsScaleEnabledProperty

		/// <summary>
		/// IsScaleEnabledProperty
		/// </summary>
		public static readonly DependencyProperty IsScaleEnabledProperty = DependencyProperty.Register(
		   "IsScaleEnabled",
		   typeof(bool),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// Show a scale on the background
		/// </summary>
		/// <icwd>{6E3E9BD4-D0BE-4BB7-8393-64B129F6EE06}</icwd>
		public bool IsScaleEnabled
		{
			// Gates the two axis headers and every tick label; gridlines are still drawn when it
			// is false.
			get { return (bool)GetValue(IsScaleEnabledProperty); }
			set { SetValue(IsScaleEnabledProperty, value); }
		}

		#endregion

		#region IsPlaneEnabledProperty

		/// <summary>
		/// IsPlaneEnabledProperty
		/// </summary>
		public static readonly DependencyProperty IsPlaneEnabledProperty = DependencyProperty.Register(
		   "IsPlaneEnabled",
		   typeof(bool),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// Shows a background plane for the graph
		/// </summary>
		/// <icwd>{37284F82-68A5-4be1-9C59-4AC8A036A52F}</icwd>
		public bool IsPlaneEnabled
		{
			// Gates both the filled background rectangle drawn first and the two-tone frame drawn
			// last, over the curves.
			get { return (bool)GetValue(IsPlaneEnabledProperty); }
			set { SetValue(IsPlaneEnabledProperty, value); }
		}

		#endregion

		#region MaxGraphXProperty

		/// <summary>
		/// MaxGraphXProperty
		/// </summary>
		public static readonly DependencyProperty MaxGraphXProperty = DependencyProperty.Register(
		   "MaxGraphX",
		   typeof(int),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(255, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// Largest value for the abscissa
		/// </summary>
		/// <icwd>{67037FAC-575A-4916-926A-F91BF42DFDA5}</icwd>
		public int MaxGraphX
		{
			// Sets only the gridline spacing and the horizontal tick labels; curves are scaled
			// horizontally by the largest X in their own points, so the right edge always
			// corresponds to each curve's own maximum.
			get { return (int)GetValue(MaxGraphXProperty); }
			set { SetValue(MaxGraphXProperty, value); }
		}

		#endregion

		#region MaxGraphYProperty

		/// <summary>
		/// MaxGraphYProperty
		/// </summary>
		public static readonly DependencyProperty MaxGraphYProperty = DependencyProperty.Register(
		   "MaxGraphY",
		   typeof(int),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// Largest value for the ordinate
		/// </summary>
		/// <icwd>{48AD43AB-37A5-45f3-89CA-AC610E30E79B}</icwd>
		public int MaxGraphY
		{
			// Full-scale ordinate value: at Zoom 1 a point with Y equal to it lands on the top
			// edge in both linear and logarithmic mode. It also sets the spacing of the horizontal
			// gridlines and the top label.
			get { return (int)GetValue(MaxGraphYProperty); }
			set { SetValue(MaxGraphYProperty, value); }
		}

		#endregion

		#region GridlinesStepSizeXProperty

		/// <summary>
		/// GridlinesStepSizeXProperty
		/// </summary>
		public static readonly DependencyProperty GridlinesStepSizeXProperty = DependencyProperty.Register(
		   "GridlinesStepSizeX",
		   typeof(int),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// Space between the gridlines of the abscissa
		/// </summary>
		/// <icwd>{9C71665C-91E2-492B-AADA-E1026C222538}</icwd>
		public int GridlinesStepSizeX
		{
			get { return (int)GetValue(GridlinesStepSizeXProperty); }
			set { SetValue(GridlinesStepSizeXProperty, value); }
		}

		#endregion

		#region GridlinesStepSizeYProperty

		/// <summary>
		/// GridlinesStepSizeYProperty
		/// </summary>
		public static readonly DependencyProperty GridlinesStepSizeYProperty = DependencyProperty.Register(
		   "GridlinesStepSizeY",
		   typeof(int),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// Space between the gridlines of the ordinate
		/// </summary>
		/// <icwd>{BB5CB7FA-2585-411D-96AB-1D1642A49F8A}</icwd>
		public int GridlinesStepSizeY
		{
			get { return (int)GetValue(GridlinesStepSizeYProperty); }
			set { SetValue(GridlinesStepSizeYProperty, value); }
		}

		#endregion

		#region GraphStyleProperty

		/// <summary>
		/// GraphStyleProperty
		/// </summary>
		public static readonly DependencyProperty GraphStyleProperty = DependencyProperty.Register(
		   "GraphStyle",
		   typeof(GraphStyle),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(GraphStyle.FilledCurve, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// The style for displaying the graph
		/// </summary>
		/// <icwd>{020CA1B4-2702-4C3C-9B6E-8CDEBCBC432F}</icwd>
		public GraphStyle GraphStyle
		{
			// Filled paints the curve area opaque, FilledCurve paints it at 30 percent opacity,
			// and any other value paints no fill; the outline is stroked in every case.
			get { return (GraphStyle)GetValue(GraphStyleProperty); }
			set { SetValue(GraphStyleProperty, value); }
		}

		#endregion

		#region LogYProperty

		/// <summary>
		/// LogYProperty
		/// </summary>
		public static readonly DependencyProperty LogYProperty = DependencyProperty.Register(
		   "LogY",
		   typeof(bool),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// Uses a logarithmic ordinate
		/// </summary>
		/// <icwd>{022508A3-2496-4157-BD8E-B35358D3EA25}</icwd>
		public bool LogY
		{
			// Switches both the horizontal gridlines and the curve ordinate to a base-10 scale
			// from 1 up to MaxGraphY; values below 1 are drawn as 1.
			get { return (bool)GetValue(LogYProperty); }
			set { SetValue(LogYProperty, value); }
		}

		#endregion

		#region NormalizeGraphXProperty

		/// <summary>
		/// NormalizeGraphXProperty
		/// </summary>
		public static readonly DependencyProperty NormalizeGraphXProperty = DependencyProperty.Register(
		   "NormalizeGraphX",
		   typeof(bool),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// Property to determine whether the graph is normalized in its x axis direction
		/// </summary>
		/// <icwd>{3B094713-38FE-4ec9-B76A-EBA0F649D04D}</icwd>
		public bool NormalizeGraphX
		{
			// When true, the vertical gridlines and the curves ignore Zoom and
			// the horizontal scroll bar, so the abscissa fills the plot width.
			get { return (bool)GetValue(NormalizeGraphXProperty); }
			set { SetValue(NormalizeGraphXProperty, value); }
		}

		#endregion

		#region NormalizeGraphYProperty

		/// <summary>
		/// NormalizeGraphYProperty
		/// </summary>
		public static readonly DependencyProperty NormalizeGraphYProperty = DependencyProperty.Register(
		   "NormalizeGraphY",
		   typeof(bool),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// Property to determine whether the graph is normalized in its y axis direction
		/// </summary>
		/// <icwd>{698D0DC1-227E-42bf-8CAF-E4A88DBDADD3}</icwd>
		public bool NormalizeGraphY
		{
			// When true, horizontal gridlines and curve ordinates ignore Zoom and the vertical
			// scroll bar, and the MaxGraphY label at the top is drawn whatever the scroll
			// position.
			get { return (bool)GetValue(NormalizeGraphYProperty); }
			set { SetValue(NormalizeGraphYProperty, value); }
		}

		#endregion

		#region ZoomProperty

		/// <summary>
		/// ZoomProperty
		/// </summary>
		public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
		   "Zoom",
		   typeof(double),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// Zoom factor of the graph
		/// </summary>
		/// <icwd>{D49C36A1-DD74-4883-9064-B8E5B80CDC00}</icwd>
		public double Zoom
		{
			// At Zoom z the data is drawn z times the plot size, and OnRender sets both scroll
			// bars to run from -(z-1) to z-1 so they pick the visible part.
			get { return (double)GetValue(ZoomProperty); }
			set { SetValue(ZoomProperty, value); }
		}

		#endregion

		#region MinZoomProperty

		/// <summary>
		/// MinZoomProperty
		/// </summary>
		public static readonly DependencyProperty MinZoomProperty = DependencyProperty.Register(
		   "MinZoom",
		   typeof(double),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// Minimum zoom factor of the graph
		/// </summary>
		/// <icwd>{0E8EF0E3-BD3B-4BE6-95A9-4F531AD0F886}</icwd>
		public double MinZoom
		{
			// Lower bound that the Shift+wheel handler clamps Zoom to; setting Zoom directly is
			// not checked against it.
			get { return (double)GetValue(MinZoomProperty); }
			set { SetValue(MinZoomProperty, value); }
		}

		#endregion

		#region MaxZoomProperty

		/// <summary>
		/// MaxZoomProperty
		/// </summary>
		public static readonly DependencyProperty MaxZoomProperty = DependencyProperty.Register(
		   "MaxZoom",
		   typeof(double),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// Maximum zoom factor of the graph
		/// </summary>
		/// <icwd>{BF1B10F4-16E1-4DF5-A94F-19FBB679F369}</icwd>
		public double MaxZoom
		{
			// Upper bound for Shift+wheel zooming; while this and MinZoom both keep their default
			// of 1.0, the wheel cannot change Zoom.
			get { return (double)GetValue(MaxZoomProperty); }
			set { SetValue(MaxZoomProperty, value); }
		}

		#endregion

		#region ZoomDeltaProperty

		/// <summary>
		/// ZoomDeltaProperty
		/// </summary>
		public static readonly DependencyProperty ZoomDeltaProperty = DependencyProperty.Register(
		   "ZoomDelta",
		   typeof(double),
		   typeof(Graph),
		   new FrameworkPropertyMetadata(1.1, FrameworkPropertyMetadataOptions.AffectsRender)
			);

		/// <summary>
		/// Zoom factor that will be added to the current zoom factor
		/// </summary>
		/// <icwd>{15CFE3C4-CFCD-46E3-AE72-B3427FC26DBF}</icwd>
		public double ZoomDelta
		{
			// Used as a factor: each Shift+wheel event multiplies Zoom by it on a forward roll and
			// divides by it on a backward roll, and scales both scroll bar values the same way.
			get { return (double)GetValue(ZoomDeltaProperty); }
			set { SetValue(ZoomDeltaProperty, value); }
		}

		#endregion

		#region construction

#pragma warning disable 1591
		public Graph()
		{
			// Builds the XAML tree, creating the outer ScrollViewer and both scroll bars that
			// OnRender reads on every pass, so it must run before the first render.
			InitializeComponent();
		}

#pragma warning restore 1591

		#endregion

		#region overrides

		/// <summary>
		/// Render graph
		/// </summary>
		/// <param name="drawingContext">:rendering context</param>
		/// <icwd>{834353CB-178D-46ad-A9F6-DB4FAED9A7C8}</icwd>
		protected override void OnRender(DrawingContext drawingContext)
		{
			// Times the whole render pass up to the Stop call after the shadow is drawn.
			TimingSection section = new(this, 1, "OnRender");
			// The scroll range is symmetric around zero and grows with Zoom: at Zoom 3 both bars
			// run from -2 to 2, and at Zoom 1 they collapse to 0. Setting Minimum and Maximum
			// coerces Value back into the new range after zooming out, and the Track bounds are
			// set too so the thumb matches the same range.
			horizontalScrollBar.Minimum = -Zoom + 1;
			horizontalScrollBar.Maximum = Zoom - 1;
			horizontalScrollBar.Track.Minimum = -Zoom + 1;
			horizontalScrollBar.Track.Maximum = Zoom - 1;
			// Copies the bar's value into its Track so the thumb sits at the current scroll
			// position within the range just set.
			horizontalScrollBar.Track.Value = horizontalScrollBar.Value;
			// With a viewport of 1 the thumb takes 1/(2(Zoom-1)+1) of the track, for example one
			// third at Zoom 2.
			horizontalScrollBar.ViewportSize = 1;

			verticalScrollBar.Minimum = -Zoom + 1;
			verticalScrollBar.Maximum = Zoom - 1;
			verticalScrollBar.Track.Minimum = -Zoom + 1;
			verticalScrollBar.Track.Maximum = Zoom - 1;
			verticalScrollBar.Track.Value = verticalScrollBar.Value;
			verticalScrollBar.ViewportSize = 1;

			// Plot margins in pixels: xSpace is the left margin, which holds the rotated vertical
			// labels and header, and xSpacePixels is the top margin, which holds the horizontal
			// header at y 0 and the tick labels at y 15.
			int xSpace = 40; // space between the left border of the control and the graph
			int xSpacePixels = 30;

			// ySpace is the bottom margin and ySpacePixels the right margin; with the two above
			// they leave a plot of ActualWidth-45 by ActualHeight-35 pixels.
			int ySpace = 5; // space between the bottom border of the control and the graph
			int ySpacePixels = 5;

			// Sizes come from the outer ScrollViewer: a 445 by 235 control gives a 400 by 200 plot
			// whose top-left corner sits at (40, 30).
			int height = (int)this.userControl.ActualHeight - ySpace - xSpacePixels;
			int width = (int)this.userControl.ActualWidth - xSpace - ySpacePixels;

			// Stops zero or negative plot sizes from reaching the divisions and the clip window
			// below.
			if (width < 1 || height < 1)
			{
				// no need to draw if the window is so small
				return;
			}

			// Pixel offset that picks the visible part of data drawn Zoom times the plot size.
			// With width 400 and Zoom 2, a scroll value of -1 gives offset 0 (left half shown), 0
			// gives -200 (middle half) and 1 gives -400 (right half). width / 2 is integer
			// division, so an odd width loses half a pixel.
			double xOffset = width / 2 * (-(Zoom - 1) - horizontalScrollBar.Value);  //horizontal center shifting
			if (NormalizeGraphX)
			{
				xOffset = -width * horizontalScrollBar.Value / 2.0;
			}

			// Same mapping vertically; screen Y grows downward, so the minimum scroll value shows
			// the top of the zoomed data. The maximum gives -height*(Zoom-1), which puts the
			// data's zero line exactly on the plot bottom.
			double yOffset = height / 2 * (-(Zoom - 1) - verticalScrollBar.Value); //vertical center shifting

			// Draw plane around graph
			if (this.IsPlaneEnabled == true)
			{
				//Control background

				var background = ZenColorsObsolete.B16;
				// Background and border of the plot rectangle, drawn first so gridlines and curves
				// paint over it.
				var border = new Pen(ZenColorsObsolete.B20, 0.5);
				drawingContext.DrawRectangle(background, border, new Rect(xSpace, xSpacePixels, width, height));
			}

			// Draw scaling headers
			if (this.IsScaleEnabled == true)
			{
				if (string.IsNullOrEmpty(this.HeaderX) == false)
				{
					FormattedText formattedText = new(this.HeaderX, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), this.FontSize, this.Foreground);
					// Centred horizontally over the plot, at the very top of the control, above
					// the tick labels at y 15.
					drawingContext.DrawText(formattedText, new Point(xSpace + (width / 2) - (formattedText.Width / 2.0), 0));
				}
				if (string.IsNullOrEmpty(this.HeaderY) == false)
				{
					FormattedText textLine = new(this.HeaderY, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), this.FontSize, this.Foreground);
					// The geometry is built at a point chosen for the 270 degree turn about the
					// origin below, which maps (x, y) to (y, -x). This point therefore ends at x 0
					// with the text centred at height / 2 + 30, the vertical middle of the plot.
					Geometry textGeometry = textLine.BuildGeometry(new Point(-(textLine.Width / 2) - xSpacePixels - height / 2, 0));
					RotateTransform textRotation = new(270, 0, 0); // rotate text for vertical header
					textGeometry.Transform = textRotation;
					drawingContext.DrawGeometry(this.Foreground, null, textGeometry);
				}
			}

			//draw gridlines
			if (this.IsGridEnabled == true)
			{
				// Thin pen for ordinary gridlines and a heavier pen for every tenth, labelled
				// line.
				Pen grayPen = new(Brushes.Gray, 0.1);
				Pen darkGrayPen = new(Brushes.Gray, 0.5);

				// counter picks the bold lines: it reaches 10 on every tenth step and is then
				// reset. With a step of 5, the bold and labelled lines fall at 50, 100, 150 and so
				// on, and the first line at 0 is light.
				int counter = 0;

				double curX = 0.0;
				double curY = 0.0;

				// draw x lines

				double scalingFactorX = NormalizeGraphX ? 1 : Zoom;

				// Starts from a power of ten one decade below the visible span, then halves or
				// doubles it until the span holds roughly 30 to 60 steps. For MaxGraphX 255 at
				// Zoom 1, 10^(2-1) = 10; since 255 < 300 it halves to 5, and since 255 is not
				// above 300 the step stays 5. A visible span below 10 casts to a step of 0, and
				// then only the final vertical line is drawn.
				int stepX = (int)Math.Pow(10, (int)(Math.Floor(Math.Log10(this.MaxGraphX / scalingFactorX)) - 1));
				// Zooming in shrinks the visible span and the step with it: MaxGraphX 255 at Zoom
				// 2 starts at 10, halves to 5 and then 2 (integer division), and doubles back to 4
				// because 255 > 240.
				while (stepX > 0 && this.MaxGraphX < 30 * stepX * scalingFactorX)
				{
					stepX /= 2;
				}
				while (stepX > 0 && this.MaxGraphX > 60 * stepX * scalingFactorX)
				{
					stepX *= 2;
				}

				// i is in data units and runs from 0 up to, but not including, MaxGraphX; the line
				// at MaxGraphX itself is drawn after the loop.
				for (int i = 0; stepX > 0 && i < this.MaxGraphX; i += stepX)
				{
					// draw horizontal grid line

					if (NormalizeGraphX)
					{
						curX = Math.Round(((double)i / this.MaxGraphX) * width);
					}
					else
					{
						// The data position is scaled by Zoom and shifted by xOffset. With width
						// 400, MaxGraphX 255, Zoom 2 and offset -200, i = 100 lands at
						// round(100/255*800 - 200) = 114.
						curX = Math.Round(((double)i / this.MaxGraphX) * width * Zoom + xOffset);
					}

					bool lineVisibleX = false;
					// Lines pushed outside the plot by zooming are not drawn, but counter still
					// advances, so bold lines stay on every tenth step while scrolling.
					if (curX >= 0 && curX <= width)
					{
						lineVisibleX = true;
					}

					if (counter < 10) // draw light gridline
					{
						if (lineVisibleX)
						{
							Point pt1 = new(curX + xSpace, xSpacePixels);
							Point pt2 = new(curX + xSpace, height + xSpacePixels);
							drawingContext.DrawLine(grayPen, pt1, pt2);
						}
					}
					else // draw bold text and gridline
					{
						if (this.IsScaleEnabled == true)
						{
							// The label is the data value i, centred on its line in the band
							// between the header and the plot top.
							string headerText = i.ToString(CultureInfo.CurrentUICulture);
							FormattedText textLine = new(headerText, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), 9, this.Foreground);
							if (lineVisibleX)
							{
								drawingContext.DrawText(textLine, new Point(curX + xSpace - (textLine.Width / 2), 15));
							}
						}
						if (lineVisibleX)
						{
							Point pt1 = new(curX + xSpace, xSpacePixels);
							Point pt2 = new(curX + xSpace, height + xSpacePixels);
							drawingContext.DrawLine(darkGrayPen, pt1, pt2);
						}
						counter = 0;
					}
					counter++;
				}

				// ensure the last gridline is drawn
				if (NormalizeGraphX)
				{
					// Final line at MaxGraphX. When normalised it is the right plot edge.
					// Otherwise it is at width * Zoom + xOffset, which equals width, and so is
					// visible, only when the horizontal bar is at its maximum.
					curX = Math.Round((double)width);
				}
				else
				{
					curX = Math.Round(width * Zoom + xOffset);
				}
				if (curX >= 0 && curX <= width)
				{
					if (this.IsScaleEnabled == true)
					{
						string headerText = this.MaxGraphX.ToString(CultureInfo.CurrentUICulture);
						FormattedText textLine = new(headerText, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), 9, this.Foreground);
						drawingContext.DrawText(textLine, new Point(curX + xSpace - (textLine.Width / 2), 15));
					}
					drawingContext.DrawLine(darkGrayPen, new Point(curX + xSpace, xSpacePixels), new Point(curX + xSpace, height + xSpacePixels));
				}

				// draw y lines
				double textY = 0;

				if (this.LogY)
				{
					double yScaleFactor = NormalizeGraphY ? 1 : Zoom;
					double yOffsetScaled = NormalizeGraphY ? 0 : yOffset;

					// Visibility flag for the current decade line only; it is reset at the end of
					// each pass, so it never carries over to the next decade.
					bool firstInLoop = false;

					// Number of decades up to MaxGraphY, such as 3 for 1000 or about 2.41 for 255;
					// the loop places a decade line at each whole power of ten up to it.
					double logPoints = Math.Log10(this.MaxGraphY);
					for (int i = 0; i <= logPoints; i++)
					{
						// Decade i sits at fraction i / logPoints up from the bottom: for
						// MaxGraphY 1000 and a 300 pixel plot at Zoom 1, 10 lies at y 200 and 100
						// at y 100.
						curY = ((1 - (i / logPoints)) * height * yScaleFactor) + yOffsetScaled;
						// draw horizontal grid line

						if (curY >= 0 && curY <= height && i != 0)
						{
							firstInLoop = true;
						}

						// The decade line for 1 (i = 0) lies on the bottom edge and is never drawn
						// or labelled.
						if (firstInLoop)
						{
							Point pt1 = new(xSpace, curY + xSpacePixels);
							Point pt2 = new(width + xSpace, curY + xSpacePixels);
							drawingContext.DrawLine(darkGrayPen, pt1, pt2);
							// Decade label value; the cast stays exact for the small whole powers
							// of ten used here.
							int logValue = (int)Math.Pow(10, i);

							if (this.IsScaleEnabled == true)
							{
								// textY keeps the label position without the scroll offset. After
								// the loops it holds the value for the last labelled line, and it
								// decides how far the MaxGraphY label is moved.
								textY = Math.Round((1 - (i / logPoints)) * height * Zoom);
								string headerText = logValue.ToString(CultureInfo.CurrentUICulture);
								FormattedText textLine = new(headerText, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), 9, this.Foreground);
								// Same 270 degree placement as the vertical header: the label ends
								// at x 25, centred on the gridline at curY + 30.
								Geometry textGeometry = textLine.BuildGeometry(new Point(-(textLine.Width / 2) - xSpacePixels - curY, 25));
								RotateTransform textRotation = new(270, 0, 0); // rotate text for vertical header
								textGeometry.Transform = textRotation;
								drawingContext.DrawGeometry(this.Foreground, null, textGeometry);
							}
						}
						firstInLoop = false;

						// Minor lines at 2 to 9 times each decade, for example 20 to 90 above 10.
						// The break stops them once they would pass MaxGraphY, so for 255 the last
						// minor line is at 200.
						for (int j = 2; j < 10; j++)
						{
							double pos = i + Math.Log10(j);
							if (pos > logPoints)
							{
								break;
							}
							curY = ((1 - (pos / logPoints)) * height * yScaleFactor) + yOffsetScaled;

							if (curY >= 0 && curY <= height)
							{
								Point pt1 = new(xSpace, curY + xSpacePixels);
								Point pt2 = new(width + xSpace, curY + xSpacePixels);
								// Minor lines use a pen between the light and bold widths and are
								// drawn only inside the plot.
								drawingContext.DrawLine(new Pen(Brushes.Gray, 0.2), pt1, pt2);
							}
						}
					}
				}
				else
				{
					counter = 0;

					double scalingFactorY = NormalizeGraphY ? 1 : Zoom;

					// Same step search as the horizontal axis, applied to MaxGraphY. For 1000 at
					// Zoom 1 the step starts at 100 and halves to 50 and then 25, since 1000 <
					// 3000 and 1000 < 1500, giving 40 steps.
					int stepY = (int)Math.Pow(10, (int)(Math.Floor(Math.Log10(this.MaxGraphY / scalingFactorY)) - 1));

					while (stepY > 0 && this.MaxGraphY < 30 * stepY * scalingFactorY)
					{
						stepY /= 2;
					}

					while (stepY > 0 && this.MaxGraphY > 60 * stepY * scalingFactorY)
					{
						stepY *= 2;
					}

					// Unlike the horizontal axis, a step of 0 is raised to 1, so a small range
					// such as MaxGraphY 5 still gets one line per unit.
					if (stepY == 0)
					{
						stepY = 1;
					}

					// Walks down from MaxGraphY, and i measures distance from the top of the data,
					// so the bold lines fall on every tenth step counted up from zero. The loop
					// stops before i reaches 0, the top line.
					for (int i = MaxGraphY; stepY > 0 && i > 0; i -= stepY)
					{
						// draw horizontal grid line

						if (NormalizeGraphY)
						{
							curY = Math.Round(((double)i / this.MaxGraphY) * height);
						}
						else
						{
							// i / MaxGraphY is the downward fraction, so i = MaxGraphY lands on
							// the bottom edge at Zoom 1. The label prints MaxGraphY - i, the data
							// value of that line.
							curY = Math.Round(((double)i / this.MaxGraphY) * height * Zoom + yOffset);
						}

						bool lineVisibleY = false;
						if (curY >= 0 && curY <= height)
						{
							lineVisibleY = true;
						}

						if (counter < 10) // draw light gridline
						{
							if (lineVisibleY)
							{
								Point pt1 = new(xSpace, curY + xSpacePixels);
								Point pt2 = new(width + xSpace, curY + xSpacePixels);
								drawingContext.DrawLine(grayPen, pt1, pt2);
							}
						}
						else // draw bold gridline
						{
							if (this.IsScaleEnabled == true)
							{
								textY = Math.Round(((double)i / this.MaxGraphY) * height * Zoom);
								string headerText = (MaxGraphY - i).ToString(CultureInfo.CurrentUICulture);
								FormattedText textLine = new(headerText, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), 9, this.Foreground);
								// Rotated like the other vertical labels: it ends at x 25, centred
								// on the gridline at curY + 30.
								Geometry textGeometry = textLine.BuildGeometry(new Point(-(textLine.Width / 2) - xSpacePixels - curY, 25));
								RotateTransform textRotation = new(270, 0, 0); // rotate text for vertical header
								textGeometry.Transform = textRotation;
								if (lineVisibleY)
								{
									drawingContext.DrawGeometry(this.Foreground, null, textGeometry);
								}
							}
							if (lineVisibleY)
							{
								Point pt1 = new(xSpace, curY + xSpacePixels);
								Point pt2 = new(width + xSpace, curY + xSpacePixels);
								drawingContext.DrawLine(darkGrayPen, pt1, pt2);
							}
							counter = 0;
						}
						counter++;
					}
				}

				// ensure the last gridline is drawn
				if (yOffset == 0.0 || NormalizeGraphY)
				{
					if (this.IsScaleEnabled == true)
					{
						// This top label is drawn only when the vertical offset is zero or the
						// ordinate is normalised. The offset is zero when the bar sits at its
						// minimum, which is always the case at Zoom 1. The label is centred on the
						// plot's top edge at y 30.
						string headerText = MaxGraphY.ToString(CultureInfo.CurrentUICulture);
						FormattedText textLine = new(headerText, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), 9, this.Foreground);
						// If the last labelled line is within one label length of the top, this
						// label moves left from x 25 to x 15 so the two do not overlap.
						int adjustment = textY <= textLine.Width ? 15 : 25;
						Geometry textGeometry = textLine.BuildGeometry(new Point(-(textLine.Width / 2) - xSpacePixels, adjustment));
						RotateTransform textRotation = new(270, 0, 0); // rotate text for vertical header
						textGeometry.Transform = textRotation;
						drawingContext.DrawGeometry(this.Foreground, null, textGeometry);
					}
				}
			}

			// Curves are drawn after the grid so they paint over it.
			List<GraphDefinition> graphDefs = this.GraphDefinitionsSource as List<GraphDefinition>;
			if (graphDefs == null)
			{
				graphDefs = new List<GraphDefinition>();
			}

			foreach (var graphDef in graphDefs)
			{
				if (graphDef.Points != null)
				{
					// find max for abscissa
					double maxX = 0.0;
					// Closes the curve to the zero line: (0, 0) is put in front and (maxX, 0)
					// behind, so the filled area reaches down to Y = 0 at both ends. maxX starts
					// at 0, so it is the largest X only when some X is positive.
					PointCollection myPoints0 = new();
					myPoints0.Add(new Point(0.0, 0.0));
					foreach (Point point in graphDef.Points)
					{
						if (point.X > maxX)
						{
							maxX = point.X;
						}

						myPoints0.Add(point);
					}
					myPoints0.Add(new Point(maxX, 0.0));

					// Per-axis factor and offset, where a normalised axis uses factor 1 and no
					// offset; the logarithmic branch uses these.
					double yScaleFactor = NormalizeGraphY ? 1 : Zoom;
					double xScaleFactor = NormalizeGraphX ? 1 : Zoom;
					double xOffsetScaled = NormalizeGraphX ? 0 : xOffset;
					double yOffsetScaled = NormalizeGraphY ? 0 : yOffset;
					PointCollection myPoints = new();
					if (this.LogY)
					{
						double logMaxY = Math.Log10(this.MaxGraphY);
						for (int i = 0; i < myPoints0.Count; i++)
						{
							Point pt0 = myPoints0[i];
							double xNew = 0.0;
							double yNew = 0.0;

							double relX = pt0.X / maxX;
							xNew = (relX * width * xScaleFactor) + xOffsetScaled;

							// Values below 1, including the closing points at 0, are raised to 1,
							// which maps to the bottom of the decade scale, so the logarithm is
							// never taken of zero or a negative value.
							double relY = pt0.Y;
							if (relY < 1.0)
							{
								relY = 1.0;
							}
							// Fraction down from the top: for MaxGraphY 1000 a value of 10 gives
							// (3 - 1) / 3 = 2/3, which is y 200 in a 300 pixel plot at Zoom 1, on
							// the decade gridline for 10.
							double relYLog = (logMaxY - Math.Log10(relY)) / logMaxY;
							yNew = (relYLog * height * yScaleFactor) + yOffsetScaled;

							myPoints.Add(new Point(xNew, yNew));
						}
					}
					else
					{
						for (int i = 0; i < myPoints0.Count; i++)
						{
							Point pt0 = myPoints0[i];
							double xNew = 0.0;
							double yNew = 0.0;

							if (NormalizeGraphX)
							{
								// Maps 0 to the left edge and maxX to the right edge, regardless
								// of Zoom.
								xNew = (pt0.X / maxX) * width;
							}
							else
							{
								// With width 400, Zoom 2 and xOffset -200, a point at maxX / 2
								// lands at 0.5 * 800 - 200 = 200, the plot centre.
								xNew = (pt0.X / maxX) * width * Zoom + xOffset;
							}

							// Fraction down from the top, so the axis points up: with MaxGraphY
							// 100 and height 200 at Zoom 1, Y 25 gives 0.75 and y 150, which is 50
							// pixels above the bottom. Y above MaxGraphY gives a negative value
							// and is cut off by clipping.
							double relY = (this.MaxGraphY - pt0.Y) / this.MaxGraphY;
							if (NormalizeGraphY)
							{
								yNew = relY * height;
							}
							else
							{
								yNew = relY * height * Zoom + yOffset;
							}
							myPoints.Add(new Point(xNew, yNew));
						}
					}

					// Sutherland - Hodgman algorithm for clipping
					for (int clipEdge = 0; clipEdge < 4; clipEdge++)
					{
						// Each pass clips against one side of the rectangle from 0 to width and 0
						// to height, in the order x < 0, x > width, y < 0, y > height, and each
						// pass sees only the output of the one before. The points placed onto the
						// sides are what the outline code below recognises as border runs.
						myPoints = ClipPolygon(myPoints, clipEdge, width, height);
					}

					// shift back to original coordinates
					PointCollection myPoints3 = new();
					// Clipping works in plot coordinates; this shifts the result by the left and
					// top margins (40, 30) into control coordinates.
					foreach (Point point in myPoints)
					{
						myPoints3.Add(new Point(point.X + xSpace, point.Y + xSpacePixels));
					}
					// myPoints is reused below as the buffer for outline runs.
					myPoints.Clear();

					// draw fill
					PathGeometry geometry = new();
					// The fill figure uses unstroked segments; WPF fills an open figure as if it
					// were closed, so the area is bounded by the clipped outline.
					if (GraphStyle == GraphStyle.Filled || GraphStyle == GraphStyle.FilledCurve)
					{
						PathFigure figure = new();
						if (myPoints3.Count > 0)
						{
							figure.StartPoint = new Point(myPoints3[0].X, myPoints3[0].Y);
						}
						PolyLineSegment segment = new(myPoints3, false);
						figure.Segments.Add(segment);
						geometry.Figures.Add(figure);
					}
					if (GraphStyle == GraphStyle.Filled)
					{
						drawingContext.DrawGeometry(graphDef.LineBrush, null, geometry);
					}
					if (GraphStyle == GraphStyle.FilledCurve)
					{
						// PushOpacity must be matched by the Pop below; without it, every later
						// drawing call in this pass, including the outline and the shadow, would
						// also be drawn at 30 percent.
						drawingContext.PushOpacity(0.3);
						drawingContext.DrawGeometry(graphDef.LineBrush, null, geometry);
						drawingContext.Pop();
					}


					// draw line
					myPoints.Clear();
					PathGeometry geometry2 = new();
					if (myPoints3.Count > 1)
					{
						// The outline is rebuilt as separate runs. It starts from the last clipped
						// point, so the closing edge back to the first point is included, and a
						// new run begins whenever two consecutive points lie on the same side of
						// the plot. This stops clipping cuts and the baseline from being stroked
						// as part of the curve.
						Point lastPoint = myPoints3[myPoints3.Count - 1];
						myPoints.Add(lastPoint); // last line segment to end of list
						foreach (Point point in myPoints3)
						{

							// The bottom side counts as a cut only while the vertical bar is below
							// its maximum; at the maximum, the data's zero line coincides with the
							// plot bottom. AreClose allows for rounding left by clipping and the
							// margin shift.
							if ((this.AreClose(point.Y, xSpacePixels) && this.AreClose(lastPoint.Y, xSpacePixels)) ||
								(this.AreClose(point.Y, xSpacePixels + height) && this.AreClose(lastPoint.Y, xSpacePixels + height) && this.verticalScrollBar.Value != this.verticalScrollBar.Maximum) ||
								(this.AreClose(point.X, xSpace) && this.AreClose(lastPoint.X, xSpace)) ||
								(this.AreClose(point.X, xSpace + width) && this.AreClose(lastPoint.X, xSpace + width)))
							{
								this.AddPolyLineSegmentToGeometry(myPoints, geometry2);
								myPoints.Clear();
							}

							// At the vertical maximum, a leftward step along the bottom is the
							// closing edge from (maxX, 0) back to (0, 0). That run ends at the
							// bottom-right corner, and the next block starts a new run at the
							// bottom-left corner, so the stroke goes from corner to corner along
							// the curve rather than back underneath it.
							if (this.verticalScrollBar.Value == this.verticalScrollBar.Maximum && this.AreClose(lastPoint.Y, xSpacePixels + height) && point.X < lastPoint.X)
							{
								myPoints.Add(new Point(xSpace + width, xSpacePixels + height));
								this.AddPolyLineSegmentToGeometry(myPoints, geometry2);
								myPoints.Clear();
							}

							if (this.verticalScrollBar.Value == this.verticalScrollBar.Maximum && this.AreClose(point.Y, xSpacePixels + height) && point.X < lastPoint.X)
							{
								this.AddPolyLineSegmentToGeometry(myPoints, geometry2);
								myPoints.Clear();
								myPoints.Add(new Point(xSpace, xSpacePixels + (height)));
							}

							myPoints.Add(point);
							lastPoint = point;
						}
					}
					else if (this.verticalScrollBar.Value == this.verticalScrollBar.Maximum)
					{
						myPoints.Add(new Point(xSpace, xSpacePixels + height));
						myPoints.Add(new Point(xSpace + width, xSpacePixels + height));
					}

					// Flushes the final run; an empty run adds nothing.
					this.AddPolyLineSegmentToGeometry(myPoints, geometry2);
					Pen linePen = new(graphDef.LineBrush, graphDef.LineThickness);
					// Only the pen matters here: the brush is transparent, so the fill drawn
					// earlier is left as it is.
					drawingContext.DrawGeometry(Brushes.Transparent, linePen, geometry2);
				}
			}

			// Shadow
			if (this.IsPlaneEnabled == true)
			{
				// Two-tone frame drawn last, over the curves: light on the top and left sides,
				// dark on the bottom and right. The brushes are looked up by resource key on every
				// render, so changed resources apply on the next repaint.
				Brush light = this.TryFindResource("B20") as SolidColorBrush;
				Brush dark = this.TryFindResource("B09") as SolidColorBrush;
				Pen lightPen = new(light, 1.0);
				Pen darkPen = new(dark, 1.0);
				drawingContext.DrawLine(lightPen, new Point(xSpace, xSpacePixels), new Point(xSpace, xSpacePixels + height));
				drawingContext.DrawLine(lightPen, new Point(xSpace, xSpacePixels), new Point(xSpace + width, xSpacePixels));
				drawingContext.DrawLine(darkPen, new Point(xSpace, xSpacePixels + height), new Point(xSpace + width, xSpacePixels + height));
				drawingContext.DrawLine(darkPen, new Point(xSpace + width, xSpacePixels), new Point(xSpace + width, xSpacePixels + height));
			}

			section.Stop();
		}

		/// <summary>
		/// adds a segment to a geometry
		/// </summary>
		/// <param name="points"></param>
		/// <param name="geometry"></param>
		/// <icwd>{CF30CF46-C75D-47e0-A821-7A6A098DAE27}</icwd>
		private void AddPolyLineSegmentToGeometry(PointCollection points, PathGeometry geometry)
		{
			// Empty runs are skipped, so the outline loop's flushes of an already empty buffer add
			// no stray figures.
			if (points.Count > 0)
			{
				// Stroked segment, unlike the unstroked one used for the fill.
				PolyLineSegment segment = new(points, true);
				PathFigure figure = new();
				figure.StartPoint = points[0];
				figure.Segments.Add(segment);
				geometry.Figures.Add(figure);
			}
		}

		/// <summary>
		/// <para>Clips a polygon against a clip-edge
		/// This implementation is based on the Sutherland - Hodgman algoritm
		/// </para>
		/// </summary>
		/// <remarks>
		/// <para>
		/// See Computer Graphics: "Principles and Practice", 2nd Ed
		/// by Foley, van Dam, Feiner, Hughes
		/// </para>
		/// </remarks>
		/// <param name="points">the polygon in screen coordinates</param>
		/// <param name="clipEdgeId">clip edge</param>
		/// <param name="width">clip window width</param>
		/// <param name="height">clip window height</param>
		/// <returns>a clipped polygon</returns>
		/// <icwd>{8F4DF935-A478-4345-9E81-72EEEF73A87F}</icwd>
		private PointCollection ClipPolygon(PointCollection points, int clipEdgeId, double width, double height)
		{
			PointCollection clippedPoints = new();

			if (points.Count == 0)
			{
				// Empty input is returned as it is.
				return points;
			}
			else if (points.Count == 1)
			{
				// too less points
				double inner = this.GetNumerator(points[0], clipEdgeId, width, height);

				// if point is inside the clip window, it's still inside
				if (inner < 0)
				{
					// A lone point survives only if it lies strictly inside this edge.
					return points;
				}

				return clippedPoints;
			}

			// Taking the last point as the first predecessor makes the first step the closing edge
			// from last back to first, so the polygon is treated as closed.
			Point lastPoint = points[points.Count - 1];

			// go around the polygon
			foreach (Point currentPoint in points)
			{
				// A negative value means inside this edge; zero or positive means on or beyond it,
				// so points exactly on a side count as outside.
				double outer = this.GetNumerator(currentPoint, clipEdgeId, width, height);
				double inner = this.GetNumerator(lastPoint, clipEdgeId, width, height);

				double deltaX = currentPoint.X - lastPoint.X;
				double deltaY = currentPoint.Y - lastPoint.Y;

				if (outer < 0) // current node is inside window
				{
					if (inner < 0) // last node was inside window
					{
						clippedPoints.Add(currentPoint);
					}
					else // last node was outside window
					{
						// Entering the window adds the crossing point before the current point.
						// For the x < 0 edge, last (-10, 50) and current (30, 90) give numerator
						// 10, deltaX 40, factor 0.25 and crossing (0, 60).
						double scalingFactor = this.GetScaleForIntersection(inner, deltaX, deltaY, clipEdgeId);
						Point intersectionPoint = new(lastPoint.X + (scalingFactor * deltaX), lastPoint.Y + (scalingFactor * deltaY));
						clippedPoints.Add(intersectionPoint);
						clippedPoints.Add(currentPoint);
					}
				}
				else // current node is outside of window
				{
					if (inner < 0) // last node was inside window
					{
						// Leaving the window keeps only the crossing point and drops the outside
						// point. The factor is measured from the inside last point toward the
						// current one.
						double scalingFactor = this.GetScaleForIntersection(inner, deltaX, deltaY, clipEdgeId);
						Point intersectionPoint = new(lastPoint.X + (scalingFactor * deltaX), lastPoint.Y + (scalingFactor * deltaY));

						clippedPoints.Add(intersectionPoint);
					}
				}
				lastPoint = currentPoint;
			}
			return clippedPoints;
		}

		/// <summary>
		/// Get the numerator for the scaling equation of the line
		/// scaling factor S = numerator / deltaX
		/// y = y0  + S(y1-y0)
		/// x = x0 + S(x1-x0)
		/// </summary>
		/// <param name="point">point for which to get the numerator</param>
		/// <param name="clipEdgeId">clipping edge</param>
		/// <param name="width">clip window width</param>
		/// <param name="height">clip window height</param>
		/// <returns>numerator</returns>
		/// <icwd>{BED4CE01-FE20-47d9-B238-D63DD039D786}</icwd>
		private double GetNumerator(Point point, int clipEdgeId, double width, double height)
		{
			// Negative inside the edge and the signed distance past it otherwise: edge 0 tests x <
			// 0, edge 1 x > width, edge 2 y < 0 (the top side on screen) and edge 3 y > height.
			// Any other id is treated as edge 3.
			switch (clipEdgeId)
			{
				case 0:
					// left
					return -point.X;
				case 1:
					// right
					return (point.X - width);
				case 2:
					// bottom
					return -point.Y;
				case 3:
				default:
					// top
					return (point.Y - height);
			}
		}

		/// <summary>
		/// Get the scaling factor to project t onto the clip edge
		/// </summary>
		/// <param name="numerator">numereator in the scaling equation</param>
		/// <param name="deltaX">x0 - x1</param>
		/// <param name="deltaY">y0 - y1</param>
		/// <param name="clipEdgeId">clip edge</param>
		/// <returns>scaling value</returns>
		/// <icwd>{83E5B5EC-81E4-4aa4-AA7B-2AA180604852}</icwd>
		private double GetScaleForIntersection(double numerator, double deltaX, double deltaY, int clipEdgeId)
		{
			double denominator;
			// Solves for the fraction t of the step from the previous point at which that point's
			// numerator reaches zero. For edge 0, -(x0 + t*deltaX) = 0 gives t = -x0 / deltaX =
			// numerator / deltaX; the other edges flip the sign or use deltaY the same way. The
			// deltas are current minus previous.
			switch (clipEdgeId)
			{
				case 0:
					// left
					denominator = deltaX;
					break;
				case 1:
					// right
					denominator = -(deltaX);
					break;
				case 2:
					// bottom
					denominator = deltaY;
					break;
				case 3:
				default:
					// top
					denominator = -(deltaY);
					break;
			}

			// A step parallel to the edge has no crossing; returning 1 places the result on the
			// current point.
			if (denominator == 0.0)
			{
				return 1.0;
			}

			return numerator / denominator;
		}

		/// <summary>
		/// checks whether the values are close. this is necessary because there can occur rounding errors
		/// </summary>
		/// <param name="value0">first value</param>
		/// <param name="value1">second value</param>
		/// <returns>are close</returns>
		/// <icwd>{2B8D6D0F-0F7F-4542-B471-7739C7B3D157}</icwd>
		private bool AreClose(double value0, double value1)
		{
			// Exact equality also catches equal infinities, whose difference would be NaN and fail
			// the test below.
			if (value0 == value1)
			{
				return true;
			}

			// The tolerance is absolute, which suits the pixel-scale coordinates compared here.
			return Math.Abs(value1 - value0) < 1e-12;
		}

		/// <summary>
		/// Handles the PreviewMouseWheel event of the GraphControl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseWheelEventArgs"/> instance containing the event data.</param>
		/// <icwd>{950D5D26-7478-43a7-9AB7-23E449FF3F1F}</icwd>
		private void OnPreviewMouseWheelGraph(object sender, MouseWheelEventArgs e)
		{
			// zooming while shift key is pressed
			if (Keyboard.IsKeyDown(Key.LeftShift))
			{
				// Only the left Shift key turns the wheel into zooming; otherwise the event passes
				// on unhandled. Example: Zoom 1, ZoomDelta 1.1 and MaxZoom 4 give 1.1 on a forward
				// roll, and a backward roll from 1.1 returns to 1.0.
				double zoom = 0;
				double currentZoom = this.Zoom;
				if (e.Delta > 0)
				{
					zoom = currentZoom * this.ZoomDelta;
				}
				else
				{
					zoom = currentZoom / this.ZoomDelta;
				}
				// Keeps the result within MinZoom and MaxZoom before it is stored; storing it
				// repaints through AffectsRender.
				if (zoom < this.MinZoom)
				{
					zoom = this.MinZoom;
				}
				if (zoom > this.MaxZoom)
				{
					zoom = this.MaxZoom;
				}
				this.Zoom = zoom;

				// Both scroll values are scaled by the same factor as Zoom, so they move with the
				// range that the next OnRender derives from the new Zoom.
				if (e.Delta < 0)
				{
					this.horizontalScrollBar.Value /= ZoomDelta;
					this.verticalScrollBar.Value /= ZoomDelta;
				}
				else
				{
					this.horizontalScrollBar.Value *= ZoomDelta;
					this.verticalScrollBar.Value *= ZoomDelta;
				}

				// Marking the preview event handled stops the outer ScrollViewer from also acting
				// on the wheel.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Called when vertical scrollbar changed.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ScrollEventArgs"/> instance containing the event data.</param>
		/// <icwd>{680D8E02-2FCF-498c-8A2D-94BF315ED841}</icwd>
		private void OnScrollVertical(object sender, ScrollEventArgs e)
		{
			// Acts only on events raised by a ScrollBar.
			if ((sender as ScrollBar) == null)
			{
				return;
			}

			// Scrolling changes no dependency property of this control, so the repaint has to be
			// requested here; OnRender then reads the bar's new Value.
			this.InvalidateVisual();
			e.Handled = true;
		}

		/// <summary>
		/// Called when horizontal scrollbar changed.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ScrollEventArgs"/> instance containing the event data.</param>
		/// <icwd>{2ADF9226-2E26-45fd-A06B-08995B2D6092}</icwd>
		private void OnScrollHorizontal(object sender, ScrollEventArgs e)
		{
			// Acts only on events raised by a ScrollBar.
			if ((sender as ScrollBar) == null)
			{
				return;
			}

			// As with the vertical bar, the repaint is requested explicitly so that OnRender picks
			// up the new horizontal offset.
			this.InvalidateVisual();
			e.Handled = true;
		}

		#endregion

		#region ICommandSource

		/// <summary>
		/// Executes the routed command.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Passes the sender and the command arguments unchanged to
			// ApplicationCommandManager.InvokeRoutedCommand.
			ApplicationCommandManager.InvokeRoutedCommand(sender, e);
		}

		#endregion
	}
}
