/*
 * Draws a histogram on a canvas inside fixed margins: a frame, x-axis ticks with grid lines and
 * labels, markers for the optimum and current positions, and one vertical bar per item, all read
 * from an ApoTomeHistogramViewModel. Render runs at initialization and on each
 * HistogramDataChanged from the view model that OnDataContextChanged attached. It draws nothing
 * until that handler has loaded all six brushes. Render and the click handler share one mapping:
 * the same margins and the same padded ranges, MinX - 1 to MaxX + 1 and MinY to MaxY + 1. The
 * click handler inverts it and passes data coordinates to CanvasClicked, so any change must be
 * made in both.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.ApoTome;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// ApoTomeHistogramControl diplays the histogram and lines in a canvas
	/// </summary>
	public partial class ApoTomeHistogramControl : ExtendedUserControl
	{

		#region Constructor

		/// <summary>
		/// Creates an instance of ApoTomeHistogramControl
		/// </summary>
		public ApoTomeHistogramControl()
			: base()
		{
			this.InitializeComponent();
			// The view model and the brushes are set only in OnDataContextChanged, so a render
			// before a data context arrives returns at the brush check.
			this.DataContextChanged += this.OnDataContextChanged;
		}

		/// <summary>
		/// Desctructor of ApoTomeHistogramControl
		/// </summary>
		~ApoTomeHistogramControl()
		{
			if(null != this.histogramViewModel)
			{
				this.histogramViewModel.HistogramDataChanged -= this.HistogramViewModel_HistogramDataChanged;
			}
		}

		#endregion

		#region OnInitialized

		/// <summary>
		/// Dispatches the call to the base class and renders the control
		/// </summary>
		/// <param name="e">Event Argument</param>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			this.Render();
		}

		#endregion

		#region OnDataContextChanged

		/// <summary>
		/// Registers a data changed event at corresponding histogramViewModel
		/// Gets the brush resources
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event arguments</param>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// unregister event
			if(null != this.histogramViewModel)
			{
				// The previous view model is detached before the new one is taken, so only the
				// current one triggers renders and the handler is not attached twice.
				this.histogramViewModel.HistogramDataChanged -= this.HistogramViewModel_HistogramDataChanged;
			}
			this.histogramViewModel = this.DataContext as ApoTomeHistogramViewModel;

			if(null != this.histogramViewModel)
			{
				this.histogramViewModel.HistogramDataChanged += this.HistogramViewModel_HistogramDataChanged;
			}

			// All six brushes are looked up again while any of them is missing; once all are
			// found, later data context changes skip the lookup.
			if((null == this.barBrush) || (null == this.optimumBrush) || (null == this.currentBrush) || (null == this.borderBrush) || (null == this.lineBrush) || (null == this.textBrush))
			{
				this.barBrush = this.TryFindResource("barBrush") as SolidColorBrush;
				this.optimumBrush = this.TryFindResource("optimumBrush") as SolidColorBrush;
				this.currentBrush = this.TryFindResource("currentBrush") as SolidColorBrush;
				this.borderBrush = this.TryFindResource("borderBrush") as SolidColorBrush;
				this.lineBrush = this.TryFindResource("lineBrush") as SolidColorBrush;
				this.textBrush = this.TryFindResource("textBrush") as SolidColorBrush;
			}
		}

		#endregion

		#region HistogramViewModel_HistogramDataChanged

		/// <summary>
		/// Dispatches the data changed event and renders control
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event arguments</param>
		private void HistogramViewModel_HistogramDataChanged(object sender, EventArgs e)
		{
			this.Render();
		}

		#endregion

		#region Canvas_LeftMouseButtonDown

		/// <summary>
		/// Dispathes the mouse click to the view model according to its position
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event arguments</param>
		private void Canvas_LeftMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks are ignored without a view model; nothing is redrawn here, a redraw happens
            // only when HistogramDataChanged is raised.
            if((null == this.histogramViewModel) || (null == this.canvas))
            {
                return;
            }

			Point position = e.GetPosition(sender as IInputElement);
            
            double minimumSize = 5d;
            // This is the same plot area as in Render: the canvas less 10 on each side, 5 on top
            // and 25 below, with the data origin at its bottom-left corner.
            double height = this.canvas.ActualHeight - ApoTomeHistogramControl.MarginTop - ApoTomeHistogramControl.MarginBottom;
            double width = this.canvas.ActualWidth - ApoTomeHistogramControl.MarginLeft - ApoTomeHistogramControl.MarginRight;
			double x0 = ApoTomeHistogramControl.MarginLeft;
			double y0 = this.canvas.ActualHeight - ApoTomeHistogramControl.MarginBottom;
            
            if((height < minimumSize) || (width < minimumSize))
            {
                return;
            }

			// The ranges are padded exactly as in Render, so the inverse mapping matches the drawn
			// bars.
			double minX = this.histogramViewModel.MinX - 1;
            double maxX = this.histogramViewModel.MaxX + 1;
            double minY = this.histogramViewModel.MinY;
            double maxY = this.histogramViewModel.MaxY + 1;
            double deltaX = maxX - minX;
            double deltaY = maxY - minY;

            if((0d == deltaX) || (0d == deltaY))
            {
                return;
            }

            double scaleX = width / deltaX;
            double scaleY = -height / deltaY;
            // A 220 by 130 canvas gives an area of 200 by 100 with y0 at 105. MinX 0 and MaxX 8
            // give minX -1, deltaX 10 and scaleX 20, so a click at x 110 gives (110 - 10) / 20 - 1
            // = 4. MinY 0 and MaxY 9 give scaleY -10, so a click at y 55 gives (55 - 105) / -10 =
            // 5.
            double x = (position.X - x0) / scaleX + minX;
            double y = (position.Y - y0) / scaleY + minY;

            position.X = x;
            position.Y = y;
            
            // The values are fractional data coordinates, not snapped to a bar position, and
            // clicks in the margins give values outside the padded range.
            this.histogramViewModel.CanvasClicked(position.X, position.Y);
        }

		#endregion

		#region Render

		/// <summary>
		/// Renders axis and bars to the stage
		/// </summary>
		private void Render()
        {
            if(null == this.canvas)
            {
                return;
            }

            // Without all six brushes nothing is drawn and the canvas is not cleared, so the
            // earlier content stays.
            if((null == this.barBrush) || (null == this.optimumBrush) || (null == this.currentBrush) || (null == this.borderBrush) || (null == this.lineBrush) || (null == this.textBrush))
            {
                return;
            }

            // gradient brush for lines
            GradientStopCollection gradientStops = new GradientStopCollection();
            // The grid line stroke is a three-stop gradient whose first and last stops match; it
            // is mapped in absolute units from y 0 to y 10 and repeated, so the colour cycles
            // every 10 units along each vertical line.
            gradientStops.Add(new GradientStop(Color.FromRgb(0x32, 0x32, 0x32), 0d));
            gradientStops.Add(new GradientStop(Color.FromRgb(0xC8, 0xC8, 0xC8), 0.5));
            gradientStops.Add(new GradientStop(Color.FromRgb(0x32, 0x32, 0x32), 1d));
            LinearGradientBrush lineGradientBrush = new LinearGradientBrush(gradientStops);
            lineGradientBrush.MappingMode = BrushMappingMode.Absolute;
            lineGradientBrush.SpreadMethod = GradientSpreadMethod.Repeat;
            lineGradientBrush.StartPoint = new Point(0.5, 0d);
            lineGradientBrush.EndPoint = new Point(0.5, 10d);

            double border = 1d;
            double minimumSize = 5d;
            // Canvas y grows downward, so y0 is the bottom of the plot area and data y is turned
            // upward by a negative scale.
            double height = this.canvas.ActualHeight - ApoTomeHistogramControl.MarginTop - ApoTomeHistogramControl.MarginBottom;
            double width = this.canvas.ActualWidth - ApoTomeHistogramControl.MarginLeft - ApoTomeHistogramControl.MarginRight;
            double x0 = ApoTomeHistogramControl.MarginLeft; // x-axis
            double y0 = this.canvas.ActualHeight - ApoTomeHistogramControl.MarginBottom; // inverted y-axis;

            // Below 5 units in either direction Render stops before clearing, so the previous
            // drawing stays.
            if ((height < minimumSize) || (width < minimumSize))
            {
                return;
            }

            this.canvas.Children.Clear();

            // add the main border rectangle
            Rectangle border0Rectangle = new Rectangle();
            // The frame covers only the plot area, not the margins, and it is drawn even when
            // there is no view model.
            border0Rectangle.Width = width;
            border0Rectangle.Height = height;
            Canvas.SetTop(border0Rectangle, ApoTomeHistogramControl.MarginTop);
            Canvas.SetLeft(border0Rectangle, ApoTomeHistogramControl.MarginLeft);
            border0Rectangle.Stroke = this.borderBrush;
            border0Rectangle.StrokeThickness = border;
            border0Rectangle.Fill = Brushes.Transparent;
            this.canvas.Children.Add(border0Rectangle);

            if (null == this.histogramViewModel)
            {
                return;
            }

            // get histogram
			int dataCount = this.histogramViewModel.Count;

			if(0 <= dataCount)
            {
				// One unit of padding on each side of x, and one above the highest y, keeps bars
				// at MinX, MaxX and MaxY off the frame edges.
				double dataMinX = this.histogramViewModel.MinX - 1;
				double dataMaxX = this.histogramViewModel.MaxX + 1;
				double dataMinY = this.histogramViewModel.MinY;
				double dataMaxY = this.histogramViewModel.MaxY + 1;
				double dataDeltaX = dataMaxX - dataMinX;
				double dataDeltaY = dataMaxY - dataMinY;

				// This guards the divisions below; after padding, a span is zero only when MaxX
				// equals MinX - 2 or MaxY equals MinY - 1.
				if((0d == dataDeltaX) || (0d == dataDeltaY))
                { 
                    return;
                }

                // calculate scales
				double scaleX = width / dataDeltaX;
				// With height 100 and a y span of 10, scaleY is -10, so each data unit moves 10
				// units up from y0.
				double scaleY = -height / dataDeltaY;

                // draw the coordinate system
				int step;
				// compute optimum scaling dependant on visible x-axis min and max
				if (ApoTomeUtilities.OptimumScaling(this.histogramViewModel.MinX, this.histogramViewModel.MaxX, out step))
				{
					// Integer division truncates toward zero, so a positive MinX is rounded down
					// to a multiple of step and a negative one is rounded up. MinX 13 with step 5
					// gives 10, which is skipped as below MinX, so ticks begin at 15; MinX -13
					// gives -10, the first tick.
					int start = this.histogramViewModel.MinX / step * step;

					// At most 10 candidate values are tried, and the first one may fall below
					// MinX; the loop stops at the first value past MaxX, so only the first 10
					// multiples from start can get a tick.
					for(int i = 0; i < 10; i++)
					{
						// already visible?
						if(start >= this.histogramViewModel.MinX)
						{
							// out of range
							if(start > this.histogramViewModel.MaxX)
							{
								break;
							}

							// calculate position on x-axis
							double startOnAxis = x0 + scaleX * (start - dataMinX);

							// add notch
							Line xNotchLine = new Line();
							xNotchLine.Stroke = this.lineBrush;
							xNotchLine.StrokeThickness = 1;
							xNotchLine.X1 = startOnAxis;
							xNotchLine.Y1 = y0;
							xNotchLine.X2 = startOnAxis;
							// The notch runs 10 units below the axis into the bottom margin, and
							// the label starts where the notch ends.
							xNotchLine.Y2 = y0 + 10d;
							this.canvas.Children.Add(xNotchLine);

							// add grid line
							Line xGridLine = new Line();
							xGridLine.Stroke = lineGradientBrush;
							xGridLine.StrokeThickness = 1;
							xGridLine.X1 = startOnAxis;
							xGridLine.Y1 = y0;
							xGridLine.X2 = startOnAxis;
							// The grid line spans the whole plot height, from the x axis up to the
							// top margin.
							xGridLine.Y2 = ApoTomeHistogramControl.MarginTop;
							this.canvas.Children.Add(xGridLine);

							// add x-label
							TextBlock xLabelTextBlock = new TextBlock();
							xLabelTextBlock.Width = 100d;
							xLabelTextBlock.TextAlignment = TextAlignment.Center;
							xLabelTextBlock.Foreground = this.textBrush;
							xLabelTextBlock.Text = start.ToString();
							double halfWidth = xLabelTextBlock.Width / 2d;
							// The text block has a fixed width of 100 and is centred, so the
							// middle of the label sits on the tick.
							Canvas.SetLeft(xLabelTextBlock, startOnAxis - halfWidth);
							Canvas.SetTop(xLabelTextBlock, y0 + 10d);
							this.canvas.Children.Add(xLabelTextBlock);
						}

						start += step;
					}
				}

                // Markers and bars need at least one item; with a count of zero only the frame and
                // the ticks are drawn.
                if(0 < dataCount)
                {
                    // Line width is pixels per data unit, truncated and clamped between 1 and 3:
                    // width 200 over a span of 10 gives 20, clamped to 3; width 200 over a span of
                    // 500 gives 0, raised to 1.
                    int lineThickness = (int)(width / (dataMaxX - dataMinX));
                    lineThickness = Math.Max(1, lineThickness);
                    lineThickness = Math.Min(3, lineThickness);

                    // positions
					double arrowHalfWidth = width / 64;
					double arrowUpDownHeight = width / 32;
					double positionOnAxis;
					double yOnAxis;
					

					// The optimum is drawn before the current position, and both before the bars;
					// later canvas children render on top, so bars cover the marker lines and the
					// current marker covers the optimum where they meet.
					if(this.histogramViewModel.HasOptimum)
					{
						// triangle
						SolidColorBrush optimumBrush = this.optimumBrush;
						double optimumTmp = this.histogramViewModel.OptimumPosition;
						// Optimum triangles are larger than current-position triangles: for width
						// 192 they have half-width 4 and height 8, against 3 and 6.
						arrowHalfWidth = width / 48;
						arrowUpDownHeight = width / 24;
						positionOnAxis = x0 + scaleX * (optimumTmp - dataMinX);
						// The lower triangle's base sits at data y 0, which is y0 when MinY is 0,
						// and its apex points up into the plot.
						yOnAxis = y0 + scaleY * (0d - dataMinY);
						Point optimumDownLeft = new Point();
						Point optimumDownRight = new Point();
						Point optimumDownTop = new Point();
						Polygon optimumDown = new Polygon();
						optimumDownLeft.X = positionOnAxis - arrowHalfWidth;
						optimumDownLeft.Y = yOnAxis;
						optimumDown.Points.Add(optimumDownLeft);
						optimumDownRight.X = positionOnAxis + arrowHalfWidth;
						optimumDownRight.Y = yOnAxis;
						optimumDown.Points.Add(optimumDownRight);
						optimumDownTop.X = positionOnAxis;
						optimumDownTop.Y = yOnAxis - arrowUpDownHeight;
						optimumDown.Points.Add(optimumDownTop);
						optimumDown.StrokeThickness = 1;
						optimumDown.Stroke = optimumBrush;
						optimumDown.Fill = optimumBrush;
						this.canvas.Children.Add(optimumDown);
						// The upper triangle's base lies on the top edge of the plot area, and its
						// apex points down.
						yOnAxis = y0 - height;
						Point optimumUpLeft = new Point();
						Point optimumUpRight = new Point();
						Point optimumUpBottom = new Point();
						Polygon optimumUp = new Polygon();
						optimumUpLeft.X = positionOnAxis - arrowHalfWidth;
						optimumUpLeft.Y = yOnAxis;
						optimumUp.Points.Add(optimumUpLeft);
						optimumUpRight.X = positionOnAxis + arrowHalfWidth;
						optimumUpRight.Y = yOnAxis;
						optimumUp.Points.Add(optimumUpRight);
						optimumUpBottom.X = positionOnAxis;
						optimumUpBottom.Y = yOnAxis + arrowUpDownHeight;
						optimumUp.Points.Add(optimumUpBottom);
						optimumUp.StrokeThickness = 1;
						optimumUp.Stroke = optimumBrush;
						optimumUp.Fill = optimumBrush;
						this.canvas.Children.Add(optimumUp);

						// line
						positionOnAxis = x0 + scaleX * (optimumTmp - dataMinX);
						// The optimum line spans the full plot height at the same x as both
						// triangles.
						Line optimumLine = new Line();
						optimumLine.Stroke = optimumBrush;
						optimumLine.StrokeThickness = lineThickness;
						optimumLine.X1 = positionOnAxis;
						optimumLine.Y1 = y0;
						optimumLine.X2 = positionOnAxis;
						optimumLine.Y2 = y0 - height;
						this.canvas.Children.Add(optimumLine);
					}

					// triangle
					SolidColorBrush currentBrush = this.currentBrush;
					// With at least one item, the current position is marked every time, while the
					// optimum depends on HasOptimum.
					double currentTmp = this.histogramViewModel.CurrentPosition;
					arrowHalfWidth = width / 64;
					arrowUpDownHeight = width / 32;
					positionOnAxis = x0 + scaleX * (currentTmp - dataMinX);
					yOnAxis = y0 + scaleY * (0d - dataMinY);
					Point currentDownLeft = new Point();
					Point currentDownRight = new Point();
					Point currentDownTop = new Point();
					Polygon currentDown = new Polygon();
					currentDownLeft.X = positionOnAxis - arrowHalfWidth;
					currentDownLeft.Y = yOnAxis;
					currentDown.Points.Add(currentDownLeft);
					currentDownRight.X = positionOnAxis + arrowHalfWidth;
					currentDownRight.Y = yOnAxis;
					currentDown.Points.Add(currentDownRight);
					currentDownTop.X = positionOnAxis;
					currentDownTop.Y = yOnAxis - arrowUpDownHeight;
					currentDown.Points.Add(currentDownTop);
					currentDown.StrokeThickness = 1;
					currentDown.Stroke = currentBrush;
					currentDown.Fill = currentBrush;
					this.canvas.Children.Add(currentDown);
					yOnAxis = y0 - height;
					Point currentUpLeft = new Point();
					Point currentUpRight = new Point();
					Point currentUpBottom = new Point();
					Polygon currentUp = new Polygon();
					currentUpLeft.X = positionOnAxis - arrowHalfWidth;
					currentUpLeft.Y = yOnAxis;
					currentUp.Points.Add(currentUpLeft);
					currentUpRight.X = positionOnAxis + arrowHalfWidth;
					currentUpRight.Y = yOnAxis;
					currentUp.Points.Add(currentUpRight);
					currentUpBottom.X = positionOnAxis;
					currentUpBottom.Y = yOnAxis + arrowUpDownHeight;
					currentUp.Points.Add(currentUpBottom);
					currentUp.StrokeThickness = 1;
					currentUp.Stroke = currentBrush;
					currentUp.Fill = currentBrush;
					this.canvas.Children.Add(currentUp);

					// line
					positionOnAxis = x0 + scaleX * (currentTmp - dataMinX);
					Line currentLine = new Line();
					currentLine.Stroke = currentBrush;
					currentLine.StrokeThickness = lineThickness;
					currentLine.X1 = positionOnAxis;
					currentLine.Y1 = y0;
					currentLine.X2 = positionOnAxis;
					currentLine.Y2 = y0 - height;
					this.canvas.Children.Add(currentLine);

                    // draw the bars
                    for(int i = 0; i < dataCount; i++)
                    {
                        // fetch data
                        int barPosition;
                        double barHeight;
                        // GetItem returns the x position and height of item i through its out
                        // parameters.
                        this.histogramViewModel.GetItem(i, out barPosition, out barHeight);

                        // calculate points
                        positionOnAxis = x0 + scaleX * (barPosition - dataMinX);
						// Each bar rises from the bottom of the plot area, which is data y MinY,
						// up to its height; with scaleY -10, MinY 0 and y0 105, a height of 5 ends
						// at y 55.
						yOnAxis = y0 + scaleY * (barHeight - dataMinY);

                        // add the bar
                        Line barLine = new Line();
                        barLine.Stroke = this.barBrush;
                        barLine.StrokeThickness = lineThickness;
                        barLine.X1 = positionOnAxis;
						barLine.Y1 = y0;
						barLine.X2 = positionOnAxis;
						barLine.Y2 = yOnAxis;
                        this.canvas.Children.Add(barLine);
                    }
                }
            }
        }

		#endregion

		#region Member

		// margins
		private const int MarginLeft = 10;
		private const int MarginRight = 10;
		private const int MarginTop = 5;
		/// <summary>
		/// The 25-unit bottom margin holds the 10-unit notches and the labels below them; these
		/// constants set the plot area in both Render and the click handler.
		/// </summary>
		private const int MarginBottom = 25;
		// histogramViewModel;
        private ApoTomeHistogramViewModel histogramViewModel;
        /// <summary>
        /// These brushes are filled from resources in OnDataContextChanged; Render needs all six
        /// and draws nothing while any of them is null.
        /// </summary>
        private SolidColorBrush barBrush;
        private SolidColorBrush optimumBrush;
        private SolidColorBrush currentBrush;
        private SolidColorBrush borderBrush;
        private SolidColorBrush lineBrush;
        private SolidColorBrush textBrush;
        #endregion
	}
}
