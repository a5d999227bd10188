namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.Primitives.ViewDirection: the same member names.
    /// </summary>
    public enum ZenViewDirection
    {
        Frontal,
        Transverse,
        Sagittal,
    }
}
