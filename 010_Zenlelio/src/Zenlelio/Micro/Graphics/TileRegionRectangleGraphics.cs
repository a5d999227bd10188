namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A tile region drawn as a rectangle: the area of an image that an acquisition covers with tiles.
    /// </summary>
    public class TileRegionRectangleGraphics : RectangleGraphics
    {
        public TileRegionRectangleGraphics()
            : base("TileRegionRectangleGraphics")
        {
        }
    }
}
