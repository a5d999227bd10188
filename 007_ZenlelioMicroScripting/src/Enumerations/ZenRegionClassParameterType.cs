namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of RegionClassParameterType: the same member names.
    /// </summary>
    public enum ZenRegionClassParameterType
    {
        AutomaticSegmentation,
        InteractiveSegmentation,
    }
}
