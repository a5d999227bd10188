namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// How new tile regions are set up: by drawing a contour, or from the sample carrier's template.
    /// </summary>
    public enum TileRegionSetupMode
    {
        Contour,
        SampleCarrier
    }
}
