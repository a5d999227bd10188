/*
 * Selects the distance norm the watersheds use: NormInf, NormL1, NormL2 or NormFM.
 */
namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
  /// <summary>
  /// The distance norms used by the watersheds.
  /// </summary>
  public enum WatershedsNorm
  {
    NormInf,
    NormL1,
    NormL2,
    NormFM
  }
}
