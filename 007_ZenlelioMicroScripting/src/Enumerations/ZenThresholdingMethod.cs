namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.ThresholdingMethod: the same member names.
    /// </summary>
    public enum ZenThresholdingMethod
    {
        Otsu,
        MaximumPeak,
        IsoData,
        TriangleThreshold,
        ThreeSigmaThreshold,
    }
}
