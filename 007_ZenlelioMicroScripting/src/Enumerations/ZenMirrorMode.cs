namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.MirrorMode: the same member names.
    /// </summary>
    public enum ZenMirrorMode
    {
        FlipHorizontal,
        FlipVertical,
        Flip3rd,
    }
}
