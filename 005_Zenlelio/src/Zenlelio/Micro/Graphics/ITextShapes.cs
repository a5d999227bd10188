using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A set of text shapes belonging together.
    /// </summary>
    public interface ITextShapes : IFilledOutlineShapes, IShapes
    {
        /// <summary>
        /// Collection of text shapes.
        /// </summary>
        IAccessElements<ITextShape> ShapeCollection { get; }

        /// <summary>
        /// True, if the text size should be scaled.
        /// </summary>
        bool ScaleTextSize { get; }

        /// <summary>
        /// Size in points.
        /// </summary>
        float Points { get;}

        /// <summary>
        /// Mimimum and maximum size.
        /// </summary>
        /// <param name="minPoints">Minimum point.</param>
        /// <param name="maxPoints">Maximum points.</param>
        /// <returns>True on success, false if failed.</returns>
        bool GetMinMaxPoints(ref float minPoints, ref float maxPoints);
    }
}
