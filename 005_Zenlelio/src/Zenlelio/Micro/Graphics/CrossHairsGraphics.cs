using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Represents a cross hairs graphic object.
    /// </summary>
    [GraphicElement("CrossHairsGraphics", "Overlay")]
    public class CrossHairsGraphics : GraphicElement
    {
        /// <summary>
        /// Center coordinates start at 0 and are set from the start point in InitCore when the
        /// element is created.
        /// </summary>
        private double centerX;
        private double centerY;
        private double radius;
        /// <summary>
        /// Multiplier from radius to the half-length of each cross line; the setters keep it above
        /// zero.
        /// </summary>
        private double ratio = 2;
        /// <summary>
        /// Half-length of each cross line, always radius * ratio; for example radius 25 and ratio 2
        /// give lines reaching 50 to each side of the center.
        /// </summary>
        private double crossSize;
        private bool isSizeZoomable;

        /// <summary>
        /// Initializes a new instance of the CrossHairsGraphics class.
        /// </summary>
        public CrossHairsGraphics() :
            base("CrossHairsGraphics")
        {
            // The crosshair declares lines and fill only, so it gets no text features.
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasFill));
            // The starting radius is half the default width, and crossSize follows from it with
            // the starting ratio of 2.
            radius = DefaultSize.Width * 0.5;
            crossSize = radius * ratio;
        }

        /// <summary>
        /// Gets or sets the x-coordinate of the center point of this ellipse
        /// in device independent pixels (1/96th inch per pixel).
        /// </summary>
        public double CenterX
        {
            get { return centerX; }
            set { if (centerX != value) { centerX = value; OnVisualPropertyChanged("CenterX"); } }
        }

        /// <summary>
        /// Gets or sets the y-coordinate of the center point of this ellipse
        /// in device independent pixels (1/96th inch per pixel).
        /// </summary>
        public double CenterY
        {
            get { return centerY; }
            set { if (centerY != value) { centerY = value; OnVisualPropertyChanged("CenterY"); } }
        }

        /// <summary>
        /// Gets or sets the radius of the cross-hairs circle in device
        /// independent pixels (1/96th inch per pixel).
        /// </summary>
        public double Radius
        {
            get { return radius; }
            set
            {
                // Negative radii are ignored, and so is an unchanged value, which raises no change
                // notification. crossSize is recomputed here so the lines keep the ratio to the
                // circle.
                if (value >= 0 && radius != value)
                {
                    radius = value;
                    crossSize = radius * ratio;
                    OnVisualPropertyChanged("Radius");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value used to initialize the cross-hairs lines length.
        /// </summary>
        public double Ratio
        {
            get { return ratio; }
            set
            {
                // A ratio of zero or less is ignored, since it would collapse or invert the cross
                // lines.
                if (value > 0 && ratio != value)
                {
                    ratio = value;
                    crossSize = radius * ratio;
                    OnVisualPropertyChanged("Ratio");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the size of the cross-hairs
        /// can be zoomed together with the image.
        /// </summary>
        public bool IsSizeZoomable
        {
            get { return isSizeZoomable; }
            set
            {
                if (isSizeZoomable != value)
                {
                    isSizeZoomable = value;
                    OnVisualPropertyChanged("IsSizeZoomable");
                }
            }
        }

        /// <summary>
        /// Returns the icon for this graphic object.
        /// </summary>
        /// <returns></returns>
        protected override string GetIconNameCore()
        {
            return "OverlayCross";
        }

        /// <summary>
        /// Returns the geometry that is used to build the underlying
        /// drawing object that is rendered.
        /// </summary>
        protected override Geometry GetGeometryCore()
        {
            GeometryGroup result = new GeometryGroup();
            // The circle and both lines are centered on the same point, so scaling about that
            // center in RenderCore keeps the shape in place.
            result.Children.Add(new EllipseGeometry(new Point(CenterX, CenterY), Radius, Radius));
            result.Children.Add(new LineGeometry(new Point(CenterX - crossSize, CenterY), new Point(CenterX + crossSize, CenterY)));
            result.Children.Add(new LineGeometry(new Point(CenterX, CenterY - crossSize), new Point(CenterX, CenterY + crossSize)));
            // The frozen geometry cannot be changed afterwards, so every property change has to
            // build a new geometry.
            result.Freeze();

            return result;
        }

        /// <summary>
        /// Copies all geometry.
        /// </summary>
        /// <param name="sourceElement">Source graphic element.</param>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            CrossHairsGraphics other = sourceElement as CrossHairsGraphics;
            if (other != null)
            {
                // Only the center and radius are copied. ratio keeps this instance's value, and
                // crossSize is recomputed from the copied radius.
                centerX = other.CenterX;
                centerY = other.CenterY;
                radius = other.Radius;
                crossSize = radius * ratio;
            }
        }

        /// <summary>
        /// Renders the CrossHairsGraphics instance into the given context.
        /// </summary>
        /// <param name="drawingContext">Rendering context.</param>
        /// <param name="renderContext">Rendering parameters.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            Geometry geometry = GetGeometry();
            if (geometry != null)
            {
                // When the size does not zoom, the inverse of the render scale is pushed around
                // the center so the crosshair keeps a constant screen size; at scale 4 the factor
                // is 0.25.
                if (!IsSizeZoomable)
                {
                    var m = new ScaleTransform(1 / renderContext.Scale, 1 / renderContext.Scale, centerX, centerY);
                    drawingContext.PushTransform(m);
                }

                // A stroke thickness of 0 falls back to a hairline so the crosshair is always
                // visible.
                drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(StrokeThickness == 0 ? HairlineThickness : StrokeThickness), geometry);

                // Each PushTransform must be matched by exactly one Pop, under the same condition,
                // or later drawing would stay scaled.
                if (!IsSizeZoomable)
                {
                    drawingContext.Pop();
                }
            }
        }

        /// <summary>
        /// Returns handles for resizing and dragging geometry.
        /// </summary>
        protected override HandleCollection GetHandlesCore()
        {
            // The single drag handle is a circle around the full cross-line extent, so it is 2 *
            // crossSize across.
            Rect newBounds = new Rect(
                CenterX - crossSize,
                CenterY - crossSize,
                2 * crossSize,
                2 * crossSize);
            return new HandleCollection { new Handle(this, 0, new EllipseGeometry(newBounds), Cursors.ScrollAll) };
        }

        /// <summary>
        /// Sets CenterX and CenterY based on the point at which
        /// creation of this element started.
        /// </summary>
        protected override void InitCore(Point startPoint)
        {
            CenterX = startPoint.X;
            CenterY = startPoint.Y;
        }
    }
}
