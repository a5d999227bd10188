namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of AnalyzerStepRemoveType: the same member names.
    /// </summary>
    public enum ZenAnalyzerStepRemoveType
    {
        Frame = 0,
        Features = 4,
        TilingSetup = 5,
        Class = 6,
    }
}
