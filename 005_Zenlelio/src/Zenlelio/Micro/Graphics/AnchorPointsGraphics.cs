using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Represents graphics that render a set of anchor points.
    /// </summary>
    [GraphicElement("AnchorPointsGraphics", "Overlay")]
    public class AnchorPointsGraphics : GraphicElement
    {
        #region Fields

        private double left;
        private double top;
        private double width = double.NaN;
        private double height = double.NaN;

        private object data;
        private double low;
        private double high = 1.0;
        private double rangeLow;
        private double rangeHigh = 1.0;
        private Brush background;

        private System.Windows.Media.PointCollection currentPoints;
        private System.Collections.ObjectModel.Collection<StreamGeometry> anchorPoints = new System.Collections.ObjectModel.Collection<StreamGeometry>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AnchorPointsGraphics"/> class.
        /// </summary>
        public AnchorPointsGraphics()
            : base("AnchorPointsGraphics")
        {
            SetMetadata(new GraphicElementMetadata(
                GraphicElementMetadata.GraphicElementFeatures.HasLines |
                GraphicElementMetadata.GraphicElementFeatures.HasFill |
                GraphicElementMetadata.GraphicElementFeatures.HasText));
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets source of graphics data.
        /// </summary>
        /// <remarks>Typically bind data to <see cref="AnchorsDataPackage.Points"/> property.</remarks>
        public object Data
        {
            get
            {
                return this.data;
            }

            set
            {
                if (this.data != value)
                {
                    this.data = value;

                    // Detaches from the previous collection before replacing it, so an old
                    // collection can no longer trigger redraws of this element.
                    if (this.currentPoints != null && !this.currentPoints.IsFrozen)
                    {
                        try
                        {
                            this.currentPoints.Changed -= this.Points_Changed;
                        }
                        catch (System.ArgumentException)
                        {
                        }
                    }

                    // Only a PointCollection is tracked. Any other Data value leaves currentPoints
                    // null, and then nothing is drawn or hit.
                    this.currentPoints = this.data as System.Windows.Media.PointCollection;

                    // A frozen collection cannot change and cannot take handlers, so it is only
                    // read, never observed.
                    if (this.currentPoints != null && !this.currentPoints.IsFrozen)
                    {
                        this.currentPoints.Changed += this.Points_Changed;
                    }

                    this.OnVisualPropertyChanged("Data");
                }
            }
        }

        /// <summary>
        /// Gets or sets left coordinate.
        /// </summary>
        public double Left
        {
            get
            {
                return this.left;
            }

            set
            {
                if (this.left != value)
                {
                    this.left = value;
                    this.OnVisualPropertyChanged("Left");
                }
            }
        }

        /// <summary>
        /// Gets or sets top coordinate.
        /// </summary>
        public double Top
        {
            get
            {
                return this.top;
            }

            set
            {
                if (this.top != value)
                {
                    this.top = value;
                    this.OnVisualPropertyChanged("Top");
                }
            }
        }

        /// <summary>
        /// Gets or sets width of graphics.
        /// </summary>
        public double Width
        {
            get
            {
                return this.width;
            }

            set
            {
                if (this.width != value)
                {
                    this.width = value;
                    this.OnVisualPropertyChanged("Width");
                }
            }
        }

        /// <summary>
        /// Gets or sets height of graphic.
        /// </summary>
        public double Height
        {
            get
            {
                return this.height;
            }

            set
            {
                if (this.height != value)
                {
                    this.height = value;
                    this.OnVisualPropertyChanged("Height");
                }
            }
        }

        /// <summary>
        /// Gets or sets the brush of the square under each anchor dot (null: the Fill brush).
        /// </summary>
        public Brush Background
        {
            get
            {
                return this.background;
            }

            set
            {
                if (this.background != value)
                {
                    this.background = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets low output value of data transformation object being rendered.
        /// </summary>
        /// <remarks>
        /// Bind this property to <see cref="AnchorsDataPackage.Low"/>.
        /// </remarks>
        public double Low
        {
            get
            {
                return this.low;
            }

            set
            {
                // The range properties mark the element as modified instead of raising a visual
                // property change, so changing them does not by itself send a Data-style
                // notification.
                if (this.low != value)
                {
                    this.low = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets high output value of data transformation object being rendered.
        /// </summary>
        /// <remarks>
        /// Bind this property to <see cref="AnchorsDataPackage.High"/>.
        /// </remarks>
        public double High
        {
            get
            {
                return this.high;
            }

            set
            {
                if (this.high != value)
                {
                    this.high = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets low value of rendered range.
        /// </summary>
        /// <remarks>
        /// Bind this property to <see cref="AnchorsDataPackage.RangeLow"/>.
        /// </remarks>
        public double RangeLow
        {
            get
            {
                return this.rangeLow;
            }

            set
            {
                if (this.rangeLow != value)
                {
                    this.rangeLow = value;
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets high value of rendered range.
        /// </summary>
        /// <remarks>
        /// Bind this property to <see cref="AnchorsDataPackage.RangeHigh"/>.
        /// </remarks>
        public double RangeHigh
        {
            get
            {
                return this.rangeHigh;
            }

            set
            {
                if (this.rangeHigh != value)
                {
                    this.rangeHigh = value;
                    this.SetModified();
                }
            }
        }

        #endregion

        #region Methods

        public int HitTest(Point pt)
        {
            // Returns -1 when Data is not a PointCollection or when nothing has been hit.
            if (this.currentPoints == null)
            {
                return -1;
            }

            var pen = new Pen(null, 2);

            foreach (var geometry in this.anchorPoints)
            {
                if (geometry != null)
                {
                    // A square counts as hit if the point is inside it or within the 2-unit stroke
                    // band around its edge. The pen's brush does not matter for StrokeContains, so
                    // the null brush is fine here.
                    if (geometry.FillContains(pt) || geometry.StrokeContains(pen, pt))
                    {
                        // Returns the first matching square, so where squares overlap the lower
                        // point index wins.
                        var index = this.anchorPoints.IndexOf(geometry);
                        return index;
                    }
                }
            }

            return -1;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Performs logic to apply a <see cref="System.Windows.Media.Transform"/> to the element.
        /// </summary>
        /// <param name="transform">Transform to apply.</param>
        protected override void TransformCore(System.Windows.Media.Transform transform)
        {
            if (transform == null)
            {
                return;
            }

            // Both corners of the frame are transformed and the result is rebuilt from their
            // minimum and extent. This keeps Width and Height non-negative when the transform
            // mirrors an axis.
            var p1 = transform.Transform(new Point(this.Left, this.Top));
            var p2 = transform.Transform(new Point(this.Left + this.Width, this.Top + this.Height));

            this.Left = p1.X < p2.X ? p1.X : p2.X;
            this.Top = p1.Y < p2.Y ? p1.Y : p2.Y;
            this.Width = Math.Abs(p2.X - p1.X);
            this.Height = Math.Abs(p2.Y - p1.Y);
        }

        /// <summary>
        /// Performs logic to initialize the element.
        /// </summary>
        /// <param name="startPoint">Initial point of element.</param>
        protected override void InitCore(Point startPoint)
        {
            // A new element gets a 256x128 frame anchored at the start point, so its size no
            // longer falls back to the container.
            this.Left = startPoint.X;
            this.Top = startPoint.Y;
            this.Width = 256;
            this.Height = 128;
        }

        /// <summary>
        /// Performs logic to render element.
        /// </summary>
        /// <param name="drawingContext">Drawing context.</param>
        /// <param name="renderContext">Render context.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // The hit areas are rebuilt on every render, so HitTest only sees squares from the
            // most recent render. Clearing first keeps each stored index equal to its point's
            // index in the collection.
            this.anchorPoints.Clear();

            var points = this.currentPoints;
            // A NaN or zero Width or Height means the frame fills the container in that dimension.
            // Width starts as NaN, so an element that has not been initialized covers the whole
            // container.
            var width = double.IsNaN(this.Width) || this.Width == 0 ? renderContext.ContainerExtent.Width : this.Width;
            var height = double.IsNaN(this.Height) || this.Height == 0 ? renderContext.ContainerExtent.Height : this.Height;

            // Returning here, before PushClip, keeps the clip push and the Pop at the end
            // balanced.
            if (points == null || width == 0 || height == 0)
            {
                return;
            }

            var bounds = new Rect(this.Left, this.Top, width, height);

            const double DotWidth = 16;
            const double DotHeight = 16;

            // Clips the squares to the frame, so points mapped outside the frame are cut off
            // instead of drawn over neighbouring content.
            drawingContext.PushClip(new RectangleGeometry(bounds));
            for (int i = 0; i < points.Count; i++)
            {
                var stroke = this.Stroke;
                var fill = this.background ?? this.Fill;
                var dotFill = this.GetFillBrush();

                // Each point's X runs through two mappings. It is first scaled into the Low..High
                // output span, then placed within the RangeLow..RangeHigh window across the frame
                // width. For example, with Low 0, High 1, RangeLow 0, RangeHigh 1, width 256 and X
                // 0.5, the result is x = Left + 128. If RangeLow equals RangeHigh, the division gives a
                // non-finite x.
                var x = this.low + (points[i].X * (this.high - this.low));
                x = this.Left + (width * (x - this.rangeLow) / (this.rangeHigh - this.rangeLow));
                // Y is inverted so that 1 is at the top and 0 at the bottom. For example, Y 0.25
                // with height 128 gives y = Top + 96.
                var y = this.Top + ((1 - points[i].Y) * height);

                // outer shape
                const double outerShapeScale = 0.5;
                var geometry1 = new StreamGeometry();
                using (var stream = geometry1.Open())
                {
                    var dx = outerShapeScale * DotWidth;
                    var dy = outerShapeScale * DotHeight;

                    stream.BeginFigure(new Point(x - dx, y - dy), true, true);
                    stream.LineTo(new Point(x + dx, y - dy), true, false);
                    stream.LineTo(new Point(x + dx, y + dy), true, false);
                    stream.LineTo(new Point(x - dx, y + dy), true, false);
                }

                geometry1.Freeze();
                // The outer 16x16 square (half-size 8) is only stored as the hit area for HitTest
                // and is not drawn. It is inserted at index i so that HitTest's returned index
                // matches the point index.
                this.anchorPoints.Insert(i, geometry1);

                // inner shape
                const double innerShapeScale = 0.25;
                var geometry2 = new StreamGeometry();
                using (var stream = geometry2.Open())
                {
                    var dx = innerShapeScale * DotWidth;
                    var dy = innerShapeScale * DotHeight;

                    stream.BeginFigure(new Point(x - dx, y - dy), true, true);
                    stream.LineTo(new Point(x + dx, y - dy), true, false);
                    stream.LineTo(new Point(x + dx, y + dy), true, false);
                    stream.LineTo(new Point(x - dx, y + dy), true, false);
                }

                geometry2.Freeze();

                // white dot
                const double dotScale = 0.13;
                var geometry3 = new StreamGeometry();
                using (var stream = geometry3.Open())
                {
                    var dx = dotScale * DotWidth;
                    var dy = dotScale * DotHeight;

                    stream.BeginFigure(new Point(x - dx, y - dy), true, true);
                    stream.LineTo(new Point(x + dx, y - dy), true, false);
                    stream.LineTo(new Point(x + dx, y + dy), true, false);
                    stream.LineTo(new Point(x - dx, y + dy), true, false);
                }

                geometry3.Freeze();
                
                // The inner square is 8x8 (half-size 4) and is drawn with the background fill and
                // a 1-pixel stroke. The dot is about 4.2x4.2 (half-size 2.08) and is drawn on top
                // of it without an outline.
                drawingContext.DrawGeometry(fill, new Pen(stroke, 1), geometry2);
                drawingContext.DrawGeometry(dotFill, null, geometry3);
            }

            // Matches the PushClip above. Any new Push inside the loop must be popped before this
            // line.
            drawingContext.Pop();
        }


        /// <summary>
        /// Performs logic to render the element's adorner layer.
        /// </summary>
        /// <param name="drawingContext">Drawing context.</param>
        /// <param name="renderContext">Render context.</param>
        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            var brush = SharedResources.HandleBrush;
            var pen = this.GetHandlePen(renderContext);

            // Draws the nine handles at half opacity. The Pop below removes that opacity.
            drawingContext.PushOpacity(0.5);

            // NW, N, NE
            drawingContext.DrawEllipse(brush, pen, new Point(this.Left, this.Top), this.HandleSize, this.HandleSize);
            drawingContext.DrawEllipse(brush, pen, new Point((this.Left + (this.Width / 2)), this.Top), this.HandleSize, this.HandleSize);
            drawingContext.DrawEllipse(brush, pen, new Point((this.Left + this.Width), this.Top), this.HandleSize, this.HandleSize);

            // W, CENTER, E
            drawingContext.DrawEllipse(brush, pen, new Point(this.Left, this.Top + (this.Height / 2)), this.HandleSize, this.HandleSize);
            drawingContext.DrawEllipse(brush, pen, new Point(this.Left + (this.Width / 2), this.Top + (this.Height / 2)), this.HandleSize, this.HandleSize);
            drawingContext.DrawEllipse(brush, pen, new Point((this.Left + this.Width), this.Top + (this.Height / 2)), this.HandleSize, this.HandleSize);

            // SW, S, SE
            drawingContext.DrawEllipse(brush, pen, new Point(this.Left, (this.Top + this.Height)), this.HandleSize, this.HandleSize);
            drawingContext.DrawEllipse(brush, pen, new Point((this.Left + (this.Width / 2)), this.Top + this.Height), this.HandleSize, this.HandleSize);
            drawingContext.DrawEllipse(brush, pen, new Point(this.Left + this.Width, this.Top + this.Height), this.HandleSize, this.HandleSize);

            drawingContext.Pop();
        }

        /// <summary>
        /// Performs logic to get this element's handles.
        /// </summary>
        /// <returns>Handle collection.</returns>
        protected override HandleCollection GetHandlesCore()
        {
            // Handles 1 to 9 follow the compass layout NW, N, NE, W, center, E, SW, S, SE. Handle
            // 0 covers the whole frame and moves it. The ids, not their position in this list,
            // identify each handle.
            return new HandleCollection
            {
                // corners and edges
                new Handle(this, 1, new EllipseGeometry(new Point(this.Left, this.Top), this.HandleSize, this.HandleSize), this.GetRotatedCursor(Cursors.SizeNWSE)),
                new Handle(this, 2, new EllipseGeometry(new Point(this.Left + (this.Width / 2), this.Top), this.HandleSize, this.HandleSize), this.GetRotatedCursor(Cursors.SizeNS)),
                new Handle(this, 3, new EllipseGeometry(new Point(this.Left + this.Width, this.Top), this.HandleSize, this.HandleSize), this.GetRotatedCursor(Cursors.SizeNESW)),
                new Handle(this, 4, new EllipseGeometry(new Point(this.Left, this.Top + (this.Height / 2)), this.HandleSize, this.HandleSize), this.GetRotatedCursor(Cursors.SizeWE)),
                new Handle(this, 5, new EllipseGeometry(new Point(this.Left + (this.Width / 2), this.Top + (this.Height / 2)), this.HandleSize, this.HandleSize), Cursors.ScrollAll), // center
                new Handle(this, 6, new EllipseGeometry(new Point(this.Left + this.Width, this.Top + (this.Height / 2)), this.HandleSize, this.HandleSize), this.GetRotatedCursor(Cursors.SizeWE)),
                new Handle(this, 8, new EllipseGeometry(new Point(this.Left + (this.Width / 2), this.Top + this.Height), this.HandleSize, this.HandleSize), this.GetRotatedCursor(Cursors.SizeNS)),
                new Handle(this, 9, new EllipseGeometry(new Point(this.Left + this.Width, this.Top + this.Height), this.HandleSize, this.HandleSize), this.GetRotatedCursor(Cursors.SizeNWSE)),
                new Handle(this, 7, new EllipseGeometry(new Point(this.Left, this.Top + this.Height), this.HandleSize, this.HandleSize), this.GetRotatedCursor(Cursors.SizeNESW)), 

                // move handle
                new Handle(this, 0, new RectangleGeometry(new Rect(this.Left, this.Top, this.Width, this.Height)), Cursors.ScrollAll)
            };
        }

         /// <summary>
         /// Returns bool that indicates if this element intersects the given rectangle.
         /// </summary>
         /// <param name="rect">Rectangle to test for intersection.</param>
         /// <returns>True if this element intersects the given rectangle, otherwise false.</returns>
        protected override bool IntersectsRectCore(Rect rect)
        {
            // Tests only the frame rectangle, so any overlap with the frame counts, whether or not
            // a point lies under it.
            return rect.IntersectsWith(new Rect(this.Left, this.Top, this.Width, this.Height));
        }

        #endregion

        /// <summary>
        /// Raised for edits inside the tracked collection, so in-place point changes redraw just as
        /// replacing Data does.
        /// </summary>
        private void Points_Changed(object sender, EventArgs e)
        {
            this.OnVisualPropertyChanged("Data");
        }
    }
}
