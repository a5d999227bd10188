namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// IDs of the region class templates that the built-in segmenters create: the root template
    /// and its class, the same IDs the other segmenters pass as 11 and 12.
    /// </summary>
    public enum ZLogicalColorID
    {
        Root = 11,
        Class = 12
    }
}
