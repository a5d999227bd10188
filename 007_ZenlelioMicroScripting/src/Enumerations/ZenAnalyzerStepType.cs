namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of AnalyzerStepType: the same member names.
    /// </summary>
    public enum ZenAnalyzerStepType
    {
        Frame,
        Segmentation,
        Condition,
        Interactive,
        Features,
        TilingSetup,
        Class,
        Measure,
    }
}
