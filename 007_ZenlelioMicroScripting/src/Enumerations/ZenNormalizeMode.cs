namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.NormalizeMode: the same member names.
    /// </summary>
    public enum ZenNormalizeMode
    {
        Clip = 0,
        Auto = 1,
        Wrap = 2,
        ShiftClip = 3,
        Absolute = 4,
    }
}
