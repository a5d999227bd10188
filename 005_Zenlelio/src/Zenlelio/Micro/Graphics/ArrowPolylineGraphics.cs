/*
 * Polyline overlay variant registered as "ArrowPolylineGraphics" that changes only its Category
 * and its icon name.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    [GraphicElement("ArrowPolylineGraphics", "Overlay")]
    public class ArrowPolylineGraphics : PolylineGraphics
    {
        public ArrowPolylineGraphics()
        {
            Category = "ArrowPolylineGraphics";
        }

        protected override string GetIconNameCore()
        {
            return "OverlayArrowPolyline";
        }
    }
}
