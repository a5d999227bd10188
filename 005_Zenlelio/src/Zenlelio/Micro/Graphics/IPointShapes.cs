using System.Windows;
using System.Windows.Media;

using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A set of points belonging together (useful when applying attributes to primitives)
    /// </summary>
    public interface IPointShapes : IShapes
    {
        /// <summary>
        /// Collection of points.
        /// </summary>
        IAccessElements<IPointShape> ShapeCollection { get; }
        
        /// <summary>
        /// Color to draw points.
        /// </summary>
        Color DrawColor { get; }
    }
}
