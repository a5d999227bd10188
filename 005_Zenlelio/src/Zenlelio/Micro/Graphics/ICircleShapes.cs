using System.Windows;
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A set of circles belonging together (useful when applying attributes to primitives)
    /// </summary>
    public interface ICircleShapes : IFilledOutlineShapes, IShapes
    {
        /// <summary>
        /// Collection of shapes.
        /// </summary>
        IAccessElements<ICircleShape> ShapeCollection { get; }
    }
}
