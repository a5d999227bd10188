namespace Zenlelio.Micro.Graphics
{
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Represents a graphic element of the ArrowBezierGraphics.
    /// </summary>
    [GraphicElement("ArrowBezierGraphics", "Overlay")]
    public class ArrowBezierGraphics : OpenBezierGraphics
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrowBezierGraphics"/> class.
        /// </summary>
        public ArrowBezierGraphics()
        {
            // Category is overwritten after the OpenBezierGraphics constructor has set
            // "OpenBezierGraphics".
            this.Category = "ArrowBezierGraphics";
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Gets the icon name from the derrived graphic element.
        /// </summary>
        /// <returns>The icon file name.</returns>
        protected override string GetIconNameCore()
        {
            return "OverlayArrowBezier";
        }
        #endregion
    }
}
