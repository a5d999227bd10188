/*
 * Adds up the squares of accumulated values into sum2 and returns the total. Totals are merged in
 * only from other MeasureStatisticSum2 instances.
 */
using System.Diagnostics;

namespace Zenlelio.Micro.Analyzing.Measurement
{
  /// <summary>
  /// Class calculates sum of predefined functions.
  /// </summary>
  [DebuggerDisplay(@"MeasureStatisticSum2: Sum2={Sum2} GetValue={GetValue()}")]
  public class MeasureStatisticSum2:MeasureStatisticBase
  {
    #region Fields
    /// <summary>
    /// Sum of weighted squared values.
    /// </summary>
    protected double sum2;
    #endregion

    #region Initialization
    /// <summary>
    /// Initializes a new instance of the MeasureStatisticSum2 class.
    /// </summary>
    public MeasureStatisticSum2()
    {
    }
    #endregion
    #region Structuring
    #endregion

    #region Properties
    /// <summary>
    /// Gets Sum2.
    /// </summary>
    public double Sum2
    {
      get
      {
        return this.sum2;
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
        // The raw total is returned; an empty statistic gives 0 because the field starts at zero.
        return this.sum2;
      }

      /// <summary>
      /// Accumulate a value.
      /// </summary>
      /// <param name="value">Value to accumulate.</param>
      public override void Accumulate(double value)
      {
        // Accumulating 3 and 4 gives 9 + 16 = 25.
        this.sum2 += value * value;
      }

      /// <summary>
      /// Accumulate from another MeasureStatisticBase instance.
      /// </summary>
      /// <param name="src">Instance to accuulate.</param>
      public override void Accumulate(MeasureStatisticBase src)
      {
        // MeasureStatisticStd3 also keeps a sum2 but is not a MeasureStatisticSum2, so it is
        // ignored here.
        MeasureStatisticSum2 statisticSum = src as MeasureStatisticSum2;
        if (statisticSum == null)
          return;

        this.sum2 += statisticSum.Sum2;
      }

      /// <summary>
      /// Reset the class variables.
      /// </summary>
      public override void Reset()
      {
        // Zero is the empty state here, so no sentinel is needed.
        this.sum2 = 0;
      }

      /// <summary>
      /// Copies all properties and fields from another instance of this class into this one.
      /// </summary>
      /// <param name="src">Source object.</param>
      public void Copy(MeasureStatisticSum2 src)
      {
        base.Copy(src);
        // Unlike the sibling classes, this reads the Sum2 property, which returns the same field.
        this.sum2 = src.Sum2;
      }

      /// <summary>
      /// Copies all properties and fields from this instance of this class into a new one.
      /// </summary>
      /// <returns>A copy of this object.</returns>
      public override object Clone()
      {
        MeasureStatisticSum2 clone = new MeasureStatisticSum2();
        clone.Copy(this);
        return clone;
      }
      #endregion
  }
}
