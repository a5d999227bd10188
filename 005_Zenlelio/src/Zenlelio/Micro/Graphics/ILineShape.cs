using System.Windows;

using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Primitive for a line.
    /// </summary>
    public interface ILineShape : IShape
    {
        /// <summary>
        /// Startpoint of a line.
        /// </summary>
        Point Start { get; }

        /// <summary>
        /// Endpoint of a line.
        /// </summary>
        Point End { get; }
    }
}
