namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.Primitives.GrowConnectivity: the same member names.
    /// </summary>
    public enum ZenGrowConnectivity
    {
        Connectivity4,
        Connectivity8,
    }
}
