namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of ImageComponent: the same member names.
    /// </summary>
    public enum ZenImageComponent
    {
        Blue,
        Green,
        Red,
        Gray,
    }
}
