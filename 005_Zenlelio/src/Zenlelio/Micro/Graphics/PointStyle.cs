using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Defines the style of a point marker.
    /// </summary>
    public enum PointStyle
    {
        /// <summary>
        /// Explicit values keep stored or native integers stable.
        /// </summary>
        Cross = 0,
        Rect = 1,
        Triangle = 2,
        Circle = 3
    }
}
