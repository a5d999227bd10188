/*
 * Named tile modes that Sobel and DyadicBoolean set (absent): 2D processing in square tiles and
 * 3D processing in box-shaped blocks; the tile sizes in the names (256, 128) are the sizes the
 * tiling strategies choose for those modes.
 */
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
    public static class TileModeDefinitions
    {
        public const Image2dTileMode Dim2BoundTiling256 = Image2dTileMode.Square;

        public const Image3dTileMode Dim3TxTyTzTiling128 = Image3dTileMode.Box;
    }
}
