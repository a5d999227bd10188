/*
 * Tracing images offers a single threshold mode, Default, with value 0.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Threshold mode for tracing images.
  /// </summary>
  public enum TraceImageThresholdMode
  {
    Default
  }
}
