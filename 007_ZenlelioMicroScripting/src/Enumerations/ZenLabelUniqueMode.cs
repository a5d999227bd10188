namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// How the scripting API labels unique regions: MaxValue (the default) or MinValue.
    /// </summary>
    public enum ZenLabelUniqueMode
    {
        MaxValue,
        MinValue,
    }
}
