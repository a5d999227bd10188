namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.Numerics.Interpolation: the same member names.
    /// </summary>
    public enum ZenInterpolation
    {
        NearestNeighbour,
        Linear,
        Cubic,
    }
}
