/*
 * Adds the 2D tiling layout of one execute operation to the shared state: border, tile mode, pixel
 * limit per tile, input and output bounding rectangles and the tile count, plus a running tile
 * index.
 */
using System.Threading;
using System.Windows;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Internal
{
    /// <summary>
    /// Represents information about a 2-dimensional <see cref="ImageProcessingFunction"/>.
    /// </summary>
    internal sealed class SharedContext2d : SharedContext
    {
        int tileIndex;

        #region Properties

        public Image2dBorder Border2d { get; set; }
        public Image2dTileMode TileMode { get; set; }
        public int MaxPixelsPerTile { get; set; }
        public Int32Rect InputBoundingRect { get; set; }
        public Int32Rect OutputBoundingRect { get; set; }
        /// <summary>
        /// Offset + Size (within input document)
        /// </summary>
        public Int32Rect TilingReferenceRect { get; set; }
        public int TileCount { get; set; }
        public int TileIndex { get { return tileIndex; } }

        #endregion

        #region Methods

        /// <summary>
        /// Interlocked keeps concurrent increments from different threads from being lost;
        /// TileIndex reads the field without a lock.
        /// </summary>
        public void IncrementTileIndex()
        {
            Interlocked.Increment(ref tileIndex);
        }

        public override string ToString()
        {
            // Doubled braces print literal braces, giving text such as {T 3/8 @ [input
            // rect]->[output rect] (size Pixel, mode)}.
            return string.Format("{{T {0}/{1} @ [{2}]->[{3}] ({4:n} Pixel, {5})}}", tileIndex, TileCount,
                InputBoundingRect, OutputBoundingRect, TileSize, TileMode);
        }

        #endregion
    }
}
