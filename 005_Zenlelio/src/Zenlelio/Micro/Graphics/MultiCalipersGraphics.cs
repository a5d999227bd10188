/*
 * Measurement overlay made of one base line, a list of caliper lines (NormalLines) and an
 * index-aligned list of parallel lines (BaseLines), one per caliper. The layout is stored as two
 * parallel lists: DeltaXs, the signed distance from the base start to each caliper start, and
 * DeltaYs, each caliper's signed length. CreateCalipers rebuilds every line from the base line and
 * these lists, while the delta getters work back from the current lines. Points offers a flat form
 * of the same layout: a start/end pair per caliper, then the base line's two ends. Child lines'
 * "Geometry" changes are re-raised on this element, so it redraws when a child moves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// The "MultiCalipers" drawing element.
    /// </summary>
    [GraphicElement("MultiCalipersGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayMultiCaliper", FeatureGroup.Lines, FeatureGroup.Image)]
    public class MultiCalipersGraphics : GraphicElement
    {
        /// <summary>
        /// Default line endings style.
        /// </summary>
        private const LineEndingsStyle defaultLineEndingStyle = LineEndingsStyle.ClosedArrow;

        /// <summary>
        /// Cache reused by the Points getter, which clears and refills it on each read.
        /// </summary>
        private ObservablePointCollection points;
        /// <summary>
        /// Created on first use of BaseLine. RenderCore, SaveToXmlCore and GetGeometryCore read the
        /// field directly, so they see null until then.
        /// </summary>
        private LineGraphics baseLine;
        private GraphicElementCollection baseLines;
        private GraphicElementCollection normalLines;
        /// <summary>
        /// Stored distances used by CreateCalipers; the getter overwrites them from NormalLines
        /// whenever at least one caliper exists.
        /// </summary>
        private Collection<double> deltaXs;
        private Collection<double> deltaYs;
        /// <summary>
        /// When true, GetGeometryCore also includes the parallel lines, so they count for hit
        /// testing and the move handle.
        /// </summary>
        private bool baselinesVisible;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiCalipersGraphics"/> class.
        /// </summary>
        public MultiCalipersGraphics()
            : this("MultiCalipersGraphics")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiCalipersGraphics"/> class.
        /// </summary>
        /// <param name="category">
        /// A string representing the type of category.
        /// </param>
        protected MultiCalipersGraphics(string category)
            : base(category)
        {
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasText));
            // Rotation is disabled; RenderCore also forces every child line's Rotation to 0.
            IsRotationEnable = false;
        }

        /// <summary>
        /// Gets or sets the observable collection of points.
        /// Points are the start and end points for all calipers, followed by the start and end points of the base line.
        /// </summary>
        public ObservablePointCollection Points
        {
            get 
            {
                if (points == null)
                {
                    points = new ObservablePointCollection();
                }
                // The same instance is returned each time with fresh contents, so a caller holding
                // it sees it change on the next read. For two calipers it holds six points:
                // caliper 0 start and end, caliper 1 start and end, then base start and end.
                points.Clear();
                // Uses the fields, not the lazy properties, so before any lines exist an empty
                // collection is returned instead of creating lines.
                if (normalLines != null && baseLine != null)
                {
                    for (int i = 0; i < normalLines.Count; i++)
                    {
                        var aCaliper = normalLines[i] as LineGraphics;
                        points.Add(new Point(aCaliper.X1, aCaliper.Y1));
                        points.Add(new Point(aCaliper.X2, aCaliper.Y2));
                    }
                    points.Add(new Point(baseLine.X1, baseLine.Y1));
                    points.Add(new Point(baseLine.X2, baseLine.Y2));
                }
                return points;
            }
            set
            {
                // Only a different collection instance is processed; the setter stores the
                // reference and rebuilds every line from it.
                if (points != value)
                {
                    points = value;
                    if (points != null)
                    {
                        int count = points.Count;
                        NormalLines.Clear();
                        BaseLines.Clear();
                        // The last two points always define the base line; with fewer than two
                        // points the base line keeps its old position and all calipers are
                        // removed.
                        if (count >= 2)
                        {
                            BaseLine.X1 = points[count - 2].X;
                            BaseLine.Y1 = points[count - 2].Y;
                            BaseLine.X2 = points[count - 1].X;
                            BaseLine.Y2 = points[count - 1].Y;
                        }
                        // At least four points are needed for one caliper, since the final pair
                        // belongs to the base line.
                        if (count >= 4)
                        {
                            var firstBasePoint = new Point(BaseLine.X1, BaseLine.Y1);
                            var secondBasePoint = new Point(BaseLine.X2, BaseLine.Y2);
                            Point point1, point2;
                            for (int i = 0; i < count - 2; i += 2)
                            {
                                //Draw normal line
                                var normalLine = new LineGraphics();
                                normalLine.X1 = points[i].X;
                                normalLine.Y1 = points[i].Y;
                                normalLine.X2 = points[i + 1].X;
                                normalLine.Y2 = points[i + 1].Y;
                                // The caliper drops its end handle and shows a start handle
                                // instead, matching what CreateCalipers sets up.
                                normalLine.VisibleHandles.Remove((int)MetadataHandleTypes.LineEnd);
                                normalLine.VisibleHandles.Add((int)MetadataHandleTypes.LineStart); //Center line
                                // Calipers replace any existing ones, which are cleared above,
                                // and each gets a parallel base line through its end point. This
                                // keeps NormalLines and BaseLines index-aligned.
                                NormalLines.Add(normalLine);

                                //Draw parallel base line
                                var endPoint = new Point(normalLine.X2, normalLine.Y2);
                                GeometryHelper.ParallelLinePoint(firstBasePoint, secondBasePoint, endPoint, out point1, out point2);
                                var baseLine = new LineGraphics();
                                baseLine.X1 = point1.X;
                                baseLine.Y1 = point1.Y;
                                baseLine.X2 = point2.X;
                                baseLine.Y2 = point2.Y;
                                BaseLines.Add(baseLine);
                            }
                        }
                    }
                    // DeltaXs and DeltaYs fields are not updated here; their getters recompute
                    // from the new lines on the next read.
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Points");
                }
            }
        }

        /// <summary>
        /// Gets or sets the base line for all caliper lines.
        /// </summary>
        public LineGraphics BaseLine
        {
            get
            {
                // The default line's text collection is replaced by one owned by this element,
                // keeping only the "AnnotationMeasurement" entry, if present.
                if (baseLine == null)
                {
                    baseLine = new LineGraphics();
                    GraphicElementTextCollection aCollection = new GraphicElementTextCollection(this);
                    foreach (var text in baseLine.TextCollection)
                    {
                        if (text.Name == "AnnotationMeasurement")
                        {
                            aCollection.Add(text);
                            break;
                        }
                    }
                    baseLine.TextCollection = aCollection;
                    baseLine.IsMeasurementVisible = this.IsMeasurementVisible;
                    // Subscribing forwards the base line's "Geometry" changes to this element.
                    baseLine.PropertyChanged += OnElementPropertyChanged;
                }
                return baseLine;
            }
            set
            {
                if (baseLine != value)
                {
                    if (baseLine != null)
                    {
                        // Detaching the old line stops its changes from reaching this element.
                        baseLine.PropertyChanged -= OnElementPropertyChanged;
                    }
                    baseLine = value;
                    if (baseLine != null)
                    {
                        // With a new base line, all calipers and parallel lines are rebuilt from
                        // the stored deltas; CreateCalipers does nothing if either list is null.
                        // Assigning null keeps the existing calipers.
                        CreateCalipers();
                        baseLine.PropertyChanged += OnElementPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the collection for parallel lines of the base line.
        /// </summary>
        public GraphicElementCollection BaseLines
        {
            get
            {
                if (baseLines == null)
                {
                    // The CollectionChanged hook makes every line added later forward its geometry
                    // changes.
                    baseLines = new GraphicElementCollection();
                    baseLines.CollectionChanged += OnElementsCollectionChanged;
                }
                return baseLines;
            }
        }

        /// <summary>
        /// Gets or sets the collection for normal line of the base line.
        /// </summary>
        public GraphicElementCollection NormalLines
        {
            get
            {
                if (normalLines == null)
                {
                    normalLines = new GraphicElementCollection();
                    normalLines.CollectionChanged += OnElementsCollectionChanged;
                }
                return normalLines;
            }
        }
        /// <summary>
        /// Gets or sets whether the baselines in MultiDistance element are visible.
        /// </summary>
        public bool BaselinesVisible
        {
            get { return baselinesVisible; }
            set
            {
                if (baselinesVisible != value)
                {
                    baselinesVisible = value;
                    OnVisualPropertyChanged("BaselinesVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets the distances on x-axis for all caliper lines.
        /// </summary>
        public Collection<double> DeltaXs
        {
            get
            {
                if (deltaXs == null)
                {
                    deltaXs = new Collection<double>();
                }
                // With no calipers the stored list is returned unchanged, e.g. distances just
                // loaded from XML before calipers exist.
                if (NormalLines != null && NormalLines.Count > 0 && BaseLine != null)
                {
                    deltaXs.Clear();
                    foreach (var caliper in NormalLines)
                    {
                        var baseVector = new Vector(BaseLine.X2 - BaseLine.X1, BaseLine.Y2 - BaseLine.Y1);
                        var tmpVector = new Vector((caliper as LineGraphics).X1 - BaseLine.X1, (caliper as LineGraphics).Y1 - BaseLine.Y1);
                        // The value is the straight-line distance from the base start to the
                        // caliper start, negative when that point lies more than 90° away from the
                        // base direction. Example: base (0,0)-(10,0), caliper start (4,0) gives
                        // +4; (-4,0) gives -4. It equals the distance along the base only when the
                        // start lies on the base line, as CreateCalipers places it.
                        var deltaX = tmpVector.Length * ((Math.Abs(Vector.AngleBetween(baseVector, tmpVector)) < 90) ? 1 : -1);
                        deltaXs.Add(deltaX);
                    }
                }
                return deltaXs;
            }
            set
            {
                if (deltaXs != value)
                {
                    deltaXs = value;
                    // Rebuilds the lines only if DeltaYs has the same count.
                    CreateCalipers();
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("DeltaXs");
                }
            }
        }

        /// <summary>
        /// Gets or sets the distances on y-axis for all caliper lines.
        /// </summary>
        public Collection<double> DeltaYs
        {
            get
            {
                if (deltaYs == null)
                {
                    deltaYs = new Collection<double>();
                }
                if (NormalLines != null && NormalLines.Count > 0 && BaseLine != null)
                {
                    deltaYs.Clear();
                    foreach (var caliper in NormalLines)
                    {
                        var baseVector = new Vector(BaseLine.X2 - BaseLine.X1, BaseLine.Y2 - BaseLine.Y1);
                        var tmpVector = new Vector((caliper as LineGraphics).X2 - (caliper as LineGraphics).X1, (caliper as LineGraphics).Y2 - (caliper as LineGraphics).Y1);
                        // The caliper's length, signed by the side it points to relative to the
                        // base direction; a caliper parallel to the base gets 0. Example: base
                        // direction (10,0), caliper (4,0)-(4,3): cross product 10*3 - 0*0 = 30, so
                        // +3.
                        var deltaY = tmpVector.Length * Math.Sign(Vector.CrossProduct(baseVector, tmpVector));
                        deltaYs.Add(deltaY);
                    }
                }
                return deltaYs;
            }
            set
            {
                if (deltaYs != value)
                {
                    deltaYs = value;
                    CreateCalipers();
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("DeltaYs");
                }
            }
        }

        /// <summary>
        /// Scales the graphics transform by given scale.
        /// </summary>
        /// <param name="scale">Scaling coefficient.</param>
        public override void ScaleImageTransform(double scale)
        {
            // Each child line is scaled too, since the drawn geometry lives in the children.
            base.ScaleImageTransform(scale);
            BaseLine.ScaleImageTransform(scale);
            foreach (GraphicElement element in BaseLines)
            {
                element.ScaleImageTransform(scale);
            }
            foreach (GraphicElement element in NormalLines)
            {
                element.ScaleImageTransform(scale);
            }
        }

        /// <summary>
        /// When overridden, loads specific graphic element properties from Xml.
        /// </summary>
        /// <param name="st">An Xml node containing data about properties of this element.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            IXStorage geoStore = st.GetElement("Geometry");
            if (geoStore != null)
            {
                // Loads into the lazily created base line, which also guarantees a non-null
                // baseLine for CreateCalipers below.
                geoStore.LoadElementData("BaseLine", BaseLine);
                // Fresh lists replace any previous distances, so loaded pairs never mix with old
                // ones; a missing DeltaX or DeltaY value reads as 0.0.
                deltaXs = new Collection<double>();
                deltaYs = new Collection<double>();
                var distancesNode = geoStore.GetElement("Distances");
                if (distancesNode != null)
                {
                    var nodes = distancesNode.GetElements("Distance");
                    for (int index = 0; index < nodes.Length; index++)
                    {
                        deltaXs.Add(nodes[index].GetElementValue("DeltaX", 0.0));
                        deltaYs.Add(nodes[index].GetElementValue("DeltaY", 0.0));
                    }
                }
            }
            // Runs even without a Geometry node, rebuilding from whatever deltas are already held.
            CreateCalipers();
        }

        /// <summary>
        /// When overridden, saves specific graphic element properties to Xml.
        /// </summary>
        /// <param name="st">An Xml node where to save specific properties of this element.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            IXStorage geoStore = st.OpenElement("Geometry");
            if (baseLine != null)
            {
                geoStore.SaveElementData("BaseLine", baseLine);
            }
            if (normalLines != null)
            {
                IXStorage distancesNode = geoStore.OpenElement("Distances");
                distancesNode.RemoveNodes();
                // Reading the properties first refreshes both lists from the current lines, so the
                // fields written below hold live values. If the counts differ, no Distance entries
                // are written.
                int count = DeltaXs.Count;
                if (count != DeltaYs.Count)
                {
                    count = 0;
                }
                for (int index = 0; index < count; index++)
                {
                    IXStorage innerNode = distancesNode.AddElement("Distance");
                    innerNode.SetElementValue("DeltaX", deltaXs[index]);
                    innerNode.SetElementValue("DeltaY", deltaYs[index]);
                }
            }
        }

        /// <summary>
        /// Transforms the graphics element by the overriden transform.
        /// </summary>
        /// <param name="transform">Arbitrary transformation.</param>
        protected override void TransformCore(Transform transform)
        {
            if (transform == null)
            {
                return;
            }
            // Scaling keeps each caliper attached to the base line instead of scaling it freely.
            // Only the base line and each caliper's end point are transformed; the start is
            // recomputed from the scaled base line, and the parallel line is rebuilt through the
            // new end. BaseLines must have at least as many entries as NormalLines for the
            // indexing below.
            if (transform is ScaleTransform)
            {
                BaseLine.Transform(transform);
                Point point2 = new Point();
                Point point1 = new Point();
                Point point3 = new Point();
                LineGraphics aBase = BaseLine;
                for (int i = 0; i < NormalLines.Count; i++)
                {
                    point2 = transform.Transform(new Point(((LineGraphics)NormalLines[i]).X2, ((LineGraphics)NormalLines[i]).Y2));
                    GeometryHelper.NormalPoint(new Point(aBase.X1, aBase.Y1), new Point(aBase.X2, aBase.Y2), point2, out point1);
                    ((LineGraphics)NormalLines[i]).X1 = point1.X;
                    ((LineGraphics)NormalLines[i]).Y1 = point1.Y;
                    ((LineGraphics)NormalLines[i]).X2 = point2.X;
                    ((LineGraphics)NormalLines[i]).Y2 = point2.Y;
                    GeometryHelper.ParallelLinePoint(new Point(aBase.X1, aBase.Y1), new Point(aBase.X2, aBase.Y2), point2, out point1, out point3);
                    ((LineGraphics)BaseLines[i]).X1 = point1.X;
                    ((LineGraphics)BaseLines[i]).Y1 = point1.Y;
                    ((LineGraphics)BaseLines[i]).X2 = point3.X;
                    ((LineGraphics)BaseLines[i]).Y2 = point3.Y;
                }
            }
            else
            {
                // Other transforms move every line as is, so their relative layout is kept.
                BaseLine.Transform(transform);
                foreach (LineGraphics element in BaseLines)
                {
                    element.Transform(transform);
                }
                foreach (LineGraphics element in NormalLines)
                {
                    element.Transform(transform);
                }
            }
            // Both branches end by marking the element modified.
            SetModified();
        }

        /// <summary>
        /// Gets all graphic element.
        /// </summary>
        /// <returns>List of all graphic element's handles.</returns>
        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();
            if (BaseLine != null)
            {
                var baseLineHandles = BaseLine.GetHandles();
                foreach (Handle handle in baseLineHandles)
                {
                    // Child handles are re-parented so a hit on them is attributed to this
                    // composite element.
                    handle.OwnerParent = this;
                    handles.Add(handle);
                }
            }
            foreach (LineGraphics normalLine in NormalLines)
            {
                var normalLineHandles = normalLine.GetHandles();
                foreach (Handle handle in normalLineHandles)
                {
                    handle.OwnerParent = this;
                    handles.Add(handle);
                }
            }
            Geometry rect = GetGeometry();
            if (rect != null)
            {
                // Widening the geometry by twice the handle size makes a band around all lines.
                // Grabbing anywhere in it drags the whole element through handle context 0. With
                // no calipers the geometry is null and this handle is not added.
                rect = rect.GetWidenedPathGeometry(new Pen(Stroke, HandleSize * 2));
                handles.Add(new Handle(this, 0, rect, Cursors.ScrollAll)); //Move All lines
            }
            int index = 0;
            foreach (GraphicElementText element in TextCollection)
            {
                // Text handles are numbered by their position in TextCollection.
                element.AddTextHandles(handles, index++);
            }
            return handles;
        }

        /// <summary>
        /// Updates the handles by given render context.
        /// </summary>
        /// <param name="renderContext">The context of the rendering.</param>
        protected override void UpdateHandlesCore(RenderContext renderContext)
        {
            if (BaseLine != null)
            {
                BaseLine.UpdateHandles(renderContext);
            }
            foreach (LineGraphics element in NormalLines)
            {
                element.UpdateHandles(renderContext);
            }
            // Child lines update their handles first, then the base class updates this element's
            // own.
            base.UpdateHandlesCore(renderContext);
        }

        /// <summary>
        /// Determines whether the element intersects with rect.
        /// </summary>
        /// <param name="rect">The rect.</param>
        /// <returns><c>True</c> if the element intersects the given rect; otherwise, <c>false</c>.</returns>
        protected override bool IntersectsRectCore(Rect rect)
        {
            Geometry geo = GetGeometry();
            if (geo != null)
            {
                RectangleGeometry rectGeo = new RectangleGeometry(rect);
                // The widened outline is tested under the element's rotate transform; any overlap
                // other than Empty counts as a hit.
                var result = rectGeo.FillContainsWithDetail(GeometryHelper.GetTransformedGeometry(geo.GetWidenedPathGeometry(new Pen(Stroke, HandleSize * 2)), GetRotateTransform()));
                return result != IntersectionDetail.Empty;
            }
            return false;
        }

        /// <summary>
        /// Renders the graphic element with the given device context and context.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="renderContext">The context of the rendering.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            //In this element, rotation is always zero, so rotation will be ignored when rendering is executed.
            if (baseLine != null)
            {
                // Children are restyled from this element on every render, so changes to its
                // stroke or other render settings show at once. Only the base line and calipers
                // are drawn; the parallel lines are not drawn here.
                baseLine.CopyRenderPropertiesFrom(this);
                baseLine.Rotation = 0.0;
                baseLine.Render(drawingContext, renderContext);
            }
            foreach (LineGraphics element in NormalLines)
            {
                element.CopyRenderPropertiesFrom(this);
                // Calipers always get closed arrows at both ends, whatever style they held.
                element.LineBeginStyle = defaultLineEndingStyle;
                element.LineEndStyle = defaultLineEndingStyle;
                element.Rotation = 0.0;
                element.Render(drawingContext, renderContext);
            }
        }

        /// <summary>
        /// Renders the adorner for this element with the given device context and context.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="renderContext">The context of the rendering.</param>
        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (BaseLine != null)
            {
                BaseLine.RenderAdornerLayer(drawingContext, renderContext);
            }
            foreach (GraphicElement element in NormalLines)
            {
                element.RenderAdornerLayer(drawingContext, renderContext);
            }
            //Render the handles owned by this element, except the one for moving all lines.
            var handles = GetHandles();
            if (handles != null)
            {
                var brush = SharedResources.HandleBrush;
                var pen = GetHandlePen(renderContext);
                foreach (Handle handle in handles)
                {
                    // A handle is drawn only if this element is its Owner and its OwnerContext is
                    // not the LineStart value; handles owned by a child line are left to that
                    // line's adorner call above.
                    if (handle.Owner != this || (int)handle.OwnerContext != (int)MetadataHandleTypes.LineStart)
                    {
                        if (handle.Owner == this)
                            drawingContext.DrawGeometry(brush, pen, handle.Geometry);
                    }
                }
            }
        }

        /// <summary>
        /// The function will initialize the graphic element to the start point.
        /// </summary>
        /// <param name="startPoint">Position of cursor.</param>
        protected override void InitCore(Point startPoint)
        {
            // The base line starts as a single point at the cursor.
            BaseLine.X1 = startPoint.X;
            BaseLine.Y1 = startPoint.Y;
            BaseLine.X2 = startPoint.X;
            BaseLine.Y2 = startPoint.Y;
        }

        /// <summary>
        /// Gets the icon name from element.
        /// </summary>
        /// <returns>
        /// A string contains icon name.
        /// </returns>
        protected override string GetIconNameCore()
        {
            return "OverlayMultiCaliper";
        }

        /// <summary>
        /// Gets the geometry of the current element.
        /// </summary>
        /// <returns>
        /// The <see cref="Geometry"/> class, null if there are no calipers.
        /// </returns>
        protected override Geometry GetGeometryCore()
        {
            // No geometry exists until at least one caliper and a created base line exist, which
            // also makes hit tests return false.
            if (NormalLines.Count < 1 || baseLine == null)
                return null;
            // Each line is its own open, unfilled, stroked figure, so the geometry is just the
            // strokes.
            StreamGeometry geo = new StreamGeometry();
            using (StreamGeometryContext context = geo.Open())
            {
                //Draw the base line.
                context.BeginFigure(new Point(BaseLine.X1, BaseLine.Y1), false, false);
                context.LineTo(new Point(BaseLine.X2, BaseLine.Y2), true, true);
                //Draw the caliper lines.
                foreach (LineGraphics line in NormalLines)
                {
                    context.BeginFigure(new Point(line.X1, line.Y1), false, false);
                    context.LineTo(new Point(line.X2, line.Y2), true, true);
                }
                //Draw all parallel baselines.
                if (this.BaselinesVisible)
                {
                    foreach (LineGraphics baseline in this.BaseLines)
                    {
                        context.BeginFigure(new Point(baseline.X1, baseline.Y1), false, false);
                        context.LineTo(new Point(baseline.X2, baseline.Y2), true, true);
                    }
                }
            }
            // Frozen so the returned geometry cannot be changed by callers.
            geo.Freeze();
            return geo;
        }

        /// <summary>
        /// Copies the geometry of this graphic element from another graphic element.
        /// </summary>
        /// <param name="sourceElement">The source element.</param>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            MultiCalipersGraphics multiCalipers = sourceElement as MultiCalipersGraphics;
            if (multiCalipers != null)
            {
                // Copying rebuilds BaseLines and NormalLines as new line objects instead of
                // sharing the source's lines, as CopyAllPropertiesFromCore does.
                this.BaseLine.CopyGeometryFrom(multiCalipers.BaseLine);
                // The delta lists are not copied; their getters recompute from the copied
                // calipers.
                this.BaseLines.Clear();
                if (multiCalipers.BaseLines != null)
                    foreach (LineGraphics line in multiCalipers.BaseLines)
                    {
                        LineGraphics baseLine = new LineGraphics();
                        baseLine.CopyGeometryFrom(line);
                        this.BaseLines.Add(baseLine);
                    }
                this.NormalLines.Clear();
                if (multiCalipers.NormalLines != null)
                    foreach (LineGraphics line in multiCalipers.NormalLines)
                    {
                        LineGraphics normalLine = new LineGraphics();
                        normalLine.CopyGeometryFrom(line);
                        this.NormalLines.Add(normalLine);
                    }
            }
        }

        /// <summary>
        /// Copies all properties from the reference graphic element.
        /// </summary>
        /// <param name="sourceElement">The reference element.</param>
        protected override void CopyAllPropertiesFromCore(GraphicElement sourceElement)
        {
            MultiCalipersGraphics multiCalipers = sourceElement as MultiCalipersGraphics;
            if (multiCalipers != null)
            {
                // Identity, text, metadata, measurement flag and render settings are copied before
                // the lines.
                this.ClassId = sourceElement.ClassId;
                this.GroupId = sourceElement.GroupId;
                this.Name = sourceElement.Name;
                this.TextCollection.CopyFrom(sourceElement.TextCollection);
                if (sourceElement.Metadata.ElementInfo != null)
                    this.Metadata.ElementInfo = sourceElement.Metadata.ElementInfo.Clone();
                this.IsMeasurementVisible = sourceElement.IsMeasurementVisible;
                this.CopyRenderPropertiesFrom(multiCalipers);
                this.BaseLine.CopyAllPropertiesFrom(multiCalipers.BaseLine);
                this.BaseLines.Clear();
				if (multiCalipers.BaseLines != null)
					foreach (LineGraphics line in multiCalipers.BaseLines)
					{
						LineGraphics baseLine = new LineGraphics();
						baseLine.CopyAllPropertiesFrom(line);
						this.BaseLines.Add(baseLine);
					}
                // Lines added to these collections are hooked by OnElementsCollectionChanged, so
                // copies forward their geometry changes to this element.
                this.NormalLines.Clear();
                if (multiCalipers.NormalLines != null)
                    foreach (LineGraphics line in multiCalipers.NormalLines)
                    {
                        LineGraphics normalLine = new LineGraphics();
                        normalLine.CopyAllPropertiesFrom(line);
                        this.NormalLines.Add(normalLine);
                    }
            }
        }

        /// <summary>
        /// Copies the render properties from the reference graphic element.
        /// </summary>
        /// <param name="referenceElement">The reference element.</param>
        protected override void CopyRenderPropertiesFromCore(GraphicElement referenceElement)
        {
            base.CopyRenderPropertiesFromCore(referenceElement);
            MultiCalipersGraphics multiCalipers = referenceElement as MultiCalipersGraphics;
            if (multiCalipers != null)
            {
                this.BaseLine.CopyRenderPropertiesFrom(multiCalipers.BaseLine);
                // Copying render properties updates the existing lines by index. Their positions
                // are kept.
                if (multiCalipers.BaseLines != null)
                    for (int i = 0; i < this.BaseLines.Count && i < multiCalipers.BaseLines.Count; i++)
                    {
                        this.BaseLines[i].CopyRenderPropertiesFrom(multiCalipers.BaseLines[i]);
                    }
                if (multiCalipers.NormalLines != null)
                    for (int i = 0; i < this.NormalLines.Count && i < multiCalipers.NormalLines.Count; i++)
                    {
                        this.NormalLines[i].CopyRenderPropertiesFrom(multiCalipers.NormalLines[i]);
                    }
            }
        }

        /// <summary>
        /// Gets the points list.
        /// Points are the start and end points for all calipers, not including the base line.
        /// </summary>
        /// <returns>
        /// Collection of points from the input.
        /// </returns>
        protected override IList<Point> GetPointsCore()
        {
            // Returns null, not an empty list, when there are no calipers. For two calipers the
            // list holds four points, without the base line that Points appends.
            if (NormalLines == null || NormalLines.Count < 1)
                return null;
            IList<Point> pointList = new List<Point>();
            foreach (LineGraphics line in NormalLines)
            {
                pointList.Add(new Point(line.X1, line.Y1));
                pointList.Add(new Point(line.X2, line.Y2));
            }
            return pointList;
        }

        /// <summary>
        /// Enables the measurement text.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        protected override void EnableMeasurementTextCore(bool enable)
        {
            // Only the calipers and the base line take the flag; the parallel lines keep theirs.
            foreach (GraphicElement element in NormalLines)
            {
                element.IsMeasurementVisible = enable;
            }
            if (BaseLine != null)
            {
                BaseLine.IsMeasurementVisible = enable;
            }
        }

        /// <summary>
        /// Enables the annotation text.
        /// </summary>
        protected override void EnableAnnotationTextCore(bool enable)
        {
            bool hasAnnotationText = false;
            int index = 0;
            foreach (GraphicElementText item in TextCollection)
            {
                // Finds the first text whose name contains "Annotation"; if none exists, index
                // ends equal to the collection's count.
                if (item.Name.Contains("Annotation"))
                {
                    hasAnnotationText = true;
                    break;
                }
                else
                    index++;
            }
            if (this.IsAnnotationVisible)
            {
                if (!hasAnnotationText)
                {
                    GraphicElementText annotationText = new GraphicElementText("Annotation", this);
                    annotationText.PositionType = GraphicElementText.TextPositionType.AlignPosition;
                    this.HorizontalAlignment = HorizontalAlignment.Left;
                    this.VerticalAlignment = VerticalAlignment.Top;
                    annotationText.IsAlignEnable = true;
                    annotationText.IsMovable = true;
                    annotationText.IsEditable = false;
                    TextCollection.Add(annotationText);
                }
                // When the text was just appended, index equals its new position, so this line
                // addresses it.
                TextCollection[index].TextFormat = "[a]";
            }
            else if (hasAnnotationText)
            {
                // Hiding keeps the text object and only empties its format.
                TextCollection[index].TextFormat = string.Empty;
            }
        }

        private void CreateCalipers()
        {
            // Nothing is built without a base line and both delta lists. Unequal counts also leave
            // the existing lines as they are.
            if (baseLine == null || deltaXs == null || deltaYs == null)
            {
                return;
            }
            if (deltaXs.Count == deltaYs.Count)
            {
                int count = deltaXs.Count;
                NormalLines.Clear();
                BaseLines.Clear();
                for (int index = 0; index < count; index++)
                {
                    LineGraphics caliperLine = new LineGraphics();
                    GraphicElementTextCollection ts = new GraphicElementTextCollection(this);
                    foreach (GraphicElementText text in caliperLine.TextCollection)
                    {
                        if (text.Name == "AnnotationMeasurement")
                        {
                            ts.Add(text);
                            break;
                        }
                    }
                    caliperLine.TextCollection = ts;
                    caliperLine.IsMeasurementVisible = IsMeasurementVisible;
                    //Remove the line end which will be added when the element be created.
                    if (caliperLine.VisibleHandles.Contains((int)MetadataHandleTypes.LineEnd))
                    {
                        caliperLine.VisibleHandles.Remove((int)MetadataHandleTypes.LineEnd);
                    }
                    // Like the Points setter, each caliper shows a start handle instead of an end
                    // handle.
                    caliperLine.VisibleHandles.Add((int)MetadataHandleTypes.LineStart);//Add the center handle of caliper line.
                    //Calculate the caliperline by base line
                    var baseVector = new Vector(baseLine.X2 - baseLine.X1, baseLine.Y2 - baseLine.Y1);
                    baseVector.Normalize();
                    // Start = base start + deltaX times the unit base direction. Example: base
                    // (0,0)-(10,0) with deltaX 4 gives unit (1,0) and start (4,0).
                    var deltaXVector = Vector.Multiply(deltaXs[index], baseVector);
                    caliperLine.X1 = baseLine.X1 + deltaXVector.X;
                    caliperLine.Y1 = baseLine.Y1 + deltaXVector.Y;
                    // Rotates the base direction by +90° for positive deltaY and by -90° for
                    // negative. Zero gives 0°, so the line lies along the base with length 0.
                    // Continuing the example, deltaY 3 gives direction (0,1) and end (4,3).
                    double angel = Math.PI * Math.Sign(deltaYs[index]) / 2.0;

                    Vector vector1 = new Vector();
                    vector1.X = baseVector.X * Math.Cos(angel) - baseVector.Y * Math.Sin(angel);
                    vector1.Y = baseVector.X * Math.Sin(angel) + baseVector.Y * Math.Cos(angel);
                    vector1.Normalize();
                    caliperLine.X2 = caliperLine.X1 + vector1.X * Math.Abs(deltaYs[index]);
                    caliperLine.Y2 = caliperLine.Y1 + vector1.Y * Math.Abs(deltaYs[index]);
                    
                    //Base line for this caliper.
                    LineGraphics baseLineForCalliper = new LineGraphics();
                    //Remove the smarttext that is not needed for this line.
                    baseLineForCalliper.TextCollection.Clear();
                    var handle1 = new Point();
                    var handle2 = new Point();
                    // The parallel line is computed from the base line, the caliper's end and the
                    // caliper's length.
                    GeometryHelper.ParallelLineDistance(new Point(baseLine.X1, baseLine.Y1), new Point(baseLine.X2, baseLine.Y2), new Point(caliperLine.X2, caliperLine.Y2), Math.Abs(deltaYs[index]), out handle1, out handle2);
                    baseLineForCalliper.X1 = handle1.X;
                    baseLineForCalliper.Y1 = handle1.Y;
                    baseLineForCalliper.X2 = handle2.X;
                    baseLineForCalliper.Y2 = handle2.Y;
                    //Add the line and base line to element
                    NormalLines.Add(caliperLine);
                    BaseLines.Add(baseLineForCalliper);
                }
            }

        }

        private void OnElementsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                    foreach (object item in e.NewItems)
                    {
                        GraphicElement element = item as GraphicElement;
                        if (element != null)
                        {
                            // Removing before adding keeps a line that is added again from being
                            // subscribed twice.
                            element.PropertyChanged -= OnElementPropertyChanged;
                            element.PropertyChanged += OnElementPropertyChanged;
                        }
                    }
            }
        }
        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only geometry changes are forwarded; other child property changes are not re-raised.
            if (e.PropertyName == "Geometry")
            {
                OnPropertyChanged("Geometry");
            }
        }
    }
}
