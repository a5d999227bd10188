namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.Primitives.UnsharpMaskColorMode: the same member names.
    /// </summary>
    public enum ZenUnsharpMaskColorMode
    {
        Rgb,
        Luminance,
    }
}
