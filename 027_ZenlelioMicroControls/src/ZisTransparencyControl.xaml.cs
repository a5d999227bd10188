/*
 * Draws an editable transfer curve on a canvas and lets the user drag its two corner points.
 * Threshold sets where the curve leaves the baseline, Ramp sets the horizontal length of the rise,
 * and Maximum sets the height it reaches, all in percent of the plot area. DrawPolygon rebuilds
 * the filled polygon and two square thumbs from these values. Property changes trigger a redraw
 * only while no drag is running; during a drag the mouse handlers set the values and redraw
 * themselves.
 */
namespace Zenlelio.Micro.Controls
{
	using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for ZisTransparencyControl.xaml
    /// </summary>

    public partial class ZisTransparencyControl : UserControl
    {
        /// <summary>
        /// These are the shapes currently on the canvas; each redraw removes them and adds new
        /// ones.
        /// </summary>
        Polygon p;
        Rectangle thresholdRectangle, rampMaximumRectangle;

        public static readonly DependencyProperty ThresholdProperty = DependencyProperty.Register("Threshold", typeof(double), typeof(ZisTransparencyControl),
            new UIPropertyMetadata(21.0, new PropertyChangedCallback(OnThresholdChanged)));

        public double Threshold
        {
            get
            {
                return (double)GetValue(ThresholdProperty);
            }
            set
            {
                SetValue(ThresholdProperty, value);
            }
        }

        public static readonly DependencyProperty RampProperty = DependencyProperty.Register("Ramp", typeof(double), typeof(ZisTransparencyControl),
            new UIPropertyMetadata(50.0, new PropertyChangedCallback(OnRampChanged)));

        public double Ramp
        {
            get
            {
                return (double)GetValue(RampProperty);
            }
            set
            {
                SetValue(RampProperty, value);
            }
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(ZisTransparencyControl),
            new UIPropertyMetadata(35.5, new PropertyChangedCallback(OnMaximumChanged)));

        public double Maximum
        {
            get
            {
                return (double)GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }

        private static void OnThresholdChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ZisTransparencyControl c = dependencyObject as ZisTransparencyControl;
            // During a drag, ControlMouseMove redraws after setting the values, so the callback
            // skips its own redraw then.
            if (c.dragMode == zisTransparencyControlMouseDrag.mouseDragNothing)
                c.SetThreshold((double)e.NewValue, (double)e.OldValue);
        }

        private static void OnRampChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ZisTransparencyControl c = dependencyObject as ZisTransparencyControl;
            if (c.dragMode == zisTransparencyControlMouseDrag.mouseDragNothing)
                c.SetRamp((double)e.NewValue, (double)e.OldValue);
        }

