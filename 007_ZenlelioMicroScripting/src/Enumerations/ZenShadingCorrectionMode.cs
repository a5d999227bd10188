namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.Primitives.ShadingCorrectionMode: the same member names.
    /// </summary>
    public enum ZenShadingCorrectionMode
    {
        Additive,
        Multiplicative,
    }
}
