namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of SegmentSourceType: the same member names.
    /// </summary>
    public enum ZenSegmentSourceType
    {
        ImageChannel,
        MeasureFrame,
    }
}
