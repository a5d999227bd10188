/*
 * Fixes the operation to division and exposes the base ArithFactor as a public Factor, offered
 * from -20 to 20 in steps of 0.001.
 */
using Zenlelio.Micro;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing {
  /// <summary>
  /// Divides two images. Subclass of <see cref="DyadicArithmeticBase"/>.
  /// </summary>
  [Function("Division", "Divides two images.")]
  public class Division : DyadicArithmeticBase {
    /// <summary>
    /// Initializes a new instance of the <see cref="Division"/> class.
    /// </summary>
    public Division() {
      Operation = DyadicArithmeticMode.Division;
      // The entry sets only the range and step; the factor starts at 1 from the base constructor.
      Metadata.Add(new FunctionPropertyMetadata("Factor", new RangeMetadata(-20, 20, 0.001)));
    }
    #region Metadata
    #region Properties
    /// <summary>
    /// Gets or sets the division factor.
    /// </summary>
    /// <value>The division factor.</value>
    [FunctionProperty]
    public double Factor {
      get {
        return ArithFactor;
      }
      set {
        ArithFactor = value;
      }
    }
    #endregion
    #endregion
  }
}
