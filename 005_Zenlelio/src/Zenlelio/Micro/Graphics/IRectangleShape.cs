using System.Windows;

using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Primitive for a rectangle.
    /// </summary>
    public interface IRectangleShape : IShape
    {
        /// <summary>
        /// TopLeft point of the rectangle.
        /// </summary>
        Point TopLeft { get; }

        /// <summary>
        /// Width of the rectangle.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Height of the rectangle.
        /// </summary>
        int Height { get; }
    }
}
