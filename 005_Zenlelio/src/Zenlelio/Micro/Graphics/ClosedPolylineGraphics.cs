namespace Zenlelio.Micro.Graphics
{
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Represents a graphic element of the ClosedPolylineGraphics.
    /// </summary>
    [GraphicElement("ClosedPolylineGraphics", "Overlay")]
    public class ClosedPolylineGraphics : PolygonGraphics
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ClosedPolylineGraphics"/> class.
        /// </summary>
        public ClosedPolylineGraphics()
        {
            // The category is set after the base constructor has already run with
            // "PolygonGraphics".
            this.Category = "ClosedPolylineGraphics";
        }
        #endregion
    }
}
