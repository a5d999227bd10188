/*
 * Keeps the union of every rectangle passed to AddRectangle as a list of non-overlapping
 * rectangles, so covered area is a plain sum of areas with no overlap counted twice. Each new
 * rectangle is compared with the stored ones: it is dropped if it lies inside one, replaces any it
 * fully contains, and otherwise is cut into the parts outside the first stored rectangle it
 * overlaps, which are added again one by one. Area queries sum either the stored rectangles or
 * their intersections with a query rectangle. Areas below DoubleEpsilon count as empty throughout.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// A Class to calculate the coverage of a number of rectangles given as parameter to AddRectangle().
    /// </summary>
    public class CoverageCalculator
    {
        #region Constants (1)

        /// <summary>
        /// The double aprox. minimal difference, that we care about when calculating the coverage.
        /// </summary>
        private const double DoubleEpsilon = 2.220446049250313E-16;
        
        #endregion Constants 

        #region Fields (1) 

        /// <summary>
        /// The list of non-overlapping rectangles, covering the whole rectangle of what we know for sure is already covered.
        /// </summary>
        private List<Rect> splitters = null;

        #endregion Fields

        #region Methods (5) 

        #region Public Methods (3)

        /// <summary>
        /// Take a new rectangle we just established as coverd, guaranteeing that we will keep a non-overlapping representation of the
        /// unionized area of all covered rectangle, we ever added. Additionally we will aim to keep the non-overlapping set of rectangles as small as
        /// possible, but we don't guarantee minimal size.
        /// </summary>
        /// <param name="r">A rectangle being fully covered.</param>
        public void AddRectangle(Rect r)
        {
            // obviously the new item should not be empty or too small.
            if (IsEmptyAprox(r))
            {
                // Rect.Empty and rectangles with an area below DoubleEpsilon are ignored, so
                // zero-width tiles never enter the list.
                return;
            }

            // make sure we have a list to look at.
            if (splitters == null)
            {
                // The list is created lazily, and until then every area query returns 0.
                splitters = new List<Rect>() { r };
                return;
            }

            // Only the first stored rectangle with a real overlap is handled. The pieces cut from
            // the new rectangle are added recursively and checked against all stored rectangles
            // again, which keeps the list free of overlaps.
            for (int i = 0; i < splitters.Count; i++)
            {
                if (IntersectsWithAprox(r, splitters[i]))
                {
                    // The new rectangle lies within a stored one, so the union does not change.
                    if (IsCompletelyContained(splitters[i], r))
                    {
                        // nothing new to add.
                        return;
                    }

                    // The new rectangle contains a stored one, which is removed and the add
                    // restarted from the beginning, because the new rectangle may contain or
                    // overlap further stored rectangles.
                    if (IsCompletelyContained(r, splitters[i]))
                    {
                        // removing redundancy.
                        splitters.RemoveAt(i);

                        // a recursion with another data set.
                        this.AddRectangle(r);

                        return;
                    }

                    // This entry touches, so split up the new area into non-overlapping rectangles.
                    List<Rect> toAppend = SplitUpIntoNonOverlapping(splitters[i], r);

                    // add other splitters.
                    foreach (Rect appendMe in toAppend)
                    {
                        // Each piece lies outside splitters[i] and goes through the full
                        // procedure, so it is also clipped against the other stored rectangles.
                        // For example, stored (0,0,10,10) and new (5,0,10,10) yield the single
                        // piece (10,0,5,10).
                        this.AddRectangle(appendMe);
                    }

                    // The new rectangle itself is not added, because its pieces replace it.
                    return;
                }
            }

            // add completely new rectangle.
            splitters.Add(r);
        }

        /// <summary>
        /// Returns the ratio of how much the area of the rectangle given as parameters is covered.
        /// </summary>
        /// <param name="rectQuery">
        /// The query rectangle.
        /// </param>
        /// <returns>
        /// The ratio of coverage from 0..1, 0 etc.
        /// </returns>
        public double CalcRatioOfAreaCovered(Rect rectQuery)
        {
            // The ratio is the covered area inside rectQuery divided by rectQuery's own area. For
            // example, a 10×10 query with a 5×10 stored tile inside it gives 50 / 100 = 0.5.
            double area = this.CalcAreaOfIntersectionWithRectangle(rectQuery);

            // An empty query, or one with no covered part, returns 0 before the division, so an
            // empty query's area is never used as a divisor.
            if (area <= DoubleEpsilon)
            {
                return 0;
            }

            double rectSize = rectQuery.Width * rectQuery.Height;
            // Clamped to 1 in case rounding in the summed intersections goes past the query area.
            double ratio = Math.Min(area / rectSize, 1);  // there can never be "more coverage than 100%"
            if (Math.Abs(ratio - 1) <= DoubleEpsilon)
            {
                // A ratio within DoubleEpsilon of 1 is snapped to exactly 1.
                return 1;  // aprox. corner case same as above, to avoid numerical issues in the UI.
            }

            return ratio;
        }

        /// <summary>
        /// Returns the area covered by the rectangles added so far, that's intersecting with rectQuery.
        /// </summary>
        /// <param name="rectQuery">
        /// The query rectangle.
        /// </param>
        /// <returns>
        /// The area covered by everything that's been added to this calculator that's intersecting rectQuery.
        /// </returns>
        public double CalcAreaOfIntersectionWithRectangle(Rect rectQuery)
        {
            if (IsEmptyAprox(rectQuery))
            {
                return 0.0;
            }

            if (splitters != null)
            {
                double area = 0;
                foreach (Rect r in splitters)
                {
                    // Because stored rectangles never overlap, summing their separate
                    // intersections with the query gives the covered area without double counting.
                    Rect intersect = Rect.Intersect(rectQuery, r);
                    // Rect.Intersect yields Rect.Empty when there is no overlap, and its width and
                    // height are negative infinity, so it must be skipped rather than multiplied.
                    if (!intersect.IsEmpty)
                    {
                        area += intersect.Width * intersect.Height;
                    }
                }

                return area;
            }

            return 0;
        }

        /// <summary>
        /// Calculates the coverage in square um.
        /// </summary>
        /// <returns>
        /// The area covered.
        /// </returns>
        public double CalcArea()
        {
            if (splitters != null)
            {
                // A plain sum is correct only because the list holds no overlapping rectangles.
                return splitters.Sum(r => r.Width * r.Height);
            }
            
            return 0;
        }

        #endregion Public Methods

        #region Private Methods (2)

        /// <summary>
        /// Returns whether the inner rectangle is completely contained in the outer one.
        /// </summary>
        /// <param name="outer">
        /// The outer rectangle.
        /// </param>
        /// <param name="inner">
        /// The inner rectangle.
        /// </param>
        /// <returns>
        /// A value indicating whether this rectangle is completely contained.
        /// </returns>
        private static bool IsCompletelyContained(Rect outer, Rect inner)
        {
            // Edges may coincide, so a rectangle counts as contained in an equal one; no epsilon
            // tolerance is applied here.
            if (inner.X >= outer.X && 
                inner.X + inner.Width <= outer.X + outer.Width &&
                inner.Y >= outer.Y &&
                inner.Y + inner.Height <= outer.Y + outer.Height)
            {
                // inner is completely contained in outer.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns if both rectangles intersect. With respect to DoubleEpsilon.
        /// </summary>
        /// <param name="a">
        /// The one rectangle.
        /// </param>
        /// <param name="b">
        /// The other rectangle.
        /// </param>
        /// <returns>
        /// A value indicating whether both rectangles intersect with a minimal intersection as determined by DoubleEpsilon.
        /// </returns>
        private static bool IntersectsWithAprox(Rect a, Rect b)
        {
            Rect i = Rect.Intersect(a, b);
            if (i.IsEmpty)
            {
                return false;
            }

            double area = i.Width * i.Height;
            // Rectangles that only share an edge intersect in a zero-area rectangle, which is not
            // treated as overlap, so adjacent tiles are stored side by side without splitting.
            if (area < DoubleEpsilon)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns if the size of the rectangle is so small we'd just consider it empty.
        /// </summary>
        /// <param name="r">
        /// The rectangle in question.
        /// </param>
        /// <returns>
        /// A value indicating whether the rectangle is empty.
        /// </returns>
        private static bool IsEmptyAprox(Rect r)
        {
            // Rect.IsEmpty is true only for Rect.Empty, so zero and tiny sizes are caught by the
            // area check below.
            if (r.IsEmpty)
            {
                return true;
            }

            double area = r.Width * r.Height;
            if (area < DoubleEpsilon)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a covering of the union of two rectangles, where rA and are the ones, that are expected to remain intact.
        /// </summary>
        /// <param name="rA">
        /// The old rectangle.
        /// </param>
        /// <param name="rB">
        /// The new one that overlaps with rA in arbitrary ways.
        /// </param>
        /// <returns>
        /// A list of set-difference(rB, rA) shifted into up to 3 rectangles.
        /// </returns>
        private static List<Rect> SplitUpIntoNonOverlapping(Rect rA, Rect rB)
        {
            // Returns the parts of rB outside rA. The branch depends on how rB's horizontal extent
            // relates to rA's: inside it, sticking out on the left, sticking out on the right, or
            // spanning both sides. AddRectangle drops any piece with near-zero area.
            List<Rect> ret = new List<Rect>(3);

            if (rB.X >= rA.X && rB.X + rB.Width <= rA.X + rA.Width)
            {
                // the simple case where the starting point is in the rectangle in X direction, so no additional splitters.
                if (rA.Y > rB.Y)
                {
                    // Strip of rB above rA. For example, rA (0,0,10,10) and rB (2,-5,4,20) give
                    // (2,-5,4,5) above and (2,10,4,5) below.
                    ret.Add(new Rect(rB.X, rB.Y, rB.Width, rA.Y - rB.Y));
                }

                if (rB.Y + rB.Height > rA.Y + rA.Height)
                {
                    ret.Add(new Rect(rB.X, rA.Y + rA.Height, rB.Width, (rB.Y + rB.Height) - rA.Y - rA.Height));
                }
            }
            else if (rB.X < rA.X && rB.X + rB.Width <= rA.X + rA.Width)
            {
                // at the left, so split off an extra rectangle here.
                ret.Add(new Rect(rB.X, rB.Y, rA.X - rB.X, rB.Height));

                // The left strip takes rB's full height, while the top and bottom strips start at
                // rA's left edge, so none of the pieces overlap each other.
                if (rB.Y < rA.Y)
                {
                    ret.Add(new Rect(rA.X, rB.Y, (rB.X + rB.Width) - rA.X, rA.Y - rB.Y));
                }

                if (rB.Y + rB.Height > rA.Y + rA.Height)
                {
                    ret.Add(new Rect(rA.X, rA.Y + rA.Height, (rB.X + rB.Width) - rA.X, (rB.Y + rB.Height) - rA.Y - rA.Height));
                }
            }
            else if (rB.X >= rA.X && rB.X + rB.Width > rA.X + rA.Width)
            {
                // at the right side, so split off an extra rectangle here on the right.
                ret.Add(new Rect(rA.X + rA.Width, rB.Y, (rB.X + rB.Width) - rA.X - rA.Width, rB.Height));

                // The right strip takes rB's full height, while the top and bottom strips end at
                // rA's right edge, so none of the pieces overlap each other.
                if (rB.Y < rA.Y)
                {
                    ret.Add(new Rect(rB.X, rB.Y, (rA.X + rA.Width) - rB.X, rA.Y - rB.Y));
                }

                if (rB.Y + rB.Height > rA.Y + rA.Height)
                {
                    ret.Add(new Rect(rB.X, rA.Y + rA.Height, (rA.X + rA.Width) - rB.X, (rB.Y + rB.Height) - rA.Y - rA.Height));
                }
            }
            else if (rB.X <= rA.X && rB.X + rB.Width >= rA.X + rA.Width)
            {
                // So old rectangle is overlapping in the middle, so split up the new one left, right and maybe at top and / or bottom.
                ret.Add(new Rect(rB.X, rB.Y, rA.X - rB.X, rB.Height));
                // The left and right strips take rB's full height, leaving only the column over
                // rA's width to fill.
                ret.Add(new Rect(rA.X + rA.Width, rB.Y, (rB.X + rB.Width) - rA.X - rA.Width, rB.Height));

                // In that column, a strip above rA is added when rA starts lower than rB;
                // otherwise a strip below rA is added when rA ends inside rB.
                if (rA.Y > rB.Y)
                {
                    ret.Add(new Rect(rA.X, rB.Y, rA.Width, rA.Y - rB.Y));
                }
                else if (rA.Y + rA.Height > rB.Y && rA.Y + rA.Height < rB.Y + rB.Height)
                {
                    ret.Add(new Rect(rA.X, rA.Y + rA.Height, rA.Width, (rB.Y + rB.Height) - rA.Y - rA.Height));
                }
            }

            // there can't be any case left, because the 3 "&&" conditions in above cascaded "if" conditions look at all possible XPos values, comparing
            // rB's to rA's only -- the Y positions and Y heights don't matter.
            return ret;
        }

        #endregion Private Methods 

        #endregion Methods 
    }
}
