using System.Windows;

using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Primitive for displaying a point.
    /// </summary>
    public interface IPointShape : IShape
    {
        /// <summary>
        /// Position of the point.
        /// </summary>
        Point Position { get; }

        /// <summary>
        /// Size of the point.
        /// </summary>
        double Size { get; }

        /// <summary>
        /// Style of the point (e.g cross).
        /// </summary>
        PointStyle Style { get; }
    }
}
