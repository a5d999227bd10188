namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.Primitives.StructureElement: the same member names.
    /// </summary>
    public enum ZenStructureElement
    {
        Horizontal,
        Diagonal45,
        Vertical,
        Diagonal135,
        Cross,
        Square,
        Octagon,
    }
}
