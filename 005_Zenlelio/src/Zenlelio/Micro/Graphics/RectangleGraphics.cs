/*
 * Represents an axis-aligned rectangle overlay held in four fields (left, top, width and height),
 * with turning kept in Rotation rather than in the fields. The properties and SetRectangle update
 * these fields and raise change notifications, and transforms, scaling, centering, copying,
 * initialization and XML load all go through them. Rendering, bounds, geometry and the outline
 * points are all derived from the same four fields. GetHandlesCore builds a three-by-three grid of
 * resize handles plus a body handle, and hit testing rotates the shape first and then checks its
 * overlap with the query rectangle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro;

using Zenlelio.Micro.Reflection;
using CyriTix;

namespace Zenlelio.Micro.Graphics
{
    #region RectangleGraphics

    [GraphicElement("RectangleGraphics", "Overlay", @"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle",
        FeatureGroup.Region2d, FeatureGroup.Image)]
    public class RectangleGraphics : GraphicElement
    {
        internal const string IconNameString = "OverlayRectangle";
        #region Private fields
        /// <summary>
        /// These fields describe the rectangle unrotated; rendering, bounds and geometry read them
        /// directly and bypass the property setters.
        /// </summary>
        private double left;
        private double top;
        private double width;
        private double height;
        #endregion

        #region Constructors

        public RectangleGraphics()
            : this("RectangleGraphics")
        {
        }

        protected RectangleGraphics(string category)
            : base(category)
        {
            // Declares support for lines, fill, text and annotation.
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines
                | GraphicElementMetadata.GraphicElementFeatures.HasFill
                | GraphicElementMetadata.GraphicElementFeatures.HasText
                | GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));
        }
        #endregion

        #region Properties

        public double Left
        {
            get { return left; }
            set
            {
                // An unchanged value raises nothing; a change raises both the Geometry property
                // and a visual change named after the side.
                if (left != value)
                {
                    left = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Left");
                }
            }
        }

        public double Top
        {
            get { return top; }
            set
            {
                if (top != value)
                {
                    top = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Top");
                }
            }
        }

        public double Width
        {
            get { return width; }
            set
            {
                // Negative widths are ignored without error, as are unchanged values; Height
                // follows the same rule.
                if (value >= 0 && width != value)
                {
                    width = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Width");
                }
            }
        }

        public double Height
        {
            get { return height; }
            set
            {
                if (value >= 0 && height != value)
                {
                    height = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Height");
                }
            }
        }
        #endregion

        #region Public methods

        public virtual void SetRectangle(double left, double top, double width, double height)
        {
            bool changed = false;
            // The fields are written directly, so each side raises only its own property. A
            // difference must exceed double.Epsilon, and a NaN argument never passes this test, so
            // it is ignored.
            if (Math.Abs(this.left - left) > double.Epsilon)
            {
                this.left = left;
                changed = true;
                OnPropertyChanged("Left");
            }

            if (Math.Abs(this.top - top) > double.Epsilon)
            {
                this.top = top;
                changed = true;
                OnPropertyChanged("Top");
            }

            if (width >= 0 && Math.Abs(this.width - width) > double.Epsilon)
            {
                this.width = width;
                changed = true;
                OnPropertyChanged("Width");
            }

            if (height >= 0 && Math.Abs(this.height - height) > double.Epsilon)
            {
                this.height = height;
                changed = true;
                OnPropertyChanged("Height");
            }

            // A single visual Geometry notification covers all the sides changed in the call.
            if (changed)
            {
                OnVisualPropertyChanged("Geometry");
            }
        }

        public override void ScaleImageTransform(double scale)
        {
            base.ScaleImageTransform(scale);
            // Each side goes through its setter; with a negative scale the position flips, but the
            // setters reject the negative Width and Height and leave them unchanged.
            Left *= scale;
            Top *= scale;
            Width *= scale;
            Height *= scale;
        }

        #endregion

        #region Protected overrides
        protected override void LoadFromXmlCore(IXStorage st)
        {
            IXStorage geomerySt = st.GetElement("Geometry");

            if (geomerySt != null)
            {
                // Values go through the property setters, so each change is announced and a
                // negative stored size is ignored.
                Left = geomerySt.GetElementValue("Left", Left);
                Top = geomerySt.GetElementValue("Top", Top);
                Width = geomerySt.GetElementValue("Width", Width);
                Height = geomerySt.GetElementValue("Height", Height);
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            IXStorage geomerySt = st.OpenElement("Geometry");

            if (geomerySt != null)
            {
                geomerySt.AddElementValue("Left", Left);
                geomerySt.AddElementValue("Top", Top);
                geomerySt.AddElementValue("Width", Width);
                geomerySt.AddElementValue("Height", Height);
            }
        }

        protected override void TransformCore(Transform transform)
        {
            if (transform == null)
            {
                return;
            }

            if (transform is ScaleTransform)
            {
                // Both corners are mapped and the smaller coordinates become the new top-left, so
                // a mirroring scale still gives a positive size: ScaleX -1 maps Left 10 and Width
                // 5 to corners -10 and -15, which gives left -15 and width 5.
                Point t1 = transform.Transform(new Point(Left, Top));
                Point t2 = transform.Transform(new Point(Left + Width, Top + Height));
                SetRectangle(t1.X < t2.X ? t1.X : t2.X, t1.Y < t2.Y ? t1.Y : t2.Y, Math.Abs(t2.X - t1.X), Math.Abs(t2.Y - t1.Y));
            }
            else if (transform is RotateTransform)
            {
                // The rotation moves only the center; the rectangle keeps its size and stays
                // axis-aligned in the fields, and the angle is added to Rotation instead.
                Point t1 = transform.Transform(new Point(CenterX, CenterY));
                SetRectangle(t1.X - Width / 2, t1.Y - Height / 2, Width, Height);
                Rotation += (transform as RotateTransform).Angle;
            }
            else
            {
                // Any other transform moves only the top-left corner and keeps the size, so a
                // shear or a general matrix does not resize the box.
                Point t1 = transform.Transform(new Point(Left, Top));
                SetRectangle(t1.X, t1.Y, Width, Height);
            }
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (drawingContext == null)
            {
                return;
            }

            Rect rect = new Rect(left, top, width, height);
            drawingContext.DrawRectangle(GetFillBrush(), GetLinePen(renderContext), rect);
        }

        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (drawingContext == null)
            {
                return;
            }

            HandleCollection handles = GetHandles();
            if (handles != null)
            {
                Brush handleBrush = SharedResources.HandleBrush;
                Pen handlePen = GetHandlePen(renderContext);
                foreach (Handle handle in handles)
                {
                    // Handle 0, the body that covers the whole rectangle, is not drawn; the other
                    // handles are drawn as plain geometry, or path by path when they are touch
                    // handles.
                    int item = (int)handle.OwnerContext;
                    if (item != 0)
                    {
                        TouchHandle touchHandle = handle as TouchHandle;
                        if (touchHandle == null)
                        {
                            drawingContext.DrawGeometry(handleBrush, handlePen, handle.Geometry);
                        }
                        else
                        {
                            for (int i = 0; i < touchHandle.PathList.Count; i++)
                            {
                                // Each pen is frozen before drawing, which makes it immutable and
                                // cheaper for WPF to render.
                                Pen pen = new Pen(touchHandle.PathList[i].Stroke, touchHandle.PathList[i].StrokeThickness);
                                pen.Freeze();
                                drawingContext.DrawGeometry(touchHandle.PathList[i].Fill, pen, touchHandle.PathList[i].Data);
                            }
                        }
                    }
                }
            }
        }

        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();

            int i = 0;
            // Text handles come first, each numbered by its text's index in the collection.
            foreach (GraphicElementText t in TextCollection)
            {
                t.AddTextHandles(handles, i);
                i++;
            }

            if (IsRotationEnable)
            {
                handles.Add(GetRotationHandle(10));
            }

            // Handle Numbering :  [1] [2] [3]    
            //                     [4] [5] [6]
            //                     [7] [8] [9]

            // Handles for apex 
            handles.Add(new Handle(this, 1, CreateHandleGeometry(new Point(Left, Top), GeometryOrientation.TopLeft), GetRotatedCursor(Cursors.SizeNWSE)));
            handles.Add(new Handle(this, 2, CreateHandleGeometry(new Point(Left + (Width / 2), Top), GeometryOrientation.Top), GetRotatedCursor(Cursors.SizeNS)));
            handles.Add(new Handle(this, 3, CreateHandleGeometry(new Point(Left + Width, Top), GeometryOrientation.TopRight), GetRotatedCursor(Cursors.SizeNESW)));
            handles.Add(new Handle(this, 4, CreateHandleGeometry(new Point(Left, Top + (Height / 2)), GeometryOrientation.Left), GetRotatedCursor(Cursors.SizeWE)));
            // The center handle 5 and the body handle 0 use the unrotated move cursor, while the
            // edge and corner cursors turn with the element.
            handles.Add(new Handle(this, 5, CreateHandleGeometry(new Point(Left + (Width / 2), Top + (Height / 2)), GeometryOrientation.Center), Cursors.ScrollAll));
            handles.Add(new Handle(this, 6, CreateHandleGeometry(new Point(Left + Width, Top + (Height / 2)), GeometryOrientation.Right), GetRotatedCursor(Cursors.SizeWE)));
            // Handle 7 is added after 8 and 9; each handle's grid position comes from its id, not
            // from the order in which it is added.
            handles.Add(new Handle(this, 8, CreateHandleGeometry(new Point(Left + (Width / 2), Top + Height), GeometryOrientation.Bottom), GetRotatedCursor(Cursors.SizeNS)));
            handles.Add(new Handle(this, 9, CreateHandleGeometry(new Point(Left + Width, Top + Height), GeometryOrientation.BottomRight), GetRotatedCursor(Cursors.SizeNWSE)));
            handles.Add(new Handle(this, 7, CreateHandleGeometry(new Point(Left, Top + Height), GeometryOrientation.BottomLeft), GetRotatedCursor(Cursors.SizeNESW)));
            // Body handle 0 spans the whole rectangle and is added last.
            handles.Add(new Handle(this, 0, new RectangleGeometry(new Rect(Left, Top, Width, Height)), Cursors.ScrollAll));

            return handles;
        }

        protected override bool IntersectsRectCore(Rect rect)
        {
            Geometry geometry = GetGeometry();
            if (geometry != null)
            {
                RectangleGeometry arect = new RectangleGeometry(rect);
                IntersectionDetail intersectionDetail = IntersectionDetail.Empty;

                // The shape is rotated to its on-screen form before testing, since the fields
                // describe it unrotated.
                if (Rotation != 0)
                {
                    geometry = GeometryHelper.GetTransformedGeometry(geometry, GetRotateTransform());
                }

                Point startPoint = rect.Location;
                Point topright = new Point(rect.Right, rect.Top);
                Point bottomLeft = new Point(rect.Left, rect.Bottom);
                Point bottomRight = new Point(rect.Right, rect.Bottom);

                // A corner of the query rectangle that lies inside the shape proves an overlap at
                // once.
                if (geometry.FillContains(startPoint)
                    || geometry.FillContains(topright)
                    || geometry.FillContains(bottomLeft)
                    || geometry.FillContains(bottomRight))
                {
                    return true;
                }

                // Otherwise, FillContainsWithDetail reports Empty only when the two shapes do not
                // touch, so this also catches a shape lying wholly inside the query rectangle or
                // crossing it without containing any of its corners.
                intersectionDetail = arect.FillContainsWithDetail(geometry);
                if (intersectionDetail != IntersectionDetail.Empty)
                {
                    return true;
                }
            }

            return false;
        }

        protected override void InitCore(Point startPoint)
        {
            // A new element starts as a 1 by 1 box at the start point; the fields are set directly
            // and each side is announced separately.
            left = startPoint.X;
            top = startPoint.Y;
            width = 1;
            height = 1;

            OnPropertyChanged("Top");
            OnPropertyChanged("Left");
            OnPropertyChanged("Width");
            OnPropertyChanged("Height");
        }

        protected override string GetIconNameCore()
        {
            return IconNameString;
        }

        protected override Geometry GetGeometryCore()
        {
            return new RectangleGeometry(new Rect(left, top, width, height));
        }

        protected override double GetBoundsCenterXCore()
        {
            // The center is derived from the fields: left 10 and width 20 give 20.
            return left + (width / 2);
        }

        protected override double GetBoundsCenterYCore()
        {
            return top + (height / 2);
        }

        protected override double GetBoundsHeightCore()
        {
            return height;
        }

        protected override double GetBoundsWidthCore()
        {
            return width;
        }

        protected override Rect GetBoundsCore()
        {
            return new Rect(left, top, width, height);
        }

        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            // A source that is not a RectangleGraphics is ignored, and nothing changes.
            RectangleGraphics source = sourceElement as RectangleGraphics;
            if (source != null)
            {
                left = source.Left;
                top = source.Top;
                width = source.Width;
                height = source.Height;

                OnPropertyChanged("Top");
                OnPropertyChanged("Left");
                OnPropertyChanged("Width");
                OnPropertyChanged("Height");
            }
        }

        protected override void AdjustElementSizeAndCenterCore(double cX, double cY, double w, double h)
        {
            // Center and size become a top-left corner: center (50, 30) with size 20 by 10 gives
            // left 40 and top 25.
            SetRectangle(cX - w / 2.0, cY - h / 2.0, w, h);
        }

        protected override IList<Point> GetPointsCore()
        {
            // The corners run top-left, top-right, bottom-right, bottom-left, and the first is
            // repeated to close the outline, which gives five points.
            return new List<Point>() 
            { 
                new Point(Left, Top), 
                new Point(Left + Width, Top), 
                new Point(Left + Width, Top + Height), 
                new Point(Left, Top + Height), 
                new Point(Left, Top) 
            };
        }
        #endregion
    }
    #endregion
}
