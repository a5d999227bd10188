/*
 * Sets up a linear combination of two images. Factor1, Factor2 and Offset map onto ArithFactor,
 * ArithFactor2 and ArithOffset of DyadicArithmeticBase, which passes them to the primitive for
 * every tile. Normalization is always hidden for this operation.
 */
using Zenlelio.Micro;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing {
  /// <summary>
  /// Linear combination of two images. Subclass of <see cref="DyadicArithmeticBase"/>.
  /// </summary>
  [Function("Combine", "Linear combination of two images.")]
  public class Combine : DyadicArithmeticBase {
    /// <summary>
    /// Initializes a new instance of the <see cref="Combine"/> class.
    /// </summary>
    public Combine() {
      Metadata.Add(new FunctionPropertyMetadata("Factor1", new RangeMetadata(-1.0, 1.0, 0.01, 0.1), 0.5));
      Metadata.Add(new FunctionPropertyMetadata("Factor2", new RangeMetadata(-1.0, 1.0, 0.01, 0.1), 0.5));
      // This -20 to 20 range is replaced by plus or minus the pixel maximum once
      // UpdateDyadicArithmeticUI runs with an input.
      Metadata.Add(new FunctionPropertyMetadata("Offset", new RangeMetadata(-20, 20, 0.1, 0.1), 0.0));
      // The properties are seeded from the metadata defaults 0.5, 0.5 and 0, replacing the base
      // values 1, 1 and 0.
      Factor1 = (double)Metadata["Factor1"].DefaultValue;
      Factor2 = (double)Metadata["Factor2"].DefaultValue;
      Offset = (double)Metadata["Offset"].DefaultValue;
      Operation = DyadicArithmeticMode.Combine;
      // Setting Operation does not refresh the interface, so the entry is hidden here directly.
      Metadata["Normalization"].Visibility = System.Windows.Visibility.Collapsed;
    }
    #region Metadata
    #region Properties
    /// <summary>
    /// Gets or sets the Factor1 for the combination.
    /// </summary>
    /// <value>The factor1.</value>
    [FunctionProperty]
    public double Factor1 {
      get {
        return ArithFactor;
      }
      set {
        ArithFactor = value;
      }
    }
    /// <summary>
    /// Gets or sets the Factor2 for the combination.
    /// </summary>
    /// <value>The factor2.</value>
    [FunctionProperty]
    public double Factor2 {
      get {
        return ArithFactor2;
      }
      set {
        ArithFactor2 = value;
      }
    }
    /// <summary>
    /// Gets or sets the offset.
    /// </summary>
    /// <value>The offset.</value>
    [FunctionProperty]
    public double Offset {
      get {
        return ArithOffset;
      }
      set {
        ArithOffset = value;
      }
    }
    #endregion
    #endregion
  }
}
