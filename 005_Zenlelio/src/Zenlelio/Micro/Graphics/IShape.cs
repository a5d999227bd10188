using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Interface to access shapes
    /// </summary>
    public interface IShape 
    {
        /// <summary>
        /// Gets the native id of a shape instance.
        /// </summary>
        int ShapeID { get; }

        /// <summary>
        /// Returns the bounding box of a shape.
        /// </summary>
        /// <param name="boundingBox">Returns the bounding box.</param>
        /// <returns>True on success, false if failed.</returns>
        bool GetBoundingBox(ref Rect boundingBox);
    }
}
