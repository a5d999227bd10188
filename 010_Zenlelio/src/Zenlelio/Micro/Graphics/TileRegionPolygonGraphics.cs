namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A tile region drawn as a closed polygon: the area of an image that an acquisition covers with tiles.
    /// </summary>
    public class TileRegionPolygonGraphics : PolygonGraphics
    {
        public TileRegionPolygonGraphics()
            : base("TileRegionPolygonGraphics")
        {
        }
    }
}
