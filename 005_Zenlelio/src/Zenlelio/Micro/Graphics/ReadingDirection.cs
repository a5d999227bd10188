using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Rotation direction, also used for counting trigonometric direction
    /// </summary>
    public enum ReadingDirection
    {
        /// <summary>
        /// Direction (+x to +y)
        /// </summary>
        One,

        /// <summary>
        /// Direction (-y to +x)
        /// </summary>
        Two,

        /// <summary>
        /// No direction: a text is not turned with its line
        /// </summary>
        None
    }
}
