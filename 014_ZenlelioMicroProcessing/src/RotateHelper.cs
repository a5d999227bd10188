/*
 * Maps microscope image tiles and regions between straight and rotated layouts, and steps through
 * acquisition coordinates. Tiles are rotated into RotatedRect quads, stored in or passed as
 * sequences. They are then filtered against an axis-aligned region in two stages: a cheap
 * bounding-box test, then an exact separating-axis test. Regions are split into fixed-size tiles,
 * either trimmed or full. The same list of dimensions drives IterationCount, Iterate, CheckBounds
 * and CopyCoordinates, so the count from IterationCount equals the number of bounds Iterate
 * yields.
 */
using System;
using System.Windows.Media;
using Zenlelio.Micro.Processing.Utils;
using DRect = System.Drawing.Rectangle;
using WRect = System.Windows.Rect;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using CyriTix;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Stateless static helpers; the only shared data is the read-only dimension list below.
    /// </summary>
    internal static class RotateHelper
    {
        public static IEnumerable<Tuple<RotatedRect, ImageSubBlock>> GetAllWhereRotatedRectIntersects(
            RStarTree<Tuple<RotatedRect, ImageSubBlock>> rstarTree, DRect r)
        {
            // The tree search uses only axis-aligned boxes, so it returns candidates that may
            // merely share a bounding area with r; the overload below keeps only true overlaps.
            var result = rstarTree.RangeQuery(new WRect(r.Left, r.Top, r.Width, r.Height));
            // A null or empty result becomes an empty sequence, so callers can always enumerate
            // the return value.
            if (result != null && result.Count > 0)
            {
                return GetAllWhereRotatedRectIntersects(result, r);
            }
            return Enumerable.Empty<Tuple<RotatedRect, ImageSubBlock>>();
         }
        public static Point CenterOfRect(WRect r)
        {
            return new Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
        }

        /// <summary>
        /// Dividing by 2d keeps half pixels, so Left 0 and Width 5 give 2.5 rather than the 2 that
        /// integer division would give.
        /// </summary>
        public static Point CenterOfRectangle(DRect r)
        {
            return new Point(r.Left + r.Width / 2d, r.Top + r.Height / 2d);
        }

        /// <summary>
        ///   Yields stream of small rectangles
        ///   which pave specified rectangle.
        /// </summary>
        public static IEnumerable<DRect> PaveRectangle(DRect rect, int size, bool doNotShrinkTiles)
        {
            // The flag picks between trimmed edge tiles and full-size tiles that may run past the
            // rectangle.
            if (doNotShrinkTiles)
            {
                return PaveRectangleNoShrink(rect, size);
            }
            return PaveRectangle(rect, size);
        }
        /// <summary>
        /// This is an upper bound, not an exact count: Width 512 and size 256 give 3 columns, but
        /// paving yields only 2. A size of 0 throws DivideByZeroException.
        /// </summary>
        public static int GetEstimatedPaveRectangleCount(DRect rect, int size)
        {
            var px = rect.Width / size + 1;
            var py = rect.Height / size + 1;
            return px * py;
        }
        /// <summary>
        /// Floor on the near edges and ceiling on the far edges make the integer rectangle cover
        /// the whole float one. For example, Left 1.2 and Right 3.4 become left 1 and width 3,
        /// ending at 4.
        /// </summary>
        public static DRect ToRectangleRoundUp(this WRect r)
        {
            var left = Convert.ToInt32(Math.Floor(r.Left));
            var right = Convert.ToInt32(Math.Ceiling(r.Right));
            var top = Convert.ToInt32(Math.Floor(r.Top));
            var bottom = Convert.ToInt32(Math.Ceiling(r.Bottom));
            return new DRect(left, top, right - left, bottom - top);
        }
        /// <summary>
        /// Angle is in radians, as Math.Sin expects. The point is shifted so center is the origin,
        /// rotated with the standard matrix, then shifted back. For example, (2,0) about (0,0) by
        /// π/2 gives about (0,2).
        /// </summary>
        public static Point RotatePoint(Point p, double centerX, double centerY, double angle)
        {
            double sineOfAngle = Math.Sin(angle);
            double cosineOfAngle = Math.Cos(angle);
            var pX = p.X - centerX;
            var pY = p.Y - centerY;
            var nX = (cosineOfAngle * pX - sineOfAngle * pY + centerX);
            var nY = (sineOfAngle * pX + cosineOfAngle * pY + centerY);
            return new Point(nX, nY);
        }
        public static Point RotatePoint(Point p, Point center, double angle)
        {
            return RotatePoint(p, center.X, center.Y, angle);
        }
        /// <summary>
        /// Corners are produced in the order left-top, right-top, right-bottom, left-bottom. pX and
        /// pY are reassigned between corners, so each step changes only one coordinate.
        /// </summary>
        public static RotatedRect RotateRect(WRect r, double centerX, double centerY, double angle)
        {
            double sineOfAngle = Math.Sin(angle);
            double cosineOfAngle = Math.Cos(angle);

            // points
            var pX = r.Left - centerX;
            var pY = r.Top - centerY;
            var p1X = (cosineOfAngle * pX - sineOfAngle * pY + centerX);
            var p1Y = (sineOfAngle * pX + cosineOfAngle * pY + centerY);
            pX = r.Right - centerX;
            var p2X = (cosineOfAngle * pX - sineOfAngle * pY + centerX);
            var p2Y = (sineOfAngle * pX + cosineOfAngle * pY + centerY);
            pY = r.Bottom - centerY;
            var p3X = (cosineOfAngle * pX - sineOfAngle * pY + centerX);
            var p3Y = (sineOfAngle * pX + cosineOfAngle * pY + centerY);
            pX = r.Left - centerX;
            var p4X = (cosineOfAngle * pX - sineOfAngle * pY + centerX);
            var p4Y = (sineOfAngle * pX + cosineOfAngle * pY + centerY);

            return new RotatedRect(new Point(p1X, p1Y), new Point(p2X, p2Y),
                new Point(p3X, p3Y), new Point(p4X, p4Y));
        }
        /// <summary>
        ///   Calculates the center of the rectangle.
        /// </summary>
        public static Point CalcCenter(DRect r)
        {
            // Multiplying by 0.5 gives a double, so odd integer widths keep their half pixel.
            return new Point(r.Left + r.Width * 0.5, r.Top + r.Height * 0.5);
        }

        public static Point CalcCenter(WRect r)
        {
            return new Point(r.Left + r.Width * 0.5, r.Top + r.Height * 0.5);
        }
        /// <summary>
        /// Computes sine and cosine once and hands them to the private overload, which repeats the
        /// RotateRect math for integer rectangles.
        /// </summary>
        public static RotatedRect RotateRectangle(DRect r, double centerX, double centerY, double angle)
        {
            double sineOfAngle = Math.Sin(angle);
            double cosineOfAngle = Math.Cos(angle);

            return RotateRectangle(r, centerX ,centerY , sineOfAngle, cosineOfAngle);
        }
        /// <summary>
        ///   Yields stream of rotate rectangle with corresponding SubBlock
        /// </summary>
        public static IEnumerable<Tuple<RotatedRect, ImageSubBlock>> CreateRotateSubBlocksEnumerable(
            IEnumerable<ImageSubBlock> subBlocks,
            double centerX, double centerY, double angle)
        {
            // Sine and cosine are computed once for the whole sequence. Nothing runs, not even
            // this, until the result is enumerated.
            double sineOfAngle = Math.Sin(angle);
            double cosineOfAngle = Math.Cos(angle);

            foreach (var sb in subBlocks)
            {
                var r = new DRect(sb.Bounds.StartX, sb.Bounds.StartY, sb.Bounds.SizeX, sb.Bounds.SizeY);
                yield return new Tuple<RotatedRect, ImageSubBlock>(
                                 RotateRectangle(r, centerX, centerY, sineOfAngle, cosineOfAngle), sb);
            }

        }
        public static Nullable<DRect> CalcBoundingBox(IEnumerable<ImageSubBlock> subBlocks)
        {
            try
            {
                // Aggregate with no seed throws InvalidOperationException on an empty sequence;
                // that case is turned into a null result.
                return subBlocks.Select(x => new DRect(x.Bounds.StartX, x.Bounds.StartY, x.Bounds.SizeX, x.Bounds.SizeY)).Aggregate(
                    DRect.Union);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
        /// <param name="sineOfAngle">just pass int the above</param>
        /// <param name="cosineOfAngle">just pass int the above</param>
        static RotatedRect RotateRectangle(DRect r, double centerX, double centerY, double sineOfAngle, double cosineOfAngle)
        {
            // points
            var pX = r.Left - centerX;
            var pY = r.Top - centerY;
            var p1X = (cosineOfAngle * pX - sineOfAngle * pY + centerX);
            var p1Y = (sineOfAngle * pX + cosineOfAngle * pY + centerY);
            // From here to the end of the method, the corner order matches RotateRect: right-top,
            // then right-bottom, then left-bottom.
            pX = r.Right - centerX;
            var p2X = (cosineOfAngle * pX - sineOfAngle * pY + centerX);
            var p2Y = (sineOfAngle * pX + cosineOfAngle * pY + centerY);
            pY = r.Bottom - centerY;
            var p3X = (cosineOfAngle * pX - sineOfAngle * pY + centerX);
            var p3Y = (sineOfAngle * pX + cosineOfAngle * pY + centerY);
            pX = r.Left - centerX;
            var p4X = (cosineOfAngle * pX - sineOfAngle * pY + centerX);
            var p4Y = (sineOfAngle * pX + cosineOfAngle * pY + centerY);

            return new RotatedRect(new Point(p1X, p1Y), new Point(p2X, p2Y),
                new Point(p3X, p3Y), new Point(p4X, p4Y));

        }

        static bool CheckIfIntersect(RotatedRect rotatedRect, DRect r)
        {
            // The corners are listed in the same winding order as the rotated quad, so each pair
            // of neighbours forms a real edge of the rectangle.
            var rectPoints = new Point[] { 
                new Point(r.Left, r.Top), new Point(r.Right, r.Top),
                new Point(r.Right, r.Bottom), new Point(r.Left, r.Bottom) };

            return ConvexPolygonOverlap(rotatedRect.RotatedQuadPoints,rectPoints);
        }
        /// <summary>
        /// Separating axis test for convex polygons: they are disjoint exactly when the normal of
        /// some edge, from either polygon, separates their projections. Both directions must be
        /// checked.
        /// </summary>
        static bool ConvexPolygonOverlap(Point[] polygonA, Point[] polygonB)
        {
            if (FindSeparatingAxis(polygonA, polygonB))
                return false;

            if (FindSeparatingAxis(polygonB, polygonA))
                return false;

            return true;
        }

        static bool FindSeparatingAxis(Point[] polygonA, Point[] polygonB)
        {
            // indexA trails indexB by one and starts at the last vertex, so the closing edge is
            // included. With 4 vertices the edges are 3→0, 0→1, 1→2 and 2→3.
            for (int indexA = polygonA.Length - 1, indexB = 0; indexB < polygonA.Length; indexA = indexB++)
            {
                Vector edge = polygonA[indexB] - polygonA[indexA];
                // The axis is not normalized; this does not matter, because both polygons are
                // projected onto the same axis and only their order is compared.
                Vector axis = new Vector(edge.Y, -edge.X); // find some axis perpendicular to the edge

                double rangeAMin, rangeAMax;
                GatherPolygonProjectionExtents(polygonA, axis, out rangeAMin, out rangeAMax);

                double rangeBMin, rangeBMax;
                GatherPolygonProjectionExtents(polygonB, axis, out rangeBMin, out rangeBMax);

                // do those two ranges intersect?
                if (rangeAMax < rangeBMin || rangeBMax < rangeAMin)
                {
                    return true;
                }
            }

            // no gap found
            return false;
        }
        static void GatherPolygonProjectionExtents(Point[] verts, Vector v, out double outMin, out double outMax)
        {
            // WPF Vector multiplied by Vector is the dot product, so this is each vertex projected
            // onto the axis. Starting min and max at the first vertex is why the else-if is
            // enough.
            outMin = outMax = v * (Vector)verts[0];
            for (int i = 1; i < verts.Length; ++i)
            {
                var vert = v * (Vector)(verts[i]);
                if (vert < outMin)
                {
                    outMin = vert;
                }
                else if (vert > outMax)
                {
                    outMax = vert;
                }
            }
        }
        /// <summary>
        /// Only these dimensions are treated as coordinates to step through; every other dimension
        /// keeps its full range.
        /// </summary>
        static readonly ImageDimension[] ImageDimensionsToCheck
                                             = new ImageDimension[]{
                                                        ImageDimension.STAGE_POSITIONS,
                                                        ImageDimension.Z,
                                                        ImageDimension.T,
                                                        ImageDimension.S,
                                                        ImageDimension.M
                                                    };

        /// <summary>
        ///   Calculates how many mosaic
        ///   iteration we need to perform in order to go over all position space.
        /// </summary>
        public static int IterationCount(SubsetBounds bounds)
        {
            // Product of the sizes of the listed dimensions found in bounds. For example,
            // STAGE_POSITIONS size 3 and TIMELAPSE size 4 give 12. With none found, the result is
            // 1.
            int result = 1;
            foreach (var dimRange in bounds)
            {
                if (Array.Exists(ImageDimensionsToCheck, d => d == dimRange.Dimension))
                {
                    result *= dimRange.Size;
                }
            }
            return result;
        }
        /// <summary>
        ///   Checks that bounds in the checked dimensions
        ///   have the same values in 'boundsToCheck' and 'bounds'.
        /// </summary>
        public static bool CheckBounds(SubsetBounds boundsToCheck, SubsetBounds bounds)
        {
            // Only dimensions valid in bounds are compared, and only their starts; sizes are
            // ignored.
            foreach (var eDim in ImageDimensionsToCheck)
            {
                if (bounds.GetValid(eDim) &&
                    boundsToCheck.GetStart(eDim) != bounds.GetStart(eDim))
                    return false;
            }
            return true;
        }
        public static void CopyCoordinates(SubsetBounds destBounds, SubsetBounds bounds)
        {
            // For each listed dimension valid in bounds, destBounds is narrowed to that single
            // coordinate. All other dimensions in destBounds are left as they were.
            foreach (var eDim in ImageDimensionsToCheck)
            {
                if (bounds.GetValid(eDim))
                {
                    destBounds.SetSize(eDim, 1);
                    destBounds.SetStart(eDim, bounds.GetStart(eDim));
                }
            }
        }

        #region Implementation
        /// <summary>
        /// One digit of a mixed-radix counter. Multiplier is the product of the sizes of the
        /// dimensions collected before it.
        /// </summary>
        sealed class RangeAndValue
        {
            public ImageDimensionRange Range { get; set; }
            public int CurVal { get; set; }
            public int Multiplier { get; set; }
        }
        #endregion


        #region Implementation
        static IEnumerable<DRect> PaveRectangle(DRect rect, int size)
        {
            // (Height + size - 1) / size is ceiling division. Height 600 with size 256 gives 3
            // rows.
            for (int iy = 0; iy < (rect.Height + size - 1) / size; ++iy)
            {
                for (int ix = 0; ix < (rect.Width + size - 1) / size; ++ix)
                {
                    // Math.Min trims the last row and column. For example, Width 600 with size 256
                    // makes the third column 88 wide.
                    yield return new DRect(rect.Left + ix * size, rect.Top + iy * size,
                                            Math.Min(size, rect.Width - (ix * size)),
                                            Math.Min(size, rect.Height - (iy * size)));
                }
            }
        }
        /// <summary>
        /// Every tile is size by size, so the last row and column can run past the rectangle by up
        /// to size - 1 pixels.
        /// </summary>
        static IEnumerable<DRect> PaveRectangleNoShrink(DRect rect, int size)
        {
            for (int iy = 0; iy < (rect.Height + size - 1) / size; ++iy)
            {
                for (int ix = 0; ix < (rect.Width + size - 1) / size; ++ix)
                {
                    yield return new DRect(rect.Left + ix * size, rect.Top + iy * size,
                                            size,
                                            size);
                }
            }
        }

        #endregion

        #region Implementation
        /// <summary>
        /// Lazy two-stage filter: a cheap integer box test first, then the exact polygon test only
        /// for survivors.
        /// </summary>
        public static IEnumerable<Tuple<RotatedRect, ImageSubBlock>> GetAllWhereRotatedRectIntersects
            (IEnumerable<Tuple<RotatedRect, ImageSubBlock>> subBlocks, DRect r)
        {
            foreach (var rect in subBlocks)
            {
                // The rounded-up box fully covers the quad, so this pre-check never drops a real
                // interior overlap. Drawing's IntersectsWith is strict, though, so boxes that only
                // touch along an edge are dropped here before the polygon test.
                if (r.IntersectsWith(ToRectangleRoundUp(rect.Item1.BoundingBox)))
                {
                    if (CheckIfIntersect(rect.Item1, r))
                    {
                        yield return rect;
                    }
                }
            }
        }
        #endregion

        #region Implementation
        /// <summary>
        ///   Yields all combinations out of specified bounds.
        /// </summary>
        public static IEnumerable<SubsetBounds> Iterate(SubsetBounds bounds)
        {
            // collect ranges for relevant dimensions
            var ranges = new List<RangeAndValue>(4);
            int totalSize = 1;
            foreach (var dimRange in bounds)
            {
                if (Array.Exists(ImageDimensionsToCheck, d => d == dimRange.Dimension))
                {
                    var rangeAndValue = new RangeAndValue
                        {Range = dimRange, CurVal = dimRange.Start, Multiplier = totalSize};
                    totalSize *= dimRange.Size;
                    ranges.Add(rangeAndValue);
                }
            }
            if (ranges.Count > 0)
            {
                // Working on a clone leaves the caller's bounds unchanged.
                var newBoundsObj = bounds.Clone();
                // set sizes of mutable dimensions to one
                foreach (var range in ranges)
                {
                    newBoundsObj.SetSize(range.Range.Dimension, 1);
                }

                // iterate through all combinations
                for (int curComb = 0; curComb < totalSize; ++curComb)
                {
                    // handle mutable dimensions
                    var rem = curComb;
                    // Digits are decoded from the largest multiplier down. For curComb 7: B gets
                    // 7/3 = 2 (its Start + 2) with remainder 1, then A gets 1/1 = 1 (its Start +
                    // 1). The first collected dimension changes fastest.
                    for (int i = ranges.Count - 1; i >= 0; --i)
                    {
                        var range = ranges[i];
                        range.CurVal = rem / range.Multiplier + range.Range.Start;
                        rem %= range.Multiplier;
                    }
                    // apply mutable dimensions
                    foreach (var range in ranges)
                    {
                            newBoundsObj.SetStart(range.Range.Dimension, range.CurVal);
                    }
                    // The same object is yielded every time and overwritten on the next step. A
                    // caller that keeps results must clone each one before moving on.
                    yield return newBoundsObj;
                }
            }
            else
            {
                // With no listed dimension present, exactly one copy of the input is yielded.
                yield return bounds.Clone();
            }
        }
        #endregion
    }
}
