using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Main shapes interface.
    /// </summary>
    public interface IShapesData
    {
        /// <summary>
        /// Gets a linear accessor to the shapes; collection objects summarizing a specific primitive type.
        /// </summary>
        IAccessElements<IShapes> ShapesCollection { get; }
    }
}
