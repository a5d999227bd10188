/*
 * Builds a weighted mean from two running totals: sum0 collects the weights and sum1 the weighted
 * values. Each call of Accumulate(double, double) adds one pair, such as the IntensitySum0 and
 * IntensitySum1 of one region, partial results merge by adding the totals, and GetValue hands both
 * totals to Calc.Mean. The single-value Accumulate is not overridden here and so does nothing;
 * MeasureStatisticMean adds it.
 */
using System.Diagnostics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.Measurement
{
  /// <summary>
  /// Class calculates mean of predefined functions.
  /// </summary>
  [DebuggerDisplay(@"MeasureStatisticMean2: Sum0={Sum0} Sum1={Sum1} GetValue={GetValue()}")]
  public class MeasureStatisticMean2:MeasureStatisticBase
  {
    #region Fields
    /// <summary>
    /// Sum of all values.
    /// </summary>
    protected double sum0;

    /// <summary>
    /// Sum of weighted values.
    /// </summary>
    protected double sum1;
    #endregion

    #region Initialization
    /// <summary>
    /// Initializes a new instance of the MeasureStatisticMean2 class.
    /// </summary>
    public MeasureStatisticMean2()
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

    /// <summary>
    /// Gets Sum1.
    /// </summary>
    public double Sum1
    {
      get
      {
        return this.sum1;
      }
    }
    #endregion

    #region Implementation
      /// <summary>
      /// Get mean value.
      /// </summary>
      /// <returns>Resulting value.</returns>
      public override double GetValue()
      {
        // No zero check is made here; the result for sum0 = 0 is whatever Calc.Mean returns.
        return Calc.Mean(this.sum0, this.sum1);
      }

      /// <summary>
      /// Accumulate two values.
      /// </summary>
      /// <param name="value0">First value to accumulate.</param>
      /// <param name="value1">Second value to accumulate.</param>
      public override void Accumulate(double value0, double value1)
      {
        // The pairs (10, 500) and (30, 900) give sum0 = 40 and sum1 = 1400.
        this.sum0 += value0;
        this.sum1 += value1;
      }

      /// <summary>
      /// Accumulate from another MeasureStatisticBase instance.
      /// </summary>
      /// <param name="src">Instance to accuulate.</param>
      public override void Accumulate(MeasureStatisticBase src)
      {
        // The cast also accepts MeasureStatisticMean, so plain and weighted means of the same
        // feature can be merged; other types are ignored.
        MeasureStatisticMean2 statisticMean = src as MeasureStatisticMean2;
        if (statisticMean == null)
          return;

        this.sum0 += statisticMean.Sum0;
        this.sum1 += statisticMean.Sum1;
      }

      /// <summary>
      /// Reset the target to zero.
      /// </summary>
      public override void Reset()
      {
        // Zero totals are the empty state; unlike Min and Max, no sentinel is needed.
        this.sum0 = 0;
        this.sum1 = 0;
      }

      /// <summary>
      /// Copies all properties and fields from another instance of this class into this one.
      /// </summary>
      /// <param name="src">Source object.</param>
      public void Copy(MeasureStatisticMean2 src)
      {
        base.Copy(src);

        // The protected fields of src are read directly, which the language allows because src is
        // of this class.
        this.sum0 = src.sum0;
        this.sum1 = src.sum1;
      }

      /// <summary>
      /// Copies all properties and fields from this instance of this class into a new one.
      /// </summary>
      /// <returns>A copy of this object.</returns>
      public override object Clone()
      {
        MeasureStatisticMean2 clone = new MeasureStatisticMean2();
        clone.Copy(this);
        return clone;
      }
      #endregion
  }
}
