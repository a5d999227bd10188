/*
 * ArrowGraphics variant that changes only its Category and icon name, "OverlayClosedArrow". It
 * keeps the inherited arrow rendering.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    [GraphicElement("ClosedArrowGraphics", "Overlay")]
    public class ClosedArrowGraphics : ArrowGraphics
    {
        public ClosedArrowGraphics()
        {
            this.Category = "ClosedArrowGraphics";
        }

        protected override string GetIconNameCore()
        {
            return "OverlayClosedArrow";
        }
    }
}
