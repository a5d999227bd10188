using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// this controls shows a choosable(!) channel brush pattern for display the accepted spectre
	/// </summary>
	public partial class SpectraChannel : UserControl
	{
		// refresh needed due to property changes
		private bool ChannelAreasDirty;
		/// <summary>
		/// Checkbox size from before it was hidden, used to bring it back.
		/// </summary>
		private double OldCheckBoxWidth;
		private double OldCheckBoxHeight;

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SpectraChannel), new PropertyMetadata(StyleChanged));
		public static readonly DependencyProperty fontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(SpectraChannel), new PropertyMetadata(FontWeights.Normal, StyleChanged));
		public static readonly DependencyProperty fontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(SpectraChannel), new PropertyMetadata(StyleChanged));
		public static readonly DependencyProperty fontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(SpectraChannel), new PropertyMetadata(StyleChanged));
		public static readonly DependencyProperty fontStretchProperty = DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(SpectraChannel), new PropertyMetadata(StyleChanged));
		public static readonly DependencyProperty textColorProperty = DependencyProperty.Register("TextColor", typeof(Brush), typeof(SpectraChannel), new PropertyMetadata(new SolidColorBrush(Colors.White), StyleChanged));
		public static readonly DependencyProperty lineColorProperty = DependencyProperty.Register("LineColor", typeof(Brush), typeof(SpectraChannel), new PropertyMetadata(new SolidColorBrush(Colors.Gray), StyleChanged));
		public static readonly DependencyProperty lineStrokeThicknessProperty = DependencyProperty.Register("LineStrokeThickness", typeof(double), typeof(SpectraChannel), new PropertyMetadata(1.0, StyleChanged));
		public static readonly DependencyProperty fontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(SpectraChannel), new PropertyMetadata(StyleChanged));
		/// <summary>
		/// Begin and End of each area are in the same units as Min and Max.
		/// </summary>
		public static readonly DependencyProperty channelAreasProperty = DependencyProperty.Register("ChannelAreas", typeof(ChannelArea[]), typeof(SpectraChannel), new PropertyMetadata(StyleChanged));
		public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Min", typeof(double), typeof(SpectraChannel), new PropertyMetadata(0.0, StyleChanged));
		/// <summary>
		/// Min and Max set the scale shared by the bands and the laser lines.
		/// </summary>
		public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Max", typeof(double), typeof(SpectraChannel), new PropertyMetadata(10000.0, StyleChanged));
		public static readonly DependencyProperty LaserLinesProperty = DependencyProperty.Register("LaserLines", typeof(double[]), typeof(SpectraChannel), new PropertyMetadata(StyleChanged));
		public static readonly DependencyProperty CheckBoxProperty = DependencyProperty.Register("CheckBox", typeof(bool), typeof(SpectraChannel), new PropertyMetadata(StyleChanged));
		public static readonly DependencyProperty CheckBoxCheckedProperty = DependencyProperty.Register("CheckBoxChecked", typeof(bool), typeof(SpectraChannel), new PropertyMetadata(StyleChanged));

		/// <summary>
		/// sets the laser lines i.e. excitation line(s)
		/// </summary>
		public double[] LaserLines { get { return (double[])GetValue(LaserLinesProperty); } set { SetValue(LaserLinesProperty, value); } }

		/// <summary>
		/// determines whether the channel area is marked with the checkbox
		/// </summary>
		public bool CheckBox { get { return (bool)GetValue(CheckBoxProperty); } set { SetValue(CheckBoxProperty, value); UpdateStyle(); } }

		/// <summary>
		/// if the checkbox is in status checked
		/// </summary>
		public bool CheckBoxChecked { get { return (bool)GetValue(CheckBoxCheckedProperty); } set { SetValue(CheckBoxCheckedProperty, value); UpdateStyle(); } }

		/// <summary>
		/// the text that stands besides the channel
		/// </summary>
		public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }

		/// <summary>
		/// font weight of text assigned to color areas
		/// </summary>
		public FontWeight FontWeight { get { return (FontWeight)GetValue(fontWeightProperty); } set { SetValue(fontWeightProperty, value); } }

		/// <summary>
		/// font family of text assigned to color areas
		/// </summary>
		public FontFamily FontFamily { get { return (FontFamily)GetValue(fontFamilyProperty); } set { SetValue(fontFamilyProperty, value); } }

		/// <summary>
		/// font style of text assigned to color areas
		/// </summary>
		public FontStyle FontStyle { get { return (FontStyle)GetValue(fontStyleProperty); } set { SetValue(fontStyleProperty, value); } }

		/// <summary>
		/// stretch style of text assigned to color areas
		/// </summary>
		public FontStretch FontStretch { get { return (FontStretch)GetValue(fontStretchProperty); } set { SetValue(fontStretchProperty, value); } }

		/// <summary>
		/// font size of text assigned to color areas
		/// </summary>
		public double FontSize { get { return (double)GetValue(fontSizeProperty); } set { SetValue(fontSizeProperty, value); } }

		/// <summary>
		/// lowest value of border within ChannelArea[].
		/// </summary>
		public double Min { get { return (double)GetValue(MinProperty); } set { SetValue(MinProperty, value); ChannelAreasDirty = true; } }

		/// <summary>
		/// highest value of border within ChannelArea[].
		/// </summary>
		public double Max { get { return (double)GetValue(MaxProperty); } set { SetValue(MaxProperty, value); ChannelAreasDirty = true; } }

		/// <summary>
		/// text color
		/// </summary>
		public Brush TextColor { get { return (Brush)GetValue(textColorProperty); } set { SetValue(textColorProperty, value); } }

		/// <summary>
		/// line color of channel area border
		/// </summary>
		public Brush LineColor { get { return (Brush)GetValue(lineColorProperty); } set { SetValue(lineColorProperty, value); } }

		/// <summary>
		/// thickness of line of channel area border
		/// </summary>
		public double LineStrokeThickness { get { return (double)GetValue(lineStrokeThicknessProperty); } set { SetValue(lineStrokeThicknessProperty, value); } }

		/// <summary>
		/// areas of color for each or isolated channels
		/// </summary>
		public ChannelArea[] ChannelAreas { get { return (ChannelArea[])GetValue(channelAreasProperty); } set { SetValue(channelAreasProperty, value); ChannelAreasDirty = true; } }

		/// <summary>
		/// default Ctor
		/// </summary>
		public SpectraChannel()
			: base()
		{
			InitializeComponent();
			Check1.Click += (s, e) => SetValue(CheckBoxCheckedProperty, Check1.IsChecked == true);
			// Forces the first UpdateStyle after construction to draw, even before any
			// area-related property is set.
			ChannelAreasDirty = true;
		}

		private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The property name decides the redraw. Only these four properties (plus size
			// changes) mark the drawing dirty.
			if (e.Property.Name == "ChannelAreas"
				|| e.Property.Name == "Min"
				|| e.Property.Name == "Max"
				|| e.Property.Name == "LaserLines")
				((SpectraChannel)d).ChannelAreasDirty = true;
			((SpectraChannel)d).UpdateStyle();
		}

		private void UpdateStyle()
		{
			// A hidden checkbox is shrunk to 0x0 rather than collapsed, so its Auto column takes
			// no space. Its previous size is saved for when CheckBox is set again.
			if (!CheckBox)
			{
				// remember old state so we can return to it
				if (Check1.Width != 0)
					OldCheckBoxWidth = Check1.Width;
				if (Check1.Height != 0)
					OldCheckBoxHeight = Check1.Height;
				Check1.Width = 0;
				Check1.Height = 0;
			}
			else
			{
				// reset old styles
				if (OldCheckBoxWidth != 0)
					Check1.Width = OldCheckBoxWidth;
				// A stored 0 is not restored, so a value saved while already hidden cannot keep
				// the box invisible. An unset size is NaN, which passes this test and restores
				// automatic sizing.
				if (OldCheckBoxHeight != 0)
					Check1.Height = OldCheckBoxHeight;

				// The checked state is pushed to Check1 only while the checkbox is shown. The
				// dependency property is not bound to Check1; clicks on the box are copied
				// back into CheckBoxChecked by the Click handler set up in the constructor.
				Check1.IsChecked = CheckBoxChecked;
			}
			// Bands and laser lines are rebuilt only after ChannelAreas, Min, Max, LaserLines or the size
			// changed. Font or colour changes only reach the checkbox branch above. The flag is
			// cleared before drawing, so a redraw that bails out on zero width waits for the next
			// size change.
			if (ChannelAreasDirty)
			{
				ChannelAreasDirty = false;

				// Both panels are emptied first, so elements from the previous layout do not pile
				// up on every redraw.
				ChannelStack.Children.Clear();		// clean channels for renew
				LaserLinePanel.Children.Clear();

				DrawChannels();
				DrawLaserLines();
			}
		}

		/// <summary>
		/// draws the color areas defined within ChannelArea[]
		/// </summary>
		private void DrawChannels()
		{
			// Before the first layout pass the width is 0, so nothing is drawn here.
			// OnChannelStackSizeChanged sets the dirty flag again and redraws once the grid has a
			// real size.
			if (ChannelStack.ActualWidth <= 0)
				return;

			Rect ChannelRect = new Rect();
			ChannelRect.X = 0;
			ChannelRect.Y = 0;
			ChannelRect.Width = ChannelStack.ActualWidth;
			ChannelRect.Height = ChannelStack.ActualHeight;
			var borderX0 = 0;
			var borderX6397 = (Int32)(ChannelStack.ActualWidth - 1);
			Int32 beginx;
			Int32 endx;
			Int32 y = (Int32)(ChannelRect.Height);
			Int32 actualWidth = (Int32)ChannelStack.ActualWidth;
			// Max must differ from Min, because this difference is the divisor of every position
			// below.
			var deltaMinMax = Max - Min;

			if (ChannelAreas != null)
				foreach (var area in ChannelAreas)
				{
					// Maps a wavelength linearly onto pixels and rounds by adding 0.5 before
					// truncating. With Min 0, Max 10000 and a width of 500, a Begin of 4500 gives
					// 4500*500/10000 = 225.
					beginx = (Int32)(((area.Begin - Min) * actualWidth) / deltaMinMax + 0.5);
					endx = (Int32)(((area.End - Min) * actualWidth) / deltaMinMax + 0.5);
					y = (Int32)ChannelStack.ActualHeight;
					// Both ends are clamped to [0, width-1], so an area partly outside Min..Max is
					// cut at the edge instead of being dropped. An area fully outside collapses to
					// zero width at one edge.
					if (beginx < borderX0)
						beginx = borderX0;
					if (beginx > borderX6397)
						beginx = borderX6397;
					if (endx < borderX0)
						endx = borderX0;
					if (endx > borderX6397)
						endx = borderX6397;

					if (!area.ShowAsSpectra)
					{
						var p = new Rectangle();
						// Inside the Grid, left alignment plus a left margin of beginx places the
						// band at its mapped x position.
						p.Margin = new Thickness(beginx, 0, 0, 0);
						p.Width = endx - beginx;
						p.Height = y;
						p.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
						// An area without FrameColor produces no element at all. The fill is a
						// clone, so each rectangle has its own brush instance.
						if (area.FrameColor != null)
						{
							p.Fill = area.FrameColor.Clone();
							ChannelStack.Children.Add(p);
						}
					}
					else
					{
						// A spectrum strip gets the area's own Begin..End as its range, so it
						// shows just that slice of the scale, without curve, scale or buttons.
						var p = new ZisSpectraCtrl();
						p.Margin = new Thickness(beginx, 0, 0, 0);
						p.Width = endx - beginx;
						p.Height = y;
						p.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
						p.ShowCurve = false;
						p.ShowScale = false;
						p.Min = area.Begin;
						p.Max = area.End;
						p.WithButtons = (false);
						p.Name = "test";
						p.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
						p.Width = endx - beginx;
						ChannelStack.Children.Add(p);
					}
				}
		}

		/// <summary>
		/// draws lines for each laser line
		/// </summary>
		private void DrawLaserLines()
		{
			Rect ChannelRect = new Rect();
			ChannelRect.X = 0;
			ChannelRect.Y = 0;
			ChannelRect.Width = LaserLinePanel.ActualWidth;
			ChannelRect.Height = ChannelStack.ActualHeight;
			var borderX0 = 0;
			var borderX6397 = (Int32)(LaserLinePanel.ActualWidth - 1);
			Int32 beginx, endx;
			Int32 actualWidth = (Int32)LaserLinePanel.ActualWidth;
			var deltaMinMax = Max - Min;

			if (LaserLines != null)
				foreach (var line in LaserLines)
				{
					var pos = (double)line;

					// A laser line is a single pixel column, so its start and end share one x
					// value. Unlike the areas, positions outside the panel are skipped, not
					// clamped.
					beginx = endx = (Int32)(((pos - Min) * actualWidth) / deltaMinMax + 0.5);
					if (beginx >= borderX0
						&& beginx <= borderX6397
						&& (LaserLinePanel != null))
					{
						// LaserLinePanel sits above ChannelStack (ZIndex 1) and is not
						// hit-testable. The marks therefore overlay the bands without taking mouse
						// input.
						ScaleLine(beginx, 0, endx, ChannelRect.Height, new SolidColorBrush(Colors.LightGray), LaserLinePanel, 2);
					}
				}
		}

		/// <summary>
		/// is executed after the container has been arranged
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnChannelStackSizeChanged(object sender, SizeChangedEventArgs e)
		{
			ChannelAreasDirty = true;
			// Keeps the underline as wide as the whole control after each resize of the channel
			// grid.
			UnderLine.X2 = ActualWidth;
			UpdateStyle();
		}

		/// <summary>
		/// Draws a line in a panel.
		/// The coordinates X1, Y1, X2, Y2 are expected with starting point (0;0) at the origin (top/left).
		/// </summary>
		/// <param name="X1">start x coordinate</param>
		/// <param name="Y1">start y coordinate</param>
		/// <param name="X2">end x coordinate</param>
		/// <param name="Y2">end y coordinate</param>
		/// <param name="Color">brush for the color of the line</param>
		/// <param name="parent">panel where the line is placed</param>
		/// <param name="StrokeThickness">thickness of the drawn line</param>
		private void ScaleLine(double X1, double Y1, double X2, double Y2, Brush Color, Panel parent, double StrokeThickness)
		{
			var line = new Line();
			line.Stroke = Color;
			line.StrokeThickness = StrokeThickness;
			line.X1 = X1;
			line.X2 = X2;
			line.Y1 = Y1;
			line.Y2 = Y2;
			line.VerticalAlignment = System.Windows.VerticalAlignment.Top;
			line.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			parent.Children.Add(line);
		}
	}
}
