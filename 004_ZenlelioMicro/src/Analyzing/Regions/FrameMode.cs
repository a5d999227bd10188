/*
 * Chooses among InsideOn, Inside, Cut and TouchedOnly handling of regions at the measure frame.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// How regions at the measure frame are treated.
  /// </summary>
  public enum FrameMode
  {
    InsideOn,
    Inside,
    Cut,
    TouchedOnly
  }
}
