/*
 * Treats WPF Point values as 2D vectors: sums, differences, division by a scalar, dot product,
 * lengths, midpoints, distances and the squared distance from a point to a line. Overloads taking
 * ref Point update the caller's point and also return its new value (Translate, Resize and Rotate
 * return nothing); the by-value overloads return a new Point. Test runs a fixed set of checks over
 * these helpers. It returns 0 when all of them pass and 1 at the first failure.
 */
using System;
using System.Windows;
using Math = System.Math;

namespace Zenlelio.Micro.Analyzing
{
  /// <summary>
  /// Point2d operations
  /// </summary>
  internal static class PointOperations
  {
    /// <summary>
    /// Tolerance for IsEqual(Point, Point): a difference of 1e-6 or more on either axis counts as
    /// unequal.
    /// </summary>
    private const double Eps = 1e-06;

    public static Point Set(ref Point p1, Point p2)
    {
      p1.X = p2.X;
      p1.Y = p2.Y;
      return p1;
    }

    public static bool IsEqual(Point p1, Point p2)
    {
      return Math.Abs(p1.X - p2.X) < Eps && Math.Abs(p1.Y - p2.Y) < Eps;
    }

    /// <summary>
    /// Exact comparison with no tolerance, unlike the by-value overload.
    /// </summary>
    public static bool IsEqual(ref Point p1, ref Point p2)
    {
      return p1.X == p2.X && p1.Y == p2.Y;
    }

    public static Point Sum(ref Point p1, Point p2)
    {
      p1.X = p1.X + p2.X;
      p1.Y = p1.Y + p2.Y;
      return p1;
    }

    public static Point Sum(Point p1, Point p2)
    {
      return new Point(p1.X + p2.X, p1.Y + p2.Y);
    }

    public static Point Difference(ref Point p1, Point p2)
    {
      p1.X = p1.X - p2.X;
      p1.Y = p1.Y - p2.Y;
      return p1;
    }

    public static Point Difference(Point p1, Point p2)
    {
      return new Point(p1.X - p2.X, p1.Y - p2.Y);
    }

    /// <summary>
    /// A zero divisor skips the division, leaving p1 unchanged and returning it.
    /// </summary>
    public static Point Quotient(ref Point p1, double p2)
    {
      if (p2 != 0.0)
      {
        p1.X = p1.X / p2;
        p1.Y = p1.Y / p2;
      }

      return p1;
    }

    /// <summary>
    /// A zero divisor returns a copy of p1 instead of dividing.
    /// </summary>
    public static Point Quotient(Point p1, double p2)
    {
      var p = new Point();
      if (p2 != 0.0)
      {
        p.X = p1.X / p2;
        p.Y = p1.Y / p2;
      }
      else
      {
        p.X = p1.X;
        p.Y = p1.Y;
      }

      return p;
    }

    public static double ScalarProduct(Point p1, Point p2)
    {
      return p1.X * p2.X + p1.Y * p2.Y;
    }

    public static double Angle(Point p1)
    {
      // Y is negated before Atan2, so (0,-1) gives +π/2 and (1,0) gives 0.
      return Math.Atan2(-p1.Y, p1.X);
    }

    public static double Length2(Point p1)
    {
      return p1.X * p1.X + p1.Y * p1.Y;
    }

    public static double Length(Point p1)
    {
      return Math.Sqrt(Length2(p1));
    }

    public static Point Middle(Point p1, Point p2)
    {
      return new Point((p1.X + p2.X) / 2.0, (p1.Y + p2.Y) / 2.0);
    }

    public static double Distance2(Point p1, Point p2)
    {
      double dx = p1.X - p2.X;
      double dy = p1.Y - p2.Y;
      return dx * dx + dy * dy;
    }

    public static double Distance(Point p1, Point p2)
    {
      return Math.Sqrt(Distance2(p1, p2));
    }

