using System;
using CyriTix.Primitives;

namespace CyriTix
{
    public partial class ImageDocument
    {
        /// <summary>
        /// The form Denoise calls for planes too large to process whole: the sub blocks are
        /// replaced by square tiles of at most maxTilePixels pixels that cover the bounds in X and
        /// Y, one M index per tile, each with the other dimensions of the bounds.
        /// </summary>
        public void InitializeMosaic(PixelType pixelType, SubsetBounds bounds, int maxTilePixels)
        {
            this.DisposeSubBlocks();
            int side = Math.Max(1, (int)Math.Sqrt(maxTilePixels));
            int m = 0;
            for (int y = 0; y < bounds.SizeY; y += side)
            {
                for (int x = 0; x < bounds.SizeX; x += side)
                {
                    SubsetBounds tile = bounds.Clone();
                    tile.StartX = bounds.StartX + x;
                    tile.SizeX = Math.Min(side, bounds.SizeX - x);
                    tile.StartY = bounds.StartY + y;
                    tile.SizeY = Math.Min(side, bounds.SizeY - y);
                    tile.StartM = m++;
                    tile.SizeM = 1;
                    var subBlock = new ImageSubBlock();
                    subBlock.Initialize(pixelType, tile);
                    this.subBlocks.Add(subBlock);
                }
            }

            this.RecalculateBounds();
        }
    }
}
