/*
 * Kinds of focus score, from gradient, variance and mean measures to autocorrelation, plus a User
 * entry.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Kinds of focus scores.
  /// </summary>
  public enum ScoreType
  {
    HaarGradient,
    GaussianGradient,
    Variance,
    StandardDeviation,
    Mean,
    Sobel,
    FastSmoothGradient,
    SimpleEdgeMeasure,
    HaarGradientPower,
    User,
    Autocorrelation,
    OrientedMeritFunction,
    MaximumCurvature,
    TenengradVariance,
    SharpnessBest,
  }
}
