namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Which support points a verification run visits.
    /// </summary>
    public enum VerifySupportPointsKind
    {
        None,
        GlobalSupportPoints,
        LocalSupportPoints,
        SingleTileRegion
    }
}
