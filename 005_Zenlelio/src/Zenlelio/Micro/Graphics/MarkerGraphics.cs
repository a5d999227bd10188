/*
 * Represents a single point overlay drawn as a marker shape at X, Y. By default the shape keeps a
 * size independent of the render scale: RenderCore and GetRenderBoundsCore both shrink it by 1 /
 * Scale around the point, and QueryNewRenderOnScaleChangeCore then requests a new render on scale
 * changes. Setting IsSizeZoomable draws the shape at its geometric size instead. Position flows
 * through the X and Y setters, which raise Geometry notifications, and is persisted under a
 * Geometry element together with IsSizeZoomable.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace Zenlelio.Micro.Graphics
{
    [GraphicElement(
        "MarkerGraphics",
        category: "Overlay",
        resource: "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayMarker",
        features: new object[] { FeatureGroup.Point, FeatureGroup.Image }
    )]
    public class MarkerGraphics : GraphicElement
    {
        private double x;
        private double y;

        // When false, the marker is drawn at a size independent of the render scale; it starts
        // false.
        private bool isSizeZoomable;

        public MarkerGraphics()
            : this("MarkerGraphics")
        {
        }

        // Protected so subclasses can register under their own name. New markers start
        // non-zoomable, with rotation disabled.
        protected MarkerGraphics(string category)
            : base(category)
        {
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasText));
            this.isSizeZoomable = false;
            this.IsRotationEnable = false;
        }

        public double X
        {
            get { return x; }
            set
            {
                // Notifications are raised only for a real change. Geometry is raised too, because
                // the shape is built at the point.
                if (x != value)
                {
                    x = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("X");
                }
            }
        }

        public double Y
        {
            get { return y; }
            set
            {
                if (y != value)
                {
                    y = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Y");
                }
            }
        }

        public bool IsSizeZoomable
        {
            get
            {
                return isSizeZoomable;
            }

            set
            {
                // This changes only the look, so only a visual notification is raised.
                if (isSizeZoomable != value)
                {
                    isSizeZoomable = value;
                    OnVisualPropertyChanged("IsSizeZoomable");
                }
            }
        }

        public override void ScaleImageTransform(double scale)
        {
            base.ScaleImageTransform(scale);
            // Coordinates scale about the origin; for example, (10, 20) with a scale of 0.5
            // becomes (5, 10).
            this.X *= scale;
            this.Y *= scale;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            IXStorage geoStorage = st.GetElement("Geometry");
            if (geoStorage != null)
            {
                // Current values are the defaults for missing elements, so a file without
                // IsSizeZoomable keeps the marker's current setting.
                X = geoStorage.GetElementValue("X", this.x);
                Y = geoStorage.GetElementValue("Y", this.y);
                IsSizeZoomable = geoStorage.GetElementValue("IsSizeZoomable", IsSizeZoomable);
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            IXStorage geoStorage = st.OpenElement("Geometry");
            geoStorage.SetElementValue("X", X);
            geoStorage.SetElementValue("Y", Y);

            // IsSizeZoomable is written only for a full save or when true. An omitted value is
            // read back as the current setting, which is false for a new marker.
            if (st.IsFullSave || this.IsSizeZoomable)
            {
                geoStorage.SetElementValue("IsSizeZoomable", IsSizeZoomable);
            }
        }

        protected override void TransformCore(Transform transform)
        {
            if (transform == null)
                return;
            // Only the point is mapped; the base TransformCore is not called.
            Point newPoint = transform.Transform(new Point(X, Y));
            X = newPoint.X;
            Y = newPoint.Y;
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            var geom = GetGeometry();
            if (geom != null)
            {
                if (!IsSizeZoomable)
                {
                    // Scaling by 1 / Scale around the marker's own point cancels the render scale
                    // for the shape while its position stays put; for example, Scale 4 shrinks the
                    // shape to a quarter. A zero stroke thickness falls back to a hairline pen,
                    // and the Pop below matches this push.
                    var transformMatrix = new ScaleTransform(1 / renderContext.Scale, 1 / renderContext.Scale, x, y);
                    drawingContext.PushTransform(transformMatrix);
                    drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(StrokeThickness == 0 ? HairlineThickness : StrokeThickness), geom);
                    drawingContext.Pop();
                }
                else
                {
                    // A zoomable marker uses the render context's pen and no extra transform.
                    drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(renderContext), geom);
                }
            }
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
                    // Plain handles share one brush and pen. A touch handle draws each path in its
                    // PathList with that path's own fill and a frozen pen made from its stroke.
                    TouchHandle touchHandle = handle as TouchHandle;
                    if (touchHandle == null)
                    {
                        drawingContext.DrawGeometry(brush, pen, handle.Geometry);
                    }
                    else
                    {
                        for (int i = 0; i < touchHandle.PathList.Count; i++)
                        {
                            Pen gPen = new Pen(touchHandle.PathList[i].Stroke, touchHandle.PathList[i].StrokeThickness);
                            gPen.Freeze();
                            drawingContext.DrawGeometry(touchHandle.PathList[i].Fill, gPen, touchHandle.PathList[i].Data);
                        }
                    }
                }
            }
        }

        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();
            // There is one position handle with context 0, followed by the text handles numbered
            // from 0.
            handles.Add(new Handle(this, 0, CreateHandleGeometry(new Point(X, Y), GeometryOrientation.Point), Cursors.SizeAll));
            int index = 0;
            foreach (GraphicElementText text in TextCollection)
            {
                text.AddTextHandles(handles, index);
                ++index;
            }
            return handles;
        }

        protected override bool IntersectsRectCore(Rect rect)
        {
            // The hit test uses a 1 by 1 square centred on the point, rotated first when Rotation
            // is non-zero, whatever the marker size. For example, a point at (10, 10) is tested as
            // Rect(9.5, 9.5, 1, 1).
            var rotateTransform = (Rotation != 0) ? GetRotateTransform() : null;
            Point center = new Point(X, Y);
            if (rotateTransform != null)
                center = rotateTransform.Transform(center);

            Rect newRect = new Rect(center.X - 0.5, center.Y - 0.5, 1, 1);
            if (rect.IntersectsWith(newRect))
            {
                return true;
            }
            return false;
        }

        protected override string GetIconNameCore()
        {
            return "OverlayMarker";
        }

        protected override Geometry GetGeometryCore()
        {
            return GeometryHelper.CreateMarkerGeometry(MarkerStyle, new Point(X, Y), MarkerSize);
        }

        protected override Rect GetRenderBoundsCore(RenderContext renderContext)
        {
            var bounds = this.Bounds;

            var scale = (renderContext != null) ? renderContext.Scale : 1.0;
            // Bounds are returned as they are when there is no render context, when the scale is
            // about zero, when the marker is zoomable, or when the bounds are empty.
            if (renderContext == null || Math.Abs(scale) < double.Epsilon || IsSizeZoomable || bounds == Rect.Empty)
            {
                return bounds;
            }

            // This is the same scaling about the point as in RenderCore, so the reported bounds
            // match the drawn shape; combining with an empty geometry applies the transform to the
            // rectangle. For example, 8 by 8 bounds centred on the point become 4 by 4 at Scale 2.
            var transformMatrix = new ScaleTransform(1 / renderContext.Scale, 1 / renderContext.Scale, x, y);

            var rectGeo = new RectangleGeometry(bounds);
            var geoResult = Geometry.Combine(Geometry.Empty, rectGeo, GeometryCombineMode.Union, transformMatrix);
            return geoResult.Bounds;
        }

        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            MarkerGraphics otherGraphics = sourceElement as MarkerGraphics;
            if (otherGraphics != null)
            {
                // Fields are written directly, so no change notifications are raised.
                // IsSizeZoomable is not copied, and a source of another type is ignored.
                x = otherGraphics.X;
                y = otherGraphics.Y;
            }
        }

        protected override void InitCore(Point startPoint)
        {
            // This goes through the setters, so change notifications are raised.
            X = startPoint.X;
            Y = startPoint.Y;
        }

        protected override bool QueryNewRenderOnScaleChangeCore(double oldScale, double newScale,
                                                                bool isControlSelected)
        {
            // A non-zoomable marker's drawing depends on the render scale, so it requests a new
            // render on every scale change.
            return base.QueryNewRenderOnScaleChangeCore(oldScale, newScale, isControlSelected) ||
                   !IsSizeZoomable;
        }

        protected override System.Collections.Generic.IList<Point> GetPointsCore()
        {
            return new List<Point>() { new Point(x, y) };
        }

        protected override void EnableAnnotationTextCore(bool enable)
        {
            base.EnableAnnotationTextCore(enable);
            // After the base enables or disables the annotation, any annotation text found is
            // switched to relative positioning.
            GraphicElementText text = TextCollection.GetTextElement("Annotation");
            if (text != null)
                text.PositionType = GraphicElementText.TextPositionType.RelativePosition;
        }

        protected override void AdjustHandleSizeCore(double scale)
        {
            // The scale argument is ignored; the handle size is fixed at 5.
            HandleSize = 5;
        }
    }
}
