namespace CyriTix.ViewModels
{
    /// <summary>
    /// How a graph draws its values: as a line, as filled bars or as a filled curve.
    /// </summary>
    public enum GraphStyle
    {
        Line,
        Filled,
        FilledCurve
    }
}
