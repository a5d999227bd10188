namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.Primitives.UnsharpMaskThresholdMode: the same member names.
    /// </summary>
    public enum ZenUnsharpMaskThresholdMode
    {
        None,
        Binary,
        Linear,
    }
}
