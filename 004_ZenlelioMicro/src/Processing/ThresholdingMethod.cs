/*
 * Automatic threshold methods: Otsu, maximum peak, IsoData, triangle, or three-sigma.
 */
namespace Zenlelio.Micro.Processing
{
  using Zenlelio.Micro.Reflection;

  /// <summary>
  /// Automatic thresholding methods.
  /// </summary>
  [ScriptingAPI]
  public enum ThresholdingMethod
  {
    Otsu,
    MaximumPeak,
    IsoData,
    TriangleThreshold,
    ThreeSigmaThreshold,
  }
}
