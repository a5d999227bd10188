namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// The category of a graphic element: the name of its graphics class without "Graphics".
    /// </summary>
    public enum ZenGraphicCategory
    {
        NotDefined,
        Arrow,
        Bezier,
        FrequentAnnotations,
        Line,
        OpenBezier,
        Polygon,
        Polyline,
        RectRoi,
        ScaleBar,
        TextBox,
    }
}
