namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of ImageAnalysisTilingMode: the same member names.
    /// </summary>
    public enum ZenImageAnalysisTilingMode
    {
        NoTiling,
        TilingDefault,
        Tiling,
        AutoTiling,
    }
}
