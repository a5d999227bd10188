namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// The kind of a region class: a class of single regions or a class that holds region classes.
    /// </summary>
    public enum ZenRegionClassType
    {
        Region,
        Regions,
    }
}
