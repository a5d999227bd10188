using System.Windows;

using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Primitive for circle pixels
    /// </summary>
    public interface ICircleShape : IShape
    {
        /// <summary>
        /// The center point.
        /// </summary>
        Point Center { get; }

        /// <summary>
        /// Radius of the circle
        /// </summary>
        double Radius { get; }
    }
}
