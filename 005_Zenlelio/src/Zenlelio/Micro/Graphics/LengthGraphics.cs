/*
 * Draws a length overlay from a normal line and up to two base lines, which are drawn as slightly
 * extended guides. Points exposes the lines as one flat list of endpoints: reading rebuilds the
 * list from the lines, and writing rebuilds the lines from the list, using the same index layout.
 * InitCore starts the element with only a zero-length normal line at the start point, with arrows
 * at both ends. GetGeometryCore and GetHandlesCore then work from whichever lines exist, and
 * RenderAdornerLayerCore draws only the handles each line lists as visible.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    [GraphicElement(
        "LengthGraphics",
        category: "Overlay",
        resource: "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayLength",
        features: new object[] { FeatureGroup.Line, FeatureGroup.Image }
    )]
    public class LengthGraphics : CaliperGraphics
    {
        // Backing collection for Points. The getter clears and refills this same instance, so a
        // reference held by a caller changes on each read.
        private ObservablePointCollection points;

        public LengthGraphics()
            : base("LengthGraphics")
        {
            // The metadata declares lines, text, and line begin and end styles.
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasText | GraphicElementMetadata.GraphicElementFeatures.HasLineBegin | GraphicElementMetadata.GraphicElementFeatures.HasLineEnd));
        }

        public ObservablePointCollection Points
        {
            get
            {
                if (points == null)
                    points = new ObservablePointCollection();

                // Layout when all lines exist: points 0-1 are the normal line's X1 then X2, 2-3
                // the first base line's X2 then X1, and 4-5 the second base line's X2 then X1. A
                // missing line shifts later points down; for example, without the first base line
                // the second one fills 2-3. When no line exists, the stored collection is returned
                // unchanged.
                if (NormalLine != null || BaseLine1 != null || BaseLine2 != null)
                {
                    points.Clear();

                    if (NormalLine != null)
                    {
                        points.Add(new Point(NormalLine.X1, NormalLine.Y1));
                        points.Add(new Point(NormalLine.X2, NormalLine.Y2));
                    }

                    if (BaseLine1 != null)
                    {
                        points.Add(new Point(BaseLine1.X2, BaseLine1.Y2));
                        points.Add(new Point(BaseLine1.X1, BaseLine1.Y1));
                    }

                    if (BaseLine2 != null)
                    {
                        points.Add(new Point(BaseLine2.X2, BaseLine2.Y2));
                        points.Add(new Point(BaseLine2.X1, BaseLine2.Y1));
                    }
                }

                return points;
            }

            set
            {
                if (this.points != value)
                {
                    this.points = value;
                    // Lines are rebuilt only for 4 to 6 points. Four or five points give no second
                    // base line, and a fifth point is ignored; six points add one. Other counts
                    // only store the collection, and the notifications below are raised in both
                    // cases.
                    if (points != null && points.Count >= 4 && points.Count <= 6)
                    {
                        NormalLine = new LineGraphics();
                        BaseLine1 = new LineGraphics();
                        BaseLine2 = points.Count >= 6 ? new LineGraphics() : null;

                        // Context 0 is added to the new normal line's visible handles, which
                        // RenderAdornerLayerCore checks before drawing.
                        NormalLine.VisibleHandles.Add(0);

                        NormalLine.X1 = points[0].X;
                        NormalLine.Y1 = points[0].Y;
                        NormalLine.X2 = points[1].X;
                        NormalLine.Y2 = points[1].Y;

                        // Base line points are read X2 first, matching the order the getter
                        // writes.
                        BaseLine1.X1 = points[3].X;
                        BaseLine1.Y1 = points[3].Y;
                        BaseLine1.X2 = points[2].X;
                        BaseLine1.Y2 = points[2].Y;

                        if (BaseLine2 != null)
                        {
                            BaseLine2.X1 = points[5].X;
                            BaseLine2.Y1 = points[5].Y;
                            BaseLine2.X2 = points[4].X;
                            BaseLine2.Y2 = points[4].Y;
                        }
                    }

                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Points");
                }
            }
        }

        protected override HandleCollection GetHandlesCore()
        {
            // Handles are gathered from the normal line first, then from each base line. Each line
            // takes this element's handle size and has its handles re-parented here, and a body
            // handle and the text handles follow.
            HandleCollection handles = new HandleCollection();

            if (NormalLine != null)
            {
                NormalLine.HandleSize = HandleSize;
                HandleCollection lineHandles = NormalLine.GetHandles();
                foreach (var handle in lineHandles)
                {
                    handle.OwnerParent = this;
                    handles.Add(handle);
                }
            }

            if (BaseLine1 != null)
            {
                BaseLine1.HandleSize = HandleSize;
                HandleCollection lineHandles = BaseLine1.GetHandles();
                foreach (var handle in lineHandles)
                {
                    handle.OwnerParent = this;
                    handles.Add(handle);
                }
            }
            if (BaseLine2 != null)
            {
                BaseLine2.HandleSize = HandleSize;
                HandleCollection lineHandles = BaseLine2.GetHandles();
                foreach (var handle in lineHandles)
                {
                    handle.OwnerParent = this;
                    handles.Add(handle);
                }
            }

            Geometry geom = GetGeometry();
            if (geom != null)
            {
                // The body handle is the geometry widened by a pen twice the handle size, built
                // with this element and context 0.
                geom = geom.GetWidenedPathGeometry(new Pen(Stroke, HandleSize * 2.0));
                handles.Add(new Handle(this, 0, geom, Cursors.ScrollAll));
            }

            int index = 0;
            foreach (GraphicElementText text in TextCollection)
            {
                text.AddTextHandles(handles, index);
                ++index;
            }
            return handles;
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // The base rendering is not called. The normal line is drawn directly, and the base
            // lines are drawn only as a pair, through their extended geometry.
            if (NormalLine != null)
                NormalLine.Render(drawingContext, renderContext);

            if (BaseLine1 != null && BaseLine2 != null)
            {
                var linePen = GetLinePen(renderContext);
                Pen extLinePen = null;
                double additionalLength = 0;
                // With a line pen, the guides use half its thickness and extend three thicknesses
                // past each base line's far end; for example, thickness 2 gives a 1-wide pen and 6
                // extra units. Without a line pen, the pen stays null and no length is added.
                if (linePen != null)
                {
                    extLinePen = new Pen(linePen.Brush, linePen.Thickness * 0.5);
                    additionalLength = linePen.Thickness * 3.0;
                }
                drawingContext.DrawGeometry(Stroke, extLinePen, GetExtensionLineGeometry(drawingContext, renderContext, additionalLength));
            }
        }

        private Geometry GetExtensionLineGeometry(DrawingContext drawingContext, RenderContext renderContext, double additionalLength)
        {
            // Scaling by 1 + additionalLength / length lengthens the vector by exactly
            // additionalLength and keeps its direction; for example, (0,0)-(10,0) with 6 gives an
            // end at (16,0). Each guide runs from X1 through X2.
            Vector vector = new Vector(BaseLine1.X2 - BaseLine1.X1, BaseLine1.Y2 - BaseLine1.Y1);
            // A zero-length base line is left unextended.
            if (vector.Length > 0)
                vector = Vector.Multiply(vector, 1.0 + (additionalLength / vector.Length));
            Geometry g1 = new LineGeometry(new Point(BaseLine1.X1, BaseLine1.Y1), new Point(BaseLine1.X1 + vector.X, BaseLine1.Y1 + vector.Y));

            vector = new Vector(BaseLine2.X2 - BaseLine2.X1, BaseLine2.Y2 - BaseLine2.Y1);
            if (vector.Length > 0)
                vector = Vector.Multiply(vector, 1.0 + (additionalLength / vector.Length));
            Geometry g2 = new LineGeometry(new Point(BaseLine2.X1, BaseLine2.Y1), new Point(BaseLine2.X1 + vector.X, BaseLine2.Y1 + vector.Y));

            GeometryGroup geometryGroup = new GeometryGroup();
            if (g1 != null)
                geometryGroup.Children.Add(g1);
            if (g2 != null)
                geometryGroup.Children.Add(g2);

            return geometryGroup;
        }

        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            HandleCollection handles = GetHandles();
            if (handles != null)
            {
                var brush = SharedResources.HandleBrush;
                var pen = GetHandlePen(renderContext);

                foreach (var handle in handles)
                {
                    // A handle with a non-negative context is drawn only when its owner is one of
                    // the three lines and that line lists the context in VisibleHandles.
                    var index = (int)handle.OwnerContext;
                    // Index < 0 means IndexLess handles which can be rendered anytime
                    if (index < 0 || (handle.Owner == BaseLine1 && BaseLine1.VisibleHandles.Contains(index)) || (handle.Owner == BaseLine2 && BaseLine2.VisibleHandles.Contains(index)) || (handle.Owner == NormalLine && NormalLine.VisibleHandles.Contains(index)))
                    {
                        drawingContext.DrawGeometry(brush, pen, handle.Geometry);
                    }
                }
            }
        }

        protected override void InitCore(Point startPoint)
        {
            // A new normal line replaces any existing one, collapsed to the start point with
            // closed arrows at both ends. Base lines are not created here, and the base InitCore
            // is not called.
            NormalLine = new LineGraphics();

            NormalLine.X1 = startPoint.X;
            NormalLine.Y1 = startPoint.Y;
            NormalLine.X2 = startPoint.X;
            NormalLine.Y2 = startPoint.Y;

            NormalLine.LineBeginStyle = LineEndingsStyle.ClosedArrow;
            NormalLine.LineEndStyle = LineEndingsStyle.ClosedArrow;
        }

        protected override string GetIconNameCore()
        {
            return "OverlayLength";
        }

        protected override Geometry GetGeometryCore()
        {
            // The normal line is required. Base lines are added when present as their plain
            // segments, without the extension drawn in RenderCore.
            if (NormalLine == null)
                return null;

            StreamGeometry geometry = new StreamGeometry();

            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(new Point(NormalLine.X1, NormalLine.Y1), false, false);
                context.LineTo(new Point(NormalLine.X2, NormalLine.Y2), true, true);

                if (BaseLine1 != null)
                {
                    context.BeginFigure(new Point(BaseLine1.X1, BaseLine1.Y1), false, false);
                    context.LineTo(new Point(BaseLine1.X2, BaseLine1.Y2), true, true);
                }

                if (BaseLine2 != null)
                {
                    context.BeginFigure(new Point(BaseLine2.X1, BaseLine2.Y1), false, false);
                    context.LineTo(new Point(BaseLine2.X2, BaseLine2.Y2), true, true);
                }
            }

            geometry.Freeze();

            return geometry;
        }
    }
}
