/*
 * A segmentation's source is either an image channel or the measure frame.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Source of a segmentation.
  /// </summary>
  public enum SegmentSourceType
  {
    ImageChannel,
    MeasureFrame,
    Automatic,
    PaletteBackground = 3
  }
}
