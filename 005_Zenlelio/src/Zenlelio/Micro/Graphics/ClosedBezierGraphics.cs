using System.Windows;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// This class represent a cloded bezier curve
    /// </summary>  
    [GraphicElement("ClosedBezierGraphics", "Overlay")]
    public class ClosedBezierGraphics : BezierGraphics
    {
        /// <summary>
        /// Only the category differs from the base Bezier shape; the name is what the element
        /// registers and saves under.
        /// </summary>
        public ClosedBezierGraphics()
        {
            this.Category = "ClosedBezierGraphics";
        }
    }
}