    /// <summary>
    /// Squared perpendicular distance from p1 to the infinite line through pBasis0 and pBasis1:
    /// |w|² minus the squared projection (w·v)²/|v|². For example, p1 (0,3) with basis (0,0) and
    /// (4,0) gives c1 9, c2 16 and c 0, so d is 9.
    /// </summary>
    public static double Distance2(Point p1, Point pBasis0, Point pBasis1)
    {
      var w = Difference(p1, pBasis0);
      var v = Difference(pBasis1, pBasis0);

      double c1 = Length2(w);
      double c2 = Length2(v);

      // A basis shorter than 1e-5 defines no line, so 0 is returned instead of dividing by c2.
      if (c2 < 1e-10)
      {
        // v is 0
        return 0;
      }

      double c = ScalarProduct(w, v);
      double d = c1 - c * c / c2;

      return d;
    }

    public static void Translate(ref Point p1, double dx, double dy)
    {
      p1.X = p1.X + dx;
      p1.Y = p1.Y + dy;
    }

    public static void Resize(ref Point p1, double sx, double sy)
    {
      p1.X = p1.X * sx;
      p1.Y = p1.Y * sy;
    }

    public static void Rotate(ref Point p1, double cx, double cy, double alpha)
    {
      double c = Math.Cos(alpha);
      double s = Math.Sin(alpha);

      Rotate(ref p1, cx, cy, c, s);
    }

    public static void Rotate(ref Point p1, double cx, double cy, double c, double s)
    {
      // Rotate to around the origin
      // The screen coordinate system is left haded.
      double x = c * (p1.X - cx) + s * (p1.Y - cy);
      double y = s * (cx - p1.X) + c * (p1.Y - cy);
      p1.X = x + cx;
      p1.Y = y + cy;
    }

    /// <summary>
    /// Each block resets pp0 and pp1 from p0 and p1, because the ref overloads overwrite pp0.
    /// </summary>
    internal static int Test()
    {
      var p0 = new Point(10.0, 20.0);
      var p1 = new Point(2.0, 3.0);
      Point pp0;
      pp0 = new Point();
      Point pp1;
      pp1 = new Point();

      pp0 = p0;
      pp1 = p1;
      Sum(ref pp0, pp1);
      if (!IsEqual(pp0, new Point(12.0, 23.0)))
      {
        return 1;
      }

      pp0 = p0;
      pp1 = p1;
      var p = Sum(pp0, pp1);
      if (!IsEqual(p, new Point(12.0, 23.0)))
      {
        return 1;
      }

      pp0 = p0;
      pp1 = p1;
      Difference(ref pp0, pp1);
      if (!IsEqual(pp0, new Point(8.0, 17.0)))
      {
        return 1;
      }

      pp0 = p0;
      pp1 = p1;
      p = Difference(pp0, pp1);
      if (!IsEqual(p, new Point(8.0, 17.0)))
      {
        return 1;
      }

      pp0 = p0;
      pp1 = p1;
      Quotient(ref pp0, 2);
      if (!IsEqual(pp0, new Point(5.0, 10.0)))
      {
        return 1;
      }

      pp0 = p0;
      pp1 = p1;
      p = Quotient(pp0, 2.0);
      if (!IsEqual(p, new Point(5.0, 10.0)))
      {
        return 1;
      }

      pp0 = p0;
      pp1 = p1;
      double d = ScalarProduct(pp0, pp1);
      if (d != 80.0)
      {
        return 1;
      }

      pp0 = p0;
      d = Length2(pp0);
      if (d != 500.0)
      {
        return 1;
      }

      // The origin lies on the line through (10,20) and (-10,-20), so the squared distance must
      // come out exactly 0.
      pp0 = p0;
      pp1 = new Point(-pp0.X, -pp0.Y);
      d = Distance2(new Point(0.0f, 0.0f), pp0, pp1);
      if (d != 0.0)
      {
        return 1;
      }

      return 0;
    }
  }
}
