/*
 * Wraps one line segment together with the points where other segments meet it, and supplies the
 * lookups used to walk from segment to segment through those points in clockwise or
 * counterclockwise order. Each Intersection names the other InterLine and the shared point, so
 * after one is chosen the walk can continue on that line from the same point.
 * FindStartIntersection chooses the first hop at one of this segment's ends, and the
 * FindNextIntersection variants choose later hops by the sign of a 2D cross product. Points count
 * as equal when closer than MinError, although the containment and nearest-point checks compare
 * them exactly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
    public class InterLine
    {
        /// <summary>
        /// Meeting points with other lines; several entries may share one point, and
        /// SortIntersections reorders the list in place.
        /// </summary>
        private List<Intersection> intersections = new List<Intersection>();
        [SuppressMessage("Microsoft.Reliability", "CA1804:RemoveUnusedLocals", MessageId = "line")]
        private LineGeometry lineGeometry;
        /// <summary>
        /// Created on first access through PassedPoints, so that getter never returns null.
        /// </summary>
        private List<Point> passedPoints = null;
        /// <summary>
        /// Distance below which two points count as the same; it also bounds the summed endpoint
        /// distances when RemoveIntersectionAt decides that two segments are identical.
        /// </summary>
        private const double MinError = 0.000001;

        public InterLine(LineGeometry line)
        {
            lineGeometry = line;
        }

        public LineGeometry LineGeometry
        {
            get
            {
                return lineGeometry;
            }

            set
            {
                lineGeometry = value;
            }
        }

        public List<Intersection> Intersections
        {
            get
            {
                return intersections;
            }

            set
            {
                intersections = value;
            }
        }

        public List<Point> PassedPoints
        {
            get
            {
                if (passedPoints == null)
                {
                    passedPoints = new List<Point>();
                }

                return passedPoints;
            }
        }

        /// <summary>
        /// Compares the distance of the start and end point to the given point and returns the start or end point,
        /// whichever has the greater distance.
        /// </summary>
        public Point GetEndPoint(Point point)
        {
            // Ties keep the start point. Example: start (0,0), end (10,0) and point (1,0) give
            // distances 1 and 9, so (10,0) is returned. Without a geometry, the input point comes
            // back unchanged.
            if (lineGeometry != null)
            {
                // Return the end or start point of the line, which has the greater distance to the given point.
                Point result = lineGeometry.StartPoint;
                double distance1 = (Point.Subtract(lineGeometry.StartPoint, point)).Length;
                double distance2 = (Point.Subtract(lineGeometry.EndPoint, point)).Length;
                if (distance1 < distance2)
                {
                    result = lineGeometry.EndPoint;
                }

                return result;
            }

            return point;
        }

        /// <summary>
        /// Tries the four endpoint pairs in the order start–start, start–end, end–start, end–end
        /// and keeps the first strictly smaller distance, together with this line's endpoint.
        /// Example: this (0,0)–(5,0) and other (6,0)–(9,0) give 6, 9, 1 and 4, so the result is (1,
        /// (5,0)). If either geometry is missing, the result is (double.MaxValue, (0,0)).
        /// </summary>
        public Tuple<double, Point> CalculateEndPointMinDistance(InterLine line)
        {
            if (line != null && line.LineGeometry != null && lineGeometry != null)
            {
                Point[] points1 = new Point[] { lineGeometry.StartPoint, lineGeometry.EndPoint };
                Point[] points2 = new Point[] { line.LineGeometry.StartPoint, line.LineGeometry.EndPoint };

                Point endPoint = points1[0];
                double minDistance = double.MaxValue;

                // Find the smallest distance.
                foreach (Point p1 in points1)
                {
                    foreach (Point p2 in points2)
                    {
                        var calculatedDistance = (Point.Subtract(p1, p2)).Length;

                        if (calculatedDistance < minDistance)
                        {
                            minDistance = calculatedDistance;
                            endPoint = p1;
                        }
                    }
                }

                return new Tuple<double, Point>(minDistance, endPoint);
            }

            return new Tuple<double, Point>(double.MaxValue, new Point());
        }

        public IList<Intersection> GetIntersectionsAt(Point point)
        {
            // Returns a new list, which is empty when nothing lies within MinError of the point;
            // null comes back only when the geometry or the list is missing, and
            // FindNextIntersectionAt checks for that null.
            if (lineGeometry != null && intersections != null)
            {
                IList<Intersection> result = new List<Intersection>();

                foreach (Intersection intersection in intersections)
                {
                    if ((Point.Subtract(intersection.IntersectionPoint, point)).Length < MinError)
                    {
                        result.Add(intersection);
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Removes an intersection at the point when its other line has the same endpoints as the
        /// reference, in either direction, judged by the two endpoint distances summing to less
        /// than MinError. For example, reference (0,0)–(4,0) matches both (0,0)–(4,0) and
        /// (4,0)–(0,0).
        /// </summary>
        public void RemoveIntersectionAt(Point point, LineGeometry referenceLineGeometry)
        {
            if (Intersections != null && referenceLineGeometry != null)
            {
                // The loop runs over this separate list, so removing entries from Intersections
                // inside it does not disturb the iteration.
                IList<Intersection> lintIntersections = GetIntersectionsAt(point);
                if (lintIntersections != null)
                {
                    foreach (Intersection intersection in lintIntersections)
                    {
                        // Prove whether the reference line is the other object of the intersection 
                        // with the same direction or in opposite direction.

                        if ((Point.Subtract(referenceLineGeometry.StartPoint, intersection.IntersectionLine.LineGeometry.StartPoint)).Length +
                            (Point.Subtract(referenceLineGeometry.EndPoint, intersection.IntersectionLine.LineGeometry.EndPoint)).Length >= MinError)
                        {
                            // no identical lines in the same direction.
                            if ((Point.Subtract(referenceLineGeometry.StartPoint, intersection.IntersectionLine.LineGeometry.EndPoint)).Length +
                                (Point.Subtract(referenceLineGeometry.EndPoint, intersection.IntersectionLine.LineGeometry.StartPoint)).Length >= MinError)
                            {
                                // no identical lines in opposite direction.
                                continue;
                            }
                        }

                        // Identical lines in the same direction or in opposite direction.
                        Intersections.Remove(intersection);
                    }
                }
            }
        }

        public bool IsIntersectionLineContained(InterLine line)
        {
            // Compares InterLine references rather than geometries, so a different object holding
            // the same segment does not count.
            return Intersections.Any(intersection => intersection.IntersectionLine == line);
        }

        public bool IsIntersectionPointContained(Point intersectionPoint)
        {
            // Uses exact Point equality, unlike the MinError tolerance in GetIntersectionsAt, so a
            // point that is off by rounding is not found.
            return Intersections.Any(intersection => intersection.IntersectionPoint == intersectionPoint);
        }

        public void SortIntersections()
        {
            // With more than one entry, lineGeometry must be set, because the comparer measures
            // from its start point. Example: start (0,0) with points (5,0) and (2,0) sorts to
            // (2,0), (5,0).
            if (Intersections.Count > 1)
            {
                // Sort intersections in ascending order. The startpoint has the smallest distance to all intersections.
                Intersections.Sort((intersection1, intersection2) =>
                {
                    double distance1 = Point.Subtract(intersection1.IntersectionPoint, lineGeometry.StartPoint).Length;
                    double distance2 = Point.Subtract(intersection2.IntersectionPoint, lineGeometry.StartPoint).Length;

                    // Ascending order.
                    return distance1.CompareTo(distance2);
                });
            }
        }

        /// <summary>
        /// Skips entries whose point equals the given point exactly and returns the closest of the
        /// rest, keeping the earlier entry on ties. Returns null when the list is empty or every
        /// entry sits exactly at the point.
        /// </summary>
        public Intersection FindNextIntersectionNearTo(Point point)
        {
            if (Intersections.Count < 1)
            {
                return null;
            }

            double minDistance = double.MaxValue;
            Intersection nextIntersection = null;

            foreach (Intersection intersection in Intersections)
            {
                if (intersection.IntersectionPoint != point)
                {
                    var distance = (Point.Subtract(intersection.IntersectionPoint, point)).Length;

                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        nextIntersection = intersection;
                    }
                }
            }

            return nextIntersection;
        }

        public Intersection FindStartIntersection(ref Point currentIntersectionPoint, bool clockWise)
        {
            if (lineGeometry != null)
            {
                // Each end gets its extreme turn and that turn's cross product; an end with no
                // intersection within MinError contributes a null intersection with the value 0.
                var intersectionStart = FindNextIntersectionAt(lineGeometry.StartPoint, clockWise);
                var intersectionEnd = FindNextIntersectionAt(lineGeometry.EndPoint, clockWise);

                Intersection nextIntersection = intersectionStart.Item1;
                double crossProduct = intersectionStart.Item2;

                currentIntersectionPoint = lineGeometry.StartPoint;

                // Clockwise keeps the end with the larger value, with ties keeping the start, and
                // rejects it when the value is negative; counterclockwise keeps the smaller value
                // and rejects it when positive. The ref point is set to the chosen end even when
                // null is returned. Example: clockwise, with a start value of -3 and no
                // intersection at the end (value 0), the end is chosen, 0 is not negative, and its
                // null intersection is returned with the point moved to the end.
                if (clockWise)
                {
                    if (intersectionStart.Item2 < intersectionEnd.Item2)
                    {
                        nextIntersection = intersectionEnd.Item1;
                        crossProduct = intersectionEnd.Item2;
                        currentIntersectionPoint = lineGeometry.EndPoint;
                    }

                    if (crossProduct < 0)
                    {
                        // not found.
                        nextIntersection = null;
                    }
                }
                else
                {
                    if (intersectionStart.Item2 > intersectionEnd.Item2)
                    {
                        nextIntersection = intersectionEnd.Item1;
                        crossProduct = intersectionEnd.Item2;
                        currentIntersectionPoint = lineGeometry.EndPoint;
                    }

                    if (crossProduct > 0)
                    {
                        // not found.
                        nextIntersection = null;
                    }
                }

                return nextIntersection;
            }

            return null;
        }

        /// <summary>
        /// Find the next intersection without a reference line. For internal usages only.
        /// </summary>
        public Intersection FindNextIntersection(Point currentIntersectionPoint, bool clockWise)
        {
            // Returns the extreme-turn intersection that FindNextIntersectionAt chooses at the
            // point, or null when none lies within MinError of it; the cross product is dropped.
            var intersection = FindNextIntersectionAt(currentIntersectionPoint, clockWise);

            return intersection.Item1;
        }

        /// <summary>
        /// Find the most left or most right intersection.
        /// </summary>
        public Intersection FindNextIntersection(Point currentIntersectionPoint, LineGeometry referenceLine, bool clockWise)
        {
            // Needs a reference line and at least two intersections, otherwise null is returned.
            // With exactly two, the one whose point differs exactly from the current point is
            // returned without any direction test.
            if (referenceLine != null && Intersections.Count > 1)
            {
                if (intersections.Count == 2)
                {
                    foreach (Intersection current in Intersections)
                    {
                        // Other intersection other than current => next intersection.
                        if (current.IntersectionPoint != currentIntersectionPoint)
                        {
                            return current;
                        }
                    }

                    // Found nothing.
                    return null;
                }

                // Candidates are filtered by the sign of the cross product between the reference
                // direction and the vector from the current point to each candidate. Clockwise
                // keeps negative values and counterclockwise keeps positive ones, and the nearest
                // kept candidate wins because the compared value is the vector length. Example:
                // reference (0,0)→(10,0) and current point (5,0) give 30 for (5,3) and −20 for
                // (5,−2), so clockwise picks (5,−2).
                var referenceLineVector = referenceLine.EndPoint - referenceLine.StartPoint;
                double maxAngle = double.MaxValue;
                Intersection nextIntersection = null;

                foreach (Intersection current in Intersections)
                {
                    // Calculate the direction of the other intersection line in relation to the reference line.
                    var currentVector = current.IntersectionPoint - currentIntersectionPoint;
                    double crossProduct = Vector.CrossProduct(referenceLineVector, currentVector);

                    // Candidates on the reference line itself, including one at the current point,
                    // give 0 and are skipped in both directions.
                    if ((clockWise == true && crossProduct < 0) || (clockWise == false && crossProduct > 0))
                    {
                        var angle = currentVector.Length;

                        if (angle < maxAngle)
                        {
                            maxAngle = angle;
                            nextIntersection = current;
                        }
                    }
                }

                // When no candidate lies on the wanted side, falls back to the nearest
                // intersection that is not exactly at the current point.
                if (nextIntersection == null)
                {
                    // Try to find any intersection.
                    nextIntersection = FindNextIntersectionNearTo(currentIntersectionPoint);
                }

                return nextIntersection;
            }

            return null;
        }

        public Intersection FindNextIntersectionOnRightSide(Point currentIntersectionPoint, LineGeometry referenceLine)
        {
            // Same selection as the three-argument FindNextIntersection with clockWise false: the
            // two-entry shortcut, then the nearest candidate with a positive cross product, then
            // the nearest-point fallback.
            if (referenceLine != null && Intersections.Count > 1)
            {
                if (intersections.Count == 2)
                {
                    foreach (Intersection current in Intersections)
                    {
                        // Other intersection other than current => next intersection.
                        if (current.IntersectionPoint != currentIntersectionPoint)
                        {
                            return current;
                        }
                    }

                    // Found nothing.
                    return null;
                }

                var referenceLineVector = referenceLine.EndPoint - referenceLine.StartPoint;
                double maxAngle = double.MaxValue;
                Intersection nextIntersection = null;

                foreach (Intersection current in Intersections)
                {
                    // Calculate the direction of the other intersection line in relation to the reference line.
                    var currentVector = current.IntersectionPoint - currentIntersectionPoint;
                    double crossProduct = Vector.CrossProduct(referenceLineVector, currentVector);

                    if (crossProduct > 0)
                    {
                        var angle = currentVector.Length;

                        if (angle < maxAngle)
                        {
                            maxAngle = angle;
                            nextIntersection = current;
                        }
                    }
                }

                if (nextIntersection == null)
                {
                    // Try to find any intersection.
                    nextIntersection = FindNextIntersectionNearTo(currentIntersectionPoint);
                }

                return nextIntersection;
            }

            return null;
        }

        private Tuple<Intersection, double> FindNextIntersectionAt(Point currentIntersectionPoint, bool clockWise)
        {
            Intersection nextIntersection = null;
            double crossProduct = 0;
            // This local list shadows the field and holds only the entries within MinError of the
            // point; an empty result leaves (null, 0).
            var intersections = GetIntersectionsAt(currentIntersectionPoint);

            if (intersections != null)
            {
                // Calculate the angle between the reference line segment AB and the line segments connected to the intersection points.

                double minAngle = double.MaxValue;
                double maxAngle = double.MinValue;
                Vector currentVector;

                // currentVector is the direction of travel along this segment arriving at the
                // point. It arrives at the start when the point is within MinError of it;
                // otherwise it runs from start toward end, which also covers a point inside the
                // segment.
                if (Point.Subtract(currentIntersectionPoint, lineGeometry.StartPoint).Length < MinError)
                {
                    currentVector = Point.Subtract(lineGeometry.StartPoint, lineGeometry.EndPoint);
                }
                else
                {
                    currentVector = Point.Subtract(lineGeometry.EndPoint, lineGeometry.StartPoint);
                }

                foreach (Intersection intersection in intersections)
                {
                    Point intersectionPoint = intersection.IntersectionPoint;
                    Vector intersectionVector;

                    // intersectionVector leaves the point along the other segment toward its far
                    // end: toward its end when the point sits on its start, and toward its start
                    // otherwise.
                    if (Point.Subtract(intersectionPoint, intersection.IntersectionLine.lineGeometry.StartPoint).Length < MinError)
                    {
                        intersectionVector = Point.Subtract(intersection.IntersectionLine.lineGeometry.EndPoint, intersectionPoint);
                    }
                    else
                    {
                        intersectionVector = Point.Subtract(intersection.IntersectionLine.lineGeometry.StartPoint, intersectionPoint);
                    }

                    // Clockwise order.
                    double currentCrossProduct = Vector.CrossProduct(currentVector, intersectionVector);

                    // Clockwise keeps the largest cross product and counterclockwise the smallest;
                    // the value grows with both segment lengths, so it ranks turn side and size
                    // rather than pure angle. Example: this (0,0)–(10,0) at (10,0) gives (10,0);
                    // another line to (10,5) yields 50 and one to (10,−4) yields −40, so clockwise
                    // picks the first and counterclockwise the second.
                    if (clockWise)
                    {
                        if (currentCrossProduct > maxAngle)
                        {
                            maxAngle = currentCrossProduct;
                            crossProduct = maxAngle;
                            nextIntersection = intersection;
                        }
                    }
                    else
                    {
                        // Counter clockwise.
                        if (currentCrossProduct < minAngle)
                        {
                            minAngle = currentCrossProduct;
                            crossProduct = minAngle;
                            nextIntersection = intersection;
                        }
                    }
                }
            }

            return new Tuple<Intersection, double>(nextIntersection, crossProduct);
        }
    }
}
