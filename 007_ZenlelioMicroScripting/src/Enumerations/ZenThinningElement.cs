namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.Primitives.ThinningElement: the same member names.
    /// </summary>
    public enum ZenThinningElement
    {
        Arcelli,
        Levialdi,
    }
}
