/*
 * Filter used while decimating: Gaussian IIR or FIR, B-splines of order 1 to 3, or level-adaptive
 * Gaussian.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Filters used for decimation.
  /// </summary>
  public enum DecimationFilter
  {
    GaussianIir,
    GaussianFir,
    BSplineOrder1,
    BSplineOrder2,
    BSplineOrder3,
    LevelAdaptiveGaussian,
    // Names that callers of another version use: they act as the default
    Gaussian,
    AntoniniIir,
    Downsampling,
  }
}
