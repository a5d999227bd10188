using System.Linq;
using System.Windows;

namespace Zenlelio.Micro.Algorithm
{
    /// <summary>
    /// Provides curve fit algorithms that generates curve through 2D data points.
    /// </summary>
    public static class SmoothCurveFit
    {
        /// <summary>
        /// Calculates Bezier curve control points
        /// </summary>
        public static Point[] GetCurveControlPoints(Point[] knots)
        {
            Point[] firstControlPoints;
            Point[] secondControlPoints;
            // n is the number of curve segments; fewer than two knots give an empty result.
            int n = knots.Length - 1;
            if (n < 1) return new Point[] { };
            if (n == 1)
            {
                // A single segment is a straight line: control points at one and two thirds.
                Point c1 = new Point((2 * knots[0].X + knots[1].X) / 3, (2 * knots[0].Y + knots[1].Y) / 3);
                return new Point[] { c1, new Point(2 * c1.X - knots[0].X, 2 * c1.Y - knots[0].Y), knots[1] };
            }

            // Calculate first Bezier control points
            // Right hand side vector
            double[] rhs = new double[n];

            // Set right hand side x values
            int i;
            // Rows for the inner knots; the first and last rows use other coefficients and are set
            // below.
            for (i = 1; i < n - 1; ++i)
                rhs[i] = 4 * knots[i].X + 2 * knots[i + 1].X;
            rhs[0] = knots[0].X + 2 * knots[1].X;
            rhs[n - 1] = 3 * knots[n - 1].X;
            // Get first control points X-values
            double[] x = GetFirstControlPoints(rhs);

            // Set right hand side y values
            for (i = 1; i < n - 1; ++i)
                rhs[i] = 4 * knots[i].Y + 2 * knots[i + 1].Y;
            rhs[0] = knots[0].Y + 2 * knots[1].Y;
            rhs[n - 1] = 3 * knots[n - 1].Y;
            // Get first control points Y-values
            double[] y = GetFirstControlPoints(rhs);

            // Fill output arrays.
            firstControlPoints = new Point[n];
            secondControlPoints = new Point[n];
            // An inner second control point mirrors the next segment's first control point through
            // their shared knot, which keeps the slope continuous there. The last one lies midway
            // between the end knot and its own first control point.
            for (i = 0; i < n; ++i)
            {
                // First control point
                firstControlPoints[i] = new Point(x[i], y[i]);
                // Second control point
                if (i < n - 1)
                    secondControlPoints[i] = new Point(2 * knots[i + 1].X - x[i + 1], 2 * knots[i + 1].Y - y[i + 1]);
                else
                    secondControlPoints[i] = new Point((knots[n].X + x[n - 1]) / 2, (knots[n].Y + y[n - 1]) / 2);
            }

            // copy points from 2 arrays to one array.
            int newLength = knots.Length - 1;
            // Three points per segment: first control, second control, end knot. knots[0] is not
            // included, so 3 knots give 6 points.
            Point[] points = new Point[newLength * 3];
            for (i = 0; i < newLength; ++i)
            {
                points[i * 3] = firstControlPoints[i];
                points[i * 3 + 1] = secondControlPoints[i];
                points[i * 3 + 2] = knots[i + 1];
            }

            return points;
        }

        /// <summary>
        /// Solves a tridiagonal system for one of coordinates (x or y)
        /// of first Bezier control points.
        /// </summary>
        /// <param name="rhs">Right hand side vector.</param>
        /// <returns>Solution vector.</returns>
        static double[] GetFirstControlPoints(double[] rhs)
        {
            int n = rhs.Length;
            double[] x = new double[n]; // Solution vector.
            double[] tmp = new double[n]; // Temp workspace.

            // Thomas algorithm for a tridiagonal matrix with diagonal 2 in the first and last rows
            // and 4 in between, and 1 off the diagonal. tmp keeps each row's divided upper entry
            // for the back substitution. rhs must not be empty.
            double b = 2.0;
            x[0] = rhs[0] / b;
            for (int i = 1; i < n; i++) // Decomposition and forward substitution.
            {
                tmp[i] = 1 / b;
                b = (i < n - 1 ? 4.0 : 2.0) - tmp[i];
                x[i] = (rhs[i] - x[i - 1]) / b;
            }
            for (int i = 1; i < n; i++)
                x[n - i - 1] -= tmp[n - i] * x[n - i]; // Backsubstitution.

            return x;
        }
    }
}
