/*
 * Kinds of IIR filter: first- or second-order smoothing, or Laplace of Gauss.
 */
namespace Zenlelio.Micro.Processing
{
  using Zenlelio.Micro.Reflection;

  /// <summary>
  /// Kinds of IIR filters.
  /// </summary>
  [LocalizedEnum]
  public enum IirFilterType
  {
    SmoothOrder1,
    SmoothOrder2,
    LaplaceOfGauss
  }
}
