/*
 * Adds the 3D block layout of one execute operation to the shared state: border, third dimension,
 * block mode, voxel limit per block, input and output bounding boxes and the block count, plus a
 * running block index.
 */
using System.Threading;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Internal
{
    /// <summary>
    /// Represents information about a 3-dimensional <see cref="ImageProcessingFunction"/>.
    /// </summary>
    internal sealed class SharedContext3d : SharedContext
    {
        int blockIndex;

        #region Constructors

        /// <summary>
        /// Defaults are 16 threads as in the base, at most 40000 voxels per block, an empty border
        /// and Z as the third dimension.
        /// </summary>
        public SharedContext3d()
        {
            MaxThreadCount = 16;
            MaxVoxelsPerBlock = 40000;
            Border3d = Image3dBorder.Empty;
            ThirdDimension = ImageDimension.Z;
        }

        #endregion

        #region Properties

        public Image3dBorder Border3d { get; set; }
        public ImageDimension ThirdDimension { get; set; }
        public Image3dTileMode BlockMode { get; set; }

        public int MaxVoxelsPerBlock { get; set; }
        public Int32Box InputBoundingBox { get; set; }
        public Int32Box OutputBoundingBox { get; set; }
        /// <summary>
        /// Offset + Size (within input document)
        /// </summary>
        public Int32Box TilingReferenceBox { get; set; }
        public int BlockCount { get; set; }
        public int BlockIndex { get { return blockIndex; } }

        #endregion

        #region Methods

        public void IncrementBlockIndex()
        {
            // Interlocked makes each increment from parallel workers count; BlockIndex reads the
            // field without a lock.
            Interlocked.Increment(ref blockIndex);
        }

        public override string ToString()
        {
            // Prints the block index and count, both bounding boxes, TileSize with group
            // separators and the block mode, wrapped in literal braces.
            return string.Format("{{B {0}/{1} @ [{2}]->[{3}] ({4:n} Voxel, {5})}}", blockIndex, BlockCount,
                InputBoundingBox, OutputBoundingBox, TileSize, BlockMode);
        }

        #endregion
    }
}
