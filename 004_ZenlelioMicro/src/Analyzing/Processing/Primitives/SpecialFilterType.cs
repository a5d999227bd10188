/*
 * Names the fixed filter kernels: horizontal and vertical Scharr, Sobel and Prewitt, two Roberts
 * diagonals, Sharpen, Laplace and Highpass.
 */
namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
  /// <summary>
  /// The special filter kernels.
  /// </summary>
  public enum SpecialFilterType
  {
    ScharrHorizontal,
    ScharrVertical,
    SobelHorizontal,
    SobelVertical,
    PrewittHorizontal,
    PrewittVertical,
    RobertsUp,
    RobertsDown,
    Sharpen,
    Laplace,
    Highpass
  }
}
