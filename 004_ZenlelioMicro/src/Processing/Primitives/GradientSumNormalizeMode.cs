/*
 * Chooses, for the summed gradient, between clipping out-of-range values (Clip, 0) and automatic
 * normalization (Auto, 1).
 */
namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// The GradientSum function calculates the length of the gradient for each pixel 
  /// and represents the accumulated gradient as a grayscale image. 
  /// </summary>
  public enum GradientSumNormalizeMode
  {
    Clip,

    Auto,
  }
}
