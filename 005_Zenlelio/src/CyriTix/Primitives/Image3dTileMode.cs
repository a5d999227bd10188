namespace CyriTix.Primitives
{
    /// <summary>
    /// Ways of arranging 3D images as tiles; None is the default value zero.
    /// </summary>
    public enum Image3dTileMode
    {
        None,
        Horizontal,
        Vertical,
        DepthWiseHorizontal,
        VerticalRows,
        Box,
        DepthWiseSquare
    }
}
