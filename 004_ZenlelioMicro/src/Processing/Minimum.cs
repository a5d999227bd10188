/*
 * Fixes the operation to the minimum; there are no extra properties, and the base class hides
 * normalization for it.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing {
  /// <summary>
  /// Minimum of two images. Subclass of <see cref="DyadicArithmeticBase"/>.
  /// </summary>
  [Function("Minimum", "Minimum of two images.")]
  public class Minimum : DyadicArithmeticBase {
    /// <summary>
    /// Initializes a new instance of the <see cref="Minimum"/> class.
    /// </summary>
    public Minimum() {
      Operation = DyadicArithmeticMode.Minimum;
    }
  }
}
