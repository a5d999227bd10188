/*
 * TextGraphics is a TextBoxGraphics with no behaviour of its own, registered as "TextGraphics" in
 * the "Overlay" group.
 */
namespace Zenlelio.Micro.Graphics
{
    using System.Windows;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// The text graphic element.
    /// Extends the Textboxgraphics.
    /// </summary>
    [GraphicElementAttribute("TextGraphics", "Overlay")]
    public class TextGraphics : TextBoxGraphics
    {
        #region Constructors

        /// <summary>
        /// The public constructor uses its own name as the category, and subclasses pass their own
        /// through the protected one.
        /// </summary>
        public TextGraphics() : this("TextGraphics") { }

        protected TextGraphics(string category) : base(category) { }

        #endregion
    }
}
