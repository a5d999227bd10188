namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Normalization of the result; each member stands for the NormalizeMode of the same name.
    /// </summary>
    public enum ZenSobelMode
    {
        Clip,
        Auto,
        Wrap,
        ShiftClip,
        Absolute,
    }
}
