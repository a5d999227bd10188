/*
 * Chooses the model used to remove shading, tagged for scripting and localized display.
 */
using Zenlelio.Micro.Reflection;
using System.ComponentModel;

namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// Specifies the corrective model used for calculating shading.
  /// </summary>
  [ScriptingAPI]
  [LocalizedEnum]
  public enum ShadingCorrectionMode
  {
    /// <summary>
    /// A pixel of 120 with shading 20 becomes 100.
    /// </summary>
    [Description("Specifies that the shading is corrected by subtracting the shading from the image.")]
    Additive,

    /// <summary>
    /// A pixel of 120 with shading 1.2 becomes 100.
    /// </summary>
    [Description("Specifies that the shading is corrected by dividing the image by the shading. ")]
    Multiplicative,
  }
}
