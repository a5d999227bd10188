namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A tile region drawn as an ellipse: the area of an image that an acquisition covers with tiles.
    /// </summary>
    public class TileRegionEllipseGraphics : EllipseGraphics
    {
        public TileRegionEllipseGraphics()
            : base("TileRegionEllipseGraphics")
        {
        }
    }
}
