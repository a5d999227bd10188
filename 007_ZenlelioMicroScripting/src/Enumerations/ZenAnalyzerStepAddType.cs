namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of AnalyzerStepAddType: the same member names.
    /// </summary>
    public enum ZenAnalyzerStepAddType
    {
        TilingSetup = 5,
    }
}
