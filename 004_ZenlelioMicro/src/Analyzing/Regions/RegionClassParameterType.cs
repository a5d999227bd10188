/*
 * Whether a region class is segmented automatically or interactively.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// How a region class is segmented.
  /// </summary>
  public enum RegionClassParameterType
  {
    AutomaticSegmentation,
    InteractiveSegmentation,
    ListedSegmentation
  }
}
