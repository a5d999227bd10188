/*
 * Scales a scatter plot over one 2D plane, or across all Z, all T, or both.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Over which planes a scatter plot is scaled.
  /// </summary>
  public enum ScatterPlotAutoScalingMode
  {
    _2D,
    AllZ,
    AllT,
    AllZT,
    // Names that callers of another version use
    Minimum = 4,
  }
}
