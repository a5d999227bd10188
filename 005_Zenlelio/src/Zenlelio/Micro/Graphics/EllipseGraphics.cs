/*
 * Keeps an axis-aligned ellipse as a center point and two radii in four fields, and derives from
 * them its drawing, hit test, bounds, edit handles and outline points. The property setters and
 * SetEllipse are the paths that change the geometry with notifications; XML loading, TransformCore
 * and ScaleImageTransform all go through SetEllipse, so its rules (no event on an unchanged value,
 * negative radii ignored) hold for them too. InitCore and CopyGeometryFromCore write the fields
 * directly and raise no notifications. The label offset formula appears in both SetEllipse and
 * EnableIdTextCore, so the two must be changed together.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Ellipse overlay element.
    /// </summary>
    public class EllipseGraphics : GraphicElement
    {
        #region private fields
        /// <summary>
        /// Name handed out by GetIconNameCore to pick this element's icon.
        /// </summary>
        internal const string IconNameString = "OverlayEllipse";

        /// <summary>
        /// Setters and SetEllipse keep the radii non-negative, but InitCore and
        /// CopyGeometryFromCore assign them without that check.
        /// </summary>
        private double centerX;
        private double centerY;
        private double radiusX;
        private double radiusY;
        #endregion

        /// <summary>
        /// Default constructor.
        /// </summary>
        public EllipseGraphics() : this("EllipseGraphics") { }

        /// <summary>
        /// Constructor, allows to specifiy an instance name in addition.
        /// </summary>
        /// <param name="category">Instance name used for xml tag.</param>
        protected EllipseGraphics(string category) : base(category)
        {
            // Declares that this element supports line, fill, text and annotation features.
            SetMetadata(new GraphicElementMetadata(
                GraphicElementMetadata.GraphicElementFeatures.HasLines
                | GraphicElementMetadata.GraphicElementFeatures.HasFill
                | GraphicElementMetadata.GraphicElementFeatures.HasText
                | GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));
        }

        #region Public properties

        /// <summary>
        /// Gets or sets the x-coordinate of the ellipse's center.
        /// Notifies view to redraw in case of value change.
        /// </summary>
        public double CenterX
        {
            get
            {
                return this.centerX;
            }
            set
            {
                // Skips notifications when the value is unchanged; because NaN never compares
                // equal, assigning NaN always counts as a change.
                if (this.centerX != value)
                {
                    this.centerX = value;
                    // Raises the shared "Geometry" property change first, then a visual change
                    // named after this coordinate.
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("CenterX");
                }
            }
        }

        /// <summary>
        /// Gets or sets the y-coordinate of the ellipse's center.
        /// Notifies view to redraw in case of value change.
        /// </summary>
        public double CenterY
        {
            get
            {
                return this.centerY;
            }
            set
            {
                if (this.centerY != value)
                {
                    this.centerY = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("CenterY");
                }
            }
        }

        /// <summary>
        /// Gets or sets the x-radius of the ellipse.
        /// Notifies view to redraw in case of value change.
        /// </summary>
        public double RadiusX
        {
            get
            {
                return this.radiusX;
            }
            set
            {
                // A negative value is silently dropped: setting RadiusX to -3 keeps the old radius
                // and raises no event.
                if (value >= 0 && this.radiusX != value)
                {
                    this.radiusX = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("RadiusX");
                }
            }
        }

        /// <summary>
        /// Gets or sets the y-radius of the object.
        /// Notifies view to redraw in case of value change.
        /// </summary>
        public double RadiusY
        {
            get
            {
                return this.radiusY;
            }
            set
            {
                if (value >= 0 && this.radiusY != value)
                {
                    this.radiusY = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("RadiusY");
                }
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Set the entire geometry in one go (single event for visual invalidation).
        /// </summary>
        /// <param name="centerX">The x-coordinate of the center of the ellipse.</param>
        /// <param name="centerY">The y-coordinate of the center of the ellipse.</param>
        /// <param name="radiusX">The radius of the ellipse along the x-axis.</param>
        /// <param name="radiusY">The radius of the ellipse along the y-axis.</param>
        public void SetEllipse(
            double centerX,
            double centerY,
            double radiusX,
            double radiusY)
        {
            // Despite its name, centerChanged is set by any of the four values changing and gates
            // the visual invalidation; sizeChanged is set only by a radius change and gates the
            // label move.
            bool centerChanged = false;
            bool sizeChanged = false;

            if (this.centerX != centerX)
            {
                this.centerX = centerX;
                centerChanged = true;
                OnPropertyChanged("CenterX");
            }

            if (this.centerY != centerY)
            {
                this.centerY = centerY;
                centerChanged = true;
                OnPropertyChanged("CenterY");
            }

            // Each radius is checked on its own, so a negative radiusX is skipped while the center
            // and radiusY still apply.
            if (radiusX >= 0 && this.radiusX != radiusX)
            {
                this.radiusX = radiusX;
                centerChanged = true;
                sizeChanged = true;
                OnPropertyChanged("RadiusX");
            }

            if (radiusY >= 0 && this.radiusY != radiusY)
            {
                this.radiusY = radiusY;
                centerChanged = true;
                sizeChanged = true;
                OnPropertyChanged("RadiusY");
            }

            if (centerChanged)
            {
                // One visual invalidation covers the whole batch, while each changed value above
                // already got its own property notification.
                OnVisualPropertyChanged("Geometry");

                // The label is moved only when a radius changed and the display id is shown.
                // Example: RadiusX = RadiusY = 100, FontSize = 10 gives OffsetX = 100 - 70.71 - 10
                // = 19.29 and OffsetY = -19.29.
                if (sizeChanged && IsDisplayIdVisible)
                {
                    GraphicElementText label = TextCollection.GetTextElement("Label");

                    if (label != null)
                    {
                        label.OffsetX = RadiusX - RadiusX * Math.Sin(Math.PI / 4) - FontSize;
                        label.OffsetY = -(RadiusY - RadiusY * Math.Sin(Math.PI / 4) - FontSize);
                    }
                }
            }
        }

        /// <summary>
        /// Scale the complete image section associated to this element.
        /// </summary>
        /// <param name="scale">The scaling factor to apply.</param>
        public override void ScaleImageTransform(double scale)
        {
            // The base class scales first; then every geometry value is multiplied. Example: scale
            // 2 turns center (10, 20) with radii (5, 3) into (20, 40) with (10, 6). Negative
            // products are treated by SetEllipse's radius rule.
            base.ScaleImageTransform(scale);
            SetEllipse(
                this.centerX * scale,
                this.centerY * scale,
                this.radiusX * scale,
                this.radiusY * scale);
        }
        #endregion

        #region protected methods
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // Without a "Geometry" node the geometry stays as it is.
            IXStorage geometryNode = st.GetElement("Geometry");

            if (geometryNode != null)
            {
                // Each value falls back to the current one, so a node holding only some values
                // changes just those. SetEllipse then applies the usual notifications and the
                // negative-radius rule.
                double centerX = geometryNode.GetElementValue("CenterX", this.CenterX);
                double centerY = geometryNode.GetElementValue("CenterY", this.CenterY);
                double radiusX = geometryNode.GetElementValue("RadiusX", this.RadiusX);
                double radiusY = geometryNode.GetElementValue("RadiusY", this.RadiusY);

                SetEllipse(centerX, centerY, radiusX, radiusY);
            }
        }

        /// <summary>
        /// Writes under "Geometry" the same four names LoadFromXmlCore reads; renaming one side
        /// breaks loading of saved files.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            IXStorage geometryNode = st.OpenElement("Geometry");
            geometryNode.SetElementValue("CenterX", this.CenterX);
            geometryNode.SetElementValue("CenterY", this.CenterY);
            geometryNode.SetElementValue("RadiusX", this.RadiusX);
            geometryNode.SetElementValue("RadiusY", this.RadiusY);
        }

        /// <summary>
        /// A null transform leaves the ellipse unchanged.
        /// </summary>
        protected override void TransformCore(Transform transform)
        {
            if (transform == null)
            {
                return;
            }

            // Center
            Point center = transform.Transform(new Point(CenterX, CenterY));

            // Only a ScaleTransform changes the radii; for any other transform type only the
            // center is mapped and the radii are kept.
            double rx = RadiusX;
            double ry = RadiusY;

            if (transform is ScaleTransform)
            {
                // Math.Abs keeps a mirroring scale from producing a negative radius, which
                // SetEllipse would ignore. Example: ScaleX = -2 with RadiusX = 5 gives 10.
                rx = Math.Abs(((ScaleTransform)transform).ScaleX * RadiusX);
                ry = Math.Abs(((ScaleTransform)transform).ScaleY * RadiusY);
            }

            // Radius
            SetEllipse(center.X, center.Y, rx, ry);
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // Nothing is drawn without a drawing context.
            if (drawingContext == null)
            {
                return;
            }

            Geometry geometry = GetGeometry();

            if (geometry != null)
            {
                // Fills and strokes the geometry with the element's current fill brush and the pen
                // chosen for this render context.
                drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(renderContext), geometry);
            }
        }

        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (drawingContext == null)
            {
                return;
            }

            // Draws handle shapes onto the adorner layer with the shared handle brush.
            HandleCollection handles = GetHandles();
            if (handles != null)
            {
                Brush brush = SharedResources.HandleBrush;
                Pen pen = GetHandlePen(renderContext);

                foreach (Handle handle in handles)
                {
                    Int32 oc = (int)handle.OwnerContext;

                    // Handles whose OwnerContext converts to 0 are not drawn.
                    if (oc != 0)
                    {
                        drawingContext.DrawGeometry(brush, pen, handle.Geometry);
                    }
                }

            }
        }

        /// <summary>
        /// Returns a handle collection for the current element for running in edit mode.
        /// </summary>
        /// <returns>Handle collection for editable element.</returns>
        protected override HandleCollection GetHandlesCore()
        {
            // Nine handles numbered 1 to 9 sit on the bounding box in reading order: top-left,
            // top, top-right, left, center, right, bottom-left, bottom, bottom-right. Each gets a
            // resize or move cursor adjusted by GetRotatedCursor.
            HandleCollection handles = new HandleCollection();

            // References to current context left top.
            handles.Add(new Handle(this, 1,
                CreateHandleGeometry(new Point(CenterX - RadiusX, CenterY - RadiusY), GeometryOrientation.TopLeft),
                GetRotatedCursor(System.Windows.Input.Cursors.SizeNWSE)));

            // References to current context top.
            handles.Add(new Handle(this, 2,
                CreateHandleGeometry(new Point(CenterX, CenterY - RadiusY), GeometryOrientation.Top),
                GetRotatedCursor(System.Windows.Input.Cursors.SizeNS)));

            // References to current context right top.
            handles.Add(new Handle(this, 3,
                CreateHandleGeometry(new Point(CenterX + RadiusX, CenterY - RadiusY), GeometryOrientation.TopRight),
                GetRotatedCursor(System.Windows.Input.Cursors.SizeNESW)));

            // References to current context left.            
            handles.Add(new Handle(this, 4,
                CreateHandleGeometry(new Point(CenterX - RadiusX, CenterY), GeometryOrientation.Left),
                GetRotatedCursor(System.Windows.Input.Cursors.SizeWE)));

            // This element should use the whole context for moving ... but in some situations the 
            // center handle is helpful
            handles.Add(new Handle(this, 5,
                CreateHandleGeometry(new Point(CenterX, CenterY), GeometryOrientation.Center),
                GetRotatedCursor(System.Windows.Input.Cursors.ScrollAll)));

            // References to current context right.
            handles.Add(new Handle(this, 6,
                CreateHandleGeometry(new Point(CenterX + RadiusX, CenterY), GeometryOrientation.Right),
                GetRotatedCursor(System.Windows.Input.Cursors.SizeWE)));

            // References to current context left bottom.
            handles.Add(new Handle(this, 7,
                CreateHandleGeometry(new Point(CenterX - RadiusX, CenterY + RadiusY), GeometryOrientation.BottomLeft),
                GetRotatedCursor(System.Windows.Input.Cursors.SizeNESW)));

            // References to current context bottom.
            handles.Add(new Handle(this, 8,
                CreateHandleGeometry(new Point(CenterX, CenterY + RadiusY), GeometryOrientation.Bottom),
                GetRotatedCursor(System.Windows.Input.Cursors.SizeNS)));

            // References to current context right bottom.
            handles.Add(new Handle(this, 9,
                CreateHandleGeometry(new Point(CenterX + RadiusX, CenterY + RadiusY), GeometryOrientation.BottomRight),
                GetRotatedCursor(System.Windows.Input.Cursors.SizeNWSE)));

            // Each text element adds its own handles, receiving its position in the text
            // collection as the index.
            int i = 0;
            foreach (GraphicElementText text in TextCollection)
            {
                text.AddTextHandles(handles, i);
                i++;
            }

            // Added last, this handle with number 0 covers the whole ellipse area so the element
            // can be dragged anywhere inside it; its cursor is not rotated.
            EllipseGeometry areaGeometry = new EllipseGeometry(new Point(CenterX, CenterY), RadiusX, RadiusY);
            handles.Add(new Handle(this, 0, areaGeometry, Cursors.ScrollAll));
            return handles;
        }

        /// <summary>
        /// Checks whether the element intersects the given rectangle.
        /// </summary>
        /// <param name="rect">The test rectangle.</param>
        /// <returns>True, if the element intersects the given rectangle.</returns>
        protected override bool IntersectsRectCore(Rect rect)
        {
            // The using block closes the timing section on every return path, including the early
            // return inside.
            using (TimingSection timing =
                new TimingSection(
                    typeof(EllipseGraphics), 1, "IntersectsRectCore", "IntersectsRectCore"))
            {
                Geometry geometry = GetGeometry();
                if (geometry != null)
                {
                    RectangleGeometry rg = new RectangleGeometry(rect);
                    IntersectionDetail detail = IntersectionDetail.Empty;

                    // With rotation, the rotated ellipse is tested against the rectangle directly.
                    if (Rotation != 0)
                    {
                        detail = rg.FillContainsWithDetail(
                            GeometryHelper.GetTransformedGeometry(geometry, GetRotateTransform()));
                    }
                    else
                    {
                        // Unrotated fast path: a rectangle corner (x, y) lies strictly inside when
                        // (x-cx)²/rx² + (y-cy)²/ry² < 1. Example: center (0, 0), rx = 4, ry = 2,
                        // corner (2, 1) gives 4/16 + 1/4 = 0.5, so it intersects. A zero radius
                        // yields infinity or NaN, and the comparison then fails.
                        double rx2 = radiusX * radiusX;
                        double ry2 = radiusY * radiusY;

                        if (Math.Pow(rect.Left - centerX, 2) / rx2 + Math.Pow(rect.Top - centerY, 2) / ry2 < 1
                            || Math.Pow(rect.Left - centerX, 2) / rx2 + Math.Pow(rect.Bottom - centerY, 2) / ry2 < 1
                            || Math.Pow(rect.Right - centerX, 2) / rx2 + Math.Pow(rect.Top - centerY, 2) / ry2 < 1
                            || Math.Pow(rect.Right - centerX, 2) / rx2 + Math.Pow(rect.Bottom - centerY, 2) / ry2 < 1)
                        {
                            return true;
                        }

                        // Reached when no corner is inside, for example when the ellipse lies
                        // wholly within the rectangle or only its edge crosses it.
                        detail = rg.FillContainsWithDetail(geometry);
                    }

                    // Any detail other than Empty (overlap, containment either way) counts as an
                    // intersection.
                    if (detail != IntersectionDetail.Empty)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        protected override void InitCore(Point startPoint)
        {
            // Starts a new ellipse at the start point with unit radii, writing fields directly
            // without notifications.
            this.centerX = startPoint.X;
            this.centerY = startPoint.Y;
            this.radiusX = 1; 
            this.radiusY = 1; 
        }

        /// <summary>
        /// Gets the name of the icon that represents this element in the UI.
        /// </summary>
        /// <returns>Icon name string.</returns>
        protected override string GetIconNameCore()
        {
            return IconNameString;
        }

        protected override Geometry GetGeometryCore()
        {
            // Built from the unrotated bounding box; rotation is applied elsewhere, as in
            // IntersectsRectCore.
            return new EllipseGeometry(new Rect(centerX - radiusX, centerY - radiusY, 2 * radiusX, 2 * radiusY));
        }

        protected override double GetBoundsCenterXCore()
        {
            return centerX;
        }

        protected override double GetBoundsCenterYCore()
        {
            return centerY;
        }

        protected override double GetBoundsHeightCore()
        {
            // The bounds are the unrotated axis-aligned box, twice each radius.
            return radiusY * 2;
        }

        protected override double GetBoundsWidthCore()
        {
            return radiusX * 2;
        }

        protected override Rect GetBoundsCore()
        {
            // Same box as GetGeometryCore uses: for center (10, 10) with radii (4, 2) it spans x 6
            // to 14 and y 8 to 12.
            return new Rect(centerX - radiusX, centerY - radiusY, radiusX * 2, radiusY * 2);
        }

        /// <summary>
        /// Copies the geometry from the source element to this element instance.
        /// </summary>
        /// <param name="sourceElement">The source element.</param>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            // A source of any other type is ignored and this element is left unchanged.
            EllipseGraphics source = sourceElement as EllipseGraphics;
            if (source != null)
            {
                // Copies directly into the fields, bypassing setters, so no change notifications
                // are raised.
                this.centerX = source.CenterX;
                this.centerY = source.CenterY;
                this.radiusX = source.RadiusX;
                this.radiusY = source.RadiusY;
            }
        }

        protected override void EnableIdTextCore(bool enable)
        {
            // The base class handles enabling first; then the label gets the same offsets
            // SetEllipse computes after a resize.
            base.EnableIdTextCore(enable);

            if (enable)
            {
                GraphicElementText idText = TextCollection.GetTextElement("Label");
                if (idText != null)
                {
                    idText.OffsetX = RadiusX - RadiusX * Math.Sin(Math.PI / 4) - FontSize;
                    idText.OffsetY = -(RadiusY - RadiusY * Math.Sin(Math.PI / 4) - FontSize);
                }
            }
        }

        protected override IList<Point> GetPointsCore()
        {
            // Returns points of the flattened, unrotated ellipse outline.
            EllipseGeometry eg = new EllipseGeometry(new Point(CenterX, CenterY), RadiusX, RadiusY);
            return GeometryHelper.GetPointsFromFlattenedGeometry(eg);
        }

        #endregion
    }
}
