namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A single tile region: one tile placed on the image as a rectangle.
    /// </summary>
    public class SingleTileRegionGraphics : RectangleGraphics
    {
        public SingleTileRegionGraphics()
            : base("SingleTileRegionGraphics")
        {
        }
    }
}
