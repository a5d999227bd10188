/*
 * Draws a circular picker for a series of views. Two draggable thumbs on a circle mark the first
 * and last view, and spokes from the centre mark the views between them. Angles are in degrees
 * measured from the bottom of the circle, positive on the right half and negative on the left, so
 * the bottom is 0, the right is 90 and the top is 180. Dragging a thumb projects the mouse onto
 * the circle, rebuilds the spokes and writes FirstAngle or DifferenceAngle back. Setting any of
 * the three properties from outside repositions the thumbs and spokes instead, and the public
 * dragging flag makes those callbacks skip the redraw while a drag handler is writing the same
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Markup;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaktionslogik für Zis3DSeriesControl.xaml
    /// </summary>
    public partial class Zis3DSeriesControl : UserControl
    {
        /// <summary>
        /// Defaults to 2 views, so a fresh control shows only a first and a last line, and each
        /// change runs through OnNumberOfViewsChanged.
        /// </summary>
        public static readonly DependencyProperty NumberOfViewsProperty = DependencyProperty.Register("NumberOfViews", typeof(int), typeof(Zis3DSeriesControl), new UIPropertyMetadata(2, OnNumberOfViewsChanged));
        /// <summary>
        /// Step in degrees between neighbouring lines; its sign also picks the sweep direction used
        /// by GetAngleBetweenLines.
        /// </summary>
        public static readonly DependencyProperty DifferenceAngleProperty = DependencyProperty.Register("DifferenceAngle", typeof(double), typeof(Zis3DSeriesControl), new UIPropertyMetadata(0.0, OnDifferenceAngleChanged));
        public static readonly DependencyProperty FirstAngleProperty = DependencyProperty.Register("FirstAngle", typeof(double), typeof(Zis3DSeriesControl), new UIPropertyMetadata(0.0, OnFirstAngleChanged));

        /// <summary>
        /// Shift between a thumb's point on the circle and its Canvas.Left/Top; the drag-point
        /// properties add the same 7 back to recover that point.
        /// </summary>
        double OFFSET = 7;

        /// <summary>
        /// True only while a drag handler runs, so property writes made there do not trigger the
        /// Set* redraws a second time.
        /// </summary>
        public bool dragging = false;

        /// <summary>
        /// Top-left position for the dragged thumb, already projected onto the circle by
        /// OnMouseMove and read by the drag-delta handlers.
        /// </summary>
        private double m_XPoint;
        private double m_YPoint;

        /// <summary>
        /// Holds only the spokes between the first and last line; line and lastline are not in it,
        /// so ClearLines leaves them on the canvas.
        /// </summary>
        private List<Line> Lines = new List<Line>();

        /// <summary>
        /// Bottom of the circle, the point for angle 0; the centre's Y comes from the canvas height
        /// while the radius comes from its width.
        /// </summary>
        private Point FirstPoint { get { return new Point(canvas.Width / 2, Center.Y + Radius); } }
        private Point FirstDragPoint { get { return new Point(Canvas.GetLeft(thumb) + 7, Canvas.GetTop(thumb) + 7); } }
        private Point LastDragPoint { get { return new Point(Canvas.GetLeft(thumb2) + 7, Canvas.GetTop(thumb2) + 7); } }
        private Point Center { get { return new Point(canvas.Width / 2, canvas.Height / 2); } }
        private double Radius { get { return canvas.Width / 2; } }

        public int NumberOfViews
        {
            get { return (int)GetValue(NumberOfViewsProperty); }
            set { SetValue(NumberOfViewsProperty, value); }
        }
        public double DifferenceAngle
        {
            get { return (double)GetValue(DifferenceAngleProperty); }
            set { SetValue(DifferenceAngleProperty, value); }
        }
        public double FirstAngle
        {
            get { return (double)GetValue(FirstAngleProperty); }
            set { SetValue(FirstAngleProperty, value); }
        }
        private static void OnNumberOfViewsChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            Zis3DSeriesControl zis3dseriescontrol = dependencyObject as Zis3DSeriesControl;
            // Skipped during a drag, because the handler that wrote the property has already drawn
            // the lines.
            if (!zis3dseriescontrol.dragging)
                zis3dseriescontrol.SetNumberOfViews((int)e.NewValue);
        }
        private static void OnDifferenceAngleChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            Zis3DSeriesControl zis3dseriescontrol = dependencyObject as Zis3DSeriesControl;
            if (!zis3dseriescontrol.dragging)
                zis3dseriescontrol.SetDifferenceAngle((double)e.NewValue);
        }
        private static void OnFirstAngleChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            Zis3DSeriesControl zis3dseriescontrol = dependencyObject as Zis3DSeriesControl;
            if (!zis3dseriescontrol.dragging)
                zis3dseriescontrol.SetFirstAngle((double)e.NewValue);
        }

        public Zis3DSeriesControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Puts both thumbs and the ends of both lines on the bottom point, angle 0, so the first
        /// and last line start stacked on each other.
        /// </summary>
        public void OnControlLoad(object sender, RoutedEventArgs e)
        {
            m_XPoint = FirstPoint.X;
            m_YPoint = FirstPoint.Y;

            line.X2 = lastline.X2 = m_XPoint;
            line.Y2 = lastline.Y2 = m_YPoint;

            Canvas.SetLeft(thumb, m_XPoint - OFFSET);
            Canvas.SetTop(thumb, m_YPoint - OFFSET);

            Canvas.SetLeft(thumb2, m_XPoint - OFFSET);
            Canvas.SetTop(thumb2, m_YPoint - OFFSET);
        }
        /// <summary>
        /// Projects the mouse onto the circle by scaling its offset from the centre to the radius.
        /// With a 200 by 200 canvas and the mouse at (150, 100), the offset is (50, 0) and the
        /// ratio is 100 / 50 = 2, which gives the point (200, 100) and a thumb top-left of (193,
        /// 93).
        /// </summary>
        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            double deltaX, deltaY, distance, ratio;
            deltaX = Mouse.GetPosition(canvas).X - canvas.Width / 2;
            deltaY = canvas.Height / 2 - Mouse.GetPosition(canvas).Y;
            distance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
            // At the exact centre there is no direction, so the previous projected point is kept
            // and the division for the ratio is avoided.
            if (distance == 0)
                return;
            ratio = canvas.Width / 2 / distance;
            deltaX *= ratio;
            deltaY *= ratio;

            deltaX += canvas.Width / 2;
            deltaY = canvas.Height / 2 - deltaY;

            m_XPoint = deltaX - OFFSET;
            m_YPoint = deltaY - OFFSET;
        }

        /// <summary>
        /// Places the first thumb at the last projected mouse point rather than using the drag
        /// delta. ReportFirstAngle must run before DrawLinesReduceAngle, because that call reads
        /// FirstAngle.
        /// </summary>
        public void OnLineDragDelta(object sender, DragDeltaEventArgs e)
        {
            dragging = true;

            Canvas.SetLeft(thumb, m_XPoint);
            Canvas.SetTop(thumb, m_YPoint);

            MoveLine(line, FirstDragPoint);

            ClearLines();
            ReportFirstAngle();
            DrawLinesReduceAngle(FirstAngle, DifferenceAngle, NumberOfViews);
            DrawLastLine();

            dragging = false;
        }
        /// <summary>
        /// Moves the second thumb, spreads the middle spokes evenly over the sweep from the first
        /// line to it, and stores the resulting step as DifferenceAngle.
        /// </summary>
        public void OnLineDragDelta2(object sender, DragDeltaEventArgs e)
        {
            dragging = true;

            ClearLines();

            Canvas.SetLeft(thumb2, m_XPoint);
            Canvas.SetTop(thumb2, m_YPoint);

            MoveLine(lastline, LastDragPoint);

            // Read after the second handle moves, so the sweep includes the current drag.
            double anglebeetwenlines = GetAngleBetweenLines();

            DrawLinesInAngleBetweenLines(anglebeetwenlines, DifferenceAngle, NumberOfViews);

            // With a single view there is no step, so DifferenceAngle is forced to 0.
            ReportDifferenceAngle();

            dragging = false;
        }

        /// <summary>
        /// Angle of the second thumb, worked out as in ReportFirstAngle. Fewer than two views yield
        /// 0, which GetAngleBetweenLines reads as a full circle.
        /// </summary>
        private double GetLastAngle()
        {
            if (NumberOfViews < 2)
                return 0;

            double dy, r, asin;
            dy = LastDragPoint.Y - Center.Y;
            r = Radius;
            // A thumb at the bottom gives dy = r and Asin(1) = 90 degrees, so 90 - 90 = 0; at the
            // centre's height dy = 0 gives 90, and at the top dy = -r gives 180.
            asin = 90 - Math.Asin(dy / r) * 180 / Math.PI;

            // Asin only tells height, so the side of the centre decides the sign: the right half
            // is positive, the left half negative.
            if (LastDragPoint.X > Center.X)
                return asin;
            return -asin;
        }
        /// <summary>
        /// Called during a drag, so the dragging flag stops the FirstAngle callback from moving the
        /// thumb back.
        /// </summary>
        private void ReportFirstAngle()
        {
            double dy, r, asin;
            dy = FirstDragPoint.Y - Center.Y;
            r = Radius;
            asin = 90 - Math.Asin(dy / r) * 180 / Math.PI;

            if (FirstDragPoint.X > Center.X)
            {
                FirstAngle = asin;
            }
            else
            {
                FirstAngle = -asin;
            }
        }
        private void ReportDifferenceAngle()
        {
            if (NumberOfViews == 1)
                DifferenceAngle = 0;
        }
        /// <summary>
        /// Counts the intermediate spokes plus the first line, plus the last line when it is
        /// visible; 3 spokes and a visible last line give 5.
        /// </summary>
        private void ReportNumberOfViews()
        {
            if (lastline.Visibility == Visibility.Visible)
            {
                NumberOfViews = Lines.Count + 2;
                return;
            }
            NumberOfViews = Lines.Count + 1;
        }

        /// <summary>
        /// Places the first thumb and line at the given angle, then rebuilds the spokes and the
        /// last line from that angle.
        /// </summary>
        private void SetFirstAngle(double firstangle)
        {
            // For firstangle 90, cos 0 = 1 and sin 0 = 0, so x = r - 7 and y = 7, which puts the
            // thumb's top-left at (Center.X + r - 7, Center.Y - 7), the right edge.
            double
                r = Radius,
                cosw = Math.Cos((firstangle - 90) * Math.PI / 180),
                sinw = Math.Sin((firstangle - 90) * Math.PI / 180),
                x = cosw * r - OFFSET,
                y = sinw * r + OFFSET;

            Canvas.SetLeft(thumb, Center.X + x);
            Canvas.SetTop(thumb, Center.Y - y);

            MoveLine(line, FirstDragPoint);

            // At exactly 0, both thumbs and both lines snap to the bottom point, stacking the last
            // line on the first.
            if (firstangle == 0)
            {
                Canvas.SetLeft(thumb, FirstPoint.X - OFFSET);
                Canvas.SetTop(thumb, FirstPoint.Y - OFFSET);

                MoveLine(line, FirstPoint);

                Canvas.SetLeft(thumb2, FirstPoint.X - OFFSET);
                Canvas.SetTop(thumb2, FirstPoint.Y - OFFSET);

                MoveLine(lastline, FirstPoint);
            }

            ClearLines();

            DrawLinesReduceAngle(firstangle, DifferenceAngle, NumberOfViews);

            DrawLastLine();
        }
        /// <summary>
        /// Redraws the spokes with the new step; if they would wrap the circle,
        /// DrawLinesReduceLines lowers NumberOfViews instead.
        /// </summary>
        private void SetDifferenceAngle(double differenceAngle)
        {
            ClearLines();

            DrawLinesReduceLines(FirstAngle, differenceAngle, NumberOfViews);
            
            DrawLastLine();
        }
        /// <summary>
        /// One view hides the second thumb and the last line. DrawLastLine shows them again for any
        /// higher count, since it sets thumb2 visible and MoveLine sets lastline visible.
        /// </summary>
        private void SetNumberOfViews(int numberOfViews)
        {
            if (numberOfViews == 1)
            {
                thumb2.Visibility = Visibility.Collapsed;
                lastline.Visibility = Visibility.Collapsed;
            }

            ClearLines();

            DrawLinesReduceAngle(FirstAngle, DifferenceAngle, numberOfViews);

            DrawLastLine();
        }

        /// <summary>
        /// Sweep from the first line to the second thumb, from 0 up to below 360 when the step is
        /// non-negative and from 0 down to -360 when it is negative. First 30 and last -60 give
        /// -90, which becomes 270 for a positive step.
        /// </summary>
        private double GetAngleBetweenLines()
        {
            double
                firstangle = FirstAngle,
                lastangle = GetLastAngle();

            // A last angle of exactly 0, which includes the case of fewer than two views, counts
            // as a full circle.
            if (lastangle == 0)
                return 360;

            double angle = lastangle - firstangle;

            if (DifferenceAngle < 0)
            {
                if (angle < 0)
                    return angle;
                return angle - 360;
            }
            else
            {
                if (angle < 0)
                    return angle + 360;
                return angle;
            }
        }

        /// <summary>
        /// Puts the second thumb and last line one DifferenceAngle past the first line (for two
        /// views or no spokes) or past the last spoke. A last spoke at 60 with a step of 30 puts
        /// the thumb at 90, the right edge.
        /// </summary>
        private void DrawLastLine()
        {
            if (NumberOfViews == 1)
                return;

            Line line;
            if (NumberOfViews == 2 || Lines.Count < 1)
                line = this.line;
            else
                line = Lines[Lines.Count - 1];

            // Recovers the reference line's angle from its end point, using the bottom-zero
            // convention of ReportFirstAngle.
            double
                dy = line.Y2 - Center.Y,
                r = Radius,
                asin = 90 - Math.Asin(dy / r) * 180 / Math.PI;

            if (line.X2 < Center.X)
                asin = -asin;

            double
                cosw = Math.Cos((asin + DifferenceAngle - 90) * Math.PI / 180),
                sinw = Math.Sin((asin + DifferenceAngle - 90) * Math.PI / 180),
                x = cosw * Radius,
                y = sinw * Radius;

            // Subtracting OFFSET turns the point on the circle into the thumb's top-left.
            Canvas.SetLeft(thumb2, Center.X + x - OFFSET);
            Canvas.SetTop(thumb2, Center.Y - y - OFFSET);
            thumb2.Visibility = Visibility.Visible;

            MoveLine(lastline, new Point(Center.X + x, Center.Y - y));
        }

        /// <summary>
        /// Runs while the second thumb is dragged; the differenceAngle argument is replaced by the
        /// step computed from the sweep.
        /// </summary>
        private void DrawLinesInAngleBetweenLines(double anglebetweenlines, double differenceAngle, double numberOfViews)
        {
            double
                angle = FirstAngle - 90,
                r = Radius;

            // The sweep is shared by the steps between the views. A sweep of 90 and 4 views give
            // 90 / 3 = 30.
            differenceAngle = anglebetweenlines / (numberOfViews - 1);

            // Two fewer spokes than views, because the first and last line are the ends of the
            // series.
            for (int i = 0; i < numberOfViews - 2; i++)
            {
                angle += differenceAngle;
                double
                    cosw = Math.Cos(angle * Math.PI / 180),
                    sinw = Math.Sin(angle * Math.PI / 180),
                    x = cosw * r,
                    y = sinw * r;

                Lines.Add(DrawLine(Center.X + x, Center.Y - y));
            }

            // Folds the step into the range -180 to 180, so a sweep of 300 with 2 views gives a
            // step of 300, stored as -60.
            if (differenceAngle < -180)
            {
                DifferenceAngle = differenceAngle + 360;
                return;
            }
            else if (differenceAngle > 180)
            {
                DifferenceAngle = differenceAngle - 360;
                return;
            }
            DifferenceAngle = differenceAngle;
        }

        /// <summary>
        /// Draws all the lines and reduces angle that is between them
        /// </summary>
        private void DrawLinesReduceAngle(double firstAngle, double differenceAngle, int numberOfViews)
        {
            // Steps from firstAngle by differenceAngle, adding one spoke per middle view; if the
            // running total would close the circle, it stops and shrinks DifferenceAngle instead.
            double
                angle = firstAngle - 90,
                r = Radius;
            double x, y, cosw, sinw;
            double counter = 0;
            if (numberOfViews > 2)
            {
                for (int i = 0; i < numberOfViews - 2; i++)
                {
                    angle += differenceAngle;
                    counter += differenceAngle;
                    // Stops once one more step would reach a full turn. With a step of 100 and 5
                    // views, the third step brings the counter to 300, which reaches 360 - 100 =
                    // 260.
                    if (counter >= (360 - differenceAngle) || counter <= (-360 - differenceAngle))
                    {
                        // The new step is the sweep minus one old step, divided by the view count;
                        // outside a drag, writing DifferenceAngle runs SetDifferenceAngle, which
                        // clears and redraws the spokes.
                        DifferenceAngle = (GetAngleBetweenLines() - differenceAngle) / numberOfViews; ;
                        return;
                    }
                    cosw = Math.Cos(angle * Math.PI / 180);
                    sinw = Math.Sin(angle * Math.PI / 180);
                    x = cosw * r;
                    y = sinw * r;

                    Lines.Add(DrawLine(Center.X + x, Center.Y - y));
                }
            }

        }
        /// <summary>
        /// Walks the circle like DrawLinesReduceAngle, but when the spokes would close it, it keeps
        /// the step and lowers NumberOfViews.
        /// </summary>
        private void DrawLinesReduceLines(double firstAngle, double differenceAngle, int numberOfViews)
        {
            double
                angle = firstAngle - 90,
                r = Radius;
            double x, y, cosw, sinw;
            double counter = 0;
            if (numberOfViews > 2)
            {
                for (int i = 0; i < numberOfViews - 2; i++)
                {
                    angle += differenceAngle;
                    counter += differenceAngle;
                    if (counter >= (360 - differenceAngle) || counter <= (-360 - differenceAngle))
                    {
                        // Convert.ToInt32 rounds to the nearest integer, with halves going to
                        // even, so a sweep of 300 with a step of 100 gives (300 - 100) / 100 = 2
                        // views; outside a drag the write runs SetNumberOfViews.
                        NumberOfViews = Convert.ToInt32((GetAngleBetweenLines() - differenceAngle) / differenceAngle);
                        return;
                    }
                    cosw = Math.Cos(angle * Math.PI / 180);
                    sinw = Math.Sin(angle * Math.PI / 180);
                    x = cosw * r;
                    y = sinw * r;

                    Lines.Add(DrawLine(Center.X + x, Center.Y - y));
                }
            }
        }

        /// <summary>
        /// Only the far end moves, and the start point is left as it is.
        /// </summary>
        private void MoveLine(Line l, Point end)
        {
            l.X2 = end.X;
            l.Y2 = end.Y;

            l.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// The caller keeps the returned spoke in Lines so that ClearLines can remove it later.
        /// </summary>
        private Line DrawLine(double x2, double y2)
        {
            Line line = new Line();
            line.X1 = Center.X;
            line.Y1 = Center.Y;
            line.X2 = x2;
            line.Y2 = y2;
            
            // FindResource throws if ZisTextBrush is not found along the resource lookup.
            line.Stroke = (Brush)FindResource("ZisTextBrush");
            line.StrokeThickness = 1;

            canvas.Children.Add(line);
            // ZIndex -100 draws the spoke beneath canvas children that keep the default ZIndex of
            // 0.
            System.Windows.Controls.Panel.SetZIndex(line, -100);

            return line;
        }
        /// <summary>
        /// Must run before each redraw, or the old spokes would stay on the canvas next to the new
        /// ones.
        /// </summary>
        private void ClearLines()
        {
            foreach (Line l in Lines)
                canvas.Children.Remove(l);
            Lines.Clear();
        }
    }
}
