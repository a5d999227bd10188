/*
 * Thins a point list for plotting. When the source holds more points than MaxItemCount, a
 * Ramer–Douglas–Peucker style subdivision picks at most that many shape-defining points, and
 * OnFilter lets through only points whose X is among them. Reduce recomputes the kept X values in
 * pointsToKeepX whenever the source or MaxItemCount changes, and OnFilter reads that array for
 * every item. Sources that are not IList<Point>, or that are short enough, pass unfiltered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// A <see cref="CollectionViewSource"/> for <see cref="Point"/>s that
    /// avoids showing too many points to be shown in very high resolution plots.
    /// </summary>
    public class SimplifiedCurveView : CollectionViewSource
    {
        /// <summary>
        /// Identifies the <see cref="MaxItemCount"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxItemCountProperty =
            DependencyProperty.Register("MaxItemCount", typeof(int), typeof(SimplifiedCurveView),
            new UIPropertyMetadata(Int32.MaxValue, OnMaxItemCountPropertyChanged));
        /// <summary>
        /// Default view of the current source; Reduce reads the points through its
        /// SourceCollection.
        /// </summary>
        private ICollectionView defaultView;
        /// <summary>
        /// X values of the points to show; null means no thinning and every item passes the filter.
        /// </summary>
        private double[] pointsToKeepX;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimplifiedCurveView"/> class.
        /// </summary>
        public SimplifiedCurveView()
        {
            Filter += OnFilter;
        }

        /// <summary>
        /// The maximum number of items that shall be shown at once.
        /// If this number is not exceeded, every item is shown. Otherwise
        /// only a reduced number of items is shown.
        /// </summary>
        public int MaxItemCount
        {
            get
            {
                return (int)GetValue(MaxItemCountProperty);
            }
            set
            {
                // Fewer than two could not hold both curve ends, which the reduction always keeps.
                if (value < 2)
                    throw new ArgumentOutOfRangeException("value", value, "MaxItemCount must be >= 2.");
                SetValue(MaxItemCountProperty, value);
            }
        }

        /// <summary>
        /// Calculates the length of the shortest line between a point and another (infinite) line.
        /// </summary>
        /// <param name="point">The query point.</param>
        /// <param name="lineA">Base point of the line.</param>
        /// <param name="lineB">Second points that defines the direction of the line.</param>
        public static double PointLineDistance(Point point, Point lineA, Point lineB)
        {
            // Identical points define no direction and would make the denominator below zero.
            if (lineA == lineB)
                throw new ArgumentException("lineB may not be equal to lineA.", "lineB");
            double lineX = lineB.X - lineA.X;
            double lineY = lineB.Y - lineA.Y;
            double ppX = lineA.X - point.X;
            double ppY = lineA.Y - point.Y;
            // The cross product of the line direction and the offset to the point, divided by the
            // line length. For example, point (0,1) and line (0,0)-(2,0) give |2·(−1) − 0·0| / 2 =
            // 1.
            return Math.Abs(lineX * ppY - ppX * lineY) / Math.Sqrt(lineX * lineX + lineY * lineY);
        }

        internal virtual void OnFilter(object sender, FilterEventArgs e)
        {
            // Non-Point items always pass. Points are matched by X alone through BinarySearch,
            // which relies on pointsToKeepX being in ascending order, so any point sharing an X
            // with a kept point is shown too.
            e.Accepted = !(e.Item is Point) || pointsToKeepX == null || Array.BinarySearch(pointsToKeepX, ((Point)e.Item).X) >= 0;
        }

        /// <summary>
        /// Called when the value of the <see cref="P:System.Windows.Data.CollectionViewSource.Source"/> property
        /// changes.
        /// </summary>
        /// <param name="oldSource">The old value.</param>
        /// <param name="newSource">The new value.</param>
        protected override void OnSourceChanged(object oldSource, object newSource)
        {
            base.OnSourceChanged(oldSource, newSource);
            // The view must be stored before Reduce runs, because Reduce reads the points through
            // it.
            defaultView = GetDefaultView(newSource);
            Reduce();
            if (View != null)
                View.Refresh();
        }

        private static void OnMaxItemCountPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SimplifiedCurveView view = (SimplifiedCurveView)sender;
            // A new limit needs a fresh selection of points.
            view.Reduce();
            if (view.View != null)
                view.View.Refresh();
        }

        /// <summary>
        /// Returns the indices of the points to keep, with index 0 first.
        /// </summary>
        private static int[] RamerDouglasPeucker(IList<Point> points, int maxNumPoints)
        {
            // Calculate number of reduced points from maxNumPoints.
            int n = maxNumPoints - 1;
            int i = 0;
            while (n > 0)
            {
                n >>= 1;
                ++i;
            }
            --i;
            // i is now the position of the highest set bit of maxNumPoints − 1, so n becomes the
            // largest power of two not above it. For example, maxNumPoints 10 gives n = 8 and at
            // most 9 kept points, and 2 gives n = 1, just the two ends.
            n = 1 << i;
            // Slots 0 and n hold the first and last point, and each slot in between is filled by a
            // split at some level.
            int[] interval = new int[n + 1];

            interval[0] = 0;
            interval[n] = points.Count - 1;
            // Each pass halves the gap d. With n = 4, d = 2 fills slot 2 between the ends, then d
            // = 1 fills slot 1 between slots 0 and 2 and slot 3 between slots 2 and 4.
            for (int d = n >> 1; d != 0; d >>= 1)
            {
                int e = d;
                while (e < n)
                {
                    // Find the point between a and b that is the most distance from the direct line a-b.
                    int ai = interval[e - d];
                    int bi = interval[e + d];

                    Point a = points[ai];
                    Point b = points[bi];

                    // Starting at a means that when no point lies strictly off the line a-b, or
                    // none lies between a and b, the slot keeps the index of a.
                    interval[e] = ai;
                    double maxDistance = 0;
                    for (int mi = ai + 1; mi < bi; ++mi)
                    {
                        double distance = a == b ? (points[mi] - a).Length : PointLineDistance(points[mi], a, b);
                        if (distance > maxDistance)
                        {
                            interval[e] = mi;
                            maxDistance = distance;
                        }
                    }
                    e += 2 * d;
                }
            }

            List<int> indices = new List<int>(interval.Length);
            indices.Add(0);
            foreach (int j in interval)
            {
                // Skips slots left at 0; index 0 itself was already added.
                if (j != 0)
                    indices.Add(j);
            }

            return indices.ToArray();
        }

        private void Reduce()
        {
            if (defaultView == null)
                return;

            IList<Point> list = defaultView.SourceCollection as IList<Point>;
            // Nothing to thin, so clearing pointsToKeepX lets every point through.
            if (list == null || list.Count <= MaxItemCount)
            {
                pointsToKeepX = null;
                return;
            }

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            int[] points = RamerDouglasPeucker(list, MaxItemCount);

            double[] reducedPointsX = new double[points.Length];
            // Stores X values rather than indices, because OnFilter only sees the item and not its
            // position.
            for (int i = 0; i < reducedPointsX.Length; ++i)
                reducedPointsX[i] = list[points[i]].X;
            pointsToKeepX = reducedPointsX;

            stopwatch.Stop();
        }
    }
}
