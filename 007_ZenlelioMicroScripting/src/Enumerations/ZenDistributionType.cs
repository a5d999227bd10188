namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.Numerics.DistributionType: the same member names.
    /// </summary>
    public enum ZenDistributionType
    {
        Gauss,
        Poisson,
    }
}
