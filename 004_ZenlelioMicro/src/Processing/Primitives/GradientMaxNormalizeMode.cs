/*
 * Chooses whether out-of-range gradient maxima are clipped (Clip, 0) or normalized automatically
 * (Auto, 1).
 */
namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// The GradientMax function calculates the length of the gradient for each pixel 
  /// and represents the maximum gradient as a grayscale image. 
  /// </summary>
  public enum GradientMaxNormalizeMode
  {
    Clip,

    Auto,
  }
}
