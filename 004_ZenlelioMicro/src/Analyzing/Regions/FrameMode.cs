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
    TouchedOnly,
    // Missing in this version (the slide scanner calibration wizard asks for it); consumers act through their default branches
    Outside
  }
}
