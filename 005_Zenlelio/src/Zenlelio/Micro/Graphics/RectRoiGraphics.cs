using System.Windows.Media;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Represents a RoI (Region of Interest) tool.
    /// </summary>
    [GraphicElement("RectRoiGraphics", "Overlay")]
    public class RectRoiGraphics : RectangleGraphics
    {
        /// <summary>
        /// Initializes a new instance of the RectRoiGraphics class.
        /// </summary>
        public RectRoiGraphics() :
            base("RectRoiGraphics")
        {
            // The ROI is drawn dashed with a 2-pixel stroke that does not scale with the image,
            // and it cannot be rotated.
            LineDrawStyle = LineDrawStyle.Dash;
            StrokeThickness = 2;
            // Changes to the ROI do not affect saving of the document.
            DoesModificationAffectDocumentSaving = false;
            IsRotationEnable = false;
            StrokeZoomWithImage = false;
            // With no features, the ROI offers no line, fill or text settings.
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.None));
        }

        /// <summary>
        /// Returns the icon for this graphic object.
        /// </summary>
        /// <returns></returns>
        protected override string GetIconNameCore()
        {
            return "OverlayRectRoiGraphics";
        }

        /// <summary>
        /// Renders the RectRoiGraphics instance into the given context
        /// (DrawingContext). To do this, the method creates an empty modifiable
        /// object (GeometryGroup), populates it with drawing instructions and
        /// invokes DrawGeometry().
        /// </summary>
        /// <param name="drawingContext">Rendering context.</param>
        /// <param name="renderContext">Rendering parameters.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            Geometry geometry = GetGeometry();
            if (geometry != null)
            {
                // The transparent fill still makes the interior take part in hit testing, and the
                // animated pen takes its timing from the render context.
                drawingContext.DrawGeometry(Brushes.Transparent, GetAnimatedPen(renderContext), geometry);
            }
        }
    }
}
