/*
 * Picks the direction of conversion between the HLS and RGB colour spaces; HlsToRgb is the default
 * value 0.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// The conversion model to transform one color space into another.
  /// </summary>
  [ScriptingAPI]
  public enum ColorConversionModel
  {
    HlsToRgb, RgbToHls,
  }
}
