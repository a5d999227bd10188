using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Interface to access shapes
    /// </summary>
    public interface IShapes
    {
        /// <summary>
        /// Gets the native ID of the Shapes object.
        /// </summary>
        int ShapesID { get; }
        
        /// <summary>
        /// Gets the type of shape.
        /// </summary>
        ShapeType Type { get; }

        /// <summary>
        /// Gets the offset of the shape. If > 0 the shape is relatively shifted to a position (used for relative displaying).
        /// </summary>
        Point Offset { get; }

        /// <summary>
        /// Gets the bounding box of a shapes.
        /// </summary>
        /// <param name="boundingBox">The bounding box.</param>
        /// <returns>True on success, false if failed.</returns>
        bool GetBoundingBox(ref Rect boundingBox);
    }
}
