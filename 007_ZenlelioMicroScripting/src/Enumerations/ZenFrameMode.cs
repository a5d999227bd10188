namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of FrameMode: the same member names.
    /// </summary>
    public enum ZenFrameMode
    {
        InsideOn,
        Inside,
        Cut,
        TouchedOnly,
    }
}
