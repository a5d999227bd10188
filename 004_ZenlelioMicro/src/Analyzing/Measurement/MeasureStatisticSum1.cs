/*
 * Adds up accumulated values into sum1 and returns the total. Totals from other
 * MeasureStatisticSum1 instances are merged in, including those from
 * MeasureStatisticMeanPercentage, which derives from this class.
 */
using System.Diagnostics;

namespace Zenlelio.Micro.Analyzing.Measurement
{
  /// <summary>
  /// Class calculates sum of predefined functions.
  /// </summary>
  [DebuggerDisplay(@"MeasureStatisticSum1: Sum1={Sum1} GetValue={GetValue()}")]
  public class MeasureStatisticSum1:MeasureStatisticBase
  {
    #region Fields
    /// <summary>
    /// Sum of weighted values.
    /// </summary>
    protected double sum1;
    #endregion

    #region Initialization
    /// <summary>
    /// Initializes a new instance of the MeasureStatisticSum1 class.
    /// </summary>
    public MeasureStatisticSum1()
    {
    }
    #endregion
    #region Structuring
    #endregion

    #region Properties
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
      /// Get function value.
      /// </summary>
      /// <returns>Resulting value.</returns>
      public override double GetValue()
      {
        // The raw total is returned; an empty statistic gives 0 because the field starts at zero.
        return this.sum1;
      }

      /// <summary>
      /// Accumulate a value.
      /// </summary>
      /// <param name="value">Value to accumulate.</param>
      public override void Accumulate(double value)
      {
        // Accumulating 2.5 and 4 gives 6.5; negative values lower the total.
        this.sum1 += value;
      }

      /// <summary>
      /// Accumulate from another MeasureStatisticBase instance.
      /// </summary>
      /// <param name="src">Instance to accuulate.</param>
      public override void Accumulate(MeasureStatisticBase src)
      {
        // The cast also accepts MeasureStatisticMeanPercentage, so a percentage statistic can be
        // merged into a plain sum; other types are ignored.
        MeasureStatisticSum1 statisticSum = src as MeasureStatisticSum1;
        if (statisticSum == null)
          return;

        this.sum1 += statisticSum.Sum1;
      }

      /// <summary>
      /// Reset the class variables.
      /// </summary>
      public override void Reset()
      {
        // Zero is the empty state here, so no sentinel is needed.
        this.sum1 = 0;
      }

      /// <summary>
      /// Copies all properties and fields from another instance of this class into this one.
      /// </summary>
      /// <param name="src">Source object.</param>
      public void Copy(MeasureStatisticSum1 src)
      {
        base.Copy(src);
        // The protected field of src is read directly, which the language allows because src is of
        // this class.
        this.sum1 = src.sum1;
      }

      /// <summary>
      /// Copies all properties and fields from this instance of this class into a new one.
      /// </summary>
      /// <returns>A copy of this object.</returns>
      public override object Clone()
      {
        MeasureStatisticSum1 clone = new MeasureStatisticSum1();
        clone.Copy(this);
        return clone;
      }
      #endregion
  }
}
