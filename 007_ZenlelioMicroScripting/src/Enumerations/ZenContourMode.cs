namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.Primitives.ContourMode: the same member names.
    /// </summary>
    public enum ZenContourMode
    {
        Edges,
        Regions,
    }
}
