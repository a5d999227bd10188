namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of ProjectionMethod: the same member names.
    /// </summary>
    public enum ZenProjectionMethod
    {
        Maximum,
        Minimum,
        Average,
        WeightedDftAverage,
        StandardDeviation,
    }
}
