using System.Windows;

using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Primitive for text labels.
    /// </summary>
    public interface ITextShape : IShape
    {
        /// <summary>
        /// Position of the text.
        /// </summary>
        Point Position { get; }

        /// <summary>
        /// The text itself.
        /// </summary>
        string Text { get; }
    }
}
