/*
 * Which regions are kept after processing: all, or those passing a PostWholeImageInside or
 * PostInsideOn filter.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// How regions are filtered after processing.
  /// </summary>
  internal enum ProcessFilterModes
  {
    AppendAll,
    PostWholeImageInside,
    PostInsideOn
  }
}
