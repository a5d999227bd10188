namespace Zenlelio.Micro.Graphics
{
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Represents a graphic element of the OpenBezier type.
    /// </summary>
    [GraphicElement("OpenBezierGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayOpenBezier",
    FeatureGroup.Line,
    FeatureGroup.Image)]
    [SimplyConnectedManifold(1)]
    public class OpenBezierGraphics : BezierGraphics
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenBezierGraphics"/> class.
        /// </summary>
        public OpenBezierGraphics()
            : base("OpenBezierGraphics")
        {
            // Replaces the metadata set by the base constructors: fill is removed and line begin
            // and end styles are added.
            this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines
                | GraphicElementMetadata.GraphicElementFeatures.HasText
                | GraphicElementMetadata.GraphicElementFeatures.HasLineBegin
                | GraphicElementMetadata.GraphicElementFeatures.HasLineEnd));
            // Set after the base constructor, so any geometry built during construction was built
            // as closed.
            this.Closed = false;
            this.Closable = false;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Gets the icon name from the derrived graphic element
        /// </summary>
        /// <returns>the icon file name</returns>
        protected override string GetIconNameCore()
        {
            return "OverlayOpenBezier";
        }
        #endregion
    }
}
