/*
 * Draws a round button whose face is either a triangle path or a square polygon, chosen by
 * PolygonForm and switched by the Collapsed flag. Five brush and form dependency properties share
 * the StyleChanged callback, which copies the non-null brushes onto BackgroundGrid, polygon and
 * triangle_path and then calls UpdateCollapsed to rebuild the shape. UpdateCollapsed either
 * rotates the triangle or computes the square's corners from ActualHeight, so the geometry depends
 * on layout having run. OnSizeChanged keeps the control square, clips it to a circle and rebuilds
 * the shape for the new size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = System.Windows.Point;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// PolygonButton, which can be used with different, fixed polygon forms, like rectangle or triangle.
    /// </summary>
    public partial class PolygonButton
    {
        /// <summary>
        /// Background brush.
        /// </summary>
        public static readonly DependencyProperty BackBrushProperty = DependencyProperty.Register(
            nameof(BackBrush),
            typeof(Brush),
            typeof(PolygonButton),
            new PropertyMetadata(
                new SolidColorBrush(Colors.White),
                StyleChanged));

        /// <summary>
        /// Stroke.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke),
            typeof(Brush),
            typeof(PolygonButton),
            new PropertyMetadata(
                new SolidColorBrush(Colors.Black),
                StyleChanged));

        /// <summary>
        /// Fill.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            nameof(Fill),
            typeof(Brush),
            typeof(PolygonButton),
            new PropertyMetadata(
                new SolidColorBrush(Colors.Black),
                StyleChanged));

        /// <summary>
        /// Polygon form.
        /// </summary>
        public static readonly DependencyProperty PolygonFormProperty = DependencyProperty.Register(
            nameof(PolygonForm),
            typeof(polygonform),
            typeof(PolygonButton),
            new PropertyMetadata(
                polygonform.triangleform,
                StyleChanged));

        /// <summary>
        /// Mouse over stroke, when repeatbutton is mouse over.
        /// </summary>
        public static readonly DependencyProperty mouseOverStrokeProperty = DependencyProperty.Register(
            nameof(MouseOverStroke),
            typeof(Brush),
            typeof(PolygonButton),
            new PropertyMetadata(
                new SolidColorBrush(Colors.Red),
                StyleChanged));

        /// <summary>
        /// Triangle / rectangle state.
        /// </summary>
        private bool _collapsed;

        /// <summary>
        /// Lock Style for circular reference.
        /// </summary>
        private bool _lockStyleChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonButton"/> class.
        /// </summary>
        public PolygonButton()
        {
            // The named elements BackgroundGrid, polygon, triangle and triangle_path used below
            // are set by InitializeComponent, so no member that touches them may run before it
            // returns.
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the BackBrush.
        /// </summary>
        public Brush BackBrush
        {
            get
            {
                return (Brush)this.GetValue(BackBrushProperty);
            }

            set
            {
                // SetValue raises StyleChanged only when the value differs from the current one,
                // while the direct assignment below applies the brush either way; bindings and
                // styles bypass this setter and reach the grid only through StyleChanged.
                this.SetValue(BackBrushProperty, value);
                this.BackgroundGrid.Background = value;
            }
        }

        /// <summary>
        /// Gets or sets the style, when repeatbutton mouse overed.
        /// </summary>
        public Brush MouseOverStroke
        {
            get
            {
                return (Brush)this.GetValue(mouseOverStrokeProperty);
            }

            set
            {
                this.SetValue(mouseOverStrokeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the polygon form.
        /// </summary>
        public polygonform PolygonForm
        {
            get
            {
                return (polygonform)GetValue(PolygonFormProperty);
            }

            set
            {
                // A new form goes through StyleChanged, which ends in UpdateCollapsed, so the
                // triangle is shown or hidden and the square rebuilt right away.
                this.SetValue(PolygonFormProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the stroke brush.
        /// </summary>
        public Brush Stroke
        {
            get
            {
                return (Brush)this.GetValue(StrokeProperty);
            }

            set
            {
                this.SetValue(StrokeProperty, value);
                // Only polygon is set here; triangle_path gets the brush through StyleChanged,
                // which SetValue runs when the value changes.
                this.polygon.Stroke = value;
            }
        }

        /// <summary>
        /// Gets or sets the fill brush.
        /// </summary>
        public Brush Fill
        {
            get
            {
                return (Brush)this.GetValue(FillProperty);
            }

            set
            {
                this.SetValue(FillProperty, value);
                // As with Stroke, triangle_path receives the fill only through the StyleChanged
                // callback.
                this.polygon.Fill = value;
            }
        }

        /// <summary>
        /// Gets or sets the collapse state of the polygon/triangle.
        /// </summary>
        public bool Collapsed
        {
            // Collapsed is a plain field rather than a dependency property, so it cannot be bound
            // or styled and raises no callback; the setter rebuilds the shape itself, even when
            // the value is unchanged.
            get => this._collapsed;

            set
            {
                this._collapsed = value;
                this.UpdateCollapsed();
            }
        }

        /// <summary>
        /// Update triangle/rectangle collapse style.
        /// </summary>
        private void UpdateCollapsed()
        {
            // The points are cleared for both forms, so in triangle form the polygon stays empty
            // and only triangle_path is visible.
            this.polygon.Points.Clear();

            // Removes the Line that the collapsed square adds; the loop stops after the first
            // removal because changing Children while enumerating it would throw on the next step,
            // so one Line goes per call, matching the at most one that each call adds.
            foreach (var item in this.BackgroundGrid.Children)
            {
                if (item is Line)
                {
                    this.BackgroundGrid.Children.Remove(item as Line);
                    break;
                }
            }

            if (this.PolygonForm == polygonform.triangleform)
            {
                this.triangle.Visibility = Visibility.Visible;
                if (!this._collapsed)
                {
                    // An existing RotateTransform is reused; its angle changes and its rotation
                    // center follows the current size.
                    if (this.triangle_path.RenderTransform != null &&
                        this.triangle_path.RenderTransform is RotateTransform)
                    {
                        (this.triangle_path.RenderTransform as RotateTransform).Angle = 90f;
                        (this.triangle_path.RenderTransform as RotateTransform).CenterX = this.ActualWidth / 2;
                        (this.triangle_path.RenderTransform as RotateTransform).CenterY = this.ActualHeight / 2;
                        return;
                    }
                    else
                    {
                        this.triangle_path.RenderTransform =
                            new RotateTransform(90, this.ActualWidth / 2, this.ActualHeight / 2);
                    }
                }
                else
                {
                    // When collapsed only the angle returns to 0; the rotation center keeps its
                    // last value, which has no visible effect at 0 degrees.
                    if (this.triangle_path.RenderTransform != null &&
                        this.triangle_path.RenderTransform is RotateTransform)
                    {
                        (this.triangle_path.RenderTransform as RotateTransform).Angle = 0f;
                        return;
                    }
                    else
                    {
                        // First use in the collapsed state: the transform is created unrotated
                        // about the control's center so later calls can reuse it.
                        this.triangle_path.RenderTransform =
                            new RotateTransform(0, this.ActualWidth / 2, this.ActualHeight / 2);
                    }
                }
            }
            else
            {
                // In square form the triangle is hidden and the polygon built below draws the
                // face.
                this.triangle.Visibility = Visibility.Collapsed;

                // The side is the height divided by √2, less 2, so the square's diagonal stays
                // inside the circular clip set in OnSizeChanged: for ActualHeight 40, a = √800 − 2
                // ≈ 26.28 and pm = 20, giving corners from about 6.86 to 33.14 on both axes.
                // Before layout ActualHeight is 0, a is −2 and the square collapses to a point;
                // SizeChanged rebuilds it.
                double a = (Math.Sqrt((this.ActualHeight * this.ActualHeight) / 2)) - 2;
                double pm = this.ActualHeight / 2;

                if (!this._collapsed)
                {
                    // Punkte links oben
                    this.polygon.Points.Add(new Point(pm - (a / 2), pm - (a / 2)));
                    // The remaining corners follow clockwise: top-right, bottom-right,
                    // bottom-left.
                    this.polygon.Points.Add(new Point(pm + (a / 2), pm - (a / 2)));
                    this.polygon.Points.Add(new Point(pm + (a / 2), pm + (a / 2)));
                    this.polygon.Points.Add(new Point(pm - (a / 2), pm + (a / 2)));
                }
                else
                {
                    // Collapsed form: the same square narrowed by 1 on each side horizontally;
                    // with ActualHeight 40, x runs from about 7.86 to 32.14 while y stays 6.86 to
                    // 33.14.
                    this.polygon.Points.Add(new Point(pm - (a / 2) + 1, pm - (a / 2)));
                    this.polygon.Points.Add(new Point(pm + (a / 2) - 1, pm - (a / 2)));
                    this.polygon.Points.Add(new Point(pm + (a / 2) - 1, pm + (a / 2)));
                    this.polygon.Points.Add(new Point(pm - (a / 2) + 1, pm + (a / 2)));

                    {
                        // Add Line after polygon, because of Polygon fill.
                        var line = new Line();
                        this.BackgroundGrid.Children.Add(line);
                        line.X1 = pm - (a / 2) + 1;
                        line.X2 = pm + (a / 2) - 1;
                        // The line spans the narrowed width 2 units above the bottom edge; with
                        // ActualHeight 40 it lies at y ≈ 31.14.
                        line.Y1 = pm + (a / 2) - 2;
                        line.Y2 = pm + (a / 2) - 2;
                        // Stroke is copied at this moment; a later Stroke change reaches the Line
                        // only because UpdateStyle calls UpdateCollapsed, which replaces it.
                        line.Stroke = this.Stroke;
                    }
                }
            }
        }

        /// <summary>
        /// Triggered when size of PolygonButton changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Argumente.</param>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Forces Width to the actual height so the control stays square; the new Width can
            // raise SizeChanged again, and this check stops the repeat once both match.
            if (this.Width != this.ActualHeight)
            {
                this.Width = this.ActualHeight;
            }

            // Clips the control to a circle of diameter ActualHeight centered in the square; the
            // height serves for both axes because the width is forced to match it.
            this.Clip = new EllipseGeometry(
                new Point(
                    this.ActualHeight / 2,
                    this.ActualHeight / 2),
                this.ActualHeight / 2,
                this.ActualHeight / 2);

            if (this.PolygonForm == polygonform.rectangleform)
            {
                this.polygon.Points.Clear();
            }

            // Rebuilds the shape, as the square corners and, when not collapsed, the triangle's
            // rotation center come from the current size.
            this.UpdateCollapsed();
        }

        /// <summary>
        /// Triggered when style changed.
        /// </summary>
        /// <param name="d">Triggered DepedencyObject which contains StyleChange event.</param>
        /// <param name="e">Property changed arguments.</param>
        private static void StyleChanged(
             DependencyObject d,
             DependencyPropertyChangedEventArgs e)
        {
            // Shared callback of all five registered properties; the cast holds because each is
            // registered with PolygonButton as owner.
            var thisControl = (PolygonButton)d;
            thisControl.UpdateStyle();
        }

        /// <summary>
        /// Updates control style.
        /// </summary>
        private void UpdateStyle()
        {
            // While _lockStyleChanged is true no change is applied at all, including the shape
            // rebuild.
            if (this._lockStyleChanged)
            {
                return;
            }

            // A null brush leaves the element's current brush in place rather than clearing it.
            if (this.BackBrush != null)
            {
                // Each assignment happens only when the brush object differs; the comparison is by
                // reference, not by color.
                if (this.BackgroundGrid.Background != this.BackBrush)
                {
                    this.BackgroundGrid.Background = this.BackBrush;
                }
            }

            if (this.Stroke != null)
            {
                if (this.polygon.Stroke != this.Stroke)
                {
                    this.polygon.Stroke = this.Stroke;
                }

                // The stroke goes to both shapes, so switching PolygonForm shows the same colors
                // without another update.
                if (this.triangle_path.Stroke != this.Stroke)
                {
                    this.triangle_path.Stroke = this.Stroke;
                }
            }

            if (this.Fill != null)
            {
                if (this.polygon.Fill != this.Fill)
                {
                    this.polygon.Fill = this.Fill;
                }

                if (this.triangle_path.Fill != this.Fill)
                {
                    this.triangle_path.Fill = this.Fill;
                }
            }

            // Rebuilding last means every property change, PolygonForm included, re-evaluates the
            // form and the Collapsed state.
            this.UpdateCollapsed();
        }
    }
}
