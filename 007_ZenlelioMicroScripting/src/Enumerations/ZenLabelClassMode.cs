namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// How the scripting API labels the regions of a class: ByClassName (the default) or ByClassId.
    /// </summary>
    public enum ZenLabelClassMode
    {
        ByClassName,
        ByClassId,
    }
}
