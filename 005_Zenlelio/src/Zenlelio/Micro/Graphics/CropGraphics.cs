using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Crop rectangle graphic element.
    /// </summary>
    public class CropGraphics : GraphicElement
    {
        # region Private

        #region Constant string

        /// <summary>
        /// Icon name returned by GetIconNameCore; kept as a constant so other code can refer to the
        /// same name.
        /// </summary>
        internal const string IconNameString = "OverlayRectangle";
        
        #endregion

        #region GraphicElement Data Members

        /// <summary>
        /// Geometry in element coordinates. Width and height are never set negative through Width,
        /// Height or SetRectangle, but InitCore and CopyGeometryFromCore write the fields directly.
        /// </summary>
        private double left;
        private double top;
        private double width;
        private double height;
        /// <summary>
        /// Stored and returned as is; nothing in this class reads it when drawing or moving the
        /// frame.
        /// </summary>
        private Rect maxFrameRect;
        private double maxFrameRectRotation = 0.0;

        #endregion

        #endregion

        /// <summary>
        /// Default constructor using default category.
        /// </summary>
        public CropGraphics() :
            this("CropGraphics")
        {
        }

        /// <summary>
        /// Constructor setting the graphic element category.
        /// </summary>
        /// <param name="category">The name of this graphic element category.</param>
        protected CropGraphics(
            string category)
            : base(category)
        {
            // Metadata tells the base class which style features apply: lines, fill, text and
            // annotation.
            SetMetadata(new GraphicElementMetadata(
                        GraphicElementMetadata.GraphicElementFeatures.HasLines |
                        GraphicElementMetadata.GraphicElementFeatures.HasFill |
                        GraphicElementMetadata.GraphicElementFeatures.HasText |
                        GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));
        }

        #region RectGraphics Properties

        /// <summary>
        /// Gets or sets the left of the X axis of the rect shape.
        /// </summary>
        /// <value>The left of the X axis of the rect shap.</value>
        public double Left
        {
            get { return left; }
            set
            {
                // Exact comparison, so any different value, however small, raises both
                // notifications.
                if (left != value)
                {
                    left = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Left");
                }
            }
        }

        /// <summary>
        /// Gets or sets the top of the Y axis of the rect shape.
        /// </summary>
        /// <value>The top of the Y axis of the rect shap.</value>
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

        /// <summary>
        /// Gets or sets the width of the X axis of the rect shape.
        /// </summary>
        /// <value>The width of the X axis of the rect shap.</value>
        public double Width
        {
            get { return width; }
            set
            {
                // Negative widths are ignored silently and the old width stays.
                if (value >= 0 && width != value)
                {
                    width = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Width");
                }
            }
        }

        /// <summary>
        /// Gets or sets the height of the Y axis of the rect shape.
        /// </summary>
        /// <value>The height of the Y axis of the rect shap.</value>
        public double Height
        {
            get { return height; }
            set
            {
                // Negative heights are ignored silently and the old height stays.
                if (value >= 0 && height != value)
                {
                    height = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Height");
                }
            }
        }
        /// <summary>
        /// Gets the rect shape.
        /// </summary>
        /// <value>The rect shap.</value>
        public Rect Rect
        {
            // A new Rect is built on each read, so changing the returned value does not touch this
            // element.
            get { return new Rect(left, top, width, height); }
        }

        public Rect MaxFrameRect
        {
            get
            {
                return maxFrameRect;
            }
            set
            {
                maxFrameRect = value;
            }
        }

        public double MaxFrameRectRotation
        {
            get
            {
                return maxFrameRectRotation;
            }
            set
            {
                maxFrameRectRotation = value;
            }
        }

        #endregion

        /// <summary>
        /// Set rectangle for rectangle element.
        /// </summary>
        /// <param name="newLeft">The rectangle new left.</param>
        /// <param name="newTop">The rectangle new top.</param>
        /// <param name="newWidth">The rectangle new width.</param>
        /// <param name="newHeight">The rectangle new height.</param>
        public virtual void SetRectangle(
            double newLeft,
            double newTop,
            double newWidth,
            double newHeight)
        {
            // All four edges are applied before a single Geometry notification, so listeners never
            // see a half-updated rectangle from this call.
            bool geometryChanged = false;

            // Differences no larger than double.Epsilon count as equal and raise no notification.
            if (Math.Abs(left - newLeft) > double.Epsilon)
            {
                left = newLeft;
                geometryChanged = true;
                OnPropertyChanged("Left");
            }

            if (Math.Abs(top - newTop) > double.Epsilon)
            {
                top = newTop;
                geometryChanged = true;
                OnPropertyChanged("Top");
            }

            // A negative width is skipped while the other edges still change, so the result can
            // mix old and new values.
            if (newWidth >= 0 && Math.Abs(width - newWidth) > double.Epsilon)
            {
                width = newWidth;
                geometryChanged = true;
                OnPropertyChanged("Width");
            }

            if (newHeight >= 0 && Math.Abs(height - newHeight) > double.Epsilon)
            {
                height = newHeight;
                geometryChanged = true;
                OnPropertyChanged("Height");
            }

            // One visual notification covers any number of changed edges.
            if (geometryChanged)
            {
                OnVisualPropertyChanged("Geometry");
            }
        }


        /// <summary>
        /// Load from XML.
        /// </summary>
        /// <param name="st">IXStorage.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            IXStorage geometryStorage = st.GetElement("Geometry");
            if (geometryStorage != null)
            {
                // The current value is passed as the default, so a missing child element leaves
                // that edge unchanged.
                Left = geometryStorage.GetElementValue("Left", Left);
                Top = geometryStorage.GetElementValue("Top", Top);
                // Loading goes through the property setters, so a stored negative width or height
                // is ignored.
                Width = geometryStorage.GetElementValue("Width", Width);
                Height = geometryStorage.GetElementValue("Height", Height);
            }
        }

        /// <summary>
        /// Save to XML.
        /// </summary>
        /// <param name="st">IXStorage.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            IXStorage geometryStorage = st.OpenElement("Geometry");
            if (geometryStorage != null)
            {
                geometryStorage.AddElementValue("Left", Left);
                geometryStorage.AddElementValue("Top", Top);
                geometryStorage.AddElementValue("Width", Width);
                geometryStorage.AddElementValue("Height", Height);
            }
        }

        /// <summary>
        /// Transform.
        /// </summary>
        /// <param name="transform">Transform.</param>
        protected override void TransformCore(
            System.Windows.Media.Transform transform)
        {
            // A null transform leaves the element unchanged.
            if (transform == null)
                return;

            // Both corners are scaled and then reordered, so a negative scale (a flip) still gives
            // a positive width and height. Example: scaleX -2 on left 10, width 5 gives corners
            // -20 and -30, so left -30 and width 10.
            if (transform is ScaleTransform)
            {
                Point topLeft = transform.Transform(new Point(Left, Top));
                Point bottomRight = transform.Transform(new Point(Left + Width, Top + Height));

                SetRectangle(
                    topLeft.X < bottomRight.X ? topLeft.X : bottomRight.X,
                    topLeft.Y < bottomRight.Y ? topLeft.Y : bottomRight.Y,
                    Math.Abs(bottomRight.X - topLeft.X),
                    Math.Abs(bottomRight.Y - topLeft.Y));
            }
            else if (transform is RotateTransform)
            {
                // Only the centre is rotated; width and height stay the same and the turn is added
                // to Rotation instead of to the corners.
                Point center = transform.Transform(new Point(this.CenterX, this.CenterY));
                SetRectangle(center.X - Width / 2, center.Y - Height / 2, Width, Height);
                this.Rotation = this.Rotation + ((RotateTransform)transform).Angle;
            }
            else
            {
                // Any other transform is applied to the top-left corner only, which keeps the
                // size. This is correct for translations but loses shear or scale parts of a
                // general transform.
                Point lt = transform.Transform(new Point(Left, Top));

                SetRectangle(lt.X, lt.Y, Width, Height);
            }
        }

        /// <summary>
        /// Render action.
        /// </summary>
        /// <param name="drawingContext">The drawing contex.</param>
        /// <param name="renderContext">The render context.</param>
        protected override void RenderCore(
            System.Windows.Media.DrawingContext drawingContext,
            RenderContext renderContext)
        {
            if (drawingContext == null)
                return;

            Rect rect = new Rect(left, top, width, height);
            drawingContext.DrawRectangle(GetFillBrush(), GetLinePen(renderContext), rect);

            // With rotation enabled, the crosshair lines reach half the frame size past each edge.
            // Example: width 40 gives a horizontal line from left-20 to left+60.
            double X = width / 2;
            double Y = height / 2;

            if (!IsRotationEnable)
            {
                X = 0;
                Y = 0;
            }
            LineGeometry Cross = CreateLineGeometry(left - X, top + height / 2, left + width + X, top + height / 2);
            LineGeometry Cross2 = CreateLineGeometry(left + width / 2, top - Y,
left + width / 2, top + height + Y);
            // The pen thickness is divided by the render scale, so the crosshair stays at the same
            // on-screen width at any zoom.
            drawingContext.DrawGeometry(GetFillBrush(),
GetLinePen(this.HairlineThickness / renderContext.Scale), Cross);
            drawingContext.DrawGeometry(GetFillBrush(),
GetLinePen(this.HairlineThickness / renderContext.Scale), Cross2);

            if (IsRotationEnable)
            {
                // Rotation arrows are drawn in fixed red, whatever the element line colour is.
                System.Windows.Media.Geometry a = this.CreateArrowGraphics(renderContext.Scale);

                drawingContext.DrawGeometry(System.Windows.Media.Brushes.Red,
GetLinePen(this.HairlineThickness / renderContext.Scale), a);
            }
        }

        private System.Windows.Media.Geometry CreateArrowGraphics(double scale)
        {
            // Frames shorter than 4 units get no arrows; an empty group is returned.
            if (height < 4)
            {
                return new System.Windows.Media.GeometryGroup();
            }
            // Arrow length and spacing grow with the frame. Example: width 200 and height 100 give
            // length 6, target spacing 15, so 13 slots rounded down to the even count 12.
            double d = 1 + height * 0.05;
            double averageWidth = 3 + width * 0.06;
            double sheetHeight = height * 0.01;
            int number = (int)Math.Floor(width / averageWidth);
            // The slot count is forced to be even so that one slot falls exactly on the centre
            // line, which the loop then skips.
            if ((number % 2) != 0)
            {
                number--;
            }
            // A count of 0 here (very narrow frames) makes the spacing infinite, but the loop does
            // not run, so no arrow is placed.
            double tmpAverageWidth = width / number;
            System.Windows.Media.GeometryGroup gO = new System.Windows.Media.GeometryGroup();
            // Lines go at slots 1 to number-1; the outer edges are left bare.
            for (int i = 0; i < number - 1; i++)
            {
                // Skips the arrow at the exact centre X, where the vertical crosshair already
                // runs.
                if ((i + 1) * 2 == number)
                {
                    continue;
                }
                double lineX = left + ((i + 1) * tmpAverageWidth);
                double startY = top + sheetHeight;
                double endY = startY + d;

                System.Windows.Media.LineGeometry l = new System.Windows.Media.LineGeometry();
                l.StartPoint = new Point(lineX, startY);
                l.EndPoint = new Point(lineX, endY);
                // The line goes from startY to endY, which is always downward, so the angle is
                // -PI/2. Adding PI turns the arrowhead to point along the line.
                double angle = Math.Atan2(startY - endY, 0.0);

                System.Windows.Point lineEnd = new System.Windows.Point(0, 0);
                System.Windows.Media.Geometry arrow =
                    CreateLineEndingGeometry(
                        l.StartPoint,
                        angle + Math.PI,
                        LineEndingsStyle.OpenArrow,
                        ref lineEnd,
                        scale);

                // The line start moves to where the arrowhead ends, so the shaft does not poke
                // through the head.
                l.StartPoint = lineEnd;
                gO.Children.Add(l);
                gO.Children.Add(arrow);
            }
            return gO;
        }

        private System.Windows.Media.LineGeometry CreateLineGeometry(double startX, double startY,
double endX, double endY)
        {
            return new System.Windows.Media.LineGeometry(new System.Windows.Point(startX, startY),
                new System.Windows.Point(endX, endY));
        }

        /// <summary>
        /// Render adorner layer.
        /// </summary>
        /// <param name="drawingContext">Drawing context.</param>
        /// <param name="renderContext">Render context.</param>
        protected override void RenderAdornerLayerCore(
            System.Windows.Media.DrawingContext drawingContext,
            RenderContext renderContext)
        {
            if (drawingContext == null)
                return;

            HandleCollection handles = GetHandles();
            if (handles != null)
            {
                System.Windows.Media.Brush fillBrush = SharedResources.HandleBrush;
                System.Windows.Media.Pen handlePen = this.GetHandlePen(renderContext);

                foreach (var handle in handles)
                {
                    // The rotate handle is only for hit testing and is never drawn.
                    if ((int)handle.OwnerContext == (int)HandleContext.RectRotater)
                        continue;

                    // The whole-rectangle handle is only for dragging and is not drawn either.
                    if ((int)handle.OwnerContext != (int)HandleContext.Rectangle)
                    {
                        TouchHandle th = handle as TouchHandle;

                        if (th == null)
                        {
                            drawingContext.DrawGeometry(fillBrush, handlePen, handle.Geometry);
                        }
                        else
                        {
                            for (int i = 0; i < th.PathList.Count; i++)
                            {
                                // A TouchHandle draws each of its own paths with its own fill and
                                // stroke. The pen is frozen because it is made new for every path
                                // on every render.
                                Pen myHandlePen = new Pen(th.PathList[i].Stroke, th.PathList[i].StrokeThickness);
                                myHandlePen.Freeze();
                                drawingContext.DrawGeometry(th.PathList[i].Fill, myHandlePen, th.PathList[i].Data);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The handles are created each time the element is selected and the handles are being renderered.
        /// </summary>
        /// <returns>The handle collection.</returns>
        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();

            // The text handles come first and are numbered by their index in the text collection.
            int i = 0;
            foreach (var text in TextCollection)
            {
                text.AddTextHandles(handles, i);
                i++;
            }

            handles.Add(new Handle(this, HandleContext.RectTopLeft, CreateHandleGeometry(new Point(Left, Top), GeometryOrientation.TopLeft), GetRotatedCursor(Cursors.SizeNWSE)));
            handles.Add(new Handle(this, HandleContext.RectTop, CreateHandleGeometry(new Point(this.Left + this.Width / 2, this.Top), GeometryOrientation.Top), GetRotatedCursor(Cursors.SizeNS)));
            handles.Add(new Handle(this, HandleContext.RectTopRight, CreateHandleGeometry(new Point(this.Left + this.Width, this.Top), GeometryOrientation.TopRight), GetRotatedCursor(Cursors.SizeNESW)));
            handles.Add(new Handle(this, HandleContext.RectLeft, CreateHandleGeometry(new Point(Left, Top + Height / 2), GeometryOrientation.Left), GetRotatedCursor(Cursors.SizeWE)));
            handles.Add(new Handle(this, HandleContext.RectMiddle, CreateHandleGeometry(new Point(Left + Width / 2, Top + Height / 2), GeometryOrientation.Center), Cursors.ScrollAll));
            handles.Add(new Handle(this, HandleContext.RectRight, CreateHandleGeometry(new Point(Left + Width, Top + Height / 2), GeometryOrientation.Right), GetRotatedCursor(Cursors.SizeWE)));
            handles.Add(new Handle(this, HandleContext.RectBottom, CreateHandleGeometry(new Point(Left + Width / 2, Top + Height), GeometryOrientation.Bottom), GetRotatedCursor(Cursors.SizeNS)));
            handles.Add(new Handle(this, HandleContext.RectBottomRight, CreateHandleGeometry(new Point(Left + Width, Top + Height), GeometryOrientation.BottomRight), GetRotatedCursor(Cursors.SizeNWSE)));
            handles.Add(new Handle(this, HandleContext.RectBottomLeft, CreateHandleGeometry(new Point(Left, Top + Height), GeometryOrientation.BottomLeft), GetRotatedCursor(Cursors.SizeNESW)));

            // The rotate handle is added before the whole-rectangle handle. If hit testing follows
            // list order, the rotate bands win over a plain body drag.
            if (IsRotationEnable)
            {
                handles.Add(new Handle(this, HandleContext.RectRotater, CreateRotateHandleGeometry(), GetRotationHoverCursor()));
            }
            // Added last so the eight resize handles and the centre handle are found before the
            // body.
            handles.Add(new Handle(this, HandleContext.Rectangle,
                new System.Windows.Media.RectangleGeometry(new Rect(Left, Top, Width, Height)), Cursors.ScrollAll));
            return handles;
        }

        private System.Windows.Media.Geometry CreateRotateHandleGeometry()
        {
            System.Windows.Media.GeometryGroup gg = new System.Windows.Media.GeometryGroup();
            // Two bands 6 units thick along the crosshair axes, each twice the frame size and
            // centred on it. Example: width 40 gives a horizontal band from left-20 to left+60.
            Geometry rGeometry = new System.Windows.Media.RectangleGeometry(new Rect(left
                - width / 2, top + height / 2
                - 3, width * 2, 6));
            Geometry r2Geometry = new System.Windows.Media.RectangleGeometry(new Rect(left
                + width / 2 - 3, top - height / 2, 6, height * 2));
            gg.Children.Add(rGeometry);
            gg.Children.Add(r2Geometry);
            return gg;
        }

        /// <summary>
        /// Determine if this shape intersect with specified rect.
        /// </summary>
        /// <param name="rect">The rectangle.<see cref="Rect"/></param>
        /// <returns>If intersects return true, otherwise return false.</returns>
        protected override bool IntersectsRectCore(Rect rect)
        {
            Geometry geometry = GetGeometry();
            if (geometry != null)
            {
                RectangleGeometry rg = new RectangleGeometry(rect);

                // The stored geometry is not rotated, so it is rotated here before testing against
                // the screen rectangle.
                if (this.Rotation != 0)
                {
                    geometry = GeometryHelper.GetTransformedGeometry(
                                geometry, GetRotateTransform());
                }

                // handle cases where specified rect is completely inside or outside of this element.
                Point p = rect.Location;
                // Any corner of the query rect inside the filled shape counts as a hit; this
                // covers a query rect that lies wholly inside the element.
                Point p1 = new Point(rect.Right, rect.Top);
                Point p2 = new Point(rect.Left, rect.Bottom);
                Point p3 = new Point(rect.Right, rect.Bottom);
                if (geometry.FillContains(p) || geometry.FillContains(p1)
                     || geometry.FillContains(p2) || geometry.FillContains(p3))
                {
                    return true;
                }

                // Covers a shape that lies inside the query rect or crosses its edges without
                // holding any of its corners.
                IntersectionDetail intersectionDetail = rg.FillContainsWithDetail(geometry);
                if (intersectionDetail != IntersectionDetail.Empty)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Init a rect graphic element.
        /// </summary>
        /// <param name="startPoint">The start position of this rect graphic element.</param>
        protected override void InitCore(Point startPoint)
        {
            // Fields are set directly, so no Geometry or visual notification is raised here, only
            // the per-property ones.
            left = startPoint.X;
            top = startPoint.Y;
            // The frame starts at 1x1 so it is not empty before the first drag sets its size.
            width = 1;
            height = 1;

            OnPropertyChanged("Top");
            OnPropertyChanged("Left");
            OnPropertyChanged("Width");
            OnPropertyChanged("Height");
        }

        /// <summary>
        /// Gets the icon name.
        /// </summary>
        /// <returns>Icon name.</returns>
        protected override string GetIconNameCore()
        {
            return IconNameString;
        }

        /// <summary>
        /// Returns the graphic element geometry.
        /// </summary>
        /// <returns>Geometry of graphic element.</returns>
        protected override Geometry GetGeometryCore()
        {
            return new RectangleGeometry(new Rect(left, top, width, height));
        }

        /// <summary>
        /// Gets the center x core.
        /// </summary>
        /// <returns>center X of the graphic element</returns>
        protected override double GetBoundsCenterXCore()
        {
            return left + width / 2;
        }

        /// <summary>
        /// Gets the center y core.
        /// </summary>
        /// <returns>center Y of the grahpic element</returns>
        protected override double GetBoundsCenterYCore()
        {
            return top + height / 2;
        }

        /// <summary>
        /// Gets the height core.
        /// </summary>
        /// <returns>Height of this graphic element.</returns>
        protected override double GetBoundsHeightCore()
        {
            return height;
        }

        /// <summary>
        /// Gets the width core.
        /// </summary>
        /// <returns>Width of this graphic element.</returns>
        protected override double GetBoundsWidthCore()
        {
            return width;
        }

        /// <summary>
        /// Gets the bounds core.
        /// </summary>
        /// <returns>Bounds of this graphic element.</returns>
        protected override Rect GetBoundsCore()
        {
            return new Rect(left, top, width, height);
        }

        /// <summary>
        /// Copy all geometry parameters from the source element to this rect element. 
        /// This method will invoked by CopyGeometryFrom(). 
        /// </summary>
        /// <param name="sourceElement">the source element. this element must be a rect type shape.</param>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            // Only a RectangleGraphics or CropGraphics source is copied; any other type is
            // ignored without error.
            RectangleGraphics rc = sourceElement as RectangleGraphics;
            CropGraphics cc = sourceElement as CropGraphics;
            if (rc != null)
            {
                // Fields are written directly, so a negative source width or height is not
                // filtered, and no Geometry notification is raised.
                left = rc.Left;
                top = rc.Top;
                width = rc.Width;
                height = rc.Height;

                OnPropertyChanged("Top");
                OnPropertyChanged("Left");
                OnPropertyChanged("Width");
                OnPropertyChanged("Height");
            }
            else if (cc != null)
            {
                left = cc.Left;
                top = cc.Top;
                width = cc.Width;
                height = cc.Height;

                OnPropertyChanged("Top");
                OnPropertyChanged("Left");
                OnPropertyChanged("Width");
                OnPropertyChanged("Height");
            }
        }

        /// <summary>
        /// Adjust element to specified size, and center.
        /// </summary>
        /// <param name="cX">New center x.</param>
        /// <param name="cY">New center y.</param>
        /// <param name="w">New width.</param>
        /// <param name="h">New height.</param>
        protected override void AdjustElementSizeAndCenterCore(double cX, double cY, double w, double h)
        {
            // The centre and size become the top-left corner. Example: centre (50,50) with size
            // 20x10 gives left 40 and top 45.
            this.SetRectangle(cX - w / 2, cY - h / 2, w, h);
        }
        /// <summary>
        /// 获取路径的各个点
        /// </summary>
        /// <returns>路径点集合</returns>
        protected override IList<System.Windows.Point> GetPointsCore()
        {
            // The first corner is repeated at the end so the point list forms a closed path.
            return new List<System.Windows.Point>() { new System.Windows.Point(Left, Top),
                new System.Windows.Point(Left + Width, Top),
                new System.Windows.Point(Left + Width, Top + Height),
                new System.Windows.Point(Left, Top + Height),
                new System.Windows.Point(Left, Top)
                };
        }
    }
}
