using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Interface for displaying primitives.
    /// </summary>
    public interface IFilledOutlineShapes : IShapes
    {
        /// <summary>
        /// Gets the color which will be used for drawing of the outline (if DrawOutline is set).
        /// </summary>
        Color DrawColor { get; }

        /// <summary>
        /// Ture if outline should be drawn; if false, only the filling will displayed.
        /// </summary>
        bool DrawOutline { get; }

        /// <summary>
        /// Gets the fillcolor of a shape.
        /// </summary>
        Color FillColor { get; }
        
        /// <summary>
        /// Gets true if the shape should be display in the color of the FillColor of false, if not.
        /// </summary>
        bool DrawFilled { get; }
    }
}
