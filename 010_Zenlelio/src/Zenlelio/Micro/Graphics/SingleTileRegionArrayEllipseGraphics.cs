namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// An array of single tile regions laid out inside an ellipse.
    /// </summary>
    public class SingleTileRegionArrayEllipseGraphics : EllipseGraphics
    {
        public SingleTileRegionArrayEllipseGraphics()
            : base("SingleTileRegionArrayEllipseGraphics")
        {
        }
    }
}
