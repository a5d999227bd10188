/*
 * Fixes the operation to averaging; there are no extra properties, and the base class hides
 * normalization for it.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing {
  /// <summary>
  /// Average of two images. Subclass of <see cref="DyadicArithmeticBase"/>.
  /// </summary>
  [Function("Average", "Average of two images.")]
  public class Average : DyadicArithmeticBase {
    /// <summary>
    /// Initializes a new instance of the <see cref="Average"/> class.
    /// </summary>
    public Average() {
      Operation = DyadicArithmeticMode.Average;
    }
  }
}
