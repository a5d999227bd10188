/*
 * ArrowGraphics variant that changes only its Category; everything else is inherited.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    [GraphicElement("OpenArrowGraphics", "Overlay")]
    public class OpenArrowGraphics : ArrowGraphics
    {
        public OpenArrowGraphics()
        {
            Category = "OpenArrowGraphics";
        }
    }
}
