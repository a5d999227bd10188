/*
 * Fixes the operation to the maximum; there are no extra properties, and the base class hides
 * normalization for it.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing {
  /// <summary>
  /// Maximum of two images. Subclass of <see cref="DyadicArithmeticBase"/>.
  /// </summary>
  [Function("Maximum", "Maximum of two images.")]
  public class Maximum : DyadicArithmeticBase {
    /// <summary>
    /// Initializes a new instance of the <see cref="Maximum"/> class.
    /// </summary>
    public Maximum() {
      Operation = DyadicArithmeticMode.Maximum;
    }
     
  }
}
