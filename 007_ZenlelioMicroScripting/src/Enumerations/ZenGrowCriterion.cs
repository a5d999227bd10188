namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.Primitives.GrowCriterion: the same member names.
    /// </summary>
    public enum ZenGrowCriterion
    {
        Range,
        Mean,
        Plane,
    }
}
