namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// How new positions are set up: at a stage location, or from the sample carrier's template.
    /// </summary>
    public enum SingleTileRegionSetupMode
    {
        Location,
        SampleCarrier
    }
}
