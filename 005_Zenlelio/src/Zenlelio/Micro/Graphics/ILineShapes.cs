using System.Windows;
using System.Windows.Media;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A set of lines belonging together (useful when applying attributes to primitives).
    /// </summary>
    public interface ILineShapes : IShapes
    {
        /// <summary>
        /// Collection of line shapes.
        /// </summary>
        IAccessElements<ILineShape> ShapeCollection { get; }
        
        /// <summary>
        /// Color to draw lines.
        /// </summary>
        Color DrawColor { get; }
    }
}
