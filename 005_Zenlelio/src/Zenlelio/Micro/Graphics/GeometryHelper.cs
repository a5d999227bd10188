/*
 * Geometry routines on WPF points and geometries: a circle approximated by a polygon,
 * perpendicular feet and offset lines, cubic Bezier control points through given points obtained
 * by solving tridiagonal systems, marker geometries, least-squares circle and rectangle fits,
 * point reduction and segment intersection. A large part of the code edits polygon elements
 * against a reference outline. The merges group the outline with the closed polygons it overlaps,
 * directly or through a chain, and unite each group, either with Geometry.Combine or by walking
 * segments that IntersectLines cuts and CalculateIntersections links. The splits cut polygons
 * along the outline, and the cuts then drop pieces lying inside it. Results are appended to
 * caller-supplied collections, and the optional referenceDir dictionaries map each result to its
 * source element or group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    ///   This class provide geometric methods.
    /// </summary>
    public static class GeometryHelper
    {
        #region Private Constants

        /// <summary>
        /// Absolute tolerance. IntersectLine compares the raw cross products against it to detect
        /// parallel segments, and the segment walks treat a point closer than this to the first
        /// point as closing the loop.
        /// </summary>
        private const double MinError = 1E-6;

        /// <summary>
        /// One line is judged as a overlap of another line only when their distance is below this value.
        /// </summary>
        private const double MinDistance = 0.1;

        #endregion

        #region Public Methods

        /// <summary>
        ///   Converts the circle to polygon with Bezier algorithm.
        /// </summary>
        /// <param name="centerX">The x-coordinate of circle's center.</param>
        /// <param name="centerY">The y-coordinate of circle's center.</param>
        /// <param name="radius">The circle's radius.</param>
        /// <returns>Return the control points used to construct polygon.</returns>
        public static List<Point> ConvertCircleToPolygon(double centerX, double centerY, double radius)
        {
            double tolerance = Geometry.StandardFlatteningTolerance; // 0.25
            // cosTheta = 1 - tolerance / (2 * radius); for radius 10 it is 1 - 0.0125 = 0.9875.
            // The search below ends once the cosine of half of midArc rises above this value.
            double cosTheta = 1 - tolerance / radius / 2;

            // compute the first outer-area arc: midArc.
            double midArc = Math.PI / 4;
            double tempD = 0;
            double halfQuadrant = Math.PI / 2;
            double tempAngle = 1E-3;
            // |sin a| / sqrt(2 (1 - cos a)) equals cos(a / 2) for 0 < a < pi, so this loop shrinks
            // midArc by 0.001 from pi / 4 until cos(midArc / 2) > cosTheta or midArc is no longer
            // positive. For radius 10 that needs midArc / 2 below acos(0.9875), about 0.158, so
            // midArc ends near 0.316.
            do
            {
                midArc = midArc - tempAngle;           
                tempD = Math.Abs(Math.Sin(midArc)) / Math.Sqrt(2 * (1 - Math.Cos(midArc)));
            } while (midArc > 0 && tempD <= cosTheta);

            // count the quadrant
            int quadrantCount = 4;

            // count the arcCount
            int arcCount = (int)((halfQuadrant - midArc) / midArc + 0.5);
            // With midArc near 0.316, (pi/2 - 0.316) / 0.316 + 0.5 is about 4.47 and truncates to
            // 4, so arcCount becomes 9. Doubling and adding one makes arcCount + 1, the number of
            // equal steps per quadrant, even; the next line then sets the step to pi/2 / 10 =
            // pi/20.
            arcCount = 2 * arcCount + 1;

            // compute the arc to be drawn:arc
            midArc = halfQuadrant / (arcCount + 1);

            // calculate radius to draw arc
            double arcRadius = radius * (1 - Math.Cos(midArc / 2)) / (1 + Math.Cos(midArc / 2));
            // drawRadius works out to 2 * radius / (1 + cos(step / 2)). The vertices lie arcRadius
            // outside the circle, and each chord midpoint, at drawRadius * cos(step / 2), lies the
            // same arcRadius inside it, so the error is split evenly between both sides. For
            // radius 10 and step pi/20, arcRadius is about 0.0154 and drawRadius about 10.0154.
            double drawRadius = radius + arcRadius;

            // compute the arc center and draw
            List<Point> points = new List<Point>();
            // Each quadrant adds its base point plus arcCount points spaced one step apart. The
            // last of them lands one step short of the next base angle, so the 4 * (arcCount + 1)
            // points are evenly spaced; radius 10 gives 40 points, 41 with the closing copy.
            // Angles grow from +X toward +Y.
            for (int i = 0; i < quadrantCount; i++)
            {
                double baseAngle = Math.PI * i / 2;

                points.Add(new Point(centerX + drawRadius * Math.Cos(baseAngle), centerY + drawRadius * Math.Sin(baseAngle)));

                for (int j = 1; j <= arcCount; j++)
                {
                    double angle = baseAngle + midArc * j;
                    points.Add(new Point(centerX + drawRadius * Math.Cos(angle), centerY + drawRadius * Math.Sin(angle)));
                }
            }
            // Repeating the first point makes first == last, which GetGeometryFromPoints and
            // GetLineSegmentsFromPolygon read as a closed ring.
            points.Add(points[0]);
            return points;
        }

        /// <summary>
        /// Calculates the normal point to a line.
        /// </summary>
        /// <param name="p0">The line0 point.</param>
        /// <param name="p1">The line1 point.</param>
        /// <param name="p3">The hit point.</param>
        /// <param name="np">When this method returns, contains the normal point of target line.</param>
        public static void NormalPoint(Point p0, Point p1, Point p3, out Point np)
        {
            // Projects p3 onto the infinite line through p0 and p1. u is the direction, s its
            // squared length, s0 the line's constant term and d2 the dot product of p3 with u;
            // together they give the foot of the perpendicular. For p0 (0,0), p1 (4,0), p3 (1,3):
            // s = 16, s0 = 0, d2 = 4, so np = (1,0). The foot may lie beyond either end point.
            double u0 = p1.X - p0.X;
            double u1 = p1.Y - p0.Y;
            double s = u1 * u1 + u0 * u0;
            // When p0 and p1 are closer than about 0.0032, so that s is not above 1E-5, there is
            // no usable direction and np is p3 itself. That makes the offset in both parallel-line
            // helpers zero.
            if (s > 1E-5)
            {
                double s0 = p0.Y * u0 - p0.X * u1;
                double d2 = p3.Y * u1 + p3.X * u0;
                double px = (u0 * d2 - u1 * s0) / s;
                double py = (s0 * u0 + d2 * u1) / s;
                np = new Point(px, py);
            }
            else
            {
                np = p3;
            }
        }

        /// <summary>
        /// Calculates the parallel line of target line.
        /// </summary>
        /// <param name="p0">The start point of target line.</param>
        /// <param name="p1">The end point of target line.</param>
        /// <param name="p3">The hint point.</param>
        /// <param name="pp0">When the method returns, contains the start point of the parallel line.</param>
        /// <param name="pp1">When the method returns, contains the end point of the parallel line.</param>
        public static void ParallelLinePoint(Point p0, Point p1, Point p3, out Point pp0, out Point pp1)
        {
            Point v = new Point();
            NormalPoint(p0, p1, p3, out v);
            // v becomes the perpendicular offset from the line to p3, and both ends move by it, so
            // the parallel line passes through p3 and keeps the length of p0-p1. With the
            // NormalPoint example the offset is (0,3) and the result is (0,3)-(4,3); a degenerate
            // base line gives a zero offset and returns p0 and p1 unchanged.
            v = new Point(p3.X - v.X, p3.Y - v.Y);
            pp0 = new Point(p0.X + v.X, p0.Y + v.Y);
            pp1 = new Point(p1.X + v.X, p1.Y + v.Y);
        }

        /// <summary>
        /// Calculates the parallel line of a target line with an assigned distance.
        /// </summary>
        /// <param name="p0">The start point of target line.</param>
        /// <param name="p1">The end point of target line.</param>
        /// <param name="p3">The hint point.</param>
        /// <param name="dist">The assigned distance between the parallel line and target line.</param>
        /// <param name="pp0">When return, contains the start point of the parallel line.</param>
        /// <param name="pp1">When return, contains the end point of the parallel line.</param>
        public static void ParallelLineDistance(Point p0, Point p1, Point p3, double dist, out Point pp0, out Point pp1)
        {
            Point np = new Point();
            NormalPoint(p0, p1, p3, out np);
            // np is reused as the offset from the foot to p3: its direction picks the side of the
            // line and dist alone sets the length. With p3 (1,3) over (0,0)-(4,0) the offset (0,3)
            // is scaled by 5/3 for dist 5, giving (0,5)-(4,5). A negative dist moves the line to
            // the other side.
            np = new Point(p3.X - np.X, p3.Y - np.Y);
            Vector v = new Vector(np.X, np.Y);
            double len = v.Length;
            // When p3 lies within 1E-5 of the line, or the line is degenerate, the side cannot be
            // told. The tiny offset stays unscaled, so the result practically coincides with p0-p1
            // and dist has no effect.
            if (len > 1E-5)
            {
                double k = dist / len;
                np.X *= k;
                np.Y *= k;
            }
            pp0 = new Point(p0.X + np.X, p0.Y + np.Y);
            pp1 = new Point(p1.X + np.X, p1.Y + np.Y);
        }

        /// <summary>
        /// Computes the control points of an open bezier passing all assigned end points.
        /// </summary>
        /// <param name="endPoints">The points through which bezier passes.</param>
        /// <param name="controlPoints">The control points of the bezier, type:control point</param>
        public static void ComputeOpenBezierControlPoints(IList<Point> endPoints, IList<Point> controlPoints)
        {
            // With no end points or no output list nothing is added. Otherwise the output list is
            // appended to, not cleared.
            if (endPoints == null || endPoints.Count < 1 || controlPoints == null)
                return;
            int pointCount = endPoints.Count;
            double[] xValues = new double[pointCount];
            double[] yValues = new double[pointCount];
            // Rows 0, 1 and 2 hold the sub-diagonal, diagonal and super-diagonal of the
            // tridiagonal system in the layout TriagonalElimination expects, one column per end
            // point.
            double[,] matrix = new double[3, pointCount];
            int i;
            for (i = 0; i < pointCount; i++)
            {
                xValues[i] = endPoints[i].X;
                yValues[i] = endPoints[i].Y;
            }
            int j;
            // Interior rows get coefficients 3, 12, 3. With their right sides scaled by 18 below,
            // each interior row reads D(i-1) + 4 D(i) + D(i+1) = 6 P(i), the uniform cubic
            // B-spline interpolation equation for de Boor points D.
            for (j = 0; j < pointCount - 1; j++)
            {
                matrix[0, j] = 3.0;
            }
            int k;
            for (k = 0; k < pointCount - 2; k++)
            {
                matrix[1, k + 1] = 12.0;
            }
            int m;
            for (m = 0; m < pointCount - 2; m++)
            {
                matrix[2, m + 1] = matrix[0, m];
            }
            // The end rows are overwritten to 2 D(0) + D(1) = 3 P(0) and D(n-2) + 2 D(n-1) = 3
            // P(n-1), matching the factor 3 on the end right sides. Row 0 at index 0 and row 2 at
            // index n-1 fall outside the matrix and are zeroed.
            matrix[0, 0] = 0;
            matrix[1, 0] = 2;
            matrix[2, 0] = 1;
            matrix[0, pointCount - 1] = 1;
            matrix[1, pointCount - 1] = 2;
            matrix[2, pointCount - 1] = 0;
            int n;
            for (n = 0; n < pointCount - 2; n++)
            {
                xValues[n + 1] *= 18.0;
                yValues[n + 1] *= 18.0;
            }
            xValues[0] *= 3.0;
            yValues[0] *= 3.0;
            xValues[pointCount - 1] *= 3.0;
            yValues[pointCount - 1] *= 3.0;
            // Layout: end point q goes at index 3q, and its two inner control points go at 3q + 1
            // and 3q + 2. For 3 end points this is 7 entries: E0 C C E1 C C E2, that is
            // 3 * pointCount - 2.
            Point[] points = new Point[3 * pointCount - 2];
            // The x solve decomposes matrix in place (firstCalled true) and the y solve reuses
            // that decomposition (false). So the x call must run first and matrix must not change
            // between the calls; && skips the y solve when the x solve fails. Afterwards xValues
            // and yValues hold the D values.
            if (TriagonalElimination(pointCount, matrix, xValues, true) && TriagonalElimination(pointCount, matrix, yValues, false))
            {
                int q;
                for (q = 0; q < pointCount; q++)
                {
                    // Bezier end points are the input points themselves, placed in every third
                    // slot.
                    points[3 * q] = endPoints[q];
                }

                int c = 0;
                for (; c < pointCount - 1; c++)
                {
                    // Inner control points sit one third and two thirds of the way from D(c) to
                    // D(c+1). Two points (0,0) and (3,0) solve to D = (-3,0) and (6,0), so the
                    // span's controls are (0,0) and (3,0) and the curve is the straight segment.
                    // If every end point is the same P, D = P satisfies every row and all controls
                    // collapse to P.
                    points[3 * c + 1] = new Point((xValues[c + 1] + 2.0 * xValues[c]) / 3.0, (yValues[c + 1] + 2.0 * yValues[c]) / 3.0);
                    points[3 * c + 2] = new Point((2.0 * xValues[c + 1] + xValues[c]) / 3.0, (2.0 * yValues[c + 1] + yValues[c]) / 3.0);
                }
            }
            int r;
            // The number of entries added is always 3 * pointCount - 2, whether or not elimination
            // succeeded.
            for (r = 0; r < 3 * pointCount - 2; r++)
            {
                controlPoints.Add(points[r]);
            }
        }

        /// <summary>
        /// Computes the control points of a closed bezier passing all assigned end points.
        /// </summary>
        /// <param name="endPoints">The points through which bezier passes.</param>
        /// <param name="controlPoints">The control points of the bezier, type:control point</param>
        public static void ComputeCloseBezierControlPoints(IList<Point> endPoints, IList<Point> controlPoints)
        {
            // Same guard as the open case: nothing is added for no end points or no output list,
            // and existing entries of controlPoints stay.
            if (endPoints == null || endPoints.Count < 1 || controlPoints == null)
                return;
            int pointCount = endPoints.Count;
            // One extra slot per array takes the copy of the first solution value that wraps the
            // closing span.
            double[] xValues = new double[pointCount + 1];
            double[] yValues = new double[pointCount + 1];
            // Rows 1, 2 and 3 hold sub-diagonal, diagonal and super-diagonal; rows 0 and 4 are
            // workspace that CyclicTriagonalElimination fills during its decomposition.
            double[,] matrix = new double[5, pointCount];
            int i;
            for (i = 0; i < pointCount; i++)
            {
                // Every row is an interior-style row, 3 D(i-1) + 12 D(i) + 3 D(i+1) = 18 P(i) with
                // indices wrapping around, since a closed curve has no end conditions. The
                // wrap-around coefficients are row 1 at index 0 and row 3 at index n-1.
                xValues[i] = endPoints[i].X * 18.0;
                yValues[i] = endPoints[i].Y * 18.0;
            }
            int j;
            for (j = 0; j < pointCount; j++)
            {
                matrix[1, j] = 3.0;
                matrix[2, j] = 12.0;
                matrix[3, j] = 3.0;
            }
            // 3 * pointCount + 1 entries: every span, including the closing span from the last end point
            // back to the first, plus the first end point repeated at the end.
            Point[] points = new Point[3 * pointCount + 1];
            // Same order rule as the open case: the x call decomposes the matrix and the y call
            // reuses it. The cyclic solver needs at least three end points.
            if (CyclicTriagonalElimination(pointCount, matrix, xValues, true) && CyclicTriagonalElimination(pointCount, matrix, yValues, false))
            {
                int k;
                for (k = 0; k < pointCount; k++)
                {
                    points[3 * k] = endPoints[k];
                }
                // The last slot repeats the first end point so the final span ends where the curve
                // started.
                points[3 * pointCount] = endPoints[0];
                // Wraps the solution so that the last span (l = pointCount - 1) bends toward the first
                // end point.
                xValues[pointCount] = xValues[0];
                yValues[pointCount] = yValues[0];

                int l = 0;
                for (; l < pointCount; l++)
                {
                    // Same one-third rule as the open case; for l = n-1 it reads the wrapped D(0),
                    // which yields the closing span from the last end point back to the first.
                    points[3 * l + 1] = new Point((xValues[l + 1] + 2.0 * xValues[l]) / 3.0, (yValues[l + 1] + 2.0 * yValues[l]) / 3.0);
                    points[3 * l + 2] = new Point((2.0 * xValues[l + 1] + xValues[l]) / 3.0, (2.0 * yValues[l + 1] + yValues[l]) / 3.0);
                }
            }
            int m;
            for (m = 0; m < points.Length; m++)
            {
                controlPoints.Add(points[m]);
            }
        }

        /// <summary>
        /// Creates the marker geometry for all specified centers using the specified marker style and size.
        /// </summary>
        /// <param name="markerStyle">The marker style of the geometry created.</param>
        /// <param name="centers">The centers of the geometry created.</param>
        /// <param name="size">The size of the geometry created.</param>
        /// <returns>Return the marker geometry.</returns>
        public static Geometry CreateMarkerGeometry(MarkerStyle markerStyle, IList<Point> centers, double size)
        {
            // Each listed style goes to its list overload; any other style value returns null.
            switch (markerStyle)
            {
                case MarkerStyle.Cross:
                    return CreateCrossMarkerGeometry(centers, size);
                case MarkerStyle.Circle:
                    return CreateCircleMarkerGeometry(centers, size);
                case MarkerStyle.Rect:
                    return CreateRectMarkerGeometry(centers, size);
                case MarkerStyle.Triangle:
                    return CreateTriangleMarkerGeometry(centers, size);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates the marker geometry with CROSS style for all specified centers using the specified marker style and size.
        /// </summary>
        /// <param name="centers">The centers of the geometry created.</param>
        /// <param name="size">The size of the geometry created.</param>
        /// <returns>Return the marker geometry.</returns>
        public static Geometry CreateCrossMarkerGeometry(IList<Point> centers, double size)
        {
            // A null or empty center list gives null, not an empty geometry.
            if (centers == null || centers.Count < 1)
            {
                return null;
            }

            // All crosses share one StreamGeometry as separate open, unfilled figures, so the
            // result has strokes but no fill area.
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                foreach (Point center in centers)
                {
                    // Half the size is used on both axes, so each cross spans a size-by-size
                    // square: center (5,5) and size 10 give lines (0,0)-(10,10) and (0,10)-(10,0).
                    double radius = size / 2;

                    // left tilted line
                    context.BeginFigure(new Point(center.X - radius, center.Y - radius), false, false);
                    context.LineTo(new Point(center.X + radius, center.Y + radius), true, true);

                    // right tilted line
                    context.BeginFigure(new Point(center.X - radius, center.Y + radius), false, false);
                    context.LineTo(new Point(center.X + radius, center.Y - radius), true, true);
                }
            }
            // A frozen geometry is read-only and can be used from threads other than the one that
            // created it.
            geometry.Freeze();

            return geometry;
        }

        /// <summary>
        /// Creates the marker geometry with CIRCLE style for all specified centers using the specified marker style and size.
        /// </summary>
        /// <param name="centers">The centers of the geometry created.</param>
        /// <param name="size">The size of the geometry created.</param>
        /// <returns>Return the marker geometry.</returns>
        public static Geometry CreateCircleMarkerGeometry(IList<Point> centers, double size)
        {
            if (centers == null || centers.Count < 1)
            {
                return null;
            }

            // Circles are collected as EllipseGeometry children of a GeometryGroup, one per
            // center; unlike the stream-built markers this group is not frozen.
            GeometryGroup geometryGroup = new GeometryGroup();
            foreach (Point center in centers)
            {
                geometryGroup.Children.Add(CreateCircleMarkerGeometry(center, size));
            }

            return geometryGroup;
        }

        /// <summary>
        /// Creates the marker geometry with RECT style for all specified centers using the specified marker style and size.
        /// </summary>
        /// <param name="centers">The centers of the geometry created.</param>
        /// <param name="size">The size of the geometry created.</param>
        /// <returns>Return the marker geometry.</returns>
        public static Geometry CreateRectMarkerGeometry(IList<Point> centers, double size)
        {
            if (centers == null || centers.Count < 1)
            {
                return null;
            }

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                foreach (Point center in centers)
                {
                    // Each square is a filled, closed figure of side size centered on its point;
                    // closing the figure supplies the edge from leftBottom back to leftTop.
                    Point leftTop = new Point(center.X - size / 2, center.Y - size / 2);
                    Point rightTop = new Point(leftTop.X + size, leftTop.Y);
                    Point rightBottom = new Point(leftTop.X + size, leftTop.Y + size);
                    Point leftBottom = new Point(leftTop.X, leftTop.Y + size);
                    IList<Point> points = new List<Point>();
                    points.Add(leftTop);
                    points.Add(rightTop);
                    points.Add(rightBottom);
                    points.Add(leftBottom);

                    context.BeginFigure(points[0], true, true);
                    context.PolyLineTo(points, true, true);
                }
            }
            geometry.Freeze();

            return geometry;
        }

        /// <summary>
        /// Creates the marker geometry with TRIANGLE style for all specified centers using the specified marker style and size.
        /// </summary>
        /// <param name="centers">The centers of the geometry created.</param>
        /// <param name="size">The size of the geometry created.</param>
        /// <returns>Return the marker geometry.</returns>
        public static Geometry CreateTriangleMarkerGeometry(IList<Point> centers, double size)
        {
            if (centers == null || centers.Count < 1)
            {
                return null;
            }

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                foreach (Point center in centers)
                {
                    // The base lies size * tan(30 deg) / 2, about 0.2887 * size, below the center
                    // and the apex size * sin(60 deg), about 0.866 * size, above the base. The
                    // center is therefore the centroid of an equilateral triangle of side size
                    // pointing toward -Y: center (0,0) and size 10 give (-5, 2.887), (5, 2.887)
                    // and (0, -5.774).
                    Point leftBottom = new Point(center.X - size / 2, center.Y + size * Math.Tan(Math.PI / 6) / 2);
                    Point rightBottom = new Point(center.X + size / 2, center.Y + size * Math.Tan(Math.PI / 6) / 2);
                    Point top = new Point(center.X, leftBottom.Y - size * Math.Sin(Math.PI / 3));
                    IList<Point> points = new List<Point>();
                    points.Add(leftBottom);
                    points.Add(rightBottom);
                    points.Add(top);

                    context.BeginFigure(points[0], true, true);
                    context.PolyLineTo(points, true, true);
                }
            }
            geometry.Freeze();

            return geometry;
        }

        /// <summary>
        /// Creates the marker geometry with the specified marker style and marker size.
        /// </summary>
        /// <param name="markerStyle">The marker style of the geometry created.</param>
        /// <param name="center">The center of the geometry created.</param>
        /// <param name="size">The size of the geometry created.</param>
        /// <returns>Return the marker geometry.</returns>
        public static Geometry CreateMarkerGeometry(MarkerStyle markerStyle, Point center, double size)
        {
            // Single-center counterpart of the list dispatch; any other style value returns null.
            switch (markerStyle)
            {
                case MarkerStyle.Cross:
                    return CreateCrossMarkerGeometry(center, size);
                case MarkerStyle.Circle:
                    return CreateCircleMarkerGeometry(center, size);
                case MarkerStyle.Rect:
                    return CreateRectMarkerGeometry(center, size);
                case MarkerStyle.Triangle:
                    return CreateTriangleMarkerGeometry(center, size);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates the marker geometry with CROSS style using the specified marker style and size.
        /// </summary>
        /// <param name="center">The center of the geometry created.</param>
        /// <param name="size">The size of the geometry created.</param>
        /// <returns>Return the marker geometry.</returns>
        public static Geometry CreateCrossMarkerGeometry(Point center, double size)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                double radius = size / 2;

                // left tilted line
                context.BeginFigure(new Point(center.X - radius, center.Y - radius), false, false);
                context.LineTo(new Point(center.X + radius, center.Y + radius), true, true);

                // right tilted line
                context.BeginFigure(new Point(center.X - radius, center.Y + radius), false, false);
                context.LineTo(new Point(center.X + radius, center.Y - radius), true, true);
            }
            geometry.Freeze();

            return geometry;
        }

        /// <summary>
        /// Creates the marker geometry with CIRCLE style using the specified marker style and size.
        /// </summary>
        /// <param name="center">The center of the geometry created.</param>
        /// <param name="size">The size of the geometry created.</param>
        /// <returns>Return the marker geometry.</returns>
        public static Geometry CreateCircleMarkerGeometry(Point center, double size)
        {
            // Diameter equals size; the EllipseGeometry is returned unfrozen.
            return new EllipseGeometry(center, size / 2, size / 2);
        }

        /// <summary>
        /// Creates the marker geometry with RECT style using the specified marker style and size.
        /// </summary>
        /// <param name="center">The center of the geometry created.</param>
        /// <param name="size">The size of the geometry created.</param>
        /// <returns>Return the marker geometry.</returns>
        public static Geometry CreateRectMarkerGeometry(Point center, double size)
        {
            // The top-left corner is the center minus half the size on each axis; the
            // RectangleGeometry is returned unfrozen.
            return new RectangleGeometry(new Rect(center.X - size / 2, center.Y - size / 2, size, size));
        }

        /// <summary>
        /// Creates the marker geometry with TRIANGLE style using the specified marker style and size.
        /// </summary>
        /// <param name="center">The center of the geometry created.</param>
        /// <param name="size">The size of the geometry created.</param>
        /// <returns>Return the marker geometry.</returns>
        public static Geometry CreateTriangleMarkerGeometry(Point center, double size)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                Point leftBottom = new Point(center.X - size / 2, center.Y + size * Math.Tan(Math.PI / 6) / 2);
                Point rightBottom = new Point(center.X + size / 2, center.Y + size * Math.Tan(Math.PI / 6) / 2);
                Point top = new Point(center.X, leftBottom.Y - size * Math.Sin(Math.PI / 3));
                IList<Point> points = new List<Point>();
                points.Add(leftBottom);
                points.Add(rightBottom);
                points.Add(top);

                context.BeginFigure(points[0], true, true);
                context.PolyLineTo(points, true, true);
            }
            geometry.Freeze();

            return geometry;
        }

        /// <summary>
        ///   Transform the old geometry into a new one with a new shape and a new location.
        /// </summary>
        /// <param name="geometry">The old geometry.</param>
        /// <param name="transform">The transformation applied to old geometry.</param>
        /// <returns>Return the transformed geometry.</returns>
        /// <remarks>
        ///   A new <see cref="Geometry"/> is created by Combining the old geometry
        ///   by a <see cref="Transform"/>. An empty combination means no transformation,
        ///   the new geometry is the same with keeping the old one.
        /// </remarks>
        public static Geometry GetTransformedGeometry(Geometry geometry, Transform transform)
        {
            // A null geometry or a null transform returns the input object as it is.
            if (transform == null || geometry == null)
            {
                return geometry;
            }
            // Uniting with Geometry.Empty leaves the fill area unchanged, and Combine applies
            // transform to its result, so this yields a transformed PathGeometry. Combine works on
            // fill area, so a geometry without area, such as a LineGeometry, comes back with empty
            // bounds.
            PathGeometry transOldGeometry = Geometry.Combine(Geometry.Empty, geometry, GeometryCombineMode.Union, transform);

            // In that case the untransformed bounding rectangle is transformed instead: a line
            // from (0,0) to (10,10) becomes the transformed 10 by 10 rectangle. When the bounds
            // have no area either, for example a horizontal line, the result is still empty.
            if (transOldGeometry.Bounds.IsEmpty)
            {
                RectangleGeometry oldGeometryBound = new RectangleGeometry(geometry.Bounds);
                transOldGeometry = Geometry.Combine(Geometry.Empty, oldGeometryBound, GeometryCombineMode.Union, transform);
            }
            return transOldGeometry;
        }

        /// <summary>
        /// Merges the reference shape with all polygons it intersects, keeping the interior polygons of multi-polygons.
        /// </summary>
        /// <param name="referenceShapePoints">The reference shape points.</param>
        /// <param name="oldPolygons">The polygons to be merged.</param>
        /// <param name="newPolygons">The resulted polygons after the merging.</param>
        /// <param name="referenceDir">Maps every resulted polygon to the group of polygons it was merged from.</param>
        /// <remarks>
        /// The reference shape must be a closed polygon.
        /// </remarks>
        public static void MergePolygonWithReferenceShape(IList<Point> referenceShapePoints, GraphicElementCollection oldPolygons, GraphicElementCollection newPolygons, Dictionary<GraphicElement, GraphicElementCollection> referenceDir)
        {
            // Delegates to the Geometry.Combine based merge; MergePolygonByLineSegmentOperation
            // walks split segments instead.
            MergePolygonByGeometryCombination(referenceShapePoints, oldPolygons, newPolygons, referenceDir);
        }

        /// <summary>
        /// Groups the reference outline and oldPolygons by overlap and replaces each group by the
        /// union of its outlines, moving the interior polygons of MultiPolygonGraphics members onto
        /// the merged outlines that contain them. Results are appended to newPolygons, and
        /// referenceDir, when given, maps each result to its whole group.
        /// </summary>
        public static void MergePolygonByGeometryCombination(IList<Point> referenceShapePoints, GraphicElementCollection oldPolygons, GraphicElementCollection newPolygons, Dictionary<GraphicElement, GraphicElementCollection> referenceDir)
        {
            if (oldPolygons == null)
            {
                return;
            }
            if (newPolygons == null)
            {
                newPolygons = new GraphicElementCollection();
            }

            // Current referenceShapePoints should be a closed polygon.(so far)
            PolygonGraphics referencePolygonGraphics = new PolygonGraphics();
            // The reference outline becomes a temporary PolygonGraphics at index 0, so it is
            // grouped like any other polygon; when it ends up alone in its group it is added to
            // newPolygons itself.
            referencePolygonGraphics.Points = new ObservablePointCollection(referenceShapePoints);
            GraphicElementCollection totalPolygons = new GraphicElementCollection();
            totalPolygons.Add(referencePolygonGraphics);
            foreach (GraphicElement oldPolygon in oldPolygons)
            {
                totalPolygons.Add(oldPolygon);
            }

            // Each group is a connected set under pairwise fill overlap of closed polygons; open
            // polygons and other elements end up in groups of their own.
            IList<GraphicElementCollection> intersectionPolygonsGroups = GroupClosedIntersectionPolygons(totalPolygons);

            foreach (GraphicElementCollection intersectionPolygonsGroup in intersectionPolygonsGroups)
            {
                // A lone element passes through unchanged and maps to its own one-element group.
                if (intersectionPolygonsGroup.Count == 1)
                {
                    newPolygons.Add(intersectionPolygonsGroup[0]);

                    if (referenceDir != null)
                    {
                        referenceDir[intersectionPolygonsGroup[0]] = intersectionPolygonsGroup;
                    }
                    continue;
                }

                // Union of the group's outlines; disjoint parts and enclosed gaps each come back
                // as separate polygons. A null or empty union leaves this group out of the output.
                GraphicElementCollection mergePolygonsCollection = MergeClosedPolygonsByGeometryCombination(intersectionPolygonsGroup);
                if (mergePolygonsCollection == null || mergePolygonsCollection.Count == 0)
                {
                    continue;
                }

                GraphicElementCollection mergeStage1 = new GraphicElementCollection();

                // use the interrior polygons to cut, getting the merge-result interrior polygons.
                GraphicElementCollection interPolygons = new GraphicElementCollection();
                // Collects the interior polygons of every multi-polygon in the group. A single one
                // is kept as it is; several are united with each other.
                foreach (GraphicElement intersectionPolygon in intersectionPolygonsGroup)
                {
                    MultiPolygonGraphics polygon = intersectionPolygon as MultiPolygonGraphics;
                    if (polygon != null)
                    {
                        foreach (PolygonGraphics child in polygon.Children)
                        {
                            interPolygons.Add(child);
                        }
                    }
                }
                GraphicElementCollection mergeInterPolygons = new GraphicElementCollection();
                if (interPolygons.Count == 1)
                {
                    mergeInterPolygons = interPolygons;
                }
                else
                {
                    mergeInterPolygons = MergeClosedPolygonsByGeometryCombination(interPolygons);
                }
                // Without interior polygons the merged outlines are used directly.
                if (mergeInterPolygons == null || mergeInterPolygons.Count == 0)
                {
                    mergeStage1 = mergePolygonsCollection;
                }
                else
                { 
                    foreach (GraphicElement mergePolygon in mergePolygonsCollection)
                    {
                        Geometry geometryMergePolygon = mergePolygon.GetGeometry();

                        // judge whether the mergePolygon should be the interrior polygon of multipolygon
                        List<PolygonGraphics> mergeInterPolygonList = new List<PolygonGraphics>();
                        foreach (GraphicElement ele in mergeInterPolygons)
                        {
                            // A merged interior polygon is attached to a merged outline only when
                            // all of its points lie in that outline's fill. One reaching outside
                            // every outline is not attached anywhere.
                            if (Contains(geometryMergePolygon, ele.GetPoints()))
                            {
                                mergeInterPolygonList.Add(ele as PolygonGraphics);
                            }
                        }

                        if (mergeInterPolygonList.Count > 0)
                        {
                            MultiPolygonGraphics multiPolygonGraphics = new MultiPolygonGraphics();
                            multiPolygonGraphics.Points = (mergePolygon as PolygonGraphics).Points;
                            foreach (PolygonGraphics child in mergeInterPolygonList)
                            {
                                multiPolygonGraphics.Children.Add(child);
                            }
                            mergeStage1.Add(multiPolygonGraphics);
                        }
                        else
                        {
                            mergeStage1.Add(mergePolygon);
                        }
                    }
                }

                // Every result of the group maps to the same group; an existing entry for the same
                // key is overwritten.
                if (mergeStage1.Count > 0)
                {
                    foreach (GraphicElement itemElement in mergeStage1)
                    {
                        newPolygons.Add(itemElement);
                        if (referenceDir != null)
                        {
                            referenceDir[itemElement] = intersectionPolygonsGroup;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unites the outlines of all given elements with the Nonzero rule and turns each figure of
        /// the union into a new PolygonGraphics. Null or empty input returns null; a single element
        /// comes back, as the same object, in a new collection.
        /// </summary>
        public static GraphicElementCollection MergeClosedPolygonsByGeometryCombination(GraphicElementCollection oldPolygons)
        {
            if (oldPolygons == null || oldPolygons.Count < 1) 
            {
                return null;
            }
            if (oldPolygons.Count == 1)
            {
                return new GraphicElementCollection { oldPolygons[0] };
            }

            GraphicElement currentPolygon = oldPolygons[0];
            PathGeometry currentGeoResult = null;
            // Elements with fewer than two points give no geometry and are skipped; the union
            // grows one element at a time in currentGeoResult.
            Geometry curGeometry = GetGeometryFromPoints(currentPolygon.GetPoints(), FillRule.Nonzero);
            for (int i = 1; i < oldPolygons.Count; ++i)
            {
                Geometry geometry = GetGeometryFromPoints(oldPolygons[i].GetPoints(), FillRule.Nonzero);
                if (geometry != null)
                {
                    if (currentGeoResult == null)
                    {
                        currentGeoResult = Geometry.Combine(curGeometry, geometry, GeometryCombineMode.Union, null);
                    }
                    else
                    {
                        currentGeoResult = Geometry.Combine(currentGeoResult, geometry, GeometryCombineMode.Union, null);
                    }
                }
            }
            GraphicElementCollection newElements = new GraphicElementCollection();
            // Figures are read through GetPathFigurePoints, so only straight segments contribute
            // points, and figures with one point are dropped. Outer and inner boundaries of the
            // union both arrive as figures and so both become polygons.
            foreach (PathFigure pathFigure in currentGeoResult.Figures)
            {
                List<Point> newPointList = GetPathFigurePoints(pathFigure);
                if (newPointList.Count > 1)
                {
                    PolygonGraphics polygonGraphics = new PolygonGraphics();
                    polygonGraphics.Points = new ObservablePointCollection(newPointList);
                    newElements.Add(polygonGraphics);
                }
            }
            return newElements;
        }

        /// <summary>
        /// Merges the reference shape with all polygons it intersects by walking along the intersecting line segments.
        /// The interior polygons of merged multi-polygons are merged in the same way.
        /// </summary>
        public static void MergePolygonByLineSegmentOperation(IList<Point> referenceShapePoints, GraphicElementCollection oldPolygons, GraphicElementCollection newPolygons, Dictionary<GraphicElement, GraphicElementCollection> referenceDir)
        {
            if (oldPolygons == null)
            {
                return;
            }
            if (newPolygons == null)
            {
                newPolygons = new GraphicElementCollection();
            }

            // Current referenceShapePoints should be a closed polygon.(so far)
            PolygonGraphics referencePolygonGraphics = new PolygonGraphics();
            referencePolygonGraphics.Points = new ObservablePointCollection(referenceShapePoints);
            GraphicElementCollection totalPolygons = new GraphicElementCollection();
            totalPolygons.Add(referencePolygonGraphics);
            foreach (GraphicElement oldPolygon in oldPolygons)
            {
                totalPolygons.Add(oldPolygon);
            }
            // Grouping matches the Combine-based merge; here each group of several elements
            // becomes at most one outline traced by MergeClosedPolygonsByLineSegmentOperation.
            IList<GraphicElementCollection> intersectionPolygonsGroups = GroupClosedIntersectionPolygons(totalPolygons);
            foreach (GraphicElementCollection intersectionPolygonsGroup in intersectionPolygonsGroups)
            {
                if (intersectionPolygonsGroup.Count == 1)
                {
                    newPolygons.Add(intersectionPolygonsGroup[0]);

                    if (referenceDir != null)
                    {
                        referenceDir[intersectionPolygonsGroup[0]] = intersectionPolygonsGroup;
                    }
                    continue;
                }

                //新建多边形.同时完成关联关系的创建
                IList<Point> mergePolygon = MergeClosedPolygonsByLineSegmentOperation(intersectionPolygonsGroup);

                // A null outline skips the group entirely, so none of its members reach
                // newPolygons.
                if (mergePolygon != null)
                {
                    PolygonGraphics PolygonGraphics = null;

                    GraphicElementCollection interrorPolygons = new GraphicElementCollection();
                    // Interior polygons of the group's multi-polygons are grouped by overlap among
                    // themselves. A lone one, or a group whose walk returns null, is cloned as it
                    // is; otherwise the walked outline becomes one new interior polygon. They are
                    // not tested against the merged outer outline.
                    foreach (GraphicElement intersectionPolygon in intersectionPolygonsGroup)
                    {
                        MultiPolygonGraphics polygon = intersectionPolygon as MultiPolygonGraphics;
                        if (polygon != null)
                        {
                            foreach (PolygonGraphics child in polygon.Children)
                            {
                                interrorPolygons.Add(child);
                            }
                        }
                    }

                    //处理具有多边形区域的情形
                    if (interrorPolygons.Count > 0)
                    {
                        MultiPolygonGraphics multiPolygonGraphics = new MultiPolygonGraphics();
                        multiPolygonGraphics.Points = new ObservablePointCollection(mergePolygon);
                        IList<GraphicElementCollection> polygonInterr = GroupClosedIntersectionPolygons(interrorPolygons);  //对所有的空气多边形求相交

                        foreach (GraphicElementCollection itemElement in polygonInterr)
                        {
                            if (itemElement.Count == 1)
                            {
                                foreach (GraphicElement graphicsElement in itemElement)
                                {
                                    multiPolygonGraphics.Children.Add((graphicsElement.Clone() as PolygonGraphics));
                                }
                                continue;
                            }
                            IList<Point> mergeInterr;
                            mergeInterr = MergeClosedPolygonsByLineSegmentOperation(itemElement);
                            if (mergeInterr == null)
                            {
                                foreach (GraphicElement graphicsElement in itemElement)
                                {
                                    multiPolygonGraphics.Children.Add((graphicsElement.Clone() as PolygonGraphics));
                                }
                                continue;
                            }
                            PolygonGraphics polygon = new PolygonGraphics();
                            polygon.Points = new ObservablePointCollection(mergeInterr);
                            multiPolygonGraphics.Children.Add(polygon);
                        }
                        PolygonGraphics = multiPolygonGraphics;
                    }
                    else //普通情况-只创建新的多边形区域
                    { 
                        PolygonGraphics = new PolygonGraphics();
                        PolygonGraphics.Points = new ObservablePointCollection(mergePolygon);
                    }

                    // One result per merged group, mapped to the whole group in referenceDir.
                    newPolygons.Add(PolygonGraphics);

                    if (referenceDir != null)
                    {
                        referenceDir[PolygonGraphics] = intersectionPolygonsGroup;
                    }
                }
            }
        }

        /// <summary>
        ///   Union a group of closed polygons.
        /// </summary>
        public static IList<Point> MergeClosedPolygonsByLineSegmentOperation(GraphicElementCollection oldPolygons)
        {
            // Null or empty input gives null, and one element gives its own points; otherwise the
            // union outline is traced along split segments.
            if (oldPolygons == null || oldPolygons.Count < 1)
            {
                return null;
            }

            if (oldPolygons.Count == 1)
            {
                return oldPolygons[0].GetPoints();
            }

            // 步骤一：根据所有老的多边形（包括新增加的参照形状）产生线段集合
            IList<InterLine> oldLines = new List<InterLine>();
            // GetLineSegmentsFromPolygon adds only consecutive point pairs, so a polygon's edge
            // back to its first point takes part only when its point list repeats that point at
            // the end. CalculateIntersections later links pieces whose end points meet within
            // MinDistance.
            foreach (GraphicElement oldPolygon in oldPolygons)
            {
                GetLineSegmentsFromPolygon(oldPolygon.GetPoints(), oldLines);
            }

            // 步骤二：求得线段集合相交部分
            IList<InterLine> intersectionLines = IntersectLines(oldLines);  // 对oldLines求相交线段    

            // 对应相交线段求出相交点，并附加在对应相交线段集合上
            CalculateIntersections(intersectionLines);

            // 步骤三：获取第一个点
            Point searchPoint = new Point();
            InterLine currentLine = null;
            double minPointY = double.MaxValue;
            // The start is the segment end point with the smallest Y, the topmost point in WPF's
            // downward Y axis, which lies on the outer boundary of the union. On equal Y the first
            // line found is kept.
            foreach (InterLine line in intersectionLines)
            {
                Point p = line.LineGeometry.StartPoint.Y < line.LineGeometry.EndPoint.Y ? line.LineGeometry.StartPoint : line.LineGeometry.EndPoint;
                if (p.Y < minPointY)
                {
                    searchPoint = p;
                    currentLine = line;
                    minPointY = p.Y;
                }
            }

            if (currentLine == null)
            {
                return null;
            }
            // Among the pieces linked at that point, the walk follows the one whose direction has
            // the largest angle from +X. Vector.AngleBetween gives degrees in (-180, 180], and
            // every end point has Y at least that of searchPoint, so the angles lie in 0 to 180:
            // toward (10,10) gives 45, toward (-10,10) gives 135, and the second wins.
            IList<Intersection> intersections = currentLine.GetIntersectionsAt(searchPoint);
            if (intersections != null)
            {
                Vector baseVec = new Vector(1, 0);
                Point p = currentLine.GetEndPoint(searchPoint);
                Vector vec = Point.Subtract(p, searchPoint);
                double maxAngle = Vector.AngleBetween(baseVec, vec);
                foreach (Intersection intersection in intersections)
                {
                    Point endpoint = intersection.IntersectionLine.GetEndPoint(searchPoint);
                    vec = Point.Subtract(endpoint, searchPoint);
                    double angle = Vector.AngleBetween(baseVec, vec);
                    if (angle > maxAngle)
                    {
                        maxAngle = angle;
                        currentLine = intersection.IntersectionLine;
                    }
                } 
            }
            
            // The outline begins with the start point and the point GetEndPoint returns for it on
            // the chosen piece; the start point is recorded in that piece's PassedPoints.
            IList<Point> newSideLines = new List<Point>();
            currentLine.PassedPoints.Add(searchPoint);
            Point endPoint0 = currentLine.GetEndPoint(searchPoint);
            newSideLines.Add(searchPoint);
            newSideLines.Add(endPoint0);
            bool isClockwise = true;

            // 依次去求下一个相交点 
            // 求得searchPoint点所在线段所相交的下一个形状交点
            Intersection nextIntersection = currentLine.FindNextIntersection(endPoint0, isClockwise);
            // Each step moves to the linked piece, takes the point GetEndPoint returns for the
            // intersection point and appends it. The walk stops when that point equals the
            // intersection point, when the piece already passed it, when no further intersection
            // is found, or when it lies within MinError of the first point; the first point is not
            // repeated at the end.
            while (nextIntersection != null)
            {
                InterLine nextLine = nextIntersection.IntersectionLine;

                // 判断交点情况
                Point nextEndPoint = nextLine.GetEndPoint(nextIntersection.IntersectionPoint);
                // 当两线相交时，相交区域会有一点，会出现无法再查找到下一个点的情况，则退出
                // 或者下一个点已经走过
                if (nextEndPoint == nextIntersection.IntersectionPoint || nextLine.PassedPoints.Contains(nextEndPoint))
                {
                    break;
                }

                nextIntersection = nextLine.FindNextIntersection(nextEndPoint, isClockwise);
                if (nextIntersection != null && !nextLine.PassedPoints.Contains(nextEndPoint))
                {
                    nextLine.PassedPoints.Add(nextEndPoint);
                }
                if (newSideLines.Count > 0)
                {
                    // whether the new detected point closes the circle
                    if (Point.Subtract(nextEndPoint, newSideLines[0]).Length < MinError)
                    {
                        break;
                    }
                }
                newSideLines.Add(nextEndPoint);
            }
            
            return newSideLines;
        }

        /// <summary>
        ///   Cut polygons with the assigned shape.
        /// </summary>
        /// <param name="referenceShapePoints">The reference shape.</param>
        /// <param name="oldPolygons">The polygons to be cut.</param>
        /// <param name="newPolygons">The new resulted polygons after the cutting.</param>
        public static void CutPolygonWithReferenceShape(IList<Point> referenceShapePoints, GraphicElementCollection oldPolygons, GraphicElementCollection newPolygons, Dictionary<GraphicElement, GraphicElement> referenceDir)
        {
            // Each PolygonGraphics is cut according to its Closed flag and other elements pass
            // through. When cutting yields no pieces, the original element is added unchanged.
            if (oldPolygons == null)
            {
                return;
            }
            if (newPolygons == null)
            {
                newPolygons = new GraphicElementCollection();
            }

            foreach (GraphicElement oldPolygon in oldPolygons)
            {
                PolygonGraphics polygonGraphics = oldPolygon as PolygonGraphics;
                if (polygonGraphics != null)
                {
                    GraphicElementCollection newPolygonCollection = new GraphicElementCollection();

                    if (polygonGraphics.Closed)
                    {
                        CutClosedPolygonWithReferenceShape(referenceShapePoints, polygonGraphics, newPolygonCollection, referenceDir);
                    }
                    else
                    {
                        CutOpenedPolygonWithReferenceShape(referenceShapePoints, polygonGraphics, newPolygonCollection, referenceDir);
                    }

                    if (newPolygonCollection.Count > 0)
                    {
                        foreach (GraphicElement item in newPolygonCollection)
                        {
                            newPolygons.Add(item);
                        }
                    }
                    else
                    {
                        newPolygons.Add(polygonGraphics);
                    }
                }
                else
                {
                    newPolygons.Add(oldPolygon);
                }
            }
        }

        /// <summary>
        ///   Cut a closed polygon with a referece shape.
        /// </summary>
        public static void CutClosedPolygonWithReferenceShape(IList<Point> referenceShapePoints, PolygonGraphics polygonGraphics, GraphicElementCollection newPolygonCollection, Dictionary<GraphicElement, GraphicElement> referenceDir)
        {
            // Splits first, then keeps only pieces with at least one point outside the reference
            // shape; kept multi-polygons lose their interior polygons that lie inside it.
            GraphicElementCollection outsidePolygons = new GraphicElementCollection();
            SplitClosedPolygonWithReferenceShape(referenceShapePoints, polygonGraphics, outsidePolygons, referenceDir);

            if (outsidePolygons.Count > 0)
            {
                GetOutsidePolygons(referenceShapePoints, outsidePolygons, newPolygonCollection);
            }
        }

        /// <summary>
        ///   Cut an opened polygon with a referece shape.
        /// </summary>
        public static void CutOpenedPolygonWithReferenceShape(IList<Point> referenceShapePoints, PolygonGraphics polygonGraphics, GraphicElementCollection newPolygonCollection, Dictionary<GraphicElement, GraphicElement> referenceDir)
        {
            GraphicElementCollection outsidePolygons = new GraphicElementCollection();
            SplitOpenedPolygonWithReferenceShape(referenceShapePoints, polygonGraphics, outsidePolygons, referenceDir);

            if (outsidePolygons.Count > 0)
            {
                // The reference geometry is built filled and closed whether or not the list
                // repeats its first point. Index 0 is only read after the split produced pieces,
                // which requires more than one reference point.
                StreamGeometry referenceGeometry = new StreamGeometry();
                using (StreamGeometryContext context = referenceGeometry.Open())
                {
                    context.BeginFigure(referenceShapePoints[0], true, true);
                    context.PolyLineTo(referenceShapePoints, true, true);
                }
                referenceGeometry.Freeze();
                // Pieces are dropped only when all their points lie in the reference fill.
                GetOutsidePolygons(referenceGeometry, outsidePolygons, newPolygonCollection);
            }
        }

        /// <summary>
        ///   Split polygons with the assigned shape.
        /// </summary>
        /// <param name="referenceShapePoints">The reference shape.</param>
        /// <param name="oldPolygons">The target polygons to be split.</param>
        /// <param name="newPolygons">The new resulted polygons after the splitting.</param>
        public static void SplitPolygonWithReferenceShape(IList<Point> referenceShapePoints, GraphicElementCollection oldPolygons, GraphicElementCollection newPolygons, Dictionary<GraphicElement, GraphicElement> referenceDir)
        {
            // Same dispatch as CutPolygonWithReferenceShape, but every piece is kept; an element
            // that yields no pieces is added unchanged.
            if (oldPolygons == null)
            {
                return;
            }
            if (newPolygons == null)
            {
                newPolygons = new GraphicElementCollection();
            }

            foreach (GraphicElement oldPolygon in oldPolygons)
            {
                PolygonGraphics polygonGraphics = oldPolygon as PolygonGraphics;
                if (polygonGraphics != null)
                {
                    GraphicElementCollection newPolygonCollection = new GraphicElementCollection();

                    if (polygonGraphics.Closed)
                    {
                        SplitClosedPolygonWithReferenceShape(referenceShapePoints, polygonGraphics, newPolygonCollection, referenceDir);
                    }
                    else
                    {
                        SplitOpenedPolygonWithReferenceShape(referenceShapePoints, polygonGraphics, newPolygonCollection, referenceDir);
                    }

                    if (newPolygonCollection.Count > 0)
                    {
                        foreach (GraphicElement item in newPolygonCollection)
                        {
                            newPolygons.Add(item);
                        }
                    }
                    else
                    {
                        newPolygons.Add(polygonGraphics);
                    }
                }
                else
                {
                    newPolygons.Add(oldPolygon);
                }
            }
        }

        public static void SplitOpenedPolygonWithReferenceShape(IList<Point> referenceShapePoints, PolygonGraphics polygonGraphics, GraphicElementCollection newPolygonCollection, Dictionary<GraphicElement, GraphicElement> referenceDir)
        {
            // Only open polylines with at least two points, split by a reference of at least two
            // points, produce pieces; otherwise nothing is added, though the referenceDir loop
            // below still runs over the collection.
            if (referenceShapePoints.Count > 1 && polygonGraphics != null && polygonGraphics.Points.Count > 1 && !polygonGraphics.Closed)
            {
                IList<Point> renderPoints = polygonGraphics.GetPoints();
                if (renderPoints == null || renderPoints.Count < 2)
                {
                    return;
                }

                Collection<int> intersectionSegmentStartPointIds = new Collection<int>();
                IList<Point> intersectionPoints = new List<Point>();

                // intersectionSegmentStartPointIds[k] is the index of the vertex that starts the
                // segment on which intersectionPoints[k] lies. A crossing exactly at a vertex can
                // be reported by both segments that meet there, since IntersectLine accepts ratios
                // of 0 and 1.
                IntersectPolygonWithReferenceShape(referenceShapePoints, polygonGraphics, intersectionSegmentStartPointIds, intersectionPoints);

                IList<Point> newRenderPoints = new List<Point>();
                Collection<int> polyLineStartPointIds = new Collection<int>();

                // newRenderPoints is the polyline with crossings inserted after the start vertex
                // of their segment, and polyLineStartPointIds records where each crossing landed.
                // For A (0,0) to B (10,0) crossing a square at x = 3 and x = 7, newRenderPoints is
                // A, (3,0), (7,0), B and the ids are 1 and 2.
                for (int i = 0; i < renderPoints.Count; ++i)
                {
                    newRenderPoints.Add(renderPoints[i]);

                    List<Point> corssPoints = new List<Point>();
                    for (int j = 0; j < intersectionSegmentStartPointIds.Count; ++j)
                    {
                        if (i == intersectionSegmentStartPointIds[j])
                        {
                            corssPoints.Add(intersectionPoints[j]);
                        }
                    }

                    if (corssPoints.Count > 1)
                    {
                        // Several crossings on one segment are ordered by distance from its start
                        // vertex so they follow the drawing direction.
                        corssPoints.Sort(delegate(Point p1, Point p2)
                                                                        {
                                                                            double distance1 = (Point.Subtract(p1, renderPoints[i])).Length;
                                                                            double distance2 = (Point.Subtract(p2, renderPoints[i])).Length;
                                                                            return distance1.CompareTo(distance2);
                                                                        });
                    }

                    for (int j = 0; j < corssPoints.Count; ++j)
                    {
                        newRenderPoints.Add(corssPoints[j]);
                        polyLineStartPointIds.Add(newRenderPoints.Count - 1);
                    }
                }

                // Pieces run from the start to the first crossing, between consecutive crossings,
                // and from the last crossing to the end; neighbouring pieces share their crossing
                // point. The example gives A-(3,0), (3,0)-(7,0) and (7,0)-B.
                if (polyLineStartPointIds.Count > 0)
                {
                    int startPointId = polyLineStartPointIds[0];
                    if (startPointId > 0)
                    {
                        // Each piece is a new element of the source's Category from
                        // GraphicElementManager and takes over its Closed flag.
                        PolygonGraphics polygon = GraphicElementManager.CreateInstance(polygonGraphics.Category) as PolygonGraphics;
                        polygon.Closed = polygonGraphics.Closed;
                        ObservablePointCollection collection = new ObservablePointCollection();
                        for (int j = 0; j <= startPointId; ++j)
                        {
                            collection.Add(newRenderPoints[j]);
                        }

                        polygon.Points = collection;
                        newPolygonCollection.Add(polygon);
                    }

                    int newStartPointId = startPointId;
                    for (int i = 1; i < polyLineStartPointIds.Count; ++i)
                    {
                        newStartPointId = polyLineStartPointIds[i];
                        if (newStartPointId - startPointId > 0)
                        {
                            PolygonGraphics polygon = GraphicElementManager.CreateInstance(polygonGraphics.Category) as PolygonGraphics;
                            polygon.Closed = polygonGraphics.Closed;
                            ObservablePointCollection collection = new ObservablePointCollection();
                            for (int j = startPointId; j <= newStartPointId; ++j)
                            {
                                collection.Add(newRenderPoints[j]);
                            }
                            polygon.Points = collection;
                            newPolygonCollection.Add(polygon);
                        }

                        startPointId = newStartPointId;
                    }

                    // No tail piece is made when the last crossing is the final point of
                    // newRenderPoints.
                    newStartPointId = polyLineStartPointIds[polyLineStartPointIds.Count - 1];
                    if (newStartPointId < newRenderPoints.Count - 1)
                    {
                        PolygonGraphics polygon = GraphicElementManager.CreateInstance(polygonGraphics.Category) as PolygonGraphics;
                        polygon.Closed = polygonGraphics.Closed;
                        ObservablePointCollection collection = new ObservablePointCollection();
                        for (int j = newStartPointId; j < newRenderPoints.Count; ++j)
                        {
                            collection.Add(newRenderPoints[j]);
                        }
                        polygon.Points = collection;
                        newPolygonCollection.Add(polygon);
                    }
                }
            }

            // Every piece in the collection maps to the source polyline.
            if (referenceDir != null)
            {
                foreach (GraphicElement item in newPolygonCollection)
                {
                    referenceDir[item] = polygonGraphics;
                }
            }
        }

        public static void SplitClosedPolygonWithReferenceShape(IList<Point> referenceShapePoints, PolygonGraphics polygonGraphics, GraphicElementCollection newPolygonCollection, Dictionary<GraphicElement, GraphicElement> referenceDir)
        {
            SplitClosedPolygonByGeometryCombination(referenceShapePoints, polygonGraphics, newPolygonCollection, referenceDir);
        }

        public static void SplitClosedPolygonByGeometryCombination(IList<Point> referenceShapePoints, PolygonGraphics polygonGraphics, GraphicElementCollection newPolygonCollection, Dictionary<GraphicElement, GraphicElement> referenceDir)
        {
            // Needs a closed polygon with more than one point and more than one reference point;
            // otherwise nothing is added and referenceDir is not touched.
            if (referenceShapePoints.Count <= 1 || polygonGraphics == null || !polygonGraphics.Closed || polygonGraphics.Points.Count <= 1)
            {
                return;
            }

            Geometry referGeometry = GetGeometryFromPoints(referenceShapePoints, FillRule.EvenOdd);
            if (referGeometry == null)
            {
                return;
            }

            // Widening with a pen of thickness 1 turns the reference outline into a band about 0.5
            // wide on each side; the brush has no effect on the widened shape.
            PathGeometry widenedGeometry = referGeometry.GetWidenedPathGeometry(new Pen(Brushes.Red, 1));
            GeometryGroup geometryGroup = new GeometryGroup();
            // The polygon and its interior polygons share one EvenOdd group, so areas covered both
            // by the outer polygon and by an interior polygon count as outside.
            geometryGroup.FillRule = FillRule.EvenOdd;

            Geometry polyGeometry = GetGeometryFromPoints(polygonGraphics.GetPoints(), FillRule.EvenOdd);
            if (polyGeometry == null)
            {
                return;
            }

            geometryGroup.Children.Add(polyGeometry);

            MultiPolygonGraphics multiPolygonGraphics = polygonGraphics as MultiPolygonGraphics;
            if (multiPolygonGraphics != null && multiPolygonGraphics.Children.Count > 0)
            {
                foreach (PolygonGraphics child in multiPolygonGraphics.Children)
                {
                    Geometry childGeometry = GetGeometryFromPoints(child.GetPoints(), FillRule.EvenOdd);
                    if (childGeometry != null)
                    {
                        geometryGroup.Children.Add(childGeometry);
                    }
                }
            }

            // Xor removes the band where it crosses the polygon, leaving pieces separated by a gap
            // about 1 wide; parts of the band outside the polygon also appear as figures. For the
            // square (0,0)-(10,10) and a reference edge along x = 5, the pieces span x 0 to 4.5
            // and 5.5 to 10.
            PathGeometry total = Geometry.Combine(geometryGroup, widenedGeometry, GeometryCombineMode.Xor, null);

            foreach (PathFigure item in total.Figures)
            {
                List<Point> points = GetPathFigurePoints(item);
                
                // Figures whose points all lie in the band are parts of the band itself and are
                // skipped.
                if (!Contains(widenedGeometry, points))
                {
                    PolygonGraphics polyGrapgics = GraphicElementManager.CreateInstance(polygonGraphics.Category) as PolygonGraphics;
                    polyGrapgics.Points = new ObservablePointCollection(points);
                    newPolygonCollection.Add(polyGrapgics);
                }
            }

            // For a multi-polygon source, CheckMultiPolygons sorts the pieces into outer pieces,
            // new interior polygons and removed parts.
            CheckMultiPolygons(polygonGraphics, newPolygonCollection);

            if (referenceDir != null)
            {
                foreach (GraphicElement item in newPolygonCollection)
                {
                    referenceDir[item] = polygonGraphics;
                }
            }
        }

        /// <summary>
        /// Returns the start point followed by the points of every LineSegment and PolyLineSegment;
        /// curve segments add nothing, and no closing point is added for closed figures. A null
        /// figure gives null.
        /// </summary>
        public static List<Point> GetPathFigurePoints(PathFigure pathFigure)
        {
            if (pathFigure == null)
            {
                return null;
            }

            List<Point> list = new List<Point>();
            list.Add(pathFigure.StartPoint);

            foreach (PathSegment segment in pathFigure.Segments)
            {
                if (segment is PolyLineSegment)
                {
                    PointCollection points = (segment as PolyLineSegment).Points;
                    foreach (Point point in points)
                    {
                        list.Add(point);
                    }
                }
                else if (segment is LineSegment)
                {
                    list.Add((segment as LineSegment).Point);
                }
            }

            return list;
        }

        /// <summary>
        ///   Calculates the intersections of a polygon's segments with a reference shape.
        /// </summary>
        /// <param name="referenceShapePoints">The reference shape points.</param>
        /// <param name="polygonGraphics">The polygon to be intersected.</param>
        /// <param name="intersectionSegmentStartPointIds">Receives the start point index of the segment of every intersection.</param>
        /// <param name="intersectionPoints">Receives the intersection points.</param>
        public static void IntersectPolygonWithReferenceShape(IList<Point> referenceShapePoints, PolygonGraphics polygonGraphics, Collection<int> intersectionSegmentStartPointIds, IList<Point> intersectionPoints)
        {
            if (referenceShapePoints == null || polygonGraphics == null || intersectionSegmentStartPointIds == null || intersectionPoints == null)
            {
                return;
            }

            // Each segment from points[i - 1] to points[i] is tested against every reference edge,
            // and each hit is stored with start index i - 1.
            IList<Point> points = polygonGraphics.GetPoints();
            if (points == null || points.Count < 2)
            {
                return;
            }

            // One LineGeometry is moved along the polygon; IntersectShapeWithLine reads its ends
            // before the next move.
            LineGeometry line = new LineGeometry();
            line.StartPoint = points[0];
            for (int i = 1; i < points.Count; ++i)
            {
                line.EndPoint = points[i];
                IList<Point> crossPoints = new List<Point>();
                if (IntersectShapeWithLine(referenceShapePoints, line, crossPoints))
                {
                    foreach (Point crossPoint in crossPoints)
                    {
                        intersectionSegmentStartPointIds.Add(i - 1);
                        intersectionPoints.Add(crossPoint);
                    }
                }
                line.StartPoint = line.EndPoint;
            }

            // The closing edge of a closed polygon gets start index Count - 1.
            if (polygonGraphics.Closed)
            {
                line.StartPoint = points[points.Count - 1];
                line.EndPoint = points[0];
                IList<Point> closingPoints = new List<Point>();
                if (IntersectShapeWithLine(referenceShapePoints, line, closingPoints))
                {
                    foreach (Point crossPoint in closingPoints)
                    {
                        intersectionSegmentStartPointIds.Add(points.Count - 1);
                        intersectionPoints.Add(crossPoint);
                    }
                }
            }
        }

        /// <summary>
        ///   Calculates all intersections of a line with the segments of a shape.
        /// </summary>
        /// <returns>Return true if at least one intersection is found.</returns>
        public static bool IntersectShapeWithLine(IList<Point> referenceShapePoints, LineGeometry line, IList<Point> intersectionPoints)
        {
            // Only consecutive reference points form edges, so the edge back to the first point is
            // tested only when the list repeats it at the end. Index 0 is read without a check, so
            // the list needs at least one point.
            LineGeometry shapeLine = new LineGeometry();
            shapeLine.StartPoint = referenceShapePoints[0];
            bool intersected = false;
            for (int i = 1; i < referenceShapePoints.Count; ++i)
            {
                shapeLine.EndPoint = referenceShapePoints[i];
                Point intersectionPoint = new Point();
                if (IntersectLine(line, shapeLine, ref intersectionPoint))
                {
                    intersectionPoints.Add(intersectionPoint);
                    intersected = true;
                }
                shapeLine.StartPoint = shapeLine.EndPoint;
            }
            return intersected;
        }

        /// <summary>
        ///   Calculates all intersections of a line with the segments of a polygon.
        ///   Segments lying completely above or below the line are skipped.
        /// </summary>
        /// <returns>Return true if at least one intersection is found.</returns>
        public static bool IntersectPolygonWithLine(IList<Point> polygonPoints, LineGeometry line, IList<Point> intersectionPoints)
        {
            TimingSection timing = new TimingSection(typeof(GeometryHelper), 1, "IntersectPolygonWithLine", "IntersectPolygonWithLine");
            LineGeometry polygonLine = new LineGeometry();
            polygonLine.StartPoint = polygonPoints[0];
            bool intersected = false;
            for (int i = 1; i < polygonPoints.Count; ++i)
            {
                polygonLine.EndPoint = polygonPoints[i];
                Point start = polygonLine.StartPoint;
                Point end = polygonLine.EndPoint;

                // A segment lying wholly on the smaller-Y side or wholly on the larger-Y side of
                // both line ends cannot cross the line and skips the solve. With line
                // (0,5)-(10,5), segment (0,0)-(10,2) has every Y below 5 and is skipped; a segment
                // touching the Y range is still solved.
                bool above = start.Y < line.StartPoint.Y && start.Y < line.EndPoint.Y
                             && end.Y < line.StartPoint.Y && end.Y < line.EndPoint.Y;
                bool below = start.Y > line.StartPoint.Y && start.Y > line.EndPoint.Y
                             && end.Y > line.StartPoint.Y && end.Y > line.EndPoint.Y;
                if (!above && !below)
                {
                    Point intersectionPoint = new Point();
                    if (IntersectLine(polygonLine, line, ref intersectionPoint))
                    {
                        intersectionPoints.Add(intersectionPoint);
                        intersected = true;
                    }
                }
                polygonLine.StartPoint = polygonLine.EndPoint;
            }
            timing.Stop();
            return intersected;
        }

        /// <summary>
        ///   Calculates the first intersection of a line with the segments of a shape.
        /// </summary>
        /// <returns>Return true if an intersection is found.</returns>
        public static bool IntersectShapeWithLine(IList<Point> referenceShapePoints, LineGeometry line, ref Point intersectionPoint)
        {
            // Stops at the first edge in list order that meets the line; intersectionPoint is left
            // untouched when none does.
            LineGeometry shapeLine = new LineGeometry();
            shapeLine.StartPoint = referenceShapePoints[0];
            for (int i = 1; i < referenceShapePoints.Count; ++i)
            {
                shapeLine.EndPoint = referenceShapePoints[i];
                if (IntersectLine(line, shapeLine, ref intersectionPoint))
                {
                    return true;
                }
                shapeLine.StartPoint = shapeLine.EndPoint;
            }
            return false;
        }

        /// <summary>
        ///   Calculates the intersection point of two line segments.
        /// </summary>
        /// <param name="line1">The first line segment.</param>
        /// <param name="line2">The second line segment.</param>
        /// <param name="intersectionPoint">When return, contains the intersection point.</param>
        /// <returns>Return true if the line segments intersect.</returns>
        public static bool IntersectLine(LineGeometry line1, LineGeometry line2, ref Point intersectionPoint)
        {
            Point start1 = line1.StartPoint;
            Point end1 = line1.EndPoint;
            Point start2 = line2.StartPoint;
            Point end2 = line2.EndPoint;

            // denominator is the cross product of the two directions, and numerator1 / denominator
            // and numerator2 / denominator are the positions of the crossing along line1 and
            // line2. For line1 (0,0)-(10,0) and line2 (5,-5)-(5,5): denominator 100, both
            // numerators 50, both ratios 0.5, point (5,0).
            double denominator = (end2.Y - start2.Y) * (end1.X - start1.X) - (end2.X - start2.X) * (end1.Y - start1.Y);
            double numerator1 = (end2.X - start2.X) * (start1.Y - start2.Y) - (end2.Y - start2.Y) * (start1.X - start2.X);
            double numerator2 = (end1.X - start1.X) * (start1.Y - start2.Y) - (end1.Y - start1.Y) * (start1.X - start2.X);

            // MinError is compared with the unnormalised cross product, which scales with the
            // product of the segment lengths, so very short segments count as parallel.
            if (Math.Abs(denominator) < MinError)
            {
                // parallel lines, check whether they overlap
                if (Math.Abs(numerator1) < MinError && Math.Abs(numerator2) < MinError)
                {
                    // Collinear case: an end of line1 lies on line2 when its distances to line2's
                    // ends add up to line2's length within MinDistance. Line1 (0,0)-(4,0) against
                    // line2 (2,0)-(6,0): start1 gives 2 + 6 = 8 against 4, end1 gives 2 + 2 = 4,
                    // so (4,0) is returned. A line2 lying strictly inside line1 returns false.
                    Vector line2Vector = Point.Subtract(start2, end2);
                    Vector toStart = Point.Subtract(start2, start1);
                    Vector toEnd = Point.Subtract(start1, end2);
                    double tolerance = MinDistance;
                    if (Math.Abs(line2Vector.Length - (toStart.Length + toEnd.Length)) < tolerance)
                    {
                        intersectionPoint = start1;
                        return true;
                    }

                    toStart = Point.Subtract(start2, end1);
                    toEnd = Point.Subtract(end1, end2);
                    if (Math.Abs(line2Vector.Length - (toStart.Length + toEnd.Length)) < tolerance)
                    {
                        intersectionPoint = end1;
                        return true;
                    }
                }
                return false;
            }

            double ratio1 = numerator1 / denominator;
            double ratio2 = numerator2 / denominator;
            // Both ratios accept exactly 0 and run slightly past 1, so crossings at segment ends
            // count; the point is computed along line1.
            if (ratio1 >= 0 && ratio1 <= 1.000001 && ratio2 >= 0 && ratio2 <= 1.000001)
            {
                intersectionPoint.X = start1.X + ratio1 * (end1.X - start1.X);
                intersectionPoint.Y = start1.Y + ratio1 * (end1.Y - start1.Y);
                return true;
            }
            return false;
        }

        /// <summary>
        ///   Reduces the points of a shape, keeping only points that deviate at least by the tolerance.
        /// </summary>
        /// <param name="oldShapePoints">The original shape points.</param>
        /// <param name="newShapePoints">Receives the reduced shape points.</param>
        /// <param name="tolerance">The minimum distance of a kept point to the line between its neighbours.</param>
        public static void GetFlattenedShape(IList<Point> oldShapePoints, IList<Point> newShapePoints, double tolerance)
        {
            // A null source adds nothing; results are appended to newShapePoints.
            if (oldShapePoints == null)
            {
                return;
            }
            if (newShapePoints == null)
            {
                newShapePoints = new List<Point>();
            }
            // Lists of fewer than three points are copied unchanged.
            if (oldShapePoints.Count < 3)
            {
                foreach (Point point in oldShapePoints)
                {
                    newShapePoints.Add(point);
                }
                return;
            }

            // Greedy reduction: from kept point i the chord to j grows until some point between
            // them lies at least tolerance from it, and the farthest such point k is kept; setting
            // i to k - 1 makes the loop increment restart from k. The first and last points are
            // always kept, kept indices rise strictly, and the last index is added once since k <
            // j. The nested loops are cubic in the point count at worst.
            Collection<int> keptPointIds = new Collection<int>();
            keptPointIds.Add(0);
            // For (0,0),(1,0),(2,0),(3,2),(4,2) and tolerance 0.5: chord 0-3 finds (2,0) at 1.11,
            // then chord 2-4 finds (3,2) at 0.71, so the result is (0,0),(2,0),(3,2),(4,2).
            for (int i = 0; i < oldShapePoints.Count - 1; i++)
            {
                Point startPoint = oldShapePoints[i];
                for (int j = i + 2; j < oldShapePoints.Count; j++)
                {
                    Point endPoint = oldShapePoints[j];
                    double maxDistance = double.MinValue;
                    int maxDistanceId = -1;
                    for (int k = i + 1; k < j; k++)
                    {
                        double distance = PointToLineDistance(startPoint, endPoint, oldShapePoints[k]);
                        if (distance >= tolerance && distance > maxDistance)
                        {
                            maxDistance = distance;
                            maxDistanceId = k;
                        }
                    }
                    if (maxDistanceId != -1)
                    {
                        keptPointIds.Add(maxDistanceId);
                        i = maxDistanceId - 1;
                        break;
                    }
                }
            }
            keptPointIds.Add(oldShapePoints.Count - 1);

            foreach (int id in keptPointIds)
            {
                newShapePoints.Add(oldShapePoints[id]);
            }
        }

        /// <summary>
        ///   Calculates the distance of a point to a line.
        /// </summary>
        public static double PointToLineDistance(Point lineStartPoint, Point lineEndPoint, Point point)
        {
            // Coincident line points reduce to the distance between two points.
            if (lineStartPoint == lineEndPoint)
            {
                return Point.Subtract(lineStartPoint, point).Length;
            }
            // Perpendicular distance to the infinite line, the absolute cross product over the
            // line length: line (0,0)-(4,0) and point (2,3) give 12 / 4 = 3, and point (10,3) also
            // gives 3 because the segment ends are not considered.
            return Math.Abs((lineEndPoint.X - lineStartPoint.X) * (lineStartPoint.Y - point.Y) - (lineStartPoint.X - point.X) * (lineEndPoint.Y - lineStartPoint.Y))
                   / Math.Sqrt(Math.Pow(lineEndPoint.X - lineStartPoint.X, 2) + Math.Pow(lineEndPoint.Y - lineStartPoint.Y, 2));
        }

        /// <summary>
        ///   Gets all points of the flattened geometry.
        /// </summary>
        public static IList<Point> GetPointsFromFlattenedGeometry(Geometry geometry)
        {
            if (geometry == null)
            {
                return null;
            }

            List<Point> list = new List<Point>();
            // GetFlattenedPathGeometry replaces curves with line segments; figures are appended
            // one after another without a separator, so a geometry with several figures becomes
            // one list.
            PathGeometry flattenedGeometry = geometry.GetFlattenedPathGeometry();
            foreach (PathFigure figure in flattenedGeometry.Figures)
            {
                list.Add(figure.StartPoint);
                foreach (PathSegment segment in figure.Segments)
                {
                    if (segment is PolyLineSegment)
                    {
                        PointCollection points = (segment as PolyLineSegment).Points;
                        foreach (Point point in points)
                        {
                            list.Add(point);
                        }
                    }
                    else if (segment is LineSegment)
                    {
                        list.Add((segment as LineSegment).Point);
                    }
                }
            }
            return list;
        }

        /// <summary>
        ///   Approximates a circle through the assigned points, ignoring errors.
        /// </summary>
        public static void ApproxCircle(IList<Point> points, out double centerX, out double centerY, out double radius)
        {
            // Forwards with ignoreErrors true, so degenerate input yields fallback values instead
            // of an ArithmeticException.
            ApproxCircle(points, out centerX, out centerY, out radius, true);
        }

        /// <summary>
        ///   Approximates a circle through the assigned points with the least squares method.
        /// </summary>
        /// <param name="points">The points on the circle.</param>
        /// <param name="centerX">When return, contains the x-coordinate of the center.</param>
        /// <param name="centerY">When return, contains the y-coordinate of the center.</param>
        /// <param name="radius">When return, contains the radius.</param>
        /// <param name="ignoreErrors">Whether default values are returned instead of throwing an exception.</param>
        public static void ApproxCircle(IList<Point> points, out double centerX, out double centerY, out double radius, bool ignoreErrors)
        {
            // Fewer than three points: without ignoreErrors each case throws ArithmeticException.
            // With it, no points give center (100,100) and radius 100, one point gives that point
            // as center with radius 100, and two points use the first as center and their distance
            // as radius.
            if (points.Count < 1)
            {
                if (ignoreErrors)
                {
                    centerX = centerY = radius = 100;
                    return;
                }
                throw new ArithmeticException("The number of points has to be at least 3.");
            }
            if (points.Count < 2)
            {
                if (ignoreErrors)
                {
                    centerX = points[0].X;
                    centerY = points[0].Y;
                    radius = 100;
                    return;
                }
                throw new ArithmeticException("The number of points has to be at least 3.");
            }
            if (points.Count < 3)
            {
                if (ignoreErrors)
                {
                    centerX = points[0].X;
                    centerY = points[0].Y;
                    Vector vector = new Vector(points[1].X - points[0].X, points[1].Y - points[0].Y);
                    radius = vector.Length;
                    return;
                }
                throw new ArithmeticException("The number of points has to be at least 3.");
            }

            // These nine sums feed the normal equations of an algebraic least-squares circle fit;
            // the center comes from Cramer's rule below.
            double sumX = 0;
            double sumY = 0;
            double sumXX = 0;
            double sumXY = 0;
            double sumYY = 0;
            double sumXXX = 0;
            double sumXXY = 0;
            double sumXYY = 0;
            double sumYYY = 0;
            for (int i = 0; i < points.Count; i++)
            {
                double x = points[i].X;
                double y = points[i].Y;
                sumX += x;
                sumY += y;
                sumXX += x * x;
                sumXY += x * y;
                sumYY += y * y;
                sumXXX += x * x * x;
                sumXXY += x * x * y;
                sumXYY += x * y * y;
                sumYYY += y * y * y;
            }

            int count = points.Count;
            double a11 = 2 * (sumX * sumX - count * sumXX);
            double a12 = 2 * (sumX * sumY - count * sumXY);
            double a21 = a12;
            double a22 = 2 * (sumY * sumY - count * sumYY);
            double b1 = sumXX * sumX - count * sumXXX + sumX * sumYY - count * sumXYY;
            double b2 = sumXX * sumY - count * sumYYY + sumY * sumYY - count * sumXXY;
            // Only an exact zero is caught: collinear points such as (0,0),(1,0),(2,0) make a12
            // and a22 zero and land here, while nearly collinear points pass and give a very large
            // radius.
            double determinant = a11 * a22 - a21 * a12;
            if (determinant == 0)
            {
                if (ignoreErrors)
                {
                    centerX = centerY = radius = 100;
                    return;
                }
                throw new ArithmeticException("The circle could not be approximated because the specified points are not suitable located.");
            }

            // For (1,0),(0,1),(-1,0),(0,-1): a11 = a22 = -16, a12 = 0 and b1 = b2 = 0, so the
            // center is (0,0). The radius is the root mean square distance of the points from the
            // center, here sqrt(4 / 4) = 1.
            double x0 = (b1 * a22 - b2 * a12) / determinant;
            double y0 = (a11 * b2 - a21 * b1) / determinant;
            radius = Math.Sqrt((sumXX - 2 * sumX * x0 + count * x0 * x0 + sumYY - 2 * sumY * y0 + count * y0 * y0) / count);
            centerX = x0;
            centerY = y0;
        }

        /// <summary>
        ///   Approximates a rectangle from a base line and a free point.
        /// </summary>
        /// <param name="baseLinePoint1">The start point of the base line.</param>
        /// <param name="baseLinePoint2">The end point of the base line.</param>
        /// <param name="freePoint">The point the opposite side passes through.</param>
        /// <param name="baseLineOrientation">When return, contains the angle of the base line.</param>
        /// <returns>Return the corner points of the rectangle.</returns>
        public static List<Point> ApproxRectangle(Point baseLinePoint1, Point baseLinePoint2, Point freePoint, out double baseLineOrientation)
        {
            Point parallelPoint1;
            Point parallelPoint2;
            // Corners run base1, base2, then the offset copies of base2 and base1, walking around
            // the rectangle: base (0,0)-(4,0) with free point (1,3) gives (0,0),(4,0),(4,3),(0,3).
            // The orientation is in degrees from +X in (-180, 180], so a base from (0,0) to (0,4)
            // gives 90.
            ParallelLinePoint(baseLinePoint1, baseLinePoint2, freePoint, out parallelPoint1, out parallelPoint2);
            List<Point> points = new List<Point> { baseLinePoint1, baseLinePoint2, parallelPoint2, parallelPoint1 };
            Vector baseVec = new Vector(1, 0);
            Vector baseLine = Point.Subtract(baseLinePoint2, baseLinePoint1);
            baseLineOrientation = Vector.AngleBetween(baseVec, baseLine);
            return points;
        }

        /// <summary>
        ///   Gets a <see cref="Geometry"/> with non-zero fill rule from an assigned points collection.
        /// </summary>
        public static Geometry GetGeometryFromPoints(IList<Point> points)
        {
            return GetGeometryFromPoints(points, FillRule.Nonzero);
        }

        /// <summary>
        ///   Gets the center of the bounds of the assigned points.
        /// </summary>
        public static Point GetBoundsCenter(IList<Point> points)
        {
            // Uses the geometry's Bounds, which leave out any stroke; fewer than two points give
            // the origin, not the single point.
            Geometry geometry = GetGeometryFromPoints(points);
            if (geometry != null)
            {
                Rect bounds = geometry.Bounds;
                return new Point(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2);
            }
            return new Point();
        }

        /// <summary>
        ///   Gets the average of the assigned points.
        /// </summary>
        public static Point GetGeometryCenter(IList<Point> points)
        {
            // Plain average of the listed points, not an area centroid: a closed list counts its
            // repeated first point twice, so (0,0),(2,0),(2,2),(0,2),(0,0) gives (0.8,0.8) while
            // GetBoundsCenter gives (1,1).
            if (points == null || points.Count == 0)
            {
                return new Point();
            }

            double sumX = 0;
            double sumY = 0;
            foreach (Point point in points)
            {
                sumX += point.X;
                sumY += point.Y;
            }
            return new Point(sumX / points.Count, sumY / points.Count);
        }

        /// <summary>
        ///   Judges whether the geometry contains all assigned points.
        /// </summary>
        public static bool Contains(Geometry referenceGeometry, IList<Point> points)
        {
            if (referenceGeometry == null || points == null)
            {
                return false;
            }
            // Every point must be in the fill; an empty list gives true, as Enumerable.All does,
            // and a null geometry or list gives false.
            return points.All(referenceGeometry.FillContains);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        ///   Solves a tridiagonal equation system.
        /// </summary>
        /// <param name="matrixDimension">The dimension of the matrix.</param>
        /// <param name="matrix">The three diagonals of the matrix, decomposed in place when first called.</param>
        /// <param name="vector">The right hand side, replaced by the solution.</param>
        /// <param name="firstCalled">Whether the matrix still has to be decomposed.</param>
        internal static bool TriagonalElimination(int matrixDimension, double[,] matrix, double[] vector, bool firstCalled)
        {
            // Row 0 is the sub-diagonal, row 1 the diagonal and row 2 the super-diagonal; at least
            // two unknowns are needed.
            if (matrixDimension < 2)
            {
                return false;
            }

            // The decomposition overwrites row 0 with the multipliers of the unit lower factor and
            // row 1 with the pivots, so a later call with firstCalled false must receive this same
            // matrix unchanged.
            if (firstCalled)
            {
                for (int i = 1; i < matrixDimension; i++)
                {
                    if (Math.Abs(matrix[1, i - 1]) > Math.Abs(double.MinValue))
                    {
                        return false;
                    }
                    matrix[0, i] /= matrix[1, i - 1];
                    matrix[1, i] -= matrix[0, i] * matrix[2, i - 1];
                }
                if (Math.Abs(matrix[1, matrixDimension - 1]) > Math.Abs(double.MinValue))
                {
                    return false;
                }
            }

            // Forward substitution with the multipliers, then back substitution with the pivots
            // and the unchanged super-diagonal; vector ends up holding the solution. Rows 2 D0 +
            // D1 = 0 and D0 + 2 D1 = 9 (P0 = 0, P1 = 3 on one axis): the multiplier is 0.5 and the
            // second pivot 1.5, the right sides become 0 and 9, so D1 = 6 and D0 = -3.
            for (int i = 1; i < matrixDimension; i++)
            {
                vector[i] -= matrix[0, i] * vector[i - 1];
            }
            vector[matrixDimension - 1] /= matrix[1, matrixDimension - 1];
            for (int i = matrixDimension - 2; i >= 0; i--)
            {
                vector[i] = (vector[i] - matrix[2, i] * vector[i + 1]) / matrix[1, i];
            }
            return true;
        }

        /// <summary>
        ///   Solves a cyclic tridiagonal equation system.
        /// </summary>
        /// <param name="matrixDimension">The dimension of the matrix.</param>
        /// <param name="matrix">The diagonals of the matrix, decomposed in place when first called.</param>
        /// <param name="vector">The right hand side, replaced by the solution.</param>
        /// <param name="firstCalled">Whether the matrix still has to be decomposed.</param>
        internal static bool CyclicTriagonalElimination(int matrixDimension, double[,] matrix, double[] vector, bool firstCalled)
        {
            // Solves a tridiagonal system with corner entries: row 1 is the sub-diagonal, row 2
            // the diagonal and row 3 the super-diagonal, with row 1 at index 0 and row 3 at index
            // n-1 holding the wrap-around coefficients. At least three unknowns are needed; a
            // later call with firstCalled false needs the same decomposed matrix.
            if (matrixDimension < 3)
            {
                return false;
            }

            double sum = 0;
            if (firstCalled)
            {
                // The two wrap-around coefficients move into the workspace rows 0 and 4 and are
                // cleared in rows 1 and 3. From here row 4 builds the column linking each unknown
                // to the last one and row 0 the matching last row, which the solve loops use
                // through vector[n-1] and sum.
                matrix[0, 0] = matrix[1, 0];
                matrix[4, 0] = matrix[3, matrixDimension - 1];
                matrix[1, 0] = matrix[3, matrixDimension - 1] = 0;
                if (Math.Abs(matrix[2, 0]) < double.MinValue)
                {
                    return false;
                }
                // The upper factor gets a unit diagonal: row 3 and row 4 entries are divided by
                // the pivot, so back substitution needs no division.
                matrix[3, 0] /= matrix[2, 0];
                matrix[4, 0] /= matrix[2, 0];
                for (int i = 1; i < matrixDimension - 2; i++)
                {
                    matrix[2, i] -= matrix[1, i] * matrix[3, i - 1];
                    if (Math.Abs(matrix[2, i]) < double.MinValue)
                    {
                        return false;
                    }
                    matrix[3, i] /= matrix[2, i];
                    matrix[4, i] = -matrix[1, i] * matrix[4, i - 1] / matrix[2, i];
                }
                matrix[2, matrixDimension - 2] -= matrix[1, matrixDimension - 2] * matrix[3, matrixDimension - 3];
                if (Math.Abs(matrix[2, matrixDimension - 2]) < double.MinValue)
                {
                    return false;
                }
                // Each entry of the last row comes from the previous one, the fill-in spreading
                // along the row.
                for (int i = 1; i < matrixDimension - 2; i++)
                {
                    matrix[0, i] = -matrix[0, i - 1] * matrix[3, i - 1];
                }
                matrix[1, matrixDimension - 1] -= matrix[0, matrixDimension - 3] * matrix[3, matrixDimension - 3];
                matrix[3, matrixDimension - 2] = (matrix[3, matrixDimension - 2] - matrix[1, matrixDimension - 2] * matrix[4, matrixDimension - 3]) / matrix[2, matrixDimension - 2];
                sum = 0;
                for (int i = 0; i < matrixDimension - 2; i++)
                {
                    sum -= matrix[0, i] * matrix[4, i];
                }
                // The last pivot subtracts the accumulated products of the last-row and
                // last-column fill-ins.
                matrix[2, matrixDimension - 1] += sum - matrix[1, matrixDimension - 1] * matrix[3, matrixDimension - 2];
                if (Math.Abs(matrix[2, matrixDimension - 1]) < double.MinValue)
                {
                    return false;
                }
            }

            // Forward pass with the pivots in row 2 for all but the last unknown; the last unknown
            // also subtracts the row 0 terms. Back substitution then applies row 3 and the row 4
            // term with vector[n-1]. For the closed Bezier rows 3, 12, 3 with every right side 18
            // P, every unknown comes out as P.
            vector[0] /= matrix[2, 0];
            for (int i = 1; i < matrixDimension - 1; i++)
            {
                vector[i] = (vector[i] - vector[i - 1] * matrix[1, i]) / matrix[2, i];
            }
            sum = 0;
            for (int i = 0; i < matrixDimension - 2; i++)
            {
                sum -= matrix[0, i] * vector[i];
            }
            vector[matrixDimension - 1] = (vector[matrixDimension - 1] + sum - matrix[1, matrixDimension - 1] * vector[matrixDimension - 2]) / matrix[2, matrixDimension - 1];
            vector[matrixDimension - 2] -= vector[matrixDimension - 1] * matrix[3, matrixDimension - 2];
            for (int i = matrixDimension - 3; i >= 0; i--)
            {
                vector[i] -= matrix[3, i] * vector[i + 1] + matrix[4, i] * vector[matrixDimension - 1];
            }
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///   Splits a closed polygon with an assigned reference shape to an polygon collection.
        /// </summary>
        private static void SplitClosedPolygon(IList<Point> referenceShapePoints, PolygonGraphics polygonGraphics, GraphicElementCollection newPolygons)
        {
            // Splits by walking line pieces rather than with Geometry.Combine.
            // CreateIntersectionLines collects the linked pieces inside the polygon,
            // RemoveOpenIntersectionLines prunes pieces with a free end, and each remaining piece
            // seeds a walk that may close into a new polygon.
            IList<Point> renderPoints = polygonGraphics.GetPoints();
            if (renderPoints == null || renderPoints.Count < 2)
            {
                return;
            }

            IList<InterLine> intersectLines = CreateIntersectionLines(referenceShapePoints, polygonGraphics);  // 获取分割后的直线段
            if (intersectLines == null || intersectLines.Count < 2)
            {
                return;
            }

            RemoveOpenIntersectionLines(intersectLines);
            if (intersectLines.Count < 2) // no split occurs
            {
                return;
            }

            using (new TimingSection(typeof(GeometryHelper), 10, "SplitClosedPolygon", "SplitClosedPolygon"))
            {
                bool isClockwise = true;
                foreach (InterLine intersectLine in intersectLines)
                {
                    IList<Point> resultPoints = new List<Point>();

                    // Each walk starts from a piece's StartPoint, which FindStartIntersection may
                    // move. A point already in PassedPoints does not seed another walk.
                    Point searchPoint = intersectLine.LineGeometry.StartPoint;

                    //形成图形
                    Intersection intersection = intersectLine.FindStartIntersection(ref searchPoint, isClockwise);
                    if (intersection != null && !intersectLine.PassedPoints.Contains(searchPoint))
                    {
                        intersectLine.PassedPoints.Add(searchPoint);
                        Point endPoint = intersectLine.GetEndPoint(searchPoint);
                        resultPoints.Add(endPoint);
                        resultPoints.Add(searchPoint);

                        Intersection nextIntersection = intersection;
                        while (nextIntersection != null)
                        {
                            InterLine nextLine = nextIntersection.IntersectionLine;

                            //判断交点情况
                            Point nextEndPoint = nextLine.GetEndPoint(nextIntersection.IntersectionPoint);
                            //当两线相交时，相交区域会有一点，会出现无法再查找到下一个点的情况，则退出
                            //或者下一个点已经走过
                            if (nextEndPoint == nextIntersection.IntersectionPoint || nextLine.PassedPoints.Contains(nextEndPoint))
                            {
                                break;
                            }

                            nextIntersection = nextLine.FindNextIntersection(nextEndPoint, isClockwise);
                            if (nextIntersection != null && !nextLine.PassedPoints.Contains(nextEndPoint))
                            {
                                nextLine.PassedPoints.Add(nextEndPoint);
                            }
                            if (resultPoints.Count > 0)
                            {
                                //当点到起始点的距离小于给定精度值，则退出
                                if (Point.Subtract(nextEndPoint, resultPoints[0]).Length < MinError)
                                {
                                    //求点组成的多边形面积
                                    Point linePoint1 = resultPoints[0];
                                    // formulaSum adds (x1 + x2)(y2 - y1) over the closed loop,
                                    // which is twice the signed area: (0,0),(1,0),(1,1),(0,1)
                                    // gives 2, a clockwise loop on screen with Y pointing down,
                                    // and the reverse order gives -2.
                                    double formulaSum = 0;
                                    for (int i = 1; i <= resultPoints.Count; ++i)
                                    {
                                        Point linePoint2 = resultPoints[i % resultPoints.Count];
                                        formulaSum += (linePoint1.X + linePoint2.X) * (linePoint2.Y - linePoint1.Y);
                                        linePoint1 = linePoint2;
                                    }

                                    // Only loops with a positive sum become new polygons; in both
                                    // cases the walk for this seed ends, so a loop traced the
                                    // other way round is discarded.
                                    bool statusToBreak = isClockwise & (formulaSum > 0);
                                    if (!statusToBreak)
                                    {
                                        break;
                                    }

                                    PolygonGraphics tempGraphicsElement = GraphicElementManager.CreateInstance(polygonGraphics.Category) as PolygonGraphics;
                                    tempGraphicsElement.Points = new ObservablePointCollection(resultPoints);
                                    newPolygons.Add(tempGraphicsElement);
                                    break;
                                }
                            }
                            resultPoints.Add(nextEndPoint);
                        }
                    }
                }

                // 处理MultiPolygon的情况
                CheckMultiPolygons(polygonGraphics, newPolygons);
            }
        }

        /// <summary>
        ///   Gets a <see cref="Geometry"/> from an assigned points collection.
        /// </summary>
        /// <param name="points">The points of the geometry.</param>
        /// <param name="fillRule">The fill rule of the geometry.</param>
        /// <returns>Return the geometry, or null if there are less than two points.</returns>
        private static Geometry GetGeometryFromPoints(IList<Point> points, FillRule fillRule)
        {
            // Fewer than two points give null.
            if (points == null || points.Count < 2)
            {
                return null;
            }

            // The figure counts as closed only when the first and last points are exactly equal;
            // it is filled either way, so an open list still encloses a fill area.
            bool isClosed = (points[0] == points[points.Count - 1]);
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(points[0], true /* isFilled */, isClosed);
                context.PolyLineTo(points, true /* animateIsStroked */, true /* isSmoothJoin */);
            }
            geometry.FillRule = fillRule;
            // Frozen, so callers cannot modify the returned geometry.
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// Search for all polygons intersect with a assigned polygon.
        /// </summary>
        /// <param name="currentPolygon">The assigned polygon.</param>
        private static void SearchForIntersectionPolygons(GraphicElement currentPolygon, Dictionary<GraphicElement, GraphicElementCollection> dirIntersection
            , GraphicElementCollection group, GraphicElementCollection leftPolygons)
        {
            // Depth-first walk over the overlap graph: each neighbour not yet in group joins it,
            // leaves leftPolygons and is searched in turn, so group ends up holding the whole
            // connected set.
            foreach (GraphicElement ele in dirIntersection[currentPolygon])
            {
                if (!group.Contains(ele))
                {
                    group.Add(ele);
                    leftPolygons.Remove(ele);
                    SearchForIntersectionPolygons(ele, dirIntersection, group, leftPolygons);
                }
            }
        }

        /// <summary>
        ///   Classifies intersection closed polygons from polygons collection
        /// </summary>
        /// <param name="oldPolygons">all polygons to be classifed</param>
        /// <returns>Return a collection of intersecting polygon collections.</returns>
        private static IList<GraphicElementCollection> GroupClosedIntersectionPolygons(GraphicElementCollection oldPolygons)
        {
            if (oldPolygons == null && oldPolygons.Count < 1)
            {
                return null;
            }

            // A single element returns a list holding the input collection itself.
            if (oldPolygons.Count == 1)
            {
                return new List<GraphicElementCollection> { oldPolygons };
            }

            Collection<GraphicElementCollection> graphicGroups = new Collection<GraphicElementCollection>();

            // Calculate the geometries of all polygons
            Dictionary<GraphicElement, Geometry> _dict_GeoAll = new Dictionary<GraphicElement, Geometry>();
            // Geometries are built once per element with the Nonzero rule; elements with fewer
            // than two points map to null.
            foreach (GraphicElement oldPolygon in oldPolygons)
            {
                _dict_GeoAll.Add(oldPolygon, GetGeometryFromPoints(oldPolygon.GetPoints()));
            }
            
            // Find all polygons intersect each other.
            Dictionary<GraphicElement, GraphicElementCollection> _dict_IntersectEle = new Dictionary<GraphicElement, GraphicElementCollection>();
            foreach (GraphicElement oldPolygon in oldPolygons)
            {
                _dict_IntersectEle[oldPolygon] = new GraphicElementCollection();
            }
            // Only closed PolygonGraphics are tested, and any overlap detail other than Empty and
            // NotCalculated links both polygons. Because j starts at 1 instead of i + 1, pairs
            // among indices 1 and up are tested twice and can appear twice in the lists; the
            // group.Contains check in the search keeps each group free of repeats.
            for (int i = 0; i < oldPolygons.Count - 1; ++i)
            {
                PolygonGraphics basePolygon = oldPolygons[i] as PolygonGraphics;
                if (basePolygon == null || !basePolygon.Closed)
                {
                    continue;
                }
                for (int j = 1; j < oldPolygons.Count; ++j)
                {
                    if (j != i)
                    {
                        PolygonGraphics tempPolygon = oldPolygons[j] as PolygonGraphics;
                        if (tempPolygon == null || !tempPolygon.Closed)
                        {
                            continue;
                        }
                        IntersectionDetail intersection = _dict_GeoAll[basePolygon].FillContainsWithDetail(_dict_GeoAll[tempPolygon]);
                        if (intersection != IntersectionDetail.Empty && intersection != IntersectionDetail.NotCalculated)
                        {
                            _dict_IntersectEle[basePolygon].Add(tempPolygon);
                            _dict_IntersectEle[tempPolygon].Add(basePolygon);
                        }
                    }
                }
            }

            // Groups form by taking the last remaining element as seed and removing everything
            // reachable from it, so each element lands in one group.
            GraphicElementCollection leftPolygons = new GraphicElementCollection();
            oldPolygons.CopyTo(leftPolygons);
            while (leftPolygons.Count > 0)
            {
                GraphicElement polygonToSearch = leftPolygons[leftPolygons.Count - 1];
                leftPolygons.Remove(polygonToSearch);
                GraphicElementCollection newGroup = new GraphicElementCollection();
                newGroup.Add(polygonToSearch);
                graphicGroups.Add(newGroup);
                if (_dict_IntersectEle[polygonToSearch].Count > 0)
                {
                    SearchForIntersectionPolygons(polygonToSearch, _dict_IntersectEle, 
                        newGroup, leftPolygons);
                }
            }

            return graphicGroups;
        }

        /// <summary>
        ///   Remove all lines with an end point that has no intersection from the line segments collection.
        /// </summary>
        /// <param name="interLines">All line segments collection.</param>
        /// <remarks>
        ///   The removal is repeated until no more lines are removed.
        /// </remarks>
        private static void RemoveOpenIntersectionLines(IList<InterLine> interLines)
        {           
            using (new TimingSection(typeof(GeometryHelper), 12, "RemoveOpenIntersectionLines", "RemoveOpenIntersectionLines"))
            {
                if (interLines == null)
                {
                    return;
                }

                // Each pass walks a copy, because removing from a list while enumerating it breaks
                // the enumeration. A line with no intersection at its start or its end is removed,
                // after unlinking it from the lines it meets at its other end; that can give
                // neighbours a free end, so passes repeat until one removes nothing, and a tail
                // hanging off a loop is pruned back to the loop.
                int count = interLines.Count;
                while (true)
                {
                    InterLine[] copyLines = new InterLine[count];
                    interLines.CopyTo(copyLines, 0);
                    foreach (InterLine line in copyLines)
                    {
                        IList<Intersection> startPointIntersections = line.GetIntersectionsAt(line.LineGeometry.StartPoint);
                        IList<Intersection> endPointIntersections = line.GetIntersectionsAt(line.LineGeometry.EndPoint);

                        bool needToRemove = false;              //flag that decide whether a line is removed
                        if (startPointIntersections == null || startPointIntersections.Count < 1)
                        {
                            needToRemove = true;
                            if (endPointIntersections != null && endPointIntersections.Count > 0)
                            {
                                foreach (Intersection intersection in endPointIntersections)
                                {
                                    intersection.IntersectionLine.RemoveIntersectionAt(intersection.IntersectionPoint, line.LineGeometry);
                                }
                            }
                        }
                        if (endPointIntersections == null || endPointIntersections.Count < 1)
                        {
                            needToRemove = true;
                            if (startPointIntersections != null && startPointIntersections.Count > 0)
                            {
                                foreach (Intersection intersection in startPointIntersections)
                                {
                                    intersection.IntersectionLine.RemoveIntersectionAt(intersection.IntersectionPoint, line.LineGeometry);
                                }
                            }
                        }
                        if (needToRemove)
                        {
                            interLines.Remove(line);
                        }
                    }

                    if (interLines.Count == count)
                    {
                        break;
                    }

                    count = interLines.Count;
                }
            }
        }

        /// <summary>
        /// Calculate all intersections of all closed polygon pairs.
        /// </summary>
        /// <param name="referenceShapePoints">All reference shape points.</param>
        /// <param name="polygonGraphics">All polygons to be calculated.</param>
        /// <returns>Return the line collection with intersections.</returns>
        private static IList<InterLine> CreateIntersectionLines(IList<Point> referenceShapePoints, PolygonGraphics polygonGraphics)
        {
            using (new TimingSection(typeof(GeometryHelper), 11, "CreateIntersectionLines", "CreateIntersectionLines"))
            {
                if (referenceShapePoints == null || polygonGraphics == null)
                {
                    return null;
                }

                // 判断是否相交
                Geometry referenceGeometry = GetGeometryFromPoints(referenceShapePoints);
                IList<Point> polygonPoints = polygonGraphics.GetPoints();
                Geometry polygonGeometry = GetGeometryFromPoints(polygonPoints);
                bool notIntersect = false;
                // Returns null unless the polygon, or one of its inner regions, overlaps the
                // reference shape according to FillContainsWithDetail; notIntersect is set true
                // once an overlap is found.
                IntersectionDetail intersection = polygonGeometry.FillContainsWithDetail(referenceGeometry);
                if (intersection != IntersectionDetail.Empty && intersection != IntersectionDetail.NotCalculated)
                {
                    notIntersect = true;
                }

                IHasInnerRegions hasInnnerReginos = polygonGraphics as IHasInnerRegions;
                IList<ObservablePointCollection> innerRegionPolygons = null;
                if (hasInnnerReginos != null)
                {
                    innerRegionPolygons = hasInnnerReginos.GetInnerRegionsPoints();   //得到了空气多边形相应的点
                    if (!notIntersect)
                    {
                        foreach (ObservablePointCollection innerPoints in innerRegionPolygons)
                        {
                            Geometry geometry = GetGeometryFromPoints(innerPoints);
                            intersection = geometry.FillContainsWithDetail(referenceGeometry);
                            if (intersection != IntersectionDetail.Empty && intersection != IntersectionDetail.NotCalculated)
                            {
                                notIntersect = true;
                                break;
                            }
                        }
                    }
                }
                if (!notIntersect)
                {
                    return null;
                }

                // Edges of the polygon, the reference shape and the inner regions share one list
                // so that IntersectLines cuts all of them at their mutual crossings.
                IList<InterLine> intersectLines = new List<InterLine>();                                                                  // 将所有的线段集合成一个

                GetLineSegmentsFromPolygon(polygonPoints, intersectLines);
                GetLineSegmentsFromPolygon(referenceShapePoints, intersectLines);
                if (innerRegionPolygons != null)
                {
                    foreach (ObservablePointCollection innerPoints in innerRegionPolygons)
                    {
                        GetLineSegmentsFromPolygon(innerPoints, intersectLines);
                    }
                }

                IList<InterLine> intersectedLines = IntersectLines(intersectLines); 

                InterLine[] lines = new InterLine[intersectedLines.Count];
                intersectedLines.CopyTo(lines, 0);
                // Pieces whose midpoint lies outside the polygon's fill are discarded, which
                // removes the reference shape's parts outside the polygon; iterating a copy lets
                // intersectedLines shrink during the loop.
                foreach (InterLine intersectedLine in lines)
                {
                    Point centerP = new Point((intersectedLine.LineGeometry.StartPoint.X + intersectedLine.LineGeometry.EndPoint.X) / 2, (intersectedLine.LineGeometry.StartPoint.Y + intersectedLine.LineGeometry.EndPoint.Y) / 2);

                    if (!polygonGeometry.FillContains(centerP))
                    {
                        intersectedLines.Remove(intersectedLine);
                    }
                }

                // Links are computed only among the kept pieces.
                CalculateIntersections(intersectedLines);                                                                               // 对每条直线，计算其相交的端点

                return intersectedLines;
            }
        }

        /// <summary>
        ///   Calculate all intersections of each line object.
        /// </summary>
        /// <param name="oldLines">The line collection.</param>
        /// <returns>Return the line collection split at the intersections.</returns>
        private static IList<InterLine> IntersectLines(IList<InterLine> oldLines)
        {
            TimingSection timing = new TimingSection(typeof(GeometryHelper), 17, "IntersectLines", "IntersectLines");

            IList<InterLine> newLines = new List<InterLine>();
            // Each pair is solved once with IntersectLine unless IsIntersectionLineContained
            // reports it, and a hit is recorded on both lines with the same point. These crossings
            // stay on the input lines; the pieces built below are new InterLine objects.
            for (int i = 0; i < oldLines.Count; ++i)
            {
                for (int j = i + 1; j < oldLines.Count; ++j)
                {
                    Point intersectionPoint = new Point();

                    if (!oldLines[i].IsIntersectionLineContained(oldLines[j]))
                    {
                        if (IntersectLine(oldLines[i].LineGeometry, oldLines[j].LineGeometry, ref intersectionPoint))
                        {
                            oldLines[i].Intersections.Add(new Intersection(oldLines[j], intersectionPoint));
                            oldLines[j].Intersections.Add(new Intersection(oldLines[i], intersectionPoint));
                        }
                    }
                }
            }

            // 将得到的交点从小到大进行排列
            foreach (InterLine oldLine in oldLines)
            {
                List<Intersection> intersections = oldLine.Intersections;
                if (intersections.Count > 1)
                {
                    // Sorting by distance from StartPoint orders the crossings along the line.
                    intersections.Sort(delegate(Intersection intersection1, Intersection intersection2)
                        {
                            double distance1 = (Point.Subtract(intersection1.IntersectionPoint, oldLine.LineGeometry.StartPoint)).Length;
                            double distance2 = (Point.Subtract(intersection2.IntersectionPoint, oldLine.LineGeometry.StartPoint)).Length;
                            return distance1.CompareTo(distance2);
                        });
                }

                if (intersections.Count < 1)
                {
                    newLines.Add(oldLine); // if old line does not intersect with any other lines
                }
                else
                { 
                    // 将oldLine拆分
                    Point startPoint = oldLine.LineGeometry.StartPoint;
                    // A piece no longer than MinDistance is skipped and the next piece starts from
                    // the last kept point; the tail starts at the last crossing. For (0,0)-(10,0)
                    // crossed at x = 3, 3.05 and 7, the pieces are 0-3, 3-7 and 7-10.
                    for (int i = 0; i < intersections.Count; ++i)
                    {
                        Point intersection = intersections[i].IntersectionPoint;
                        Vector v = Point.Subtract(startPoint, intersection);

                        if (v.Length > MinDistance)
                        {
                            newLines.Add(new InterLine(new LineGeometry(startPoint, intersection)));  // 拆分最原始的一条直线
                            startPoint = intersection;
                        }
                    }
                    Point newEndPoint = intersections[intersections.Count - 1].IntersectionPoint;
                    if (Point.Subtract(newEndPoint, oldLine.LineGeometry.EndPoint).Length > MinDistance)
                    {
                        newLines.Add(new InterLine(new LineGeometry(newEndPoint, oldLine.LineGeometry.EndPoint)));  // 同上
                    }
                }
            }

            timing.Stop();
            return newLines;
        }

        /// <summary>
        /// Find intersecting reference points between different lines.
        /// </summary>
        /// <param name="oldLines">The line collection.</param>
        /// <remarks>
        /// The parameter is passed by value, but it changes the object which this parameter points.
        /// </remarks>
        private static void CalculateIntersections(IList<InterLine> oldLines)
        {
            TimingSection timing = new TimingSection(typeof(GeometryHelper), 16, "CalculateIntersections", "CalculateIntersections");
            // Two steps per line i, in this order. First it copies, with the roles swapped, the
            // links that earlier lines made to it; then it links itself to later lines whose
            // nearest end points, from CalculateEndPointMinDistance, lie within MinDistance.
            // Because line i copies only after every earlier line has linked forward, each link
            // ends up on both lines.
            for (int i = 0; i < oldLines.Count; ++i)
            {
                for (int j = 0; j < i; ++j)
                {
                    foreach (Intersection intersection in oldLines[j].Intersections)
                    {
                        if (intersection.IntersectionLine == oldLines[i])
                        {
                            oldLines[i].Intersections.Add(new Intersection(oldLines[j], intersection.IntersectionPoint));
                        }
                    }
                }
                for (int j = i + 1; j < oldLines.Count; ++j)
                {
                    Tuple<double, Point> minPoint = oldLines[i].CalculateEndPointMinDistance(oldLines[j]);
                    if (minPoint.Item1 < MinDistance)
                    {
                        oldLines[i].Intersections.Add(new Intersection(oldLines[j], minPoint.Item2));
                    }
                }
            }
            timing.Stop();
        }

        /// <summary>
        /// Converts a polygon to a line segment collection.
        /// </summary>
        /// <param name="polygonPoints">The closed polygon point collection.</param>
        /// <param name="lineSegments">The line segment collection generated according to the closed polygon point collection.</param>
        private static void GetLineSegmentsFromPolygon(IList<Point> polygonPoints, IList<InterLine> lineSegments)
        {
            using (new TimingSection(typeof(GeometryHelper), 13, "GetLineSegmentsFromPolygon", "GetLineSegmentsFromPolygon"))
            {
                if (polygonPoints == null || polygonPoints.Count < 1)
                {
                    return;
                }

                // For a list that repeats its first point, the wrap edge from the last point to
                // points[0] has zero length and is skipped, so both cases yield the consecutive
                // pairs; a list without the repeated point gets no closing segment. Consecutive
                // duplicate points give no segment, and a single point gives none.
                bool isClosed = (polygonPoints[0] == polygonPoints[polygonPoints.Count - 1]);
                int edgeCount = (isClosed) ? polygonPoints.Count : polygonPoints.Count - 1;

                for (int i = 0; i < edgeCount; ++i)
                {
                    Point point1 = polygonPoints[i];
                    Point point2 = polygonPoints[(i + 1) % polygonPoints.Count];
                    if (point1 != point2)
                    {
                        lineSegments.Add(new InterLine(new LineGeometry(point1, point2)));
                    }
                }
            }
        }

        /// <summary>
        /// Gets all polygons from a collection that have part of their geometry outside a assigned reference shape.
        /// </summary>
        private static void GetOutsidePolygons(IList<Point> referenceShapePoints, GraphicElementCollection candidatePolygons, GraphicElementCollection outsidePolygons)
        {
            if (referenceShapePoints == null || candidatePolygons == null || outsidePolygons == null)
            {
                return;
            }

            // A candidate counts as outside when any of its Points is neither a reference vertex
            // nor in the reference fill. Kept multi-polygons lose interior polygons lying wholly
            // in the reference fill, which changes the candidate element itself.
            Geometry referenceGeometry = GetGeometryFromPoints(referenceShapePoints);
            foreach (PolygonGraphics candidatePolygon in candidatePolygons)
            {
                IList<Point> points = candidatePolygon.Points;
                bool allPointsInside = true;
                foreach (Point point in points)
                {
                    if (!referenceShapePoints.Contains(point) && !referenceGeometry.FillContains(point))
                    {
                        allPointsInside = false;
                        break;
                    }
                }

                if (!allPointsInside)
                {
                    MultiPolygonGraphics multiPolygonGraphics = candidatePolygon as MultiPolygonGraphics;
                    if (multiPolygonGraphics != null)
                    {
                        IList<PolygonGraphics> removeChildren = multiPolygonGraphics.Children.Where(child => Contains(referenceGeometry, child.GetPoints())).ToList();
                        foreach (PolygonGraphics child in removeChildren)
                        {
                            multiPolygonGraphics.Children.Remove(child);
                        }
                    }
                    outsidePolygons.Add(candidatePolygon);
                }
            }
        }

        /// <summary>
        /// Gets all polygons from a collection that have part of their geometry outside a assigned refere geometry.
        /// </summary>
        private static void GetOutsidePolygons(Geometry referenceGeometry, GraphicElementCollection candidatePolygons, GraphicElementCollection outsidePolygons)
        {
            if (referenceGeometry == null || candidatePolygons == null || outsidePolygons == null)
            {
                return;
            }

            // Uses the geometry-based Contains on GetPoints: a candidate is dropped only when all
            // its points are in the fill, so an element with no points is dropped too.
            foreach (GraphicElement candidatePolygon in candidatePolygons)
            {
                bool isContained = Contains(referenceGeometry, candidatePolygon.GetPoints());

                if (!isContained)
                {
                    MultiPolygonGraphics multiPolygonGraphics = candidatePolygon as MultiPolygonGraphics;
                    if (multiPolygonGraphics != null)
                    {
                        ObservableCollection<PolygonGraphics> children = multiPolygonGraphics.Children;
                        IList<PolygonGraphics> removeChildren = children.Where(child => Contains(referenceGeometry, child.GetPoints())).ToList();
                        foreach (PolygonGraphics child in removeChildren)
                        {
                            multiPolygonGraphics.Children.Remove(child);
                        }
                    }
                    outsidePolygons.Add(candidatePolygon);
                }
            }
        }

        /// <summary>
        /// Checks the new splitting polygons of a multi-polygon: polygons lying inside others
        /// become interior polygons or are removed.
        /// </summary>
        private static void CheckMultiPolygons(PolygonGraphics polygonGraphics, GraphicElementCollection newPolygons)
        {
            // Runs only when the source is a MultiPolygonGraphics split into at least two pieces.
            MultiPolygonGraphics mpg = polygonGraphics as MultiPolygonGraphics;
            if (mpg == null || newPolygons.Count < 2)
            {
                return;
            }

            // Geometries and bounds of the pieces and of the source's interior polygons are cached
            // first; mpg is reused below for each piece, after the source's interior polygons have
            // been read.
            List<Geometry> newGeometries = new List<Geometry>();
            List<Rect> newBounds = new List<Rect>();
            foreach (GraphicElement item in newPolygons)
            {
                newGeometries.Add(GetGeometryFromPoints(item.GetPoints())); 
                newBounds.Add(item.Bounds);
            }

            List<Geometry> childrenGeometries = new List<Geometry>();
            List<Rect> childrenBounds = new List<Rect>();
            foreach (PolygonGraphics item in mpg.Children)
            {
                childrenGeometries.Add(GetGeometryFromPoints(item.GetPoints()));
                childrenBounds.Add(item.Bounds);
            }

            IList<IList<Point>> listPoints = new List<IList<Point>>();  // 判断新生成的图形是大背景还是“小孔”
            foreach (GraphicElement ele1 in newPolygons)
            {
                listPoints.Add(ele1.GetPoints());
            }

            GraphicElementCollection tempRemoveList = new GraphicElementCollection();
            for (int i = 0; i < newPolygons.Count; i++)
            {
                mpg = newPolygons[i] as MultiPolygonGraphics;
                if (mpg == null)
                {
                    continue;
                }

                for (int j = 0; j < newPolygons.Count; j++)
                {
                    if (j == i)
                    {
                        continue;
                    }

                    // When a multi-polygon piece's fill covers another piece, that piece is marked
                    // for removal; it becomes a new interior polygon of the covering piece when
                    // every edge midpoint of it, including the closing edge, lies in one of the
                    // source's interior polygons.
                    if (newGeometries[i].FillContains(newGeometries[j]))
                    {
                        tempRemoveList.Add(newPolygons[j]);
                        IList<Point> tempPoints = listPoints[j];

                        bool liesInHole = false; // 确定下一个多边形是否在当前多边形内部
                        foreach (Geometry geo in childrenGeometries)
                        {
                            bool innerFlag = true;
                            for (int k = 0; k < tempPoints.Count; ++k)
                            {
                                int ffIndex = (k + 1) % tempPoints.Count;
                                Point centerP = new Point((tempPoints[k].X + tempPoints[ffIndex].X) / 2, (tempPoints[k].Y + tempPoints[ffIndex].Y) / 2);
                                if (!geo.FillContains(centerP))
                                {
                                    innerFlag = false;
                                    break;
                                }
                            }
                            if (innerFlag)
                            {
                                liesInHole = true;
                                break;
                            }
                        }
                        if (liesInHole)
                        {
                            mpg.Children.Add(new PolygonGraphics() { Points = new ObservablePointCollection(newPolygons[j].GetPoints()) });
                        }
                    }
                    else
                    {
                        // A piece not covered by piece i is marked when its bounds fit inside the
                        // bounds of any source interior polygon; pieces already marked are
                        // skipped.
                        if (tempRemoveList.Contains(newPolygons[j]))
                        {
                            continue;
                        }
                        Rect startRect = newBounds[j];
                        foreach (Rect rect in childrenBounds)
                        {
                            if (rect.Contains(startRect))
                            {
                                tempRemoveList.Add(newPolygons[j]);
                                break;
                            }
                        }
                    }
                }
            }

            // Removal waits until every pair has been examined, so indices into newPolygons,
            // newGeometries, newBounds and listPoints stay aligned during the loops.
            foreach (GraphicElement item in tempRemoveList)
            {
                if (newPolygons.Contains(item))
                {
                    newPolygons.Remove(item);
                }
            }
        }

        #endregion
    }
}
