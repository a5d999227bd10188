namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// How the tiles cover a tile region: the whole contour, aligned to one grid over the stage, only the tiles touching the contour, or the stage's bounding box.
    /// </summary>
    public enum TilesCoveringMode
    {
        CompleteCovering,
        AlignToGlobalGrid,
        Contour,
        StageBoundingBox,
    }
}
