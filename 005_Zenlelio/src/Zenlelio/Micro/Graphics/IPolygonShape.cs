using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Interface to access primitives of polygon shape.
    /// </summary>
    public interface IPolygonShape : IShape
    {
        /// <summary>
        /// Returns true if the shape is a torus
        /// </summary>
        bool HasHoles { get; }

        /// <summary>
        /// Gets the collection of points (rings).
        /// </summary>
        IAccessElements<IPolygonPoints> PolygonPoints { get; }
    }
}
