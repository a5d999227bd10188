/*
 * Chooses how Sobel results outside the pixel range are brought back into it.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// Specifies the mode of normalization for 'Sobel' primitive
  /// </summary>
  public enum SobelNormalizeMode
  {
    Clip,

    Auto,

    Wrap,

    ShiftClip
  }
}
