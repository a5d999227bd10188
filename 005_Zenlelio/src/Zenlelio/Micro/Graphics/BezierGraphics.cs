/*
 * Turns the element's stored points into a smooth cubic Bezier curve that passes through them,
 * using control points from GeometryHelper, and draws it on the overlay. CreateGeometryCore builds
 * the curve and also keeps a finely flattened polyline copy of it. GetSegmentGeometryCore reads
 * that copy to cut out the part of the curve between two stored points, and it uses the base
 * straight line until a curve has been built or when the inputs don't fit. GetPointsCore and
 * RenderCore build their own curves from the same points through GetGeometryFromPoints. When an
 * open curve is rendered, its first and last points are replaced by the points returned from the
 * line-ending helper.
 */
namespace Zenlelio.Micro.Graphics
{
    using System;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Reflection;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Represents a graphic element of the bezier type.
    /// </summary>
    [GraphicElement("BezierGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedBezier",
    FeatureGroup.Region2d,
    FeatureGroup.Image)]
    public class BezierGraphics : PolygonGraphics
    {
        #region Fields
        /// <summary>
        /// Flattened polyline copy of the last non-null curve built by CreateGeometryCore. It stays
        /// null until that method has produced a curve, and it is not replaced when
        /// CreateGeometryCore returns null.
        /// </summary>
        private Geometry approximatePolylineGeometry;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BezierGraphics"/> class.
        /// </summary>
        public BezierGraphics()
            : this("BezierGraphics")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BezierGraphics"/> class.
        /// </summary>
        /// <param name="category">the category.</param>
        protected BezierGraphics(string category)
            : base(category)
        {
            // Runs after the PolygonGraphics constructor has made its own SetMetadata call. This
            // feature set leaves out HasAnnotation.
            this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines
                | GraphicElementMetadata.GraphicElementFeatures.HasFill
                | GraphicElementMetadata.GraphicElementFeatures.HasText));
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the approximate polyline geometry
        /// </summary>
        public Geometry ApproximatePolylineGeometry
        {
            get
            {
                // Returns null until CreateGeometryCore has run at least once on two or more
                // points.
                return this.approximatePolylineGeometry;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Do the actual rendering to the overlay, get called by GraphicElement.Render() which does the culling before.
        /// Render the graphic element content using the current stroke and fill system resources.
        /// </summary>
        /// <param name="drawingContext">The DrawingContext instance to draw onto.</param>
        /// <param name="renderContext">The RenderContext instance.</param>
        /// <remarks>
        /// Geometries may be transformed by SystemResourceProvider.GetInvertTransform.
        /// </remarks>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            using (var timingSection = new TimingSection(typeof(BezierGraphics), 0x2, "RenderCore", "RenderCore"))
            {
                // Only open curves with at least two points get line endings. Closed shapes and
                // single points fall through to the plain geometry in the else branch.
                if (!this.Closed && this.Points.Count > 1)
                {
                    Geometry startLineEndingGeometry;
                    Geometry endLineEndingGeometry;

                    // endPoint starts as an exact copy of the first point. It is passed by ref, so
                    // CreateLineEndingGeometry can move it, and the moved value later replaces the
                    // first point of the drawn curve.
                    Point startPoint = this.Points[0];
                    Point endPoint = new Point(startPoint.X, this.Points[0].Y);
                    // Atan2 gives the direction from Points[1] to Points[0], and adding PI turns
                    // it around. For example, with Points[0]=(0,0) and Points[1]=(10,0),
                    // Atan2(0,-10)=PI, plus PI gives 2PI, which points along +X toward the second
                    // point.
                    double angle = Math.Atan2(endPoint.Y - this.Points[1].Y, endPoint.X - this.Points[1].X) + Math.PI;
                    startLineEndingGeometry = CreateLineEndingGeometry(endPoint, angle, this.LineBeginStyle, ref endPoint, renderContext.Scale);

                    int count = this.Points.Count;
                    Point endLastPoint = this.Points[count - 1];
                    // The same steps for the other end: the last point is copied and passed by
                    // ref, and the angle points from the last point back toward the next-to-last
                    // one.
                    startPoint = new Point(endLastPoint.X, this.Points[count - 1].Y);
                    angle = Math.Atan2(startPoint.Y - this.Points[count - 2].Y, startPoint.X - this.Points[count - 2].X) + Math.PI;
                    endLineEndingGeometry = CreateLineEndingGeometry(startPoint, angle, this.LineEndStyle, ref startPoint, renderContext.Scale);

                    // Works on a copy, so replacing the end points for drawing never changes the
                    // stored Points collection.
                    Point[] pointCollection = new Point[count];
                    this.Points.CopyTo(pointCollection, 0);
                    if (startLineEndingGeometry != null)
                    {
                        drawingContext.DrawGeometry(this.Stroke, this.GetLinePen(renderContext), startLineEndingGeometry);
                        // The curve then starts at the point that CreateLineEndingGeometry
                        // returned.
                        pointCollection[0] = endPoint;
                    }

                    if (endLineEndingGeometry != null)
                    {
                        drawingContext.DrawGeometry(this.Stroke, this.GetLinePen(renderContext), endLineEndingGeometry);
                        pointCollection[count - 1] = startPoint;
                    }
                    
                    // Closed is false on this path, so the curve through the adjusted points is
                    // drawn unfilled and open. It is built fresh here and does not update
                    // approximatePolylineGeometry.
                    drawingContext.DrawGeometry(this.GetFillBrush(), this.GetLinePen(renderContext), GetGeometryFromPoints(pointCollection, this.Closed, this.Closed));
                }
                else
                {
                    drawingContext.DrawGeometry(this.GetFillBrush(), this.GetLinePen(renderContext), this.GetGeometry());
                }
            }
        }

        /// <summary>
        /// Gets the icon name from the derrived graphic element
        /// </summary>
        /// <returns>the icon file name</returns>
        protected override string GetIconNameCore()
        {
            return "OverlayClosedBezier";
        }

        /// <summary>
        /// Creates the geometry.
        /// </summary>
        /// <param name="filled">filled or not</param>
        /// <param name="closed">closed or not</param>
        /// <returns>The geometry.</returns>
        protected override Geometry CreateGeometryCore(bool filled, bool closed)
        {
            using (var timingSection = new TimingSection(typeof(BezierGraphics), 0x1, "CreateGeometryCore", "CreateGeometryCore"))
            {
                // GetGeometryFromPoints returns null for fewer than two points or when too few
                // control points come back. In that case the cached polyline keeps its previous
                // value.
                Geometry geometry = GetGeometryFromPoints(this.Points, filled, closed);
                if (geometry != null)
                {
                    // Flattens with an absolute tolerance of 0.1, finer than the default 0.25 that
                    // GetPointsCore uses, so that the cut-out segments follow the curve closely.
                    this.approximatePolylineGeometry = geometry.GetFlattenedPathGeometry(0.1, ToleranceType.Absolute);
                }

                return geometry;
            }
        }

        /// <summary>
        /// Return the segment bezier geometry between two control points
        /// </summary>
        /// <param name="startPoint">the start control point of the points</param>
        /// <param name="endPoint">the end control point of the points</param>
        /// <returns>The segment bezier geometry between two points</returns>
        protected override Geometry GetSegmentGeometryCore(Point startPoint, Point endPoint)
        {
            // Falls back to a straight line when there is no cached curve yet, when either point
            // is not an exact member of Points, or when there are fewer than three points.
            if (this.approximatePolylineGeometry == null || !this.Points.Contains(startPoint) || !this.Points.Contains(endPoint) || this.Points.Count < 3)
            {
                return base.GetSegmentGeometryCore(startPoint, endPoint);
            }

            // GetFlattenedPathGeometry returns a PathGeometry, so this cast matches the value
            // stored in CreateGeometryCore.
            PathGeometry polylineGeometry = this.approximatePolylineGeometry as PathGeometry;
            foreach (PathFigure figure in polylineGeometry.Figures)
            {
                // The flattened figure is read in one of three ways, chosen by its segment count
                // compared with the number of stored points. In this first case, each
                // PolyLineSegment is searched on its own, without the figure's start point.
                if (figure.Segments.Count == this.Points.Count)
                {
                    for (int i = 0; i < figure.Segments.Count; i++)
                    {
                        PathSegment pathSegment = figure.Segments[i];
                        if (pathSegment is PolyLineSegment)
                        {
                            PointCollection points = (pathSegment as PolyLineSegment).Points;
                            Geometry geometry = GetGeometryFromSegment(points, startPoint, endPoint);
                            if (geometry != null)
                            {
                                return geometry;
                            }
                        }
                    }
                }
                else if (figure.Segments.Count == this.Points.Count * 2)
                {
                    // In this case the segments are read as pairs: a PolyLineSegment at index 2i
                    // followed by a LineSegment at 2i+1. For example, 4 stored points give 8
                    // segments and 4 pairs. Each pair's points, with the run's start point in
                    // front, are searched as one run.
                    IList<Point> segmentPoints = new List<Point>();
                    segmentPoints.Add(figure.StartPoint);

                    for (int i = 0; i < (figure.Segments.Count / 2); i++)
                    {
                        PolyLineSegment polylineSegment = figure.Segments[2 * i] as PolyLineSegment;
                        if (polylineSegment != null)
                        {
                            foreach (Point point in polylineSegment.Points)
                            {
                                segmentPoints.Add(point);
                            }

                            LineSegment lineSegment = figure.Segments[2 * i + 1] as LineSegment;
                            if (lineSegment != null)
                            {
                                segmentPoints.Add(lineSegment.Point);
                            }

                            Geometry geometry = GetGeometryFromSegment(segmentPoints, startPoint, endPoint);
                            if (geometry != null)
                            {
                                return geometry;
                            }

                            // After a run fails to match, the next run starts from the last
                            // LineSegment point, so consecutive runs share their joining point.
                            segmentPoints.Clear();
                            segmentPoints.Add(lineSegment.Point);
                        }
                    }
                }
                else
                {
                    // In this case every point of the figure, from StartPoint on, is collected
                    // into one list and searched once. The wrapped search in
                    // GetGeometryFromSegment can then also find a piece that crosses the figure's
                    // start.
                    IList<Point> segmentPoints = new List<Point>();
                    segmentPoints.Add(figure.StartPoint);

                    for (int i = 0; i < figure.Segments.Count; i++)
                    {
                        PathSegment pathSegment = figure.Segments[i];
                        PolyLineSegment polylineSegment = pathSegment as PolyLineSegment;
                        LineSegment lineSegment = pathSegment as LineSegment;
                        if (polylineSegment != null)
                        {
                            foreach (Point point in polylineSegment.Points)
                            {
                                segmentPoints.Add(point);
                            }
                        }
                        else if (lineSegment != null)
                        {
                            segmentPoints.Add(lineSegment.Point);
                        }
                    }

                    Geometry geometry = GetGeometryFromSegment(segmentPoints, startPoint, endPoint);
                    if (geometry != null)
                    {
                        return geometry;
                    }

                    // In this branch the method returns after the first figure, whether or not a
                    // match was found.
                    return null;
                }
            }

            // Reached when no searched figure produced a match.
            return null;
        }

        /// <summary>
        /// Gets flattened points
        /// </summary>
        /// <returns>The flattened points</returns>
        protected override IList<Point> GetPointsCore()
        {
            // Closed shapes keep every flattened segment. For open shapes, the open-curve helper
            // leaves out the figure's last segment.
            if (this.Closed)
            {
                return GetFlattenedGeometryPointsFromClosedBezier(this.Points);
            }
            else
            {
                return GetFlattenedGeometryPointsFromOpenBezier(this.Points);
            }
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Gets the geometry from points.
        /// </summary>
        /// <param name="points">The points from which to create a geometry path</param>
        /// <param name="filled">filled or not</param>
        /// <param name="closed">closed or not</param>
        /// <returns>The geometry created from points</returns>
        private static Geometry GetGeometryFromPoints(IList<Point> points, bool filled, bool closed)
        {
            // Fewer than two points cannot form a curve, and callers treat a null result as "no
            // geometry".
            if (points == null || points.Count < 2)
            {
                return null;
            }

            Geometry bezierGeometry = null;
            if (points.Count < 3)
            {
                // Exactly two points give a straight LineGeometry, and filled and closed are
                // ignored.
                bezierGeometry = new LineGeometry(points[0], points[1]);
            }
            else
            {
                IList<Point> bezierControlPoints = new List<Point>();
                if (closed)
                {
                    // The helper fills bezierControlPoints. The closed variant also produces
                    // control points for the segment that joins the last point back to the first.
                    GeometryHelper.ComputeCloseBezierControlPoints(points, bezierControlPoints);
                }
                else
                {
                    GeometryHelper.ComputeOpenBezierControlPoints(points, bezierControlPoints);
                }

                if (bezierControlPoints == null || bezierControlPoints.Count < 2)
                {
                    return null;
                }
                else
                {
                    IList<Point> bezierPoints = new List<Point>();
                    // An open curve through n points needs n-1 cubic segments, which is 3(n-1) =
                    // 3n-3 points after the start, for example 3*4-2 = 10, so the loop from 1 to
                    // 9 takes 9 points... the bound is exclusive.
                    int totalPointNumber = (3 * points.Count) - 2;
                    // A closed curve through n points has n cubic segments. For n=4, the bound is
                    // 13, so indexes 1 to 12 are taken, which is 12 points forming 4 segments,
                    // including the one back to the start.
                    if (closed)
                    {
                        totalPointNumber = (3 * points.Count) + 1;
                    }

                    // Index 0 is skipped because it becomes the figure's start point.
                    for (int i = 1; i < totalPointNumber; i++)
                    {
                        bezierPoints.Add(bezierControlPoints[i]);
                    }

                    bezierGeometry = new StreamGeometry();
                    using (StreamGeometryContext ctx = (bezierGeometry as StreamGeometry).Open())
                    {
                        ctx.BeginFigure(bezierControlPoints[0], filled, closed);
                        // PolyBezierTo reads the list in groups of three: two control points and
                        // an end point for each cubic segment.
                        ctx.PolyBezierTo(bezierPoints, true, true);
                    }

                    // Freezing makes the geometry immutable before it is returned and shared.
                    bezierGeometry.Freeze();
                }
            }

            return bezierGeometry;
        }

        /// <summary>
        /// Gets the geometry of the bezier curve with the specified points
        /// </summary>
        /// <param name="points">The points from which to create a geometry path</param>
        /// <param name="startPoint">start point of bezier curve</param>
        /// <param name="endPoint">end point of bezier curve</param>
        /// <returns>Geometry created by points</returns>
        private static Geometry GetGeometryFromSegment(IList<Point> points, Point startPoint, Point endPoint)
        {
            if (points == null || points.Count < 2)
            {
                return null;
            }

            int closedStartIndex = 0;
            int closedEndIndex = 0;

            double closedStartDistance = double.MaxValue;
            double closedEndDistance = double.MaxValue;

            // Finds the index of the point nearest to startPoint and the index nearest to
            // endPoint. The strict comparison keeps the first index when two distances are equal.
            for (int i = 0; i < points.Count; i++)
            {
                double snapStartDistance = Point.Subtract(startPoint, points[i]).Length;
                double snapEndDistance = Point.Subtract(endPoint, points[i]).Length;

                if (closedStartDistance > snapStartDistance)
                {
                    closedStartDistance = snapStartDistance;
                    closedStartIndex = i;
                }

                if (closedEndDistance > snapEndDistance)
                {
                    closedEndDistance = snapEndDistance;
                    closedEndIndex = i;
                }
            }

            // Only when there is a point close to the start point and another point close to the end point,
            // a distance below 1.0 counts as a match
            if (closedStartDistance < 1.0 && closedEndDistance < 1.0)
            {
                IList<Point> segmentPoints = new List<Point>();
                // When the start index comes first, the run goes forward and includes both ends.
                // For example, start 1 and end 3 take points 1, 2 and 3.
                if (closedStartIndex < closedEndIndex)
                {
                    for (int i = closedStartIndex; i <= closedEndIndex; i++)
                    {
                        segmentPoints.Add(points[i]);
                    }
                }
                else
                {
                    // Otherwise the run wraps past the end of the list. For example, with 5
                    // points, start 3 and end 1 take 3, 4, 0, 1. Equal indices of 2 take 2, 3, 4,
                    // 0, 1, 2, the whole loop.
                    for (int i = closedStartIndex; i < points.Count; i++)
                    {
                        segmentPoints.Add(points[i]);
                    }

                    // The point at closedEndIndex itself is included in the wrapped range.
                    for (int i = 0; i <= closedEndIndex; i++)
                    {
                        segmentPoints.Add(points[i]);
                    }
                }

                if (segmentPoints.Count > 1)
                {
                    Geometry segmentGeometry = new StreamGeometry();
                    using (StreamGeometryContext ctx = (segmentGeometry as StreamGeometry).Open())
                    {
                        // The piece is an unfilled, open path of straight lines along the
                        // flattened curve.
                        ctx.BeginFigure(segmentPoints[0], false, false);
                        ctx.PolyLineTo(segmentPoints, true, true);
                    }

                    segmentGeometry.Freeze();

                    return segmentGeometry;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets flattened points from control points of closed BezierCurve
        /// </summary>
        /// <param name="bezierPoints">The points.</param>
        /// <returns>The flattened points</returns>
        private static IList<Point> GetFlattenedGeometryPointsFromClosedBezier(IList<Point> bezierPoints)
        {
            // Builds the curve filled and closed. A null result for fewer than two points is
            // passed on to the caller as null.
            Geometry bezierGeometry = GetGeometryFromPoints(bezierPoints, true, true);

            if (bezierGeometry == null)
            {
                return null;
            }

            IList<Point> flattenedPoints = new List<Point>();

            // the default tolerance is 0.25
            PathGeometry tempPathGeometry = bezierGeometry.GetFlattenedPathGeometry();

            // Collects each figure's start point, then every point of its PolyLineSegments and
            // LineSegments, in path order. Other segment types are skipped.
            foreach (PathFigure pathFigure in tempPathGeometry.Figures)
            {
                flattenedPoints.Add(pathFigure.StartPoint);
                foreach (PathSegment pathSegment in pathFigure.Segments)
                {
                    if (pathSegment is PolyLineSegment)
                    {
                        PointCollection pointCollection = (pathSegment as PolyLineSegment).Points;
                        foreach (Point point in pointCollection)
                        {
                            flattenedPoints.Add(point);
                        }
                    }
                    else if (pathSegment is LineSegment)
                    {
                        flattenedPoints.Add((pathSegment as LineSegment).Point);
                    }
                }
            }

            return flattenedPoints;
        }

        /// <summary>
        /// Gets flattened points from control points of open bezier curve
        /// </summary>
        /// <param name="bezierPoints">The points.</param>
        /// <returns>The flattened points</returns>
        private static IList<Point> GetFlattenedGeometryPointsFromOpenBezier(IList<Point> bezierPoints)
        {
            // Unlike the closed variant, this returns an empty list rather than null when no curve
            // can be built.
            Geometry geometry = GetGeometryFromPoints(bezierPoints, true, false);
            IList<Point> flattenedPoints = new List<Point>();

            // Return the defalut geometry, when we can not create the flattened geometry
            if (geometry != null)
            {
                // the default tolerance is 0.25
                PathGeometry tempPathGeometry = geometry.GetFlattenedPathGeometry();

                foreach (PathFigure pathFigure in tempPathGeometry.Figures)
                {
                    flattenedPoints.Add(pathFigure.StartPoint);

                    // Leaves out the figure's last flattened segment. For example, 3 segments give
                    // indexes 0 and 1. With a single segment, the count of 0 is raised to 1, so
                    // that segment is still read.
                    int segmentCount = pathFigure.Segments.Count - 1;
                    segmentCount = segmentCount <= 0 ? 1 : segmentCount;
                    for (int i = 0; i < segmentCount; i++)
                    {
                        PathSegment pathSegment = pathFigure.Segments[i];
                        if (pathSegment is PolyLineSegment)
                        {
                            PointCollection pointCollection = (pathSegment as PolyLineSegment).Points;
                            foreach (Point point in pointCollection)
                            {
                                flattenedPoints.Add(point);
                            }
                        }
                        else if (pathSegment is LineSegment)
                        {
                            flattenedPoints.Add((pathSegment as LineSegment).Point);
                        }
                    }
                }
            }

            return flattenedPoints;
        }
        #endregion
    }
}
