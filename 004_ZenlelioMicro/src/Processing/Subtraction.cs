/*
 * Fixes the operation to subtraction and exposes the per-channel normalization mode as a public
 * property. Unlike Addition, every value is passed through, including Divide, which only the
 * subtraction list in DyadicArithmeticBase offers.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing {
  /// <summary>
  /// Subtracts two images. Subclass of <see cref="DyadicArithmeticBase"/>. 
  /// </summary>
  [Function("Subtraction", "Subtracts two images.")]
  public class Subtraction : DyadicArithmeticBase {
    /// <summary>
    /// Initializes a new instance of the <see cref="Subtraction"/> class.
    /// </summary>
    public Subtraction() {
      Operation = DyadicArithmeticMode.Subtraction;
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
        // Stored for the current channel by the base property.
        base.Normalization = value;
      }
    }
    #endregion
    #endregion
  }
}
