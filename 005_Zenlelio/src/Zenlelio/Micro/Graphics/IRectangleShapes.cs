using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A set of rectangles, belonging together (used in cooperation with ShapeAttributes)
    /// </summary>
    public interface IRectangleShapes : IFilledOutlineShapes, IShapes
    {
        /// <summary>
        /// Collection of rectangle shapes.
        /// </summary>
        IAccessElements<IRectangleShape> ShapeCollection { get;}
    }
}
