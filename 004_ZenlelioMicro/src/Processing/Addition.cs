/*
 * Fixes the operation to addition and exposes the per-channel normalization mode as a public
 * property that refuses Divide. This matches the addition list in DyadicArithmeticBase, which
 * leaves Divide out.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing {
  /// <summary>
  /// Adds two images. Subclass of <see cref="DyadicArithmeticBase"/>. 
  /// </summary>
  [Function("Addition", "Adds two images.")]
  public class Addition : DyadicArithmeticBase {
    /// <summary>
    /// Initializes a new instance of the <see cref="Addition"/> class.
    /// </summary>
    public Addition() {
      Operation = DyadicArithmeticMode.Addition;
    }
    #region Metadata
    #region Properties
    /// <summary>
    /// Gets or sets the normalization mode.
    /// </summary>
    /// <value>The normalization mode.</value>
    [FunctionProperty(FunctionPropertyCategories.Parameter)]
    public new NormalizeMode Normalization {
      get {
        return base.Normalization;
      }
      set {
        // Divide throws before anything is stored, so the previous mode stays in place.
        if (value == NormalizeMode.Divide) {
          throw ProcessingExceptionHelper.UnsupportedParameterValue("Addition", "Normalization", value);
        }
        base.Normalization = value;
      }
    }
    #endregion
    #endregion
  }
}
