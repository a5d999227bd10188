namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Where the tile grid of a tile region is anchored: at its top left corner, or at the points of its contour.
    /// </summary>
    public enum TilesAnchorMode
    {
        TopLeft,
        PointsContour
    }
}
