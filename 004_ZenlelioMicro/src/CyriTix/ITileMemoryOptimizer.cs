/*
 * Tunes tiled processing to available memory: callers set a memory load, then let it adjust a
 * BlockContext, choose a block size for given input and output accessors, or build a 3d tile
 * collection for input and output boxes at a voxel size.
 */
namespace CyriTix
{
  using CyriTix.Primitives;
  using Zenlelio.Micro.Processing;

  /// <summary>
  /// Optimizes the memory used by tiled processing.
  /// </summary>
  public interface ITileMemoryOptimizer
  {
    void ModifyBlockContext(BlockContext blockContext);

    Image3dTileCollection Get3dTileCollection(Int32Box inpBox, Int32Box outBox, int voxelSize);

    int GetOptimalBlockSize(ImageAccessor[] inputAccessorArray, ImageAccessor[] outputAccessorArray);

    void SetMemoryLoad(double memoryLoad);
  }
}
