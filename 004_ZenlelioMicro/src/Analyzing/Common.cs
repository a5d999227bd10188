/*
 * Shared static helpers for the measurement code: a size test that decides on parallel processing,
 * list and array filling, rectangle inflation and intersection, and a family of one-dimensional
 * range tests that differ only in whether each bound is inclusive. It also rounds doubles to int,
 * finds histogram min/max and projects a point onto a line. All methods are stateless.
 * Two-dimensional checks combine the one-dimensional interval tests per axis, as
 * Intersect(Int32Rect, Int32Rect) does first for X and then for Y.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Zenlelio.Micro.Analyzing
{
  internal static class Common
  {
    public const double Sqrt2 = 0.707106781186547524400844362104849;

    private const int ParallelImageSize = 2500;

    private const int ParallelRegionCount = 1000;

    /// <summary>
    /// Returns true when either image dimension exceeds 2500 pixels or there are more than 1000
    /// regions. A 3000x100 image with 10 regions qualifies. A 2500x2500 image with exactly 1000
    /// regions does not, because all three tests are strict.
    /// </summary>
    public static bool MustParallel(Imaging.Primitives.Image2d image, Regions.Regions2d regions)
    {
      if ((image.Width > ParallelImageSize)
        || (image.Height > ParallelImageSize)
        || (regions.Count > ParallelRegionCount))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Pads the list with default-constructed items until index is valid, then overwrites that
    /// slot. For example, a list of 2 and index 4 gains three new T items, and the last of them is
    /// replaced by val. A negative index skips the loop and reaches the indexer directly.
    /// </summary>
    public static void SetAtGrow<T>(List<T> list, int index, T val) where T : new()
    {
      while (index >= list.Count)
      {
        list.Add(new T());
      }

      list[index] = val;
    }

    /// <summary>
    /// Exchanges the caller's two variables through the references.
    /// </summary>
    public static void Swap<T>(ref T lhs, ref T rhs)
    {
      T temp = lhs;
      lhs = rhs;
      rhs = temp;
    }

    public static void Swap<T>(T lhs, T rhs)
    {
      T temp = lhs;
      lhs = rhs;
      rhs = temp;
    }

    /// <summary>
    /// Returns the magnitude of x with the sign of y, where a y of zero counts as positive:
    /// Sign(-3, 0) gives 3 and Sign(3, -1) gives -3.
    /// </summary>
    public static double Sign(double x, double y)
    {
      if (y >= 0.0) return Math.Abs(x);
      return -Math.Abs(x);
    }

    /// <summary>
    /// Writes value into array[start] through array[start + length - 1]. A length of zero or less
    /// writes nothing.
    /// </summary>
    public static void SetRange<T>(T[] array, int start, int length, T value)
    {
      for (int n = start; n < start + length; n++)
      {
        array[n] = value;
      }
    }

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
      x2 = Math.Min(x2, clipRect.X + clipRect.Width);
      y2 = Math.Min(y2, clipRect.Y + clipRect.Height);

      width = x2 - x;
      height = y2 - y;

      var result = new Int32Rect(x, y, width, height);

      return result;
    }

    #region regions checking

    // start <= x && x < start + length
    public static bool IsInsideRange(int x, int start, int length)
    {
      // With start 5 and length 3 the accepted values are 5, 6 and 7.
      if (start <= x && x < start + length)
      {
        return true;
      }

      return false;
    }

    // start <= x && x < end
    public static bool IsInsideRange1(int x, int start, int end)
    {
      // The end is exclusive, so IsInsideRange1(x, s, s + n) gives the same answer as
      // IsInsideRange(x, s, n).
      if (start <= x && x < end)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Test if x inside left and right.
    /// Left or right not true inside.
    /// i.e. x &gt; left &amp;&amp; x &lt; right.
    /// </summary>
    /// <param name="x">Value</param>
    /// <param name="left">Range start</param>
    /// <param name="right">Range end</param>
    /// <returns>true/false</returns>
    public static bool IsInside1(int x, int left, int right)
    {
      if (left < x && x < right)
      {
        return true;
      }

      return false;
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
    /// Test if x inside left and right.
    /// i.e. x &gt;= left &amp;&amp; x &lt;= right.
    /// </summary>
    /// <param name="x">Value</param>
    /// <param name="left">Range start</param>
    /// <param name="right">Range end</param>
    /// <returns>true/false</returns>
    public static bool IsInsideOn1(int x, int left, int right)
    {
      if (left <= x && x <= right)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Exact complement of IsInsideOn1(x, left, right): true only when x lies below left or above
    /// right.
    /// </summary>
    public static bool IsOutside1(int x, int left, int right)
    {
      if (left <= x && x <= right)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Span form with inclusive ends: true when xs is at or after left and xe is at or before
    /// right. xs is compared only with left, and xe only with right.
    /// </summary>
    public static bool IsInsideBorder1(int xs, int xe, int left, int right)
    {
      if (left <= xs && xe <= right)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Span overload of IsInside1: the span must lie strictly between left and right. So 2..5 is
    /// inside 1..6 but not inside 2..6.
    /// </summary>
    public static bool IsInside1(int xs, int xe, int left, int right)
    {
      if (left < xs && xe < right)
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
    /// Overlap test with inclusive ends: false only when the span lies wholly before left or wholly
    /// after right. So 5..8 and 8..12 count as overlapping because they share 8.
    /// </summary>
    public static bool IsInsideOn1(int xs, int xe, int left, int right)
    {
      if ((xs < left && xe < left) || (right < xs && right < xe))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Negation of the span IsInsideOn1 above.
    /// </summary>
    public static bool IsOutside1(int xs, int xe, int left, int right)
    {
      if ((xs < left && xe < left) || (right < xs && right < xe))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Double overload with the same rule as the int span version of IsOutside1.
    /// </summary>
    public static bool IsOutside1(double xs, double xe, double left, double right)
    {
      if ((xs < left && xe < left) || (right < xs && right < xe))
      {
        return true;
      }

      return false;
    }

    #endregion

    #region find intersect rect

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
    /// Clamps the span xs..xe into left..right in place and returns true. When there is no overlap
    /// it leaves the span untouched and returns false. A span ending exactly at left counts as no
    /// overlap, so adjacent half-open ranges do not intersect.
    /// </summary>
    public static bool Intersect(ref int xs, ref int xe, int left, int right)
    {
      if (xs < left && xe <= left)
      {
        return false;
      }

      if (right <= xs && right < xe)
      {
        return false;
      }

      if (xs < left)
      {
        xs = left;
      }

      if (right < xe)
      {
        xe = right;
      }

      return true;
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

    /// <summary>
    /// Uses the same no-overlap conditions as Intersect, without clamping anything.
    /// </summary>
    public static bool IsIntersect(int xs, int xe, int left, int right)
    {
      if (xs < left && xe <= left)
      {
        return false;
      }

      if (right <= xs && right < xe)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Rounds half away from zero by adding 0.5 to the magnitude and truncating: 2.5 gives 3, -2.5
    /// gives -3 and -2.4 gives -(int)2.9 = -2.
    /// </summary>
    public static int D2I(double val)
    {
      if (val >= 0.0)
      {
        return (int)(val + 0.5);
      }

      return -(int)(-val + 0.5);
    }

    /// <summary>
    /// Non-negative values are truncated toward zero. Negative values are rounded down, so -2.3
    /// gives -3 and -2 stays -2.
    /// </summary>
    public static int D2Ifloor(double val)
    {
      if (val >= 0.0)
      {
        return (int)val;
      }

      return (int)Math.Floor(val);
    }

    #endregion

    /// <summary>
    /// Sequential total of all elements; an empty array gives 0.
    /// </summary>
    public static double Sum(double[] array)
    {
      double sum = 0.0;
      int count = array.Length;
      for (int n = 0; n < count; n++)
      {
        sum += array[n];
      }

      return sum;
    }

    /// <summary>
    /// Finds the smallest and largest non-zero counts, skipping empty bins. For example, {0, 4, 0,
    /// 9, 2} gives min 2 and max 9. If every bin is zero, min stays uint.MaxValue and max stays 0.
    /// </summary>
    public static void GetMinMaxNonZero(uint[] histo, out uint minHisto, out uint maxHisto)
    {
      uint min = uint.MaxValue;
      uint max = 0;
      int count = histo.Length;
      for (int n = 0; n < count; n++)
      {
        uint value = histo[n];
        if (value != 0)
        {
          if (value < min)
          {
            min = value;
          }

          if (max < value)
          {
            max = value;
          }
        }
      }

      minHisto = min;
      maxHisto = max;
    }

    /// <summary>
    /// Projects p3 onto the line through p0 and p1: c1 encodes the line, c2 encodes the
    /// perpendicular through p3, and solving both gives np. For example, p0 (0,0), p1 (2,0) and p3
    /// (1,5) give dx 2, dy 0, length2 4, c1 0 and c2 2, so np = (4/4, 0/4) = (1,0).
    /// </summary>
    public static void NormalPoint(Point p0, Point p1, Point p3, out Point np)
    {
      double dx = p1.X - p0.X;
      double dy = p1.Y - p0.Y;
      double length2 = dy * dy + dx * dx;
      if (length2 > 1e-05)
      {
        double c1 = p0.Y * dx - p0.X * dy;
        double c2 = p3.Y * dy + p3.X * dx;
        double x = (dx * c2 - dy * c1) / length2;
        double y = (c1 * dx + c2 * dy) / length2;
        np = new Point(x, y);
        return;
      }

      // When p0 and p1 nearly coincide (squared length not above 1e-05) there is no line, so p3
      // itself is returned.
      np = new Point(p3.X, p3.Y);
    }
  }
}
