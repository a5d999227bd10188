namespace CyriTix.Primitives
{
    /// <summary>
    /// Ways of arranging 2D images as tiles; None is the default value zero.
    /// </summary>
    public enum Image2dTileMode
    {
        None,
        Horizontal,
        Vertical,
        VerticalRows,
        Square,
        TileAsIs
    }
}
