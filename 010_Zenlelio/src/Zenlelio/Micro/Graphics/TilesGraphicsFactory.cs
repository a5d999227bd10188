using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Creates the graphic that draws a tile region or a single tile region array, by its outline,
    /// bound to it.
    /// </summary>
    public static class TilesGraphicsFactory
    {
        public static ITileRegionGraphics CreateTileRegionGraphics(TileRegion tileRegion)
        {
            ITileRegionGraphics graphics;
            switch (tileRegion.ContourType)
            {
                case TilesContourType.Ellipse:
                    graphics = new TileRegionEllipseGraphics();
                    break;
                case TilesContourType.Polygon:
                    graphics = new TileRegionPolygonGraphics();
                    break;
                default:
                    graphics = new TileRegionRectangleGraphics();
                    break;
            }

            graphics.Initialize(tileRegion);
            return graphics;
        }

        public static ISingleTileRegionArrayGraphics CreateSingleTileRegionArrayGraphics(SingleTileRegionArray array)
        {
            ISingleTileRegionArrayGraphics graphics;
            if (array.ContourType == TilesContourType.Ellipse)
            {
                graphics = new SingleTileRegionArrayEllipseGraphics();
            }
            else
            {
                graphics = new SingleTileRegionArrayRectangleGraphics();
            }

            graphics.Initialize(array);
            return graphics;
        }
    }
}
