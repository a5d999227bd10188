using System.Windows;
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A set of polygon shapes.
    /// </summary>
    public interface IPolygonShapes : IFilledOutlineShapes, IShapes
    {
        /// <summary>
        /// Collection of polygon shapes.
        /// </summary>
        IAccessElements<IPolygonShape> ShapeCollection { get; }
    }
}
