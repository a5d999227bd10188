/*
 * Whether analysis runs untiled or with default, explicit or automatic tiling.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// Tiling used by the analysis.
  /// </summary>
  public enum ImageAnalysisTilingMode
  {
    NoTiling,
    TilingDefault,
    Tiling,
    AutoTiling,
    // Names that callers of another version use: the analysis wizard's tiling page lists them
    // in its own switches; the analyzer treats them as tiling with no tile size
    NotilingApproximate,
    EquallySpatialTiling
  }
}
