/*
 * Polyline variant that only sets Category to "OpenPolylineGraphics", inheriting all other
 * behaviour.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    [GraphicElement("OpenPolylineGraphics", "Overlay")]
    public class OpenPolylineGraphics : PolylineGraphics
    {
        public OpenPolylineGraphics()
        {
            Category = "OpenPolylineGraphics";
        }
    }
}
