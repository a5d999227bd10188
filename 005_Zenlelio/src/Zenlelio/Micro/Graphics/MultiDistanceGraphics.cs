using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// The "MultiDistanceGraphicsElement" drawing element.
    /// </summary>
    [GraphicElement("MultiDistanceGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayMultiDistance", FeatureGroup.Lines, FeatureGroup.Image)]
    public class MultiDistanceGraphics : MultiCalipersGraphics
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MultiDistanceGraphics"/> class.
        /// </summary>
        public MultiDistanceGraphics()
            : base("MultiDistanceGraphics")
        {
            // Same as the calipers element, except that the parallel base lines are shown and
            // included in the geometry.
            BaselinesVisible = true;
            IsRotationEnable = false;
        }

        /// <summary>
        /// Renders the graphic element with the given device context and context.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="renderContext">The context of the rendering.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // Parallel base lines are drawn first so the base line and calipers from the base
            // rendering appear on top of them.
            foreach (LineGraphics element in BaseLines)
            {
                element.CopyRenderPropertiesFrom(this);
                element.Rotation = 0.0;
                element.Render(drawingContext, renderContext);
            }
            base.RenderCore(drawingContext, renderContext);
        }

        /// <summary>
        /// Gets the icon name from element.
        /// </summary>
        /// <returns>
        /// A string contains icon name.
        /// </returns>
        protected override string GetIconNameCore()
        {
            return "OverlayMultiDistance";
        }
    }
}
