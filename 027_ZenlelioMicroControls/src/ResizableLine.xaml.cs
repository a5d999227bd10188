/*
 * Draws a line on a canvas with a grip at each end, and lets the user drag a grip to resize the
 * line symmetrically about its midpoint or drag the line itself to move it. Position1 and
 * Position2 hold the drawn end points, and every property change funnels through UpdateStyle.
 * UpdateStyle copies the points into Line2, recomputes angle and length in CalCurrentAngle, and
 * then re-places the grips with UpdateGripButtons unless a grip drag is in progress. During a grip
 * drag, Resize moves the grips first and SetLinePosition derives the end points back from them.
 * After a resize or move, an attached PosObject receives the midpoint, length and angle in
 * degrees.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// Interaction logic for ResizableLine.xaml
	/// </summary>
	public partial class ResizableLine : Canvas,
        IResizable
	{
		/// <summary>
		/// Optional receiver; when null, resizing and moving only change this control.
		/// </summary>
		public IPosition PosObject;

		/// <summary>
		/// True only while Resize runs, so the UpdateStyle calls triggered by the Position setters
		/// skip re-placing the grips the user is dragging.
		/// </summary>
		private bool fromResize;
		/// <summary>
		/// Last mouse point of a body drag; each move advances it by that move's delta, so the next
		/// move measures only new motion.
		/// </summary>
		private Point mouseStartPoint;
		private bool ResizeStarted;
		/// <summary>
		/// Direction in degrees and end-to-end distance, both written by CalCurrentAngle and read
		/// by UpdateGripButtons; a zero-length line leaves their previous values in place.
		/// </summary>
		private double currentAngle;
		private double LineLength;

		public ResizableLine()
		{
			// UpdateStyle touches the named XAML parts, so it must run after InitializeComponent.
			InitializeComponent();

			this.UpdateStyle();
			this.GripButtonLeft.ConnectParent(this);
			this.GripButtonRight.ConnectParent(this);

			fromResize = false;
		}

		#region Resize Grip Size

		/// <summary>
		/// Defaults to 8; a change re-runs UpdateStyle, which resizes both grips and re-places
		/// them.
		/// </summary>
		public static readonly DependencyProperty ResizeGripSizeProperty = DependencyProperty.Register("ResizeGripSize"
				, typeof(double), typeof(ResizableLine), new UIPropertyMetadata((double)8, new PropertyChangedCallback(ResizableLine.StyleChanged)));

		/// <summary>
		/// Gets/sets the size of the resize grips at the ends of the line.
		/// This is a dependency property.
		/// </summary>
		public double ResizeGripSize
		{
			get { return (double)GetValue(ResizeGripSizeProperty); }
			set
			{
				SetValue(ResizeGripSizeProperty, value);
				this.UpdateStyle();
			}
		}

		#endregion Resize Grip Size

		#region Thumb Template

		/// <summary>
		/// Both end points default to (0,0), so a new line has zero length until they are set.
		/// </summary>
		public static readonly DependencyProperty Position1Property = DependencyProperty.Register("Position1",
				typeof(Point), typeof(ResizableLine), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

		public static readonly DependencyProperty Position2Property = DependencyProperty.Register("Position2",
				typeof(Point), typeof(ResizableLine), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

		public static readonly DependencyProperty StrokeBrushProperty = DependencyProperty.Register("StrokeBrush",
				typeof(Brush), typeof(ResizableLine), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

		public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness",
				typeof(double), typeof(ResizableLine), new UIPropertyMetadata((double)1, new PropertyChangedCallback(StyleChanged)));

		public Brush StrokeBrush
		{
			get { return (Brush)GetValue(StrokeBrushProperty); }
			set
			{
				SetValue(StrokeBrushProperty, value);
				this.UpdateStyle();
			}
		}

		public double StrokeThickness
		{
			get { return (double)GetValue(StrokeThicknessProperty); }
			set
			{
				SetValue(StrokeThicknessProperty, value);
				this.UpdateStyle();
			}
		}

		/// <summary>
		/// Gets/sets the first end point of the line on the surface.
		/// This is a dependency property.
		/// </summary>
		public Point Position1
		{
			get { return (Point)GetValue(Position1Property); }
			set
			{
				// SetValue already raises StyleChanged when the value differs, so UpdateStyle can
				// run twice per set.
				SetValue(Position1Property, value);
				this.UpdateStyle();
			}
		}

		/// <summary>
		/// Gets/sets the second end point of the line on the surface.
		/// This is a dependency property.
		/// </summary>
		public Point Position2
		{
			get { return (Point)GetValue(Position2Property); }
			set
			{
				SetValue(Position2Property, value);
				this.UpdateStyle();
			}
		}

		#endregion Thumb Template

		public void StartResize()
		{
		}

		public void EndResize()
		{
		}

		public void Resize(Point Diff, GripButtonPosition pos)
		{
			// If the mouse is outside this control's bounds, the drag step is ignored and nothing
			// moves.
			Point MouseEvent = Mouse.GetPosition(this);

			if ((MouseEvent.X < 0) || (MouseEvent.X > this.ActualWidth) || (MouseEvent.Y < 0) || (MouseEvent.Y > this.ActualHeight))
			{
				return;
			}

			// The dragged grip moves by Diff and the opposite grip by -Diff, so the midpoint stays
			// fixed while both ends grow or shrink; dragging the left grip right by 5 moves the
			// right grip left by 5.
			if (pos == GripButtonPosition.gripButtonPositionLeftMiddle)
			{
				Canvas.SetLeft(GripButtonLeft, Canvas.GetLeft(GripButtonLeft) + Diff.X);
				Canvas.SetTop(GripButtonLeft, Canvas.GetTop(GripButtonLeft) + Diff.Y);

				Canvas.SetLeft(GripButtonRight, Canvas.GetLeft(GripButtonRight) - Diff.X);
				Canvas.SetTop(GripButtonRight, Canvas.GetTop(GripButtonRight) - Diff.Y);
			}
			else
			{
				Canvas.SetLeft(GripButtonRight, Canvas.GetLeft(GripButtonRight) + Diff.X);
				Canvas.SetTop(GripButtonRight, Canvas.GetTop(GripButtonRight) + Diff.Y);

				Canvas.SetLeft(GripButtonLeft, Canvas.GetLeft(GripButtonLeft) - Diff.X);
				Canvas.SetTop(GripButtonLeft, Canvas.GetTop(GripButtonLeft) - Diff.Y);
			}

			fromResize = true;

			this.SetLinePosition();

			if (PosObject != null)
			{
				// The midpoint is Position1 plus half the difference; ends (8,0) and (12,0) give
				// (10,0).
				PosObject.SetScanFieldPosition(new Point((this.Position2.X - this.Position1.X) / 2 + this.Position1.X,
					(this.Position2.Y - this.Position1.Y) / 2 + this.Position1.Y));

				this.CalCurrentAngle();
				double x = this.Position2.X - this.Position1.X;
				double y = this.Position2.Y - this.Position1.Y;
				PosObject.SetScanFieldWidth(System.Math.Sqrt(x * x + y * y));
				this.PosObject.SetScanFieldAngle(currentAngle);
			}

			fromResize = false;
		}

		private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ResizableLine)d).UpdateStyle();
		}

		private void UpdateStyle()
		{
			this.GripButtonLeft.Width = this.ResizeGripSize;
			this.GripButtonLeft.Height = this.ResizeGripSize;

			this.GripButtonRight.Width = this.ResizeGripSize;
			this.GripButtonRight.Height = this.ResizeGripSize;

			try
			{
				Line2.X1 = this.Position1.X;
				Line2.Y1 = this.Position1.Y;
				Line2.X2 = this.Position2.X;
				Line2.Y2 = this.Position2.Y;
			}
			catch
			{ }

			// StrokeBrush is copied only when set; otherwise Line2 keeps its current stroke.
			if(StrokeBrush != null)
				Line2.Stroke = StrokeBrush.Clone(); 
			Line2.StrokeThickness = this.StrokeThickness;

			this.CalCurrentAngle();

			if (fromResize == false)
			{
				this.UpdateGripButtons();
			}
		}

		private void UpdateGripButtons()
		{
			double angle = 0;
			// Each grip center sits ResizeGripSize beyond its line end along the line, the right
			// grip at currentAngle and the left at currentAngle + 180. With ends (8,0) and (12,0)
			// and size 8, length is 2 + 8 = 10 and the right grip center is (20,0).
			double length = LineLength / 2 + this.ResizeGripSize;
			angle = 2 * System.Math.PI * currentAngle / 360;
			double y = length * System.Math.Sin(angle);
			double x = length * System.Math.Cos(angle);

			x += this.Position1.X + (this.Position2.X - this.Position1.X) / 2;
			y += this.Position1.Y + (this.Position2.Y - this.Position1.Y) / 2;

			// Canvas.SetLeft and SetTop place the top-left corner, so half the grip size is
			// subtracted to center it; in the example the right grip lands at left 16, top -4.
			x -= this.ResizeGripSize / 2;
			y -= this.ResizeGripSize / 2;

			Canvas.SetLeft(GripButtonRight, x);
			Canvas.SetTop(GripButtonRight, y);

			angle = 2 * System.Math.PI * (currentAngle + 180) / 360;
			y = length * System.Math.Sin(angle);
			x = length * System.Math.Cos(angle);

			x += this.Position1.X + (this.Position2.X - this.Position1.X) / 2;
			y += this.Position1.Y + (this.Position2.Y - this.Position1.Y) / 2;

			x -= this.ResizeGripSize / 2;
			y -= this.ResizeGripSize / 2;
			Canvas.SetLeft(GripButtonLeft, x);
			Canvas.SetTop(GripButtonLeft, y);
		}


		private void OnControlLoaded(object sender, System.EventArgs e)
		{
			this.CalCurrentAngle();
			this.UpdateGripButtons();
		}

		private void SetLinePosition()
		{
			double x1 = Canvas.GetLeft(GripButtonLeft) + ResizeGripSize / 2;
			double y1 = Canvas.GetTop(GripButtonLeft) + ResizeGripSize / 2;
			double x2 = Canvas.GetLeft(GripButtonRight) + ResizeGripSize / 2;
			double y2 = Canvas.GetTop(GripButtonRight) + ResizeGripSize / 2;

			// line formula
			double m = (y2 - y1) / (x2 - x1);

			// length and height are the X and Y parts of a ResizeGripSize-long step along the
			// line, so each end is pulled inward from its grip center by the grip size, and a
			// vertical line steps only in Y. Grips centered at (0,0) and (20,0) with size 8 give
			// ends (8,0) and (12,0), the inverse of UpdateGripButtons.
			double length = (x1 == x2) ? 0 : System.Math.Sqrt(ResizeGripSize * ResizeGripSize / (m * m + 1));
			double height = (x1 == x2) ? System.Math.Sign(y2 - y1) * ResizeGripSize : m * length;

			Point New1, New2;

			if (x1 <= x2)
			{
				New1 = new Point(x1 + length, y1 + height);
				New2 = new Point(x2 - length, y2 - height);

				// If the inward steps cross over in both X and Y, the line collapses to the
				// midpoint of the grips.
				if ((New1.X > New2.X) && (New1.Y > New2.Y))
				{
					this.Position1 = new Point((x1 + x2) / 2, (y1 + y2) / 2);
					this.Position2 = this.Position1;
				}
				else
				{
					this.Position1 = New1;
					this.Position2 = New2;
				}
			}
			else
			{
				// The left grip lies right of the right grip, so the inward steps are applied with
				// opposite signs.
				New1 = new Point(x1 - length, y1 - height);
				New2 = new Point(x2 + length, y2 + height);

				if ((New2.X > New1.X) || (New2.Y > New1.Y))
				{
					this.Position1 = new Point((x2 - x1) / 2, System.Math.Abs((y1 - y2) / 2));
					this.Position2 = this.Position1;
				}
				else
				{
					this.Position1 = New1;
					this.Position2 = New2;
				}
				this.Position1 = New1;
				this.Position2 = New2;

			}
		}


		/// <summary>
		/// Turns the direction from Position1 to Position2 into degrees via the arcsine of
		/// dy/length, then fixes the quadrant: dx &gt; 0 with dy &lt;= 0 adds 360, and dx &lt;= 0
		/// reflects to 180 minus the arcsine. For example, (1,-1) gives -45 + 360 = 315, (-1,0)
		/// gives 180, and (1,0) gives 360, which places grips the same as 0.
		/// </summary>
		private void CalCurrentAngle()
		{
			double x = this.Position2.X - this.Position1.X;
			double y = this.Position2.Y - this.Position1.Y;
			LineLength = System.Math.Sqrt(y * y + x * x);

			if (LineLength <= 0) return;
			// Asin is defined only on [-1, 1]; outside it the previous angle is kept.
			if (((y / LineLength) > 1) || ((y / LineLength) < -1)) return;

			currentAngle = System.Math.Asin(y / LineLength);
			currentAngle = 360 * currentAngle / (2 * System.Math.PI);

			if (x > 0)
			{
				if (y > 0)
				{
					return;
				}
				else
				{
					currentAngle = 360 + currentAngle;
					return;
				}
			}
			else
			{
				if (y > 0)
				{
					currentAngle = 180 - currentAngle;
					return;
				}
				else
				{
					currentAngle = 180 - currentAngle;
					return;
				}
			}
		}


		private void ControlMouseMove(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Starts a body drag and captures the mouse, so later moves and the button-up reach the
		/// sender even when the pointer leaves it.
		/// </summary>
		private void LineMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Point p = e.GetPosition(this);

			this.mouseStartPoint = p;
			ResizeStarted = true;
			var s = sender as UIElement;
			s.CaptureMouse();
		}

		private void LineMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Releases capture and ends the drag; EndResize is empty in this class.
			var s = sender as UIElement;
			s.ReleaseMouseCapture();
			ResizeStarted = false;

			EndResize();
		}

		private void LineMouseMove(object sender, MouseEventArgs e)
		{
			if (ResizeStarted == true)
			{
				Point p = e.GetPosition(this);
				if ((p.X < 0) || (p.X > this.ActualWidth) || (p.Y < 0) || (p.Y > this.ActualHeight))
				{
					return;
				}
				// Both end points shift by the delta since the last move; the Position setters
				// redraw Line2 and re-place the grips. Moves outside the bounds are dropped,
				// leaving the line at its last in-bounds place.
				double x = p.X - mouseStartPoint.X;
				double y = p.Y - mouseStartPoint.Y;

				Point New1 = this.Position1;
				Point New2 = this.Position2;

				New1.X += x;
				New1.Y += y;

				New2.X += x;
				New2.Y += y;

				this.mouseStartPoint.X += x;
				this.mouseStartPoint.Y += y;

				this.Position1 = New1;
				this.Position2 = New2;

				this.CalCurrentAngle();

				this.UpdateGripButtons();

				if (PosObject != null)
				{
					// Reports the same midpoint, length and angle that Resize reports.
					PosObject.SetScanFieldPosition(new Point((this.Position2.X - this.Position1.X) / 2 + this.Position1.X,
						(this.Position2.Y - this.Position1.Y) / 2 + this.Position1.Y));

					x = this.Position2.X - this.Position1.X;
					y = this.Position2.Y - this.Position1.Y;
					PosObject.SetScanFieldWidth(System.Math.Sqrt(x * x + y * y));
					this.PosObject.SetScanFieldAngle(currentAngle);
				}
			}
		}
	}
}
