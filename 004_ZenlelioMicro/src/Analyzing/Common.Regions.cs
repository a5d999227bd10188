/*
 * The members of the analysis helpers that the region code (Regions2d, FrameTilesCollection1,
 * ...) calls beside those in 021's Common.cs: rectangle growing and clipping, interval tests with
 * touching ends and the overlap length of two spans. (004's Analyzing/Common.cs holds the same
 * class a second time and stays out.)
 */
using System;
using System.Windows;

namespace Zenlelio.Micro.Analyzing
{
    static internal partial class Common
    {
        /// <summary>
        /// Grows rect by size pixels on every side, then limits the result by clipRect. For example,
        /// rect (10,10,5,5) with size 2 becomes (8,8,9,9) before clipping.
        /// </summary>
        public static Int32Rect Inflate(Int32Rect rect, Int32Rect clipRect, int size)
        {
          int x = rect.X;
          int y = rect.Y;
          int width = rect.Width;
          int height = rect.Height;

          x -= size;
          y -= size;
          width += 2 * size;
          height += 2 * size;

          // Switches to exclusive right and bottom edges so clipping works on edges rather than sizes.
          int x2 = x + width;
          int y2 = y + height;

          x = Math.Max(x, clipRect.X);
          y = Math.Max(y, clipRect.Y);
          x2 = Math.Min(x2, clipRect.Width);
          y2 = Math.Min(y2, clipRect.Height);

          width = x2 - x;
          height = y2 - y;

          var result = new Int32Rect(x, y, width, height);

          return result;
        }

        /// <summary>
        /// Double version with both bounds inclusive. A NaN x fails both comparisons and yields false.
        /// </summary>
        public static bool IsInside(double x, double left, double right)
        {
          if (left <= x && x <= right)
          {
            return true;
          }

          return false;
        }

        /// <summary>
        /// The span may touch left but must stay strictly below right, like a half-open range. For
        /// left..right of 0..10, the span 0..9 passes and 0..10 does not.
        /// </summary>
        public static bool IsInsideAndTouch(int xs, int xe, int left, int right)
        {
          if (left <= xs && xe < right)
          {
            return true;
          }

          return false;
        }

        /// <summary>
        /// Clips rect1 to rect2 one axis at a time, treating each axis as the half-open range
        /// X..X+Width; any axis without overlap gives Int32Rect.Empty. For example, (0,0,10,10) and
        /// (5,5,10,10) give (5,5,5,5). (0,0,5,5) and (5,0,5,5) only touch at x = 5 and give Empty.
        /// </summary>
        public static Int32Rect Intersect(Int32Rect rect1, Int32Rect rect2)
        {
          int x1 = rect1.X;
          int y1 = rect1.Y;
          int x2 = rect1.X + rect1.Width;
          int y2 = rect1.Y + rect1.Height;

          bool b = Intersect(ref x1, ref x2, rect2.X, rect2.X + rect2.Width);
          if (b == false)
          {
            return Int32Rect.Empty;
          }

          b = Intersect(ref y1, ref y2, rect2.Y, rect2.Y + rect2.Height);
          if (b == false)
          {
            return Int32Rect.Empty;
          }

          var rr = new Int32Rect(x1, y1, x2 - x1, y2 - y1);

          return rr;
        }

        /// <summary>
        /// Same clamping as Intersect(ref, ref, ...) but on local copies, returning the clipped length.
        /// For example, 3..9 against 5..20 gives 9 - 5 = 4, and a span with no overlap gives 0.
        /// </summary>
        public static int IntersectLength(int xs, int xe, int left, int right)
        {
          if (xs < left && xe <= left)
          {
            return 0;
          }

          if (right <= xs && right < xe)
          {
            return 0;
          }

          if (xs < left)
          {
            xs = left;
          }

          if (right < xe)
          {
            xe = right;
          }

          return xe - xs;
        }
    }
}
