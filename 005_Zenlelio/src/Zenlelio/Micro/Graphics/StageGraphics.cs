using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// 舞台的图元类
    /// </summary>
    public class StageGraphics : GraphicElement
    {
        /// <summary>
        /// The outline rectangle. The stage centre below is separate and may lie outside it.
        /// </summary>
        private double left;
        private double top;
        private double width;
        private double height;
        private double stageCenterX;
        private double stageCenterY;
        /// <summary>
        /// Stored as a side effect of GetGeometryCore and read by RenderCore. It is only up to date
        /// after the geometry has been built again.
        /// </summary>
        private LineGeometry centerHintLine;

        /// <summary>
        /// StageGraphics.
        /// </summary>
        public StageGraphics()
            : this("StageGraphics")
        {
            // Also set by the chained constructor; this second assignment gives the same value.
            MarkerSize = 10;
        }

        /// <summary>
        /// Constructor setting the graphic element category.
        /// </summary>
        /// <param name="category">StageGraphics.</param>
        protected StageGraphics(string category)
            : base(category)
        {
            MarkerSize = 10;

            // Only line styling applies; this element has no fill, text or annotation features.
            SetMetadata(new GraphicElementMetadata(
                        GraphicElementMetadata.GraphicElementFeatures.HasLines));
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
                if (value >= 0 && height != value)
                {
                    height = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Height");
                }
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// 获取或设置舞台中心点X轴坐标
        /// </summary>
        public double StageCenterX
        {
            get
            {
                return stageCenterX;
            }

            set
            {
                // The Geometry notification matters because the centre decides which of the two
                // layouts GetGeometryCore builds.
                if (value != stageCenterX)
                {
                    stageCenterX = value;
                    OnPropertyChanged("Geometry");
                    OnThisPropertyChanged("StageCenterX");
                }
            }
        }

        /// <summary>
        /// 获取或设置舞台中心点Y轴坐标
        /// </summary>
        public double StageCenterY
        {
            get
            {
                return stageCenterY;
            }

            set
            {
                if (value != stageCenterY)
                {
                    stageCenterY = value;
                    OnPropertyChanged("Geometry");
                    OnThisPropertyChanged("StageCenterY");
                }
            }
        }

        /// <summary>
        /// Left unset, the hint pen gets a null brush.
        /// </summary>
        public Brush CenterHintColor { get; set; }

        #endregion
        /// <summary>
        /// Transform.
        /// </summary>
        /// <param name="transform">Transform.</param>
        protected override void TransformCore(
            System.Windows.Media.Transform transform)
        {
            if (transform == null)
                return;

            // A negative scale is reordered so width and height stay positive. The stage centre is
            // not transformed along with the rectangle.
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
                // Only the centre is rotated; the size stays the same and the angle is added to
                // Rotation.
                Point center = transform.Transform(new Point(this.CenterX, this.CenterY));
                SetRectangle(center.X - Width / 2, center.Y - Height / 2, Width, Height);
                this.Rotation = this.Rotation + ((RotateTransform)transform).Angle;
            }
            else
            {
                Point lt = transform.Transform(new Point(Left, Top));

                SetRectangle(lt.X, lt.Y, Width, Height);
            }
        }

        /// <summary>
        /// Core rendering.
        /// </summary>
        /// <param name="drawingContext">The drawing contex.</param>
        /// <param name="renderContext">The render context.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (drawingContext == null)
                return;

            // The geometry is fetched first because building it sets centerHintLine, which is
            // tested next.
            Geometry geom = this.GetGeometry();

            if (geom != null)
            {
                Pen linePen = GetLinePen(renderContext);
                if (centerHintLine != null)
                {
                    // The pen is cloned so changing the dash and brush does not alter the shared
                    // line pen.
                    Pen hintPen = linePen.Clone();
                    hintPen.DashStyle = DashStyles.Dash;
                    hintPen.Brush = CenterHintColor;
                    // The hint line is drawn first, so the outline is painted over it.
                    drawingContext.DrawGeometry(Brushes.Transparent, hintPen, centerHintLine);
                }

                drawingContext.DrawGeometry(GetFillBrush(), linePen, geom);
            }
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
        }

        /// <summary>
        /// Gets handles.
        /// </summary>
        /// <returns>Handle collection.<see cref="HandleCollection"/></returns>
        protected override HandleCollection GetHandlesCore()
        {
            // No handles, so the stage cannot be resized or moved by dragging.
            return null;
        }

        /// <summary>
        /// Determines weather the element intersect with the rect.
        /// </summary>
        /// <param name="rect">The rect.<see cref="Rect"/></param>
        /// <returns>If intersect return ture, otherwise return false.</returns>
        protected override bool IntersectsRectCore(Rect rect)
        {
            // Never reports an intersection, so rubber-band selection never picks this element.
            return false;
        }

        /// <summary>
        /// Inits the StageGraphics.
        /// </summary>
        /// <param name="startPoint">The start position.<see cref="Point"/></param>
        protected override void InitCore(Point startPoint)
        {
            left = startPoint.X;
            top = startPoint.Y;
            width = 1;
            height = 1;

            OnPropertyChanged("Top");
            OnPropertyChanged("Left");
            OnPropertyChanged("Width");
            OnPropertyChanged("Height");
        }


        /// <summary>
        /// Returns the StageGraphics geometry.
        /// </summary>
        /// <returns>Geometry of StageGraphics.<see cref="Geometry"/></returns>
        protected override Geometry GetGeometryCore()
        {
            GeometryGroup gg = new GeometryGroup();
            RectangleGeometry rGeometry = new RectangleGeometry(new Rect(left, top, width, height));
            gg.Children.Add(rGeometry);
            // If the centre is inside the outline, draw a crosshair through it with a gap of
            // MarkerSize on each side. Example: centre X 100 and MarkerSize 10 leave x 90 to 110
            // open.
            if (rGeometry.Bounds.Contains(new Point(stageCenterX, stageCenterY)))
            {
                gg.Children.Add(CreateLineGeometry(left, stageCenterY, stageCenterX - MarkerSize, stageCenterY));

                gg.Children.Add(CreateLineGeometry(stageCenterX + MarkerSize, stageCenterY, left + width,
                                                  stageCenterY));

                gg.Children.Add(CreateLineGeometry(stageCenterX, top, stageCenterX, stageCenterY - MarkerSize));

                gg.Children.Add(CreateLineGeometry(stageCenterX, stageCenterY + MarkerSize,
                                                  stageCenterX, top + height));
                // No hint line while the centre is visible inside the outline.
                centerHintLine = null;
            }
            else
            {
                // If the centre is outside, the crosshair goes through the middle of the outline
                // and a dashed hint line points to the real centre.
                gg.Children.Add(CreateLineGeometry(left, this.GetBoundsCenterYCore(),
                    left + width, this.GetBoundsCenterYCore()));

                gg.Children.Add(CreateLineGeometry(this.GetBoundsCenterXCore(), top,
                    this.GetBoundsCenterXCore(), top + height));

                centerHintLine = CreateLineGeometry(
                    this.GetBoundsCenterXCore(),
                    this.GetBoundsCenterYCore(),
                    stageCenterX,
                    stageCenterY);
            }

            return gg;
        }

        private LineGeometry CreateLineGeometry(double startX, double startY, double endX, double endY)
        {
            return new LineGeometry(new Point(startX, startY), new Point(endX, endY));
        }

        /// <summary>
        /// 获取中心X值
        /// </summary>
        /// <returns>中心X</returns>
        protected override double GetBoundsCenterXCore()
        {
            return left + width / 2;
        }

        /// <summary>
        /// 获取中心Y值
        /// </summary>
        /// <returns>中心Y</returns>
        protected override double GetBoundsCenterYCore()
        {
            return top + height / 2;
        }

        /// <summary>
        /// 获取高度
        /// </summary>
        /// <returns>高度</returns>
        protected override double GetBoundsHeightCore()
        {
            return height;
        }

        /// <summary>
        /// 获取宽度
        /// </summary>
        /// <returns>宽度</returns>
        protected override double GetBoundsWidthCore()
        {
            return width;
        }

        /// <summary>
        /// 获取图元边界矩形
        /// </summary>
        /// <returns>边界矩形</returns>
        protected override Rect GetBoundsCore()
        {
            return new Rect(left, top, width, height);
        }

        /// <summary>
        /// Copy all geometry parameters from the source element to this StageGraphics element. 
        /// This method will invoked by CopyGeometryFrom(). 
        /// </summary>
        /// <param name="sourceElement">the source element. this element must be a StageGraphics type shape.</param>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            // Only the rectangle is copied; the stage centre and hint colour keep their current
            // values.
            StageGraphics rc = sourceElement as StageGraphics;
            if (rc != null)
            {
                left = rc.Left;
                top = rc.Top;
                width = rc.Width;
                height = rc.Height;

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
            this.SetRectangle(cX - w / 2, cY - h / 2, w, h);
        }

        /// <summary>
        /// Set rectangle for StageGraphics element.
        /// </summary>
        /// <param name="rect">The rect.<see cref="Rect"/>.</param>
        public virtual void SetRectangle(Rect rect)
        {
            SetRectangle(rect.Left, rect.Top, rect.Width, rect.Height);
        }

        /// <summary>
        /// Set rectangle for StageGraphics element.
        /// </summary>
        /// <param name="newLeft">The StageGraphics new left.</param>
        /// <param name="newTop">The StageGraphics new top.</param>
        /// <param name="newWidth">The StageGraphics new width.</param>
        /// <param name="newHeight">The StageGraphics new height.</param>
        public virtual void SetRectangle(
            double newLeft,
            double newTop,
            double newWidth,
            double newHeight)
        {
            bool geometryChanged = false;

            // Differences no larger than double.Epsilon count as equal, and a negative size is
            // skipped.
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

            // One Geometry notification is raised after all edges have been applied.
            if (geometryChanged)
            {
                OnVisualPropertyChanged("Geometry");
            }
        }
    }
}
