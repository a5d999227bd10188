namespace Zenlelio.Micro.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Resources;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Represents a graphic element of the polygon type.
    /// </summary>
    [GraphicElement("PolygonGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline",
    FeatureGroup.Region2d,
    FeatureGroup.Image)]
    public class PolygonGraphics : GraphicElement
    {
        #region Constants
        /// <summary>
        /// start index of handle for points
        /// </summary>
        public const int StartIndexPointHandle = 0xa;

        /// <summary>
        /// Returned by GetIconNameCore; derived classes return their own icon names instead of this
        /// one.
        /// </summary>
        internal const string IconNameString = "OverlayClosedPolyline";
        #endregion

        #region Static Readonly Fields
        /// <summary>
        /// Shared by all instances and loaded lazily the first time edit-points handles are built;
        /// it stays null if the resource stream cannot be found.
        /// </summary>
        private static Cursor penToolAddPointCursor;
        #endregion

        #region Fields
        private ObservablePointCollection points;
        /// <summary>
        /// Defaults to closed; OpenBezierGraphics turns this off in its constructor.
        /// </summary>
        private bool closed = true;
        private bool closable = true;
        private double resizeHandleSize = 5d;

        /// <summary>
        /// Set by SetFlattenedGeometry and cleared when the points change; IntersectsRectCore uses it for closed, unrotated
        /// shapes in place of the exact geometry.
        /// </summary>
        private Geometry flattenedGeometry;
        /// <summary>
        /// Switches GetHandlesCore between one handle per point plus an insert-point curve handle,
        /// and the usual bounding-box handles.
        /// </summary>
        private bool editPointsMode;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonGraphics"/> class.
        /// </summary>
        public PolygonGraphics()
            : this("PolygonGraphics")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonGraphics"/> class.
        /// </summary>
        /// <param name="category">the category</param>
        protected PolygonGraphics(string category) : base(category)
        {
            // Derived constructors call SetMetadata again after this, so a subclass's feature set
            // replaces this one.
            this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines
                | GraphicElementMetadata.GraphicElementFeatures.HasFill
                | GraphicElementMetadata.GraphicElementFeatures.HasText
                | GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the points.
        /// </summary>
        /// <value>The points.</value>
        public ObservablePointCollection Points
        {
            get
            {
                // Created lazily so that Points is never null when read, and the change handler is
                // attached exactly once per collection.
                if (this.points == null)
                {
                    this.points = new ObservablePointCollection();
                    this.points.CollectionChanged += this.OnPointsCollectionChanged;
                }

                return this.points;
            }

            set
            {
                // Assigning the same instance does nothing, so no change notifications are raised.
                if (this.points != value)
                {
                    if (this.points != null)
                    {
                        // Detach from the old collection so that its later edits no longer raise
                        // geometry changes on this element.
                        this.points.CollectionChanged -= this.OnPointsCollectionChanged;
                    }

                    this.points = value;
                    this.flattenedGeometry = null;
                    if (this.points != null)
                    {
                        this.points.CollectionChanged += this.OnPointsCollectionChanged;
                    }

                    // Replacing the whole collection raises both notifications, whereas an edit
                    // inside the collection raises only the Geometry visual change.
                    this.OnPropertyChanged("Geometry");
                    this.OnVisualPropertyChanged("Points");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the graphic element is closed or not
        /// </summary>
        public bool Closed
        {
            get
            {
                return this.closed;
            }

            set
            {
                // No change notification is raised here; callers that toggle this must trigger a
                // redraw themselves.
                this.closed = value;
            }
        }

        /// <summary>
        /// Gets graphic element closable or not
        /// </summary>
        public bool Closable
        {
            get
            {
                return this.closable;
            }

            set
            {
                this.closable = value;
            }
        }

        /// <summary>
        /// Gets or sets the size of resize handle
        /// </summary>
        public double ResizeHandleSize
        {
            get
            {
                return this.resizeHandleSize;
            }

            set
            {
                if (this.resizeHandleSize != value)
                {
                    this.resizeHandleSize = value;
                    this.OnPropertyChanged("ResizeHandleSize");
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the geometry.
        /// </summary>
        /// <param name="filled">filled or not</param>
        /// <param name="closed">closed or not</param>
        /// <returns>The geometry</returns>
        public Geometry GetGeometry(bool filled, bool closed)
        {
            return this.CreateGeometryCore(filled, closed);
        }

        /// <summary>
        /// Gets the segment geometry
        /// </summary>
        /// <param name="startPoint">start point of the segment</param>
        /// <param name="endPoint">end point of the segment</param>
        /// <returns>The segment Geometry</returns>
        public Geometry GetSegmentGeometry(Point startPoint, Point endPoint)
        {
            return this.GetSegmentGeometryCore(startPoint, endPoint);
        }

        /// <summary>
        /// Scales the image transform for graphic element
        /// </summary>
        /// <param name="scale">the scale</param>
        public override void ScaleImageTransform(double scale)
        {
            base.ScaleImageTransform(scale);

            // Each coordinate is multiplied about the origin, for example (10, 4) with scale 2
            // becomes (20, 8).
            IList<Point> transformedPoints = new List<Point>();
            for (int i = 0; i < this.Points.Count; i++)
            {
                transformedPoints.Add(new Point(this.Points[i].X * scale, this.Points[i].Y * scale));
            }

            // Assigning a new collection goes through the Points setter, which moves the change
            // handler and raises notifications.
            this.Points = new ObservablePointCollection(transformedPoints);
        }

        /// <summary>
        /// Save the geomentry data to xml
        /// </summary>
        /// <param name="st">storage</param>
        public void SaveGeometryToXml(IXStorage st)
        {
            using (var timingSection = new TimingSection(typeof(PolygonGraphics), 0x1, "SaveGeometryToXml", "Polygon"))
            {
                IXStorage geoStorage = st.OpenElement("Geometry");
                // Points are stored as one invariant-culture string, so saved files do not depend
                // on the current culture's decimal separator.
                geoStorage.SetElementValue("Points", PropertyConverter.GetInvariantStringFromPointCollection(this.Points));
            }
        }

        /// <summary>
        /// Load the geometry data from xml
        /// </summary>
        /// <param name="st">storage</param>
        public void LoadGeometryFromXml(IXStorage st)
        {
            using (var timingSection = new TimingSection(typeof(PolygonGraphics), 0x2, "LoadGeometryFromXml", "Polygon"))
            {
                IXStorage geoStorage = st.GetElement("Geometry");
                // A missing Geometry element leaves the current points unchanged.
                if (geoStorage != null)
                {
                    // The current points are passed in as the converter's second argument.
                    this.Points = PropertyConverter.GetPointCollectionFromInvariantString(geoStorage.GetElementValue("Points", string.Empty), this.Points);
                }
            }
        }

        /// <summary>
        /// Sets the flattened geometry.
        /// </summary>
        /// <param name="tolerance">The tolerance.</param>
        /// <returns>The flattened points</returns>
        internal IList<Point> SetFlattenedGeometry(double tolerance)
        {
            List<Point> flattenedPoints = new List<Point>();

            // Flattening works on GetPoints(), which for closed polygons already repeats the first
            // point at the end.
            GeometryHelper.GetFlattenedShape(this.GetPoints(), flattenedPoints, tolerance);

            // The cached geometry is always filled, so FillContains in IntersectsRectCore can hit
            // the interior of a closed shape.
            this.flattenedGeometry = GetGeometryFromPoints(flattenedPoints, true, this.Closed);

            return flattenedPoints;
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// Loads the graphic element from XML.
        /// Derived classes need not override this method.
        /// </summary>
        /// <param name="st">The Xml storage.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // Base data is loaded first, then the point geometry, in the same order SaveToXmlCore
            // writes it.
            this.LoadGeometryFromXml(st);
        }

        /// <summary>
        /// Saves the graphic element to XML.
        /// </summary>
        /// <param name="st">The Xml storage.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            this.SaveGeometryToXml(st);
        }

        /// <summary>
        /// Transforms the graphic entity
        /// </summary>
        /// <param name="transform">The 2-D transform to perform.</param>
        protected override void TransformCore(Transform transform)
        {
            // A null transform leaves the points unchanged and does not mark the element as
            // modified.
            if (transform == null)
            {
                return;
            }

            IList<Point> transformedPoints = new List<Point>();
            for (int i = 0; i < this.Points.Count; i++)
            {
                transformedPoints.Add(transform.Transform(this.Points[i]));
            }

            // The transformed points replace the collection as a whole, so only one geometry
            // change is raised instead of one per point.
            this.Points = new ObservablePointCollection(transformedPoints);
            this.SetModified();
        }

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
            using (var timingSection = new TimingSection(typeof(PolygonGraphics), 0x3, "RenderCore", "RenderCore"))
            {
                // Line endings apply only to open lines with at least two points, because the end
                // angles need the neighbouring point.
                if (!this.closed && this.Points.Count > 1)
                {
                    StreamGeometry streamGeometry = new StreamGeometry();

                    Point startPoint = this.Points[0];
                    // This is a copy of the first point, which CreateLineEndingGeometry overwrites
                    // through its out parameter.
                    Point endPoint = new Point(startPoint.X, this.Points[0].Y);
                    // The angle points from the second point toward the first, turned by π; for
                    // example (0,0) and (10,0) give atan2(0, -10) + π = 2π.
                    double angle = Math.Atan2(endPoint.Y - this.Points[1].Y, endPoint.X - this.Points[1].X) + Math.PI;
                    Geometry startLineEndingGeometry = CreateLineEndingGeometry(endPoint, angle, this.LineBeginStyle, ref endPoint, renderContext.Scale);

                    int count = this.Points.Count;
                    Point endLastPoint = this.Points[count - 1];
                    startPoint = new Point(endLastPoint.X, this.Points[count - 1].Y);
                    // Same construction at the far end, using the last point and the point before
                    // it.
                    angle = Math.Atan2(startPoint.Y - this.Points[count - 2].Y, startPoint.X - this.Points[count - 2].X) + Math.PI;
                    Geometry endLineEndingGeometry = CreateLineEndingGeometry(startPoint, angle, this.LineEndStyle, ref startPoint, renderContext.Scale);

                    Point[] pointCollection = new Point[count];
                    // The points are copied so that moving an endpoint back behind its line ending
                    // never changes the stored Points.
                    this.Points.CopyTo(pointCollection, 0);
                    if (startLineEndingGeometry != null)
                    {
                        drawingContext.DrawGeometry(this.Stroke, this.GetLinePen(renderContext), startLineEndingGeometry);
                        // The line starts where the ending geometry reported, so the stroke does
                        // not draw over the arrow head.
                        pointCollection[0] = endPoint;
                    }

                    if (endLineEndingGeometry != null)
                    {
                        drawingContext.DrawGeometry(this.Stroke, this.GetLinePen(renderContext), endLineEndingGeometry);
                        pointCollection[count - 1] = startPoint;
                    }

                    using (StreamGeometryContext ctx = streamGeometry.Open())
                    {
                        // Closed is false in this branch, so the figure is neither filled nor
                        // closed.
                        ctx.BeginFigure(pointCollection[0], this.closed, this.closed);
                        // The array still contains the start point, so the first segment has zero
                        // length; it is still drawn.
                        ctx.PolyLineTo(pointCollection, true, true);
                    }
                    streamGeometry.Freeze();
                    drawingContext.DrawGeometry(this.GetFillBrush(), this.GetLinePen(renderContext), streamGeometry);
                }
                else
                {
                    // Closed shapes, or open ones with fewer than two points, use the cached
                    // geometry and are drawn without line endings.
                    drawingContext.DrawGeometry(this.GetFillBrush(), this.GetLinePen(renderContext), this.GetGeometry());
                }
            }
        }

        /// <summary>
        /// Renders the adorner layer content
        /// </summary>
        /// <param name="drawingContext">the drawing context</param>
        /// <param name="renderContext">the render context</param>
        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            using (var timingSection = new TimingSection(typeof(PolygonGraphics), 0x4, "RenderAdornerLayerCore", "RenderAdornerLayerCore"))
            {
                // No points means no handles are drawn at all.
                if (this.Points == null || this.Points.Count < 1)
                {
                    return;
                }

                HandleCollection handles = this.GetHandles();
                if (handles != null)
                {
                    Brush brush = SharedResources.HandleBrush;
                    Pen pen = this.GetHandlePen(renderContext);

                    // Draw handles
                    foreach (Handle handle in handles)
                    {
                        HandleOwnerContext ownerContext = (HandleOwnerContext)handle.OwnerContext;
                        // Per-point handles are left out of the adorner drawing; every other
                        // handle is drawn with the shared brush and pen.
                        if (ownerContext != HandleOwnerContext.GraphicsPoint)
                        {
                            drawingContext.DrawGeometry(brush, pen, handle.Geometry);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the handles which represent the graphic element.
        /// </summary>        
        /// <returns>The handles.</returns>
        protected override HandleCollection GetHandlesCore()
        {
            if (this.Points == null || this.Points.Count < 1)
            {
                return null;
            }

            HandleCollection handles = new HandleCollection();

            if (this.editPointsMode)
            {
                // Point handles are numbered from StartIndexPointHandle (10) upward, which keeps
                // them clear of the rectangle handle ids 0 to 8.
                int count = StartIndexPointHandle;
                foreach (Point point in this.Points)
                {
                    // Every point is a handle
                    handles.Add(new Handle(this, count, this.CreateHandleGeometry(point, GeometryOrientation.Point), Cursors.ScrollAll));
                    count++;
                }

                // The segments are widened and grouped into a single hit area with id 0, so
                // clicking on the outline is recognised for adding a point.
                GeometryGroup geometries = new GeometryGroup();
                Point startPoint = this.Points[0];
                for (int i = 1; i < (this.Points.Count); i++)
                {
                    Point endPoint = this.Points[i];
                    Geometry geo = this.GetSegmentGeometry(startPoint, endPoint);
                    if (geo != null)
                    {
                        // The widening pen is HandleSize * 2 wide, so a click within about
                        // HandleSize of the line still hits it.
                        geo = geo.GetWidenedPathGeometry(new Pen(this.Stroke, this.HandleSize * 2));
                        geometries.Children.Add(geo);
                    }

                    startPoint = endPoint;
                }

                // Closed shapes also get the segment that runs from the last point back to the
                // first.
                if (this.Closed)
                {
                    Geometry geo = this.GetSegmentGeometry(startPoint, this.Points[0]);
                    if (geo != null)
                    {
                        geo = geo.GetWidenedPathGeometry(new Pen(this.Stroke, this.HandleSize * 2));
                        geometries.Children.Add(geo);
                    }
                 }

                if (penToolAddPointCursor == null)
                {
                    // Relative pack URI to a cursor resource compiled into the Zenlelio.Micro
                    // assembly.
                    Uri uriSource = new Uri("/Zenlelio.Micro;component/Graphics/PenToolAddPoint.cur", UriKind.Relative);
                    StreamResourceInfo streamResourceInfo = Application.GetResourceStream(uriSource);
                    if (streamResourceInfo != null)
                    {
                        penToolAddPointCursor = new Cursor(streamResourceInfo.Stream);
                    }
                }

                // Create the curve handle
                handles.Add(new Handle(this, 0, geometries, penToolAddPointCursor));
            }
            else
            {
                // While drawing is still in progress only the point handles are shown, with no
                // resize frame.
                if (!this.IsDrawingFinished)
                {
                    int count = StartIndexPointHandle;
                    foreach (Point point in this.Points)
                    {
                        // Every point is a handle 
                        handles.Add(new Handle(this, count, this.CreateHandleGeometry(point, GeometryOrientation.Point), Cursors.ScrollAll));
                        count++;
                    }
                }
                else
                {
                    int indexStart = 0;
                    foreach (GraphicElementText graphicElementText in this.TextCollection)
                    {
                        // Each text gets its own consecutive index starting at 0.
                        graphicElementText.AddTextHandles(handles, indexStart);
                        indexStart++;
                    }

                    if (this.IsRotationEnable)
                    {
                        handles.Add(this.GetRotationHandle(HandleOwnerContext.RotateRectangle));
                    }

                    // The resize handles sit on the axis-aligned Bounds, and their cursors are
                    // rotated to match the element's rotation.
                    Rect rect = this.Bounds;

                    // Create the rectangle handles

                    // Top-left handle
                    handles.Add(new Handle(this, 1, this.CreateHandleGeometry(rect.TopLeft, GeometryOrientation.TopLeft),
                               this.GetRotatedCursor(Cursors.SizeNWSE)));

                    // Top-middle handle
                    handles.Add(new Handle(this, 2, this.CreateHandleGeometry(new Point(rect.Left + (rect.Width / 2), rect.Top),
                               GeometryOrientation.Top), this.GetRotatedCursor(Cursors.SizeNS)));

                    // Top-right handle
                    handles.Add(new Handle(this, 3, this.CreateHandleGeometry(rect.TopRight, GeometryOrientation.TopRight),
                               this.GetRotatedCursor(Cursors.SizeNESW)));

                    // Left-middle handle
                    handles.Add(new Handle(this, 4, this.CreateHandleGeometry(new Point(rect.Left, rect.Top + (rect.Height / 2)),
                               GeometryOrientation.Left), this.GetRotatedCursor(Cursors.SizeWE)));

                    // Right-middle handle
                    handles.Add(new Handle(this, 5, this.CreateHandleGeometry(new Point(rect.Right, rect.Top + (rect.Height / 2)),
                               GeometryOrientation.Right), this.GetRotatedCursor(Cursors.SizeWE)));

                    // Bottom-left handle
                    handles.Add(new Handle(this, 6, this.CreateHandleGeometry(rect.BottomLeft, GeometryOrientation.BottomLeft),
                               this.GetRotatedCursor(Cursors.SizeNESW)));

                    // Bottom-middle handle
                    handles.Add(new Handle(this, 7, this.CreateHandleGeometry(new Point(rect.Left + (rect.Width / 2), rect.Bottom),
                               GeometryOrientation.Bottom), this.GetRotatedCursor(Cursors.SizeNS)));

                    // Bottom-right handle
                    handles.Add(new Handle(this, 8, this.CreateHandleGeometry(rect.BottomRight, GeometryOrientation.BottomRight),
                               this.GetRotatedCursor(Cursors.SizeNWSE)));

                    // This body handle uses id 0, the same id the edit-mode curve handle uses.
                    Geometry polygonGeometry = null;
                    if (this.Closed)
                    {
                        polygonGeometry = this.GetGeometry();
                    }
                    else
                    {
                        // We make it to a closed geometry, so we can move it. The disadvantage is that can also move the whole Polygon when clicking the central part,
                        // Because when closed, the central part has been filled, but it is only a thin line.
                        polygonGeometry = this.CreateGeometryCore(true, this.Closed);
                    }

                    // Add the Polygon geometry as an handle,
                    if (polygonGeometry != null)
                    {
                        // Use the geometry of the polyline itself for precise hit testing.
                        handles.Add(new Handle(this, 0, polygonGeometry, Cursors.ScrollAll));
                    }
                }
            }

            return handles;
        }

        /// <summary>
        /// Tests whether the graphic element intersects the specified rectangle.
        /// </summary>
        /// <param name="rect">The rectangle to test.</param>
        /// <returns>true if the graphic element intersects the specified rectangle; otherwise, false.</returns>
        protected override bool IntersectsRectCore(Rect rect)
        {
            using (var timingSection = new TimingSection(typeof(PolygonGraphics), 0x5, "IntersectsRectCore", "IntersectsRectCore"))
            {
                Geometry geometry = this.GetGeometry();
                if (geometry != null)
                {
                    RectangleGeometry rectGeometry = new RectangleGeometry(rect);
                    IntersectionDetail intersectionDetail = IntersectionDetail.Empty;

                    // A rotated shape is tested with its exact geometry after rotation, and the
                    // flattened cache and widening are skipped.
                    if (this.Rotation != 0)
                    {
                        geometry = GeometryHelper.GetTransformedGeometry(geometry, this.GetRotateTransform());
                    }
                    else
                    {
                        if (this.Closed)
                        {
                            // The flattened cache is used only when SetFlattenedGeometry has
                            // filled it; otherwise the exact geometry is tested.
                            if (this.flattenedGeometry != null)
                            {
                                geometry = this.flattenedGeometry;
                            }
                        }
                        else
                        {
                            // An open line has no area, so it is widened to HandleSize * 2 to give
                            // the rectangle something to contain.
                            geometry = geometry.GetWidenedPathGeometry(new Pen(this.Stroke, this.HandleSize * 2));
                        }
                    }

                    Point p = rect.Location;
                    Point tr = new Point(rect.Right, rect.Top);
                    Point bl = new Point(rect.Left, rect.Bottom);
                    Point br = new Point(rect.Right, rect.Bottom);
                    // A corner of the rectangle inside the shape counts as a hit, which covers a
                    // rectangle lying completely inside the shape.
                    if (geometry.FillContains(p) || geometry.FillContains(tr) || geometry.FillContains(bl) || geometry.FillContains(br))
                    {
                        return true;
                    }
                    else
                    {
                        // Otherwise the test covers the shape lying inside the rectangle or
                        // crossing its edges.
                        intersectionDetail = rectGeometry.FillContainsWithDetail(geometry);

                        if (intersectionDetail != IntersectionDetail.Empty)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Initializes the graphic element to the specified point.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        protected override void InitCore(Point startPoint)
        {
            // Drawing starts with one point; further points are added to Points while the element
            // is being drawn.
            this.Points.Add(startPoint);
        }

        /// <summary>
        /// Gets the icon name from the derrived graphic element
        /// </summary>
        /// <returns>the icon file name</returns>
        protected override string GetIconNameCore()
        {
            return IconNameString;
        }

        /// <summary>
        /// Returns the geometry of the graphic element.
        /// </summary>
        /// <returns>The geometry.</returns>
        protected override Geometry GetGeometryCore()
        {
            // Filled and closed follow the same flag, so an open polyline is also unfilled.
            return this.GetGeometry(this.Closed, this.Closed);
        }

        /// <summary>
        /// Copies the geometry from another graphic element.
        /// </summary>
        /// <param name="sourceElement">The element to copy from.</param>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            PolygonGraphics polygonGraphics = sourceElement as PolygonGraphics;
            if (polygonGraphics != null)
            {
                this.Closed = polygonGraphics.Closed;
                this.Closable = polygonGraphics.Closable;

                // Create new collection to avoid parent collection and item collection
                this.Points = new ObservablePointCollection(polygonGraphics.Points);
            }
        }

        /// <summary>
        /// Create the geometry for the Polygon.
        /// </summary>
        /// <param name="filled">filled or not</param>
        /// <param name="closed">closed or not</param>
        /// <returns>The geometry.</returns>
        protected virtual Geometry CreateGeometryCore(bool filled, bool closed)
        {
            // An empty point list gives no geometry; one point gives a figure with no visible
            // extent.
            if (this.Points == null || this.Points.Count < 1)
            {
                return null;
            }

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(this.Points[0], filled, closed);
                // Points[0] is passed both as the figure start and again as the first segment
                // target, giving a zero-length first segment.
                ctx.PolyLineTo(this.Points, true, true);
            }

            // Frozen so the geometry can be cached and shared without change tracking.
            geometry.Freeze();

            return geometry;
        }

        /// <summary>
        /// Return the segment geometry between two points
        /// </summary>
        /// <param name="startPoint">the start point of the points</param>
        /// <param name="endPoint">the end point of the points</param>
        /// <returns>The segment geometry between two points</returns>
        protected virtual Geometry GetSegmentGeometryCore(Point startPoint, Point endPoint)
        {
            return new LineGeometry(startPoint, endPoint);
        }

        #region Edit Points

        /// <summary>
        /// Gets the data points of the polygon.
        /// </summary>
        /// <returns>The polygon points</returns>
        protected override IList<Point> GetPointsCore()
        {
            // The list is a copy, so callers can modify it without touching Points.
            List<Point> bezierPoints = new List<Point>(this.Points);
            if (this.Closed && this.Points.Count > 0)
            {
                // Add the first point again so that the closed outline ends where it started.
                bezierPoints.Add(bezierPoints[0]);
            }

            return bezierPoints;
        }

        /// <summary>
        /// return true if support edit points mode, false, otherwise 
        /// </summary>
        /// <returns>Return true if support edit points mode</returns>
        protected override bool SupportEditPointsModeCore()
        {
            return true;
        }

        /// <summary>
        /// set edit points mode, if is true, show curve points of the graphic element; otherwise, show handles
        /// </summary>
        /// <param name="isEditPointsMode">true, if is in edit points mode; false, otherwise</param>
        protected override void SetEditPointsModeCore(bool isEditPointsMode)
        {
            this.editPointsMode = isEditPointsMode;
        }

        #endregion

        #endregion

        #region Static Methods
        private static Geometry GetGeometryFromPoints(IList<Point> points, bool filled, bool closed)
        {
            // Same construction as CreateGeometryCore, but for any point list, such as flattened
            // points.
            if (points == null || points.Count < 1)
            {
                return null;
            }

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(points[0], filled, closed);
                ctx.PolyLineTo(points, true, true);
            }

            geometry.Freeze();

            return geometry;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles changes of the points collection.
        /// </summary>
        /// <param name="sender">Source event provide.</param>
        /// <param name="e">Event argument.</param>
        private void OnPointsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove, replace or move inside the collection invalidates the rendered
            // geometry.
            this.flattenedGeometry = null;
            this.OnVisualPropertyChanged("Geometry");
        }
        #endregion
    }
}