        private static void OnMaximumChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ZisTransparencyControl c = dependencyObject as ZisTransparencyControl;
            if (c.dragMode == zisTransparencyControlMouseDrag.mouseDragNothing)
                c.SetMaximum((double)e.NewValue, (double)e.OldValue);
        }

        public enum zisTransparencyControlMouseDrag
        {
            mouseDragNothing, mouseDragThreshold, mouseDragRampMaximum
        }


        public bool dragging;
        /// <summary>
        /// This is chosen on button down and reset on button up; mouseDragNothing means no drag is
        /// running.
        /// </summary>
        public zisTransparencyControlMouseDrag dragMode;
        /// <summary>
        /// This is the inset on every side as a fraction of the canvas width, and it is also half
        /// the thumb size.
        /// </summary>
        double borderRatio = 0.03;

        public ZisTransparencyControl()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            DrawPolygon();
        }

        /// <summary>
        /// The new and old values are not used; the curve is redrawn from the current properties.
        /// </summary>
        private void SetThreshold(double value, double old)
        {
            DrawPolygon();
        }

        private void SetRamp(double value, double old)
        {
            DrawPolygon();
        }

        private void SetMaximum(double value, double old)
        {
            DrawPolygon();
        }

        private void DrawPolygon()
        {
            double x1, y1, x2;
            // On a 200 by 100 canvas the inset is 6, leaving a 188 by 88 plot area; the vertical
            // inset also comes from the width.
            double BorderInWidth = canvas.ActualWidth * borderRatio;
            double width = canvas.ActualWidth - 2.0 * BorderInWidth;
            double height = canvas.ActualHeight - 2.0 * BorderInWidth;
            // gates
            x1 = Threshold * width * 0.01 + BorderInWidth;
            y1 = (1.0 - (Maximum * 0.01)) * height + BorderInWidth;
            // With the defaults, x1 = 21% of 188 + 6 = 45.48, y1 = 0.645 × 88 + 6 = 62.76 and x2 =
            // 45.48 + 94 = 139.48.
            x2 = (Ramp * width * 0.01) + x1;
            canvas.Children.Remove(p);
            canvas.Children.Remove(thresholdRectangle);
            canvas.Children.Remove(rampMaximumRectangle);
            p = new Polygon();
            // The outline starts left of the canvas on the baseline, runs to the threshold point
            // and rises to the maximum point. It then goes past the right edge and back below the
            // canvas, so the fill covers the area under the curve.
            p.Points.Add(new Point(-10, BorderInWidth + height));
            p.Points.Add(new Point(x1, BorderInWidth + height));
            p.Points.Add(new Point(x2, y1));
            p.Points.Add(new Point(canvas.ActualWidth + 50, y1));
            p.Points.Add(new Point(canvas.ActualWidth + 50, canvas.ActualHeight + 10));
            p.Points.Add(new Point(-10, canvas.ActualHeight + 10));

            // FindResource throws if the key is not found in the resource lookup.
            p.Stroke = (Brush)this.FindResource("B05");
            p.StrokeThickness = 0.75;
            p.Fill = (Brush)this.FindResource("B13");

            // The negative z-index keeps the polygon below children left at the default of 0,
            // including both thumbs.
            Panel.SetZIndex(p, -100);
            // drag thumbs
            thresholdRectangle = new Rectangle();
            rampMaximumRectangle = new Rectangle();
            // The left and top margins place the square on the canvas: left is x1 minus the inset
            // and top is height, which centers the thumb on the point (x1, baseline).
            thresholdRectangle.Margin = new Thickness(x1 - BorderInWidth, height, x1 + BorderInWidth, height + 2.0 * BorderInWidth);
            thresholdRectangle.Width = 2.0 * BorderInWidth;
            thresholdRectangle.Height = 2.0 * BorderInWidth;
            thresholdRectangle.Fill = (Brush)this.FindResource("B05");

            // This square is centered on the corner point (x2, y1).
            rampMaximumRectangle.Margin = new Thickness(x2 - BorderInWidth, y1 - BorderInWidth, x2 + BorderInWidth, y1 + BorderInWidth);
            rampMaximumRectangle.Width = 2.0 * BorderInWidth;
            rampMaximumRectangle.Height = 2.0 * BorderInWidth;
            rampMaximumRectangle.Fill = (Brush)this.FindResource("B05");

            canvas.Children.Add(p);
            canvas.Children.Add(thresholdRectangle);
            canvas.Children.Add(rampMaximumRectangle);
        }

        private void ControlMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            double x1, y1, x2;
            double BorderInWidth = canvas.ActualWidth * borderRatio;
            double width = canvas.ActualWidth - 2.0 * BorderInWidth;
            double height = canvas.ActualHeight - 2.0 * BorderInWidth;
            // The return comes before the capture, so a too-small canvas never holds the mouse or
            // sets a drag mode.
            if ((width < 1) || (height < 1))
                return;

            // Capture keeps move and up events arriving even when the pointer leaves the control.
            CaptureMouse();
            x1 = Threshold * width * 0.01 + BorderInWidth;
            y1 = (1.0 - (Maximum * 0.01)) * height + BorderInWidth;
            x2 = (Ramp * width * 0.01) + x1;

            double xKathete, yKathete, xHypo, yHypo;
            xKathete = e.GetPosition(canvas).X - x1;
            yKathete = e.GetPosition(canvas).Y - height - BorderInWidth;

            xHypo = e.GetPosition(canvas).X - x2;
            yHypo = e.GetPosition(canvas).Y - y1;
            // The nearer point wins, and a tie goes to the threshold. In the example, a click at
            // (50, 90) is about 6 from (45.48, 94) and far from (139.48, 62.76), so the threshold
            // is dragged.
            if (Math.Sqrt(xKathete * xKathete + yKathete * yKathete) > Math.Sqrt(xHypo * xHypo + yHypo * yHypo))
                dragMode = zisTransparencyControlMouseDrag.mouseDragRampMaximum;
            else
                dragMode = zisTransparencyControlMouseDrag.mouseDragThreshold;

        }

        private void ControlMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            ReleaseMouseCapture();
            // With the drag mode reset, property changes from outside redraw the curve again.
            dragMode = zisTransparencyControlMouseDrag.mouseDragNothing;
        }

        private void ControlMouseMove(object sender, MouseEventArgs e)
        {
            double x, y;
            double BorderInWidth = canvas.ActualWidth * borderRatio;
            double width = canvas.ActualWidth - 2.0 * BorderInWidth;
            double height = canvas.ActualHeight - 2.0 * BorderInWidth;

            if ((width < 1) || (height < 1))
                return;

            if (dragMode == zisTransparencyControlMouseDrag.mouseDragRampMaximum)
            {
                // This is the vertical fraction measured upward from the baseline; it is clamped
                // to 0..1 and stored as Maximum.
                y = 1.0 - ((e.GetPosition(canvas).Y - BorderInWidth) / height);
                x = (e.GetPosition(canvas).X - BorderInWidth) / width - (Threshold * 0.01);
                if (y < 0)
                    y = 0;
                if (y > 1.0)
                    y = 1.0;
                // Ramp is limited so that threshold plus ramp stays within the plot. With
                // Threshold 21, X = 200 gives 194/188 − 0.21 ≈ 0.82, which is cut to 0.79, so Ramp
                // becomes 79.
                if ((x + Threshold * 0.01) > 1)
                    x = 1 - (Threshold * 0.01);
                if (x < 0)
                    x = 0;
                Ramp = x * 100.0;
                Maximum = y * 100.0;
                DrawPolygon();
                e.Handled = true;
            }
            if (dragMode == zisTransparencyControlMouseDrag.mouseDragThreshold)
            {
                // Threshold follows the pointer's horizontal fraction of the plot, clamped to
                // 0..100 percent.
                x = (e.GetPosition(canvas).X - BorderInWidth) / width;
                if (x > 1)
                    x = 1;
                if (x < 0)
                    x = 0;
                Threshold = x * 100.0;
                e.Handled = true;
                DrawPolygon();
            }
        }
    }
}
