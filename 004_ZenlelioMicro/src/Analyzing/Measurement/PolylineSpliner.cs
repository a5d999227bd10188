/*
 * Fits a closed Bezier spline through a point list and flattens it into a polyline. SetPoints
 * stores the Bezier control array, and GetPoints turns it into a linked list of segments. Each
 * segment node keeps its start point and two control points and takes its end point from the next
 * node, and the list is split in half repeatedly until every segment counts as straight. The list
 * is then read back in order as start and control points, followed by the final endpoint.
 */
using System;
using System.Linq;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    internal class PolylineSpliner
    {
        /// <summary>
        /// One cubic segment: Points holds P0, P1 and P2, and Next.Points[0] is P3. The last node
        /// has no Next and carries only the closing endpoint.
        /// </summary>
        internal class Spline
        {
            System.Windows.Point[] points = new System.Windows.Point[3];
            const double SplineDistance = 4.0;
            
            Spline next;
            internal Spline Next { get { return next; } set { next = value; } }
            internal System.Windows.Point[] Points { get { return points; } }

            internal void Set (System.Windows.Point p0, System.Windows.Point p1, System.Windows.Point p2)
            {
                Points[0] = p0;
                Points[1] = p1;
                Points[2] = p2;
            }

            /// <summary>
            /// Counts the segment as straight when the larger Distance2 value of its two control
            /// points, measured against P0 and the next node's start, is below SplineDistance
            /// squared (16). The final node is always straight.
            /// </summary>
            internal bool IsStraight()
            {
                double z = 0;

                if (Next == null) {
                    return true;
                }

                for (int i = 1 ; i <= 2 ; i++) {
                    double d2 = PointOperations.Distance2(Points[i], Points[0], Next.Points[0]);
                    if (z < d2) {
                        z = d2;
                    }
                }

                if (z < SplineDistance*SplineDistance) {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Splits the segment at t = 1/2 by repeated midpoints. This node becomes P0, a1, a2,
            /// and a new node inserted after it holds c2, b0, c1 and still ends at the old P3.
            /// Example: with P0 (0,0), P1 (0,4), P2 (4,4), P3 (4,0), the midpoints are a1 (0,2), b1
            /// (2,4), a2 (1,3), c1 (4,2), b0 (3,3) and c2 (2,3), which is the curve point at t =
            /// 0.5.
            /// </summary>
            internal void Subdivide (SplineCollection splineList)
            {
                if (Next == null) {
                    return;
                }

                Point a0 = Points[0];
                Point b2 = Points[1];
                Point c0 = Points[2];
                Point c3 = Next.Points[0];

                /* Subdivision */
                Point a1 = PointOperations.Quotient (PointOperations.Sum (a0, b2), 2);
                Point b1 = PointOperations.Quotient (PointOperations.Sum (b2, c0), 2);
                Point a2 = PointOperations.Quotient (PointOperations.Sum (a1, b1), 2);
                Point c1 = PointOperations.Quotient (PointOperations.Sum (c0, c3), 2);
                Point b0 = PointOperations.Quotient (PointOperations.Sum (b1, c1), 2);
                Point c2 = PointOperations.Quotient (PointOperations.Sum (a2, b0), 2);

                Point Q0 = c2;		// == Q1_2 == Q2_0

                // B0:
                Set (a0, a1, a2);

                Spline rs = splineList.InsertAfter (this);

                if (rs != null) {
                    rs.Set (Q0, b0, c1);
                }
            }
        }

        internal class SplineCollection
        {
            const int SplineLast = 0;
            Spline first;

            internal SplineCollection() { first = null; }
            internal Spline First { get { return first; } set { first = value; } }

            // private:
            Spline AddFirst()
            {
                Spline newSpline = new Spline();
                newSpline.Next = First;
                First = newSpline;
                return First;
            }

            /// <summary>
            /// Needs 3k + 1 points for k segments. Any other count leaves the list empty. The list
            /// is built back to front: first a final node holding only the last point, then the
            /// segments are prepended. Example: for 7 points, the final node holds point 6, then
            /// nodes (3, 4, 5) and (0, 1, 2) are added in front.
            /// </summary>
            internal void Initialize(Point[] pointsBezier)
            {
                int pointCount;

                First = null;

                pointCount = pointsBezier.Count();
                if (pointCount % 3 != 1) {
                    return;
                }

                Spline spline = AddFirst();
                spline.Set(pointsBezier[pointCount - 1], new Point (0, 0), new Point (0, 0));

                for (int i = (pointCount / 3) - 1 ; i >= 0 ; i--) {
                    spline = AddFirst();
                    spline.Set(pointsBezier[3 * i + 0], pointsBezier[3 * i + 1], pointsBezier[3 * i + 2]);
                }
            }

            internal Spline InsertAfter(Spline current)
            {
                Spline up = new Spline();
                up.Next = current.Next;
                current.Next = up;
                return up;
            }

            /// <summary>
            /// Stays on a node, subdividing it, until that node is straight, then moves to Next.
            /// The recursion goes one level deeper per step, so its depth grows with the number of
            /// splits plus the number of final segments.
            /// </summary>
            internal void Bezier2Polygon1(Spline spline)
            {
                if (spline == null) {
                    return;
                }

                if (spline.IsStraight()) {
                    spline = spline.Next;
                }
                else { 
                    spline.Subdivide(this);
                }

                Bezier2Polygon1(spline);
            }
        }


        //#################################
        private System.Windows.Point[] splinerPoints;
        private System.Windows.Point[] pointsBezier;
        private System.Windows.Point[] pointsPolyline;

        SplineCollection splineList = new SplineCollection();

        SplineMathematics splineMath = new SplineMathematics();

        /// <summary>
        /// Removes a duplicated closing point, for example 5 points with the last equal to the
        /// first become 4. It then asks SplineMathematics for a closed Bezier array of 3n + 1
        /// points, which is 13 for n = 4. An input with fewer than one point leaves an empty Bezier
        /// array.
        /// </summary>
        public void SetPoints (System.Windows.Point[] points, int npoints)
        {
            if (npoints < 1) {
                pointsBezier = new System.Windows.Point[0];
                return;
            }

            if (PointOperations.IsEqual (ref points [0], ref points [npoints - 1])) {
                npoints-=1;
            }

            bool kind = true;
            System.Windows.Point[] xpoints = new System.Windows.Point[npoints];

            if (xpoints == null) {
                return;
            }

            for (int i = 0 ; i<npoints ; i++) {
                xpoints[i] = points[i];
            }

            int nBezier;

            if (kind) {
                // The closed array has one more segment than the open one, because the last
                // segment returns to the first point.
                splinerPoints = splineMath.MakeClosedBezierArrayEquidistantParameterized (npoints, xpoints);
                nBezier = 3 * npoints + 1;
            }
            else {
                splinerPoints = splineMath.MakeOpenBezierArrayEquidistantParameterized (npoints, xpoints);
                nBezier = 3 * (npoints - 1) + 1;
            }

            if (splinerPoints != null) {
                pointsBezier = new System.Windows.Point[nBezier];

                for (int i = 0 ; i < nBezier ; i++) {
                    pointsBezier [i] = new System.Windows.Point (splinerPoints[i].X, splinerPoints[i].Y);
                }
            }
        }

        /// <summary>
        /// Gets the points.
        /// </summary>
        /// <returns>The points.</returns>
        public System.Windows.Point[] GetPoints ()
        {
            Bezier2Polygon ();

            return pointsPolyline.Clone () as System.Windows.Point[];
        }

        private void Bezier2Polygon ()
        {
            int listLength = 0;

            splineList.Initialize (pointsBezier);

            splineList.Bezier2Polygon1 (splineList.First);

            PolylineSpliner.Spline spline = splineList.First;

            while (spline != null) {
                listLength += 1;
                spline = spline.Next;
            }

            if (listLength == 0) {
                pointsPolyline = new System.Windows.Point[0];
                return;
            }

            // Each node except the last adds its start point and two control points, and the last
            // node adds only the endpoint. Example: 5 nodes give 3 * 4 + 1 = 13 points.
            pointsPolyline = new System.Windows.Point[3 * (listLength - 1) + 1];

            spline = splineList.First;
            System.Windows.Point[] nextPoints;
            int splinePointIndex = 0;

            while ((listLength -= 1) != 0) {
                nextPoints = spline.Points;
                PointOperations.Set (ref pointsPolyline [splinePointIndex++], nextPoints [0]);
                PointOperations.Set (ref pointsPolyline [splinePointIndex++], nextPoints [1]);
                PointOperations.Set (ref pointsPolyline [splinePointIndex++], nextPoints [2]);
                spline = spline.Next;
            }
            // store last point to have the polygon closed:
            nextPoints = spline.Points;
            PointOperations.Set (ref pointsPolyline[splinePointIndex], nextPoints [0]);
        }
    }
}
