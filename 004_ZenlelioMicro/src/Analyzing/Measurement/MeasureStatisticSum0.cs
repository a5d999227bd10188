/*
 * Counts accumulated values and never uses the values themselves. Counts from other
 * MeasureStatisticSum0 instances are added in, and GetValue returns the count, which is 0 when
 * nothing was accumulated.
 */
using System.Diagnostics;

namespace Zenlelio.Micro.Analyzing.Measurement
{
  /// <summary>
  /// Class calculates sum of predefined functions.
  /// </summary>
  [DebuggerDisplay(@"MeasureStatisticSum0: Sum0={Sum0} GetValue={GetValue()}")]
  public class MeasureStatisticSum0:MeasureStatisticBase
  {
    #region Fields
    /// <summary>
    /// Sum of all values.
    /// </summary>
    protected double sum0;
    #endregion

    #region Initialization
    /// <summary>
    /// Initializes a new instance of the MeasureStatisticSum0 class.
    /// </summary>
    public MeasureStatisticSum0()
    {
    }
    #endregion
    #region Structuring
    #endregion

    #region Properties
    /// <summary>
    /// Gets Sum0.
    /// </summary>
    public double Sum0
    {
      get
      {
        return this.sum0;
      }
    }
    #endregion

    #region Implementation
      /// <summary>
      /// Get function value.
      /// </summary>
      /// <returns>Resulting value.</returns>
      public override double GetValue()
      {
        // The count is kept as a double and returned unchanged; an empty statistic gives 0 because
        // the field starts at zero.
        return this.sum0;
      }

      /// <summary>
      /// Accumulate a value.
      /// </summary>
      /// <param name="value">Value to accumulate.</param>
      public override void Accumulate(double value)
      {
        // Only the count changes: accumulating 7.5, -3 and 0 gives 3.
        this.sum0++;
      }

      /// <summary>
      /// Accumulate from another MeasureStatisticBase instance.
      /// </summary>
      /// <param name="src">Instance to accuulate.</param>
      public override void Accumulate(MeasureStatisticBase src)
      {
        // Counts from other statistic types are ignored, even from those that keep their own sum0
        // field, such as MeasureStatisticMean2.
        MeasureStatisticSum0 statisticSum = src as MeasureStatisticSum0;
        if (statisticSum == null)
          return;

        this.sum0 += statisticSum.Sum0;
      }

      /// <summary>
      /// Reset the class variables.
      /// </summary>
      public override void Reset()
      {
        // Zero is the empty state here, so no sentinel is needed.
        this.sum0 = 0;
      }

      /// <summary>
      /// Copies all properties and fields from another instance of this class into this one.
      /// </summary>
      /// <param name="src">Source object.</param>
      public void Copy(MeasureStatisticSum0 src)
      {
        base.Copy(src);
        // The protected field of src is read directly, which the language allows because src is of
        // this class.
        this.sum0 = src.sum0;
      }

      /// <summary>
      /// Copies all properties and fields from this instance of this class into a new one.
      /// </summary>
      /// <returns>A copy of this object.</returns>
      public override object Clone()
      {
        MeasureStatisticSum0 clone = new MeasureStatisticSum0();
        clone.Copy(this);
        return clone;
      }
      #endregion
  }
}
