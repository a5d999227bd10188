/*
 * Draws a spectrum as one polyline directly in the series' own render pass. Data supplies the
 * points, and the four Minimum/Maximum properties set the window that is stretched over the
 * control's size. GetGeometry culls points outside that window and skips vertices within half a
 * pixel of the previous one. A cached frozen Pen is rebuilt after Foreground or StrokeThickness
 * change, and a weak collection listener repaints when the Data list itself is edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Represents the spectrum curve series that features automatic simplification and culling
    /// of the rendered data.
    /// </summary>
    internal class SpectrumSeries : LineSeries
    {
        /// <summary>
        /// Identifies the <see cref="Data"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data",
            typeof(IList<Point>), typeof(SpectrumSeries), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                OnDataChanged));
        /// <summary>
        /// Identifies the <see cref="StrokeThickness"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness",
            typeof(double), typeof(SpectrumSeries), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender,
                ResetPen));
        /// <summary>
        /// Identifies the <see cref="MaximumWavelength"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumWavelengthProperty = DependencyProperty.Register("MaximumWavelength",
            typeof(double), typeof(SpectrumSeries), new FrameworkPropertyMetadata(double.NaN,
                FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Identifies the <see cref="MinimumWavelength"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinimumWavelengthProperty = DependencyProperty.Register("MinimumWavelength",
            typeof(double), typeof(SpectrumSeries), new FrameworkPropertyMetadata(double.NaN,
                FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Identifies the <see cref="MaximumIntensity"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumIntensityProperty = DependencyProperty.Register("MaximumIntensity",
            typeof(double), typeof(SpectrumSeries), new FrameworkPropertyMetadata(double.NaN,
                FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Identifies the <see cref="MinimumIntensity"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinimumIntensityProperty = DependencyProperty.Register("MinimumIntensity",
            typeof(double), typeof(SpectrumSeries), new FrameworkPropertyMetadata(0.0,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gives Foreground a change callback for this type, so a new brush also clears the cached
        /// pen.
        /// </summary>
        static SpectrumSeries()
        {
            Control.ForegroundProperty.OverrideMetadata(typeof(SpectrumSeries),
                new FrameworkPropertyMetadata(ResetPen));
        }

        /// <summary>
        /// Routes CollectionChanged of the current Data list to InvalidateVisual through
        /// CollectionChangedEventManager, so the list holds no strong reference back to this
        /// series.
        /// </summary>
        private readonly WeakEventListener<System.Collections.Specialized.NotifyCollectionChangedEventArgs> dataListener;

        /// <summary>
        /// Built lazily by the Pen property; null means it must be rebuilt on the next read.
        /// </summary>
        private Pen pen;

        /// <summary>
        /// Creates a new instance of the <see cref="SpectrumSeries"/> class.
        /// </summary>
        public SpectrumSeries()
        {
            // Any change inside the list, even outside the visible window, redraws the whole
            // curve.
            dataListener = new WeakEventListener<System.Collections.Specialized.NotifyCollectionChangedEventArgs>(
                (sender, e) => InvalidateVisual());
        }

        /// <summary>
        /// Gets or sets the maximum intensity to be considered for rendering the series.
        /// If set to <see cref="double.NaN"/>,
        /// the maximum value of <see cref="Data"/> in the Y-dimension is used.
        /// The property is not animatable.
        /// </summary>
        public double MaximumIntensity
        {
            get { return (double)GetValue(MaximumIntensityProperty); }
            set { SetValue(MaximumIntensityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum intensity to be considered for rendering the series.
        /// If set to <see cref="double.NaN"/>,
        /// the minimum value of <see cref="Data"/> in the Y-dimension is used.
        /// The property is not animatable.
        /// </summary>
        public double MinimumIntensity
        {
            // The default is 0, not NaN, so unless this is set to NaN the baseline is zero and
            // points with negative intensity are culled.
            get { return (double)GetValue(MinimumIntensityProperty); }
            set { SetValue(MinimumIntensityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the maximum wavelength to be considered for rendering the series.
        /// If set to <see cref="double.NaN"/>,
        /// the maximum value of <see cref="Data"/> in the X-dimension is used.
        /// The property is not animatable.
        /// </summary>
        public double MaximumWavelength
        {
            get { return (double)GetValue(MaximumWavelengthProperty); }
            set { SetValue(MaximumWavelengthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum wavelength to be considered for rendering the series.
        /// If set to <see cref="double.NaN"/>,
        /// the minimum value of <see cref="Data"/> in the X-dimension is used.
        /// The property is not animatable.
        /// </summary>
        public double MinimumWavelength
        {
            get { return (double)GetValue(MinimumWavelengthProperty); }
            set { SetValue(MinimumWavelengthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the thickness of the line in pixels.
        /// The property is not animatable.
        /// </summary>
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>
        /// Gets or sets the spectrum displayed in the series.
        /// The property is not animatable.
        /// </summary>
        public IList<Point> Data
        {
            get { return (IList<Point>)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        /// <summary>
        /// Gets the actual minimum wavelength that is rendered.
        /// </summary>
        protected double ActualMinimumWavelength
        {
            get
            {
                double min = MinimumWavelength;
                // Takes the first point's X, which is the smallest only if Data is sorted by
                // wavelength; the maximum likewise takes the last point.
                if (double.IsNaN(min) && HasData)
                    min = Data[0].X;
                return min;
            }
        }

        /// <summary>
        /// Gets the actual maximum wavelength that is rendered.
        /// </summary>
        protected double ActualMaximumWavelength
        {
            get
            {
                double max = MaximumWavelength;
                if (double.IsNaN(max) && HasData)
                    max = Data[Data.Count - 1].X;
                return max;
            }
        }

        /// <summary>
        /// Gets the actual minimum intensity that is rendered.
        /// </summary>
        protected double ActualMinimumIntensity
        {
            get
            {
                double min = MinimumIntensity;
                // Scans every point each time this is read.
                if (double.IsNaN(min) && HasData)
                    min = Data.Min(p => p.Y);
                return min;
            }
        }

        /// <summary>
        /// Gets the actual maximum intensity that is rendered.
        /// </summary>
        protected double ActualMaximumIntensity
        {
            get
            {
                double max = MaximumIntensity;
                // Picks the point whose Y compares highest and takes that Y.
                if (double.IsNaN(max) && HasData)
                    max = Data.Max((a, b) => (a.Y).CompareTo(b.Y)).Y;
                return max;
            }
        }

        /// <summary>
        /// Gets the <see cref="System.Windows.Media.Pen"/> to render the spectrum.
        /// </summary>
        protected Pen Pen
        {
            get
            {
                if (pen == null)
                {
                    // Frozen, so the pen cannot be edited in place; any change must go through
                    // ResetPen, which makes this getter build a new one.
                    pen = new Pen(Foreground, StrokeThickness);
                    pen.Freeze();
                }
                return pen;
            }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="Data"/> contains any items.
        /// </summary>
        protected bool HasData
        {
            get { return (Data != null) && (Data.Count > 0); }
        }

        /// <summary>
        /// When overridden in a derived class, participates in rendering operations that are directed by the layout system.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Strokes without fill a geometry that is rebuilt from Data on every render.
            drawingContext.DrawGeometry(null, Pen, GetGeometry());
        }

        private static void ResetPen(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpectrumSeries series = (SpectrumSeries)d;
            // The next Pen read rebuilds the pen from the current Foreground and StrokeThickness;
            // for StrokeThickness, its AffectsRender flag also triggers that redraw.
            series.pen = null;
        }

        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SpectrumSeries series = (SpectrumSeries)d;
            IWeakEventListener weakListener = series.dataListener;

            var oldCollection = e.OldValue as System.Collections.Specialized.INotifyCollectionChanged;
            // Unhooking from the old list stops it from invalidating this series after it was
            // replaced.
            if (oldCollection != null)
                System.Collections.Specialized.CollectionChangedEventManager.RemoveListener(oldCollection, weakListener);

            var newCollection = e.NewValue as System.Collections.Specialized.INotifyCollectionChanged;
            // A list that does not raise CollectionChanged is redrawn only when the Data property
            // itself changes.
            if (newCollection != null)
                System.Collections.Specialized.CollectionChangedEventManager.AddListener(newCollection, weakListener);
        }

        private Geometry GetGeometry()
        {
            StreamGeometry sg = new StreamGeometry();

            // Without data the geometry stays empty, so nothing is drawn.
            if (HasData)
            {
                double x0 = ActualMinimumWavelength;
                double x1 = ActualMaximumWavelength;
                double y0 = ActualMinimumIntensity;
                double y1 = ActualMaximumIntensity;

                // Culls in data space: a point must lie inside both the wavelength and the
                // intensity window, and the line then runs straight between the remaining
                // neighbours.
                var visibleData = Data.Where(p => (p.X >= x0) && (p.Y >= y0) && (p.X <= x1) && (p.Y <= y1));
                if (visibleData.Any())
                {
                    double w = x1 - x0;
                    double h = y1 - y0;
                    double actualHeight = ActualHeight;

                    double scaleX;
                    double scaleY;
                    // A zero-width range would divide by zero. Scale 1 is used instead, and since
                    // every visible X then equals x0, all points map to x = 0.
                    if (w == 0.0)
                        scaleX = 1.0;
                    else
                        scaleX = ActualWidth / w;
                    if (h == 0.0)
                        scaleY = 1.0;
                    else
                        scaleY = actualHeight / h;
                    // Maps to pixels with Y flipped, as screen Y grows downward. For example, x0 =
                    // 400, x1 = 700 and width 600 give scaleX 2, so X 550 lands at 300; y0 = 0, y1
                    // = 100 and height 200 put Y 25 at 200 − 50 = 150.
                    Func<Point, Point> transform = p => new Point((p.X - x0) * scaleX, actualHeight - (p.Y - y0) * scaleY);

                    using (var sgc = sg.Open())
                    {
                        Point pt;

                        pt = transform(visibleData.First());
                        // The figure is open and unfilled: a curve, not a closed shape.
                        sgc.BeginFigure(pt, false, false);
                        Point last = pt;
                        foreach (Point p in visibleData)
                        {
                            pt = transform(p);
                            // Adds a vertex only when the point moved more than half a pixel from
                            // the last drawn vertex in X or Y, so many samples on the same pixel
                            // add no segments. The first point comes round again here and is
                            // skipped by the same test.
                            if ((Math.Abs(pt.X - last.X) > 0.5) || (Math.Abs(pt.Y - last.Y) > 0.5))
                            {
                                sgc.LineTo(pt, true, false);
                                last = pt;
                            }
                        }
                        // Always ends the line at the last visible point, even when it fell within
                        // half a pixel of the previous vertex.
                        if (pt != last)
                            sgc.LineTo(pt, true, false);
                    }
                }
            }

            // Frozen, so the returned geometry can no longer be modified.
            sg.Freeze();
            return sg;
        }
    }
}
