namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// How a predefined tile region is given: by its number of tiles, or by its size.
    /// </summary>
    public enum PredefinedTileRegionDefinitionMode
    {
        Tiles,
        Size
    }
}
