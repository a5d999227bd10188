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
    // Names that callers of another version use: they act as the default
    Ridler = IsoData,
  }
}
