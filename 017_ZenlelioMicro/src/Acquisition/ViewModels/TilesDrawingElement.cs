namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// The tile shape that the tiles view is set to draw next in the overlay (None: selection only).
    /// </summary>
    public enum TilesDrawingElement
    {
        None,
        TileRegionRectangle,
        TileRegionEllipse,
        TileRegionPolygon,
        PredefinedTileRegion,
        SingleTileRegion,
        SingleTileRegionArrayRectangle,
        SingleTileRegionArrayEllipse
    }
}
