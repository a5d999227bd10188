/*
 * Draws a distance overlay built from the caliper's three lines: two base lines and a normal line.
 * GetHandlesCore gathers the lines' handles, a body handle and the text handles into one
 * collection. GetGeometryCore joins the same three segments into one frozen geometry, which also
 * feeds the body handle. RenderAdornerLayerCore draws only the handles each line marks as visible,
 * and RenderCore draws the second base line after the caliper base has drawn.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    [GraphicElement(
        "DistanceGraphics",
        category: "Overlay",
        resource: "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayDistance",
        features: new object[] { FeatureGroup.Line, FeatureGroup.Image }
    )]
    public class DistanceGraphics : CaliperGraphics
    {
        public DistanceGraphics()
            : base("DistanceGraphics")
        {
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            base.RenderCore(drawingContext, renderContext);
            if (BaseLine2 != null)
                BaseLine2.Render(drawingContext, renderContext);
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
                    // Apart from negative contexts, a handle is drawn only when its owner is one
                    // of the three lines and that line's VisibleHandles contains its context. A
                    // handle with a non-negative context owned by anything else is skipped.
                    var index = (int)handle.OwnerContext;
                    // Index < 0 means IndexLess handles which can be rendered anytime
                    if (index < 0 || (handle.Owner == BaseLine1 && BaseLine1.VisibleHandles.Contains(index)) || (handle.Owner == BaseLine2 && BaseLine2.VisibleHandles.Contains(index)) || (handle.Owner == NormalLine && NormalLine.VisibleHandles.Contains(index)))
                    {
                        drawingContext.DrawGeometry(brush, pen, handle.Geometry);
                    }
                }
            }
        }

        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();

            if (NormalLine != null)
            {
                // Each line takes this element's handle size before its handles are fetched, and
                // its handles are re-parented here. The order is normal line, then first base
                // line, then second base line.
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
                // The body handle is the whole geometry widened by a pen twice the handle size,
                // which gives a band of HandleSize on each side; for example, HandleSize 5 gives a
                // pen 10 wide.
                geom = geom.GetWidenedPathGeometry(new Pen(Stroke, HandleSize * 2.0));
                handles.Add(new Handle(this, 0, geom, Cursors.ScrollAll));
            }

            // Text handles come last, numbered from 0 in TextCollection order.
            int index = 0;
            foreach (GraphicElementText text in TextCollection)
            {
                text.AddTextHandles(handles, index);
                ++index;
            }
            return handles;
        }

        protected override Geometry GetGeometryCore()
        {
            // There is no geometry without the first base line; the other two lines are added only
            // when present.
            if (BaseLine1 == null)
                return null;

            StreamGeometry geometry = new StreamGeometry();

            using (StreamGeometryContext context = geometry.Open())
            {
                // Each segment is its own open, unfilled figure, so the lines are not joined to
                // each other.
                context.BeginFigure(new Point(BaseLine1.X1, BaseLine1.Y1), false, false);
                context.LineTo(new Point(BaseLine1.X2, BaseLine1.Y2), true, true);

                if (NormalLine != null)
                {
                    context.BeginFigure(new Point(NormalLine.X1, NormalLine.Y1), false, false);
                    context.LineTo(new Point(NormalLine.X2, NormalLine.Y2), true, true);
                }

                if (BaseLine2 != null)
                {
                    context.BeginFigure(new Point(BaseLine2.X1, BaseLine2.Y1), false, false);
                    context.LineTo(new Point(BaseLine2.X2, BaseLine2.Y2), true, true);
                }
            }

            // Freezing makes the geometry read-only so it can be handed out and reused.
            geometry.Freeze();

            return geometry;
        }

        protected override string GetIconNameCore()
        {
            return "OverlayDistance";
        }
    }
}
