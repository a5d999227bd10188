/*
 * Breaks a region's ordered outline pixels into smaller outline pieces by cutting across its
 * narrowest row or column. A split first builds per-row and per-column extent tables
 * (CalcWaistsBoder), then scores every candidate cut in each table (SearchWaist), and cuts at the
 * best one only if its score clears a threshold. A cut sends each pixel to one side, bridges gaps
 * with interpolated points, and links the two pieces to their parent, whose SourceRegion they
 * share. Pieces that are large enough are split again until the step budget runs out, and
 * ToRegion2d turns any piece back into a polygon.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Acquisition
    {
    /// <summary>
    /// Holds an ordered list of outline pixels plus the bounding box and mean point derived from
    /// them; only UpdateRange recomputes the derived values, and both constructors call it.
    /// </summary>
    internal class PixelRegion
        {
        #region Constructors

        /// <summary>
        /// Builds a piece produced by a cut. It adds itself to the parent's Children and takes the
        /// parent's SourceRegion before computing bounds; a null list gives an empty region whose
        /// Centerpoint is (-1,-1).
        /// </summary>
        private PixelRegion(PixelRegion parent, List<Point32> pixelList)
            {
            Children = new List<PixelRegion>();
            Parent = parent;
            Pixel = pixelList ?? new List<Point32>();
            if (parent != null)
                {
                SourceRegion = parent.SourceRegion;
                parent.Children.Add(this);
                }
            UpdateRange();
            }

        /// <summary>
        /// Builds a root region with no Parent from a new list holding the coordinates that the
        /// Region2d reports.
        /// </summary>
        public PixelRegion(Region2d region2d)
            {
            SourceRegion = region2d;
            Children = new List<PixelRegion>();
            var inner = region2d.GetInnerCoordinates();
            Pixel = new List<Point32>(inner);
            UpdateRange();
            }

        #endregion
        #region Properties

        /// <summary>
        /// Outline pixels in walk order: FillGab treats consecutive entries as neighbours and
        /// ToRegion2d uses them as polygon vertices.
        /// </summary>
        public List<Point32> Pixel { get; private set; }

        public Region2d SourceRegion { get; private set; }

        public List<PixelRegion> Children { get; private set; }

        public PixelRegion Parent { get; private set; }

        public int Left
            {
            get;
            private set;
            }

        public int Right
            {
            get;
            private set;
            }

        /// <summary>
        /// Top holds the largest Y and Bottom the smallest, so Height is Top minus Bottom.
        /// </summary>
        public int Top
            {
            get;
            private set;
            }

        public int Bottom
            {
            get;
            private set;
            }

        /// <summary>
        /// A span, not a pixel count: a region covering X 10 to 14 has Width 4, while the waist
        /// table for it holds Width + 1 columns.
        /// </summary>
        public int Width
            {
            get
                {
                return Right - Left;
                }
            }

        public int Height
            {
            get
                {
                return Top - Bottom;
                }
            }

        /// <summary>
        /// Number of stored pixels, including points inserted by gap filling; the split decisions
        /// use it as the region's size.
        /// </summary>
        public int Outline
            {
            get { return Pixel.Count; }
            }
        #endregion

        /// <summary>
        /// Mean of all pixel coordinates, truncated by integer division; set to (-1,-1) for an
        /// empty region.
        /// </summary>
        public Point32 Centerpoint;

        /// <summary>
        /// Pieces with more outline pixels than this are split again while steps remain.
        /// </summary>
        private const int MinSplitArea = 400;

        /// <summary>
        /// Appends the other region's pixels after this region's own pixels; bounds, Centerpoint
        /// and Children keep their current values.
        /// </summary>
        public void Join(PixelRegion other)
            {
            if (other != null)
                {
                Pixel.AddRange(other.Pixel);
                }
            }

        /// <summary>
        /// Uses every pixel, in list order, as one polygon vertex, so the shape follows the outline
        /// walk.
        /// </summary>
        public Region2d ToRegion2d()
            {
            int count = Pixel.Count;
            var poly = new System.Windows.Point[count];
            for (int i = 0; i < count; i++)
                {
                poly[i].X = Pixel[i].X;
                poly[i].Y = Pixel[i].Y;
                }
            var res = new Region2d();
            res.SetPolygon(poly);
            return res;
            }

        /// <summary>
        /// Returns the leaf pieces of a recursive split, or a list holding only this region when no
        /// cut is taken. This call may always cut once, and each piece recurses only while maxSteps
        /// is above zero, so 0 allows one level of cuts and 2 allows up to three.
        /// </summary>
        public IList<PixelRegion> SplitRegion(int maxSteps)
            {
            var waists = CalcWaistsBoder();

            var res = new List<PixelRegion>();
            var pos = new List<int>();
            var scores = new List<double>();

            foreach (var waist in waists)
                {
                var erg = SearchWaist(waist, 8);
                pos.Add(erg.Item2);
                scores.Add(erg.Item1);
                }

            // IndexOf returns the first maximum, so on a tie the horizontal cut wins. A direction
            // with fewer than 20 slots scores -1000 and cannot pass the threshold below.
            var maxscore = scores.Max();
            int index = scores.IndexOf(maxscore);

            // A cut needs a strong score, or a modest score on a large region: score 0.3 with
            // Outline 4000 gives 1200 and qualifies, while 0.3 with Outline 2000 does not.
            if ((scores[index] > 0.5) || ((scores[index] * Outline) > 1000))
                {
                if (Outline > 30)
                    {
                    var direction = waists[index].Direction;
                    int position = pos[index];
                    var pair = SplitRegion(direction, position);
                    // A single entry means the cut was rejected as too lopsided, and that entry is
                    // this region itself.
                    if (pair.Count >= 2)
                        {
                        foreach (var r in pair)
                            {
                            if ((r.Outline > MinSplitArea) && (maxSteps > 0))
                                {
                                var pr = r.SplitRegion(maxSteps - 1);
                                res.AddRange(pr);
                                }
                            else
                                {
                                res.Add(r);
                                }
                            }
                        return res;
                        }
                    res.Add(pair[0]);
                    return res;
                    }
                }
            res.Add(this);
            return res;
            }

        /// <summary>
        /// Recomputes bounds and Centerpoint in one pass over Pixel. Example: pixels (0,0), (3,1)
        /// and (4,4) give Left 0, Right 4, Bottom 0, Top 4 and Centerpoint (7/3, 5/3) = (2,1). With
        /// no pixels only Centerpoint changes, to (-1,-1); the bounds keep their previous values.
        /// </summary>
        protected void UpdateRange()
            {
            if (Pixel.Count > 0)
                {
                this.Left = Pixel[0].X;
                this.Right = Pixel[0].X;
                this.Top = Pixel[0].Y;
                this.Bottom = Pixel[0].Y;
                this.Centerpoint = Pixel[0];
                int count = Pixel.Count;
                for (int i = 1; i < count; i++)
                    {
                    var X = Pixel[i].X;
                    this.Centerpoint.X += X;
                    if (X > Right)
                        {
                        this.Right = X;
                        }
                    if (X < Left)
                        {
                        this.Left = X;
                        }
                    var Y = Pixel[i].Y;
                    this.Centerpoint.Y += Y;
                    if (Y > Top)
                        {
                        this.Top = Y;
                        }
                    if (Y < Bottom)
                        {
                        this.Bottom = Y;
                        }
                    }
                this.Centerpoint.X /= Pixel.Count;
                this.Centerpoint.Y /= Pixel.Count;
                return;
                }
            this.Centerpoint = new Point32(-1, -1);
            }

        internal enum WaistDirection
            {
            Horizontal,
            Vertical
            }

        /// <summary>
        /// Per-slot statistics for one direction: slot k is row Bottom + k for Horizontal and
        /// column Left + k for Vertical. Min and Max hold the pixel extent across the slot,
        /// PixelCount its pixels, and Borders how often a pixel landed more than 3 outside the
        /// extent seen so far.
        /// </summary>
        class Waist
            {
            internal WaistDirection Direction;

            internal List<int> Min;

            internal List<int> Max;

            internal List<int> PixelCount;

            internal List<int> Borders;

            internal Waist(WaistDirection direction, int size)
                {
                Direction = direction;
                Max = new List<int>(size);
                Min = new List<int>(size);
                PixelCount = new List<int>(size);
                Borders = new List<int>(size);
                }
            }

        private double PixelAverage(WaistDirection direction)
            {
            switch (direction)
                {
                case WaistDirection.Horizontal:
                    {
                    return (double)Outline / Height;
                    }
                case WaistDirection.Vertical:
                    {
                    return (double)Outline / Width;
                    }
                default:
                    {
                    return 0.0;
                    }
                }
            }

        /// <summary>
        /// Partitions the pixels at slot position. For Horizontal, pixels with Y - Bottom greater
        /// than position go to left and the rest, including the waist row, go to right; Vertical
        /// does the same on X - Left. Each side keeps the original order, and a gap is bridged
        /// wherever the walk switches sides.
        /// </summary>
        private List<PixelRegion> SplitRegion(WaistDirection direction, int position)
            {
            Predicate<Point32> test;
            switch (direction)
                {
                case WaistDirection.Horizontal:
                    {
                    test = (Point32 p) => (p.Y - Bottom) > position;

                    break;
                    }
                case WaistDirection.Vertical:
                    {
                    test = (Point32 p) => (p.X - Left) > position;

                    break;
                    }
                default:
                    {
                        return null;
                    }
                }
            var left = new List<Point32>();
            var right = new List<Point32>();
            foreach (var p in Pixel)
            {
                if (test(p))
                {
                    FillGab(left, p);
                    left.Add(p);
                }
                else
                {
                    FillGab(right, p);
                    right.Add(p);
                }
            }
            // Closes each side's loop by bridging its last pixel back to its first, without adding
            // the first pixel again.
            FillGab(left, left[0]);
            FillGab(right, right[0]);
            // Both ratios divide by the parent's count but include inserted bridge points, so p1 +
            // p2 can exceed 1. If either side holds under 9 percent, the cut is dropped and this
            // region is returned alone; otherwise two child pieces are created and attached to
            // this region.
            double p1 = (1.0*left.Count)/Pixel.Count;
            double p2 = (1.0*right.Count)/Pixel.Count;
            var ret = new List<PixelRegion>();
            if ((p1 < 0.09) || (p2 < 0.09))
            {
                ret.Add(this);
            }
            else
            {
                var pLeft = new PixelRegion(this, left);
                var pRight = new PixelRegion(this, right);
                ret.Add(pLeft);
                ret.Add(pRight);
            }
            return ret;
            }

        /// <summary>
        /// Inserts the points between the last pixel in region and next when the two are not
        /// 8-connected: the distance must exceed 1.5, and a diagonal step is about 1.41. It takes
        /// maxDiff equal steps, where maxDiff is the larger axis difference, and truncates each
        /// coordinate. Example: from (0,0) to (4,2), maxDiff is 4 with steps 1 and 0.5, adding
        /// (1,0), (2,1) and (3,1); the caller then adds next itself.
        /// </summary>
        internal static void FillGab(List<Point32> region, Point32 next)
            {
            if (region.Count > 0)
                {
                var previous = region[region.Count - 1];
                var distance = PixelDistance(previous, next);
                if (distance > 1.5)
                    {
                    var maxDiff = Math.Max(Math.Abs(previous.X - next.X),
                        Math.Abs(previous.Y - next.Y));
                    var xStep = (double)(next.X - previous.X) / maxDiff;
                    var yStep = (double)(next.Y - previous.Y) / maxDiff;
                    for (int i = 1; i < maxDiff; i++)
                        {
                        region.Add((new Point32(
                            (int)(previous.X + i * xStep),
                            (int)(previous.Y + i * yStep))));
                        }
                    }
                }
            }

        internal static double PixelDistance(Point32 l, Point32 r)
            {
            double xDiff = l.X - r.X;
            double yDiff = l.Y - r.Y;
            return Math.Sqrt((xDiff * xDiff) + (yDiff * yDiff));
            }

        /// <summary>
        /// Finds best point to split. 
        ///       
        /// Returns Item1 the score of the best split and 
        /// Item2 the point of the waist to split.
        /// </summary>
        private static Tuple<double, int> SearchWaist(Waist waist, int rangeQuotient)
            {
            // Fewer than 20 slots is too small to search and yields score -1000 with position -1.
            int size = waist.Min.Count;
            var delta = new List<int>(size);
            if (size < 20)
                {
                return Tuple.Create(-1000.0, -1);
                }
            int score = 0;
            int maxDelta = int.MinValue;
            int sumPixel = 0;
            int i;
            for (i = 0; i < size; i++)
                {
                sumPixel += waist.PixelCount[i];
                // A slot with no pixels at all means the outline already falls apart there, so
                // that slot is returned at once with score 1.0.
                if ((waist.Min[i] == int.MaxValue) && (waist.Max[i] == int.MinValue))
                    {
                    return Tuple.Create(1.0, i);
                    }

                // A slot with only one bound set gets delta int.MaxValue, which the scoring loop
                // below skips.
                if ((waist.Min[i] == int.MaxValue) || (waist.Max[i] == int.MinValue))
                    {
                    delta.Add(int.MaxValue);
                    continue;
                    }
                // delta is the extent across the slot; maxDelta, the widest slot's extent, scales
                // the scores below.
                int deltaI = waist.Max[i] - waist.Min[i];
                score += deltaI;
                maxDelta = Math.Max(maxDelta, deltaI);
                delta.Add(deltaI);
                }

            // Advances from the low end until at least an eighth of all pixels are passed and
            // start is at least 3, which keeps delta[i - 3] in range. The loop from the high end
            // mirrors this and leaves end at most size - 4, which keeps delta[i + 3] in range.
            int start = -1, seenStart = 0;
            while ((seenStart < sumPixel / 8) || (start < 3))
                {
                start++;
                seenStart += waist.PixelCount[start];
                }

            int end = size, seenEnd = 0;
            while ((seenEnd < sumPixel / 8) || (end > size - 4))
                {
                end--;
                seenEnd += waist.PixelCount[end];
                }

            // When the trimmed ends meet, no cut is searched and the score is 0.
            if (start >= end)
                {
                return Tuple.Create(0.0, start);
                }

            double bestScore = Int32.MinValue;
            int bestPosition = -1;
            // The integer division happens first: maxDelta 120 gives 2.0, and maxDelta 40 gives 0.
            double maxDeltaD = maxDelta / 50;

            for (i = start; i < end; i++)
                {
                // seenStart keeps growing as i advances (the start slot adds its count a second
                // time here), so it tracks the pixels on the low side of slot i.
                seenStart += waist.PixelCount[i];
                int searchPixel;
                if (delta[i] != int.MaxValue)
                    {
                    searchPixel = delta[i];
                    // Each delta term is positive when slot i is narrower than the slots 1, 2 and
                    // 3 away from it, which marks a local narrowing.
                    int firstDelta = delta[i - 1] + delta[i + 1] - 2 * searchPixel;
                    int secondDelta = delta[i - 2] + delta[i + 2] - 2 * searchPixel;
                    int thirdDelta = delta[i - 3] + delta[i + 3] - 2 * searchPixel;
                    // quote lowers the score of slots crossed by many separate outline pieces:
                    // with maxDeltaD 2, Borders 2 gives 6.5/6 = 1.08 and Borders 6 gives 6.5/10 =
                    // 0.65.
                    var quote = (4.5 + maxDeltaD) / ((Math.Max(waist.Borders[i], 2)) + 2.0 + maxDeltaD);
                    // quote2 favours balanced cuts: it is 1 while seenStart lies within a quarter
                    // of the half-count from the middle, and it falls towards 0.25 at the ends.
                    // Example: sumPixel 800 and seenStart 200 give 1.25 - 200/400 = 0.75.
                    var quote2 = Math.Min(1.0, 1.25 - (double)Math.Abs((sumPixel / 2) - seenStart) / (sumPixel / 2));
                    // quote3 rewards a slot that is narrow compared with the widest one: with
                    // maxDelta 100, delta 40 and no curvature it is 0.6666 * 60 / 120 = 0.33.
                    var quote3 = 0.6666 * (firstDelta / 8.0 + secondDelta / 16.0 + thirdDelta / 16.0 - searchPixel + maxDelta) /
                        (maxDelta + 20);
                    var quote1 = quote3 * Math.Min(quote2, quote);
                    // The best value is clamped to at least 0, so once any slot in range is scored
                    // it no longer stays negative, and a later slot replaces it only with a
                    // strictly higher value.
                    if (quote1 > bestScore)
                        {
                        bestScore = Math.Max(0.0, quote1);
                        bestPosition = i;
                        }
                    }
                }
            var scoreD = bestScore;
            return Tuple.Create(SortAdapter.ClipToScore(scoreD), bestPosition);


            }

        /// <summary>
        /// Builds the horizontal and vertical waist tables in one pass, with Height + 1 rows and
        /// Width + 1 columns so that every offset from Bottom or Left has a slot. Slots start with
        /// sentinel bounds and zero counts, which SearchWaist uses to spot empty slots.
        /// </summary>
        private IList<Waist> CalcWaistsBoder()
            {
            var waistHor = new Waist(WaistDirection.Horizontal, Height);
            var waistVer = new Waist(WaistDirection.Vertical, Width);
            for (int i = 0; i <= Height; i++)
                {
                waistHor.Min.Add(Int32.MaxValue);
                waistHor.Max.Add(Int32.MinValue);
                waistHor.PixelCount.Add(0);
                waistHor.Borders.Add(0);
                }
            for (int i = 0; i <= Width; i++)
                {
                waistVer.Min.Add(Int32.MaxValue);
                waistVer.Max.Add(Int32.MinValue);
                waistVer.PixelCount.Add(0);
                waistVer.Borders.Add(0);
                }
            foreach (var p in Pixel)
                {
                int distanceHor = p.Y - Bottom;
                // A pixel counts as a border when it lies more than 3 outside the row's current
                // extent. A row's first pixel also counts when its X is non-negative, because Min
                // still holds int.MaxValue at that point.
                if (((p.X - waistHor.Max[distanceHor]) > 3) || ((waistHor.Min[distanceHor] - p.X) > 3))
                    {
                    waistHor.Borders[distanceHor]++;
                    }
                waistHor.PixelCount[distanceHor]++;
                if (waistHor.Min[distanceHor] > p.X)
                    {
                    waistHor.Min[distanceHor] = p.X;
                    }
                if (waistHor.Max[distanceHor] < p.X)
                    {
                    waistHor.Max[distanceHor] = p.X;
                    }
                // The same bookkeeping per column, with X and Y swapped.
                int distanceVer = p.X - Left;
                if (((p.Y - waistVer.Max[distanceVer]) > 3) || ((waistVer.Min[distanceVer] - p.Y) > 3))
                    {
                    waistVer.Borders[distanceVer]++;
                    }
                waistVer.PixelCount[distanceVer]++;
                if (waistVer.Min[distanceVer] > p.Y)
                    {
                    waistVer.Min[distanceVer] = p.Y;
                    }
                if (waistVer.Max[distanceVer] < p.Y)
                    {
                    waistVer.Max[distanceVer] = p.Y;
                    }
                }
            return new List<Waist> { waistHor, waistVer };
            }

        [Conditional("DEBUG")]
        private void CheckRanges()
            {
            }
        }
    }
