/*
 * Averages single values by counting them: each Accumulate(double) adds 1 to sum0 and the value to
 * sum1, while merging, reset, copying and GetValue come from MeasureStatisticMean2.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Analyzing.Measurement
{
  /// <summary>
  /// Class calculates mean of predefined functions.
  /// </summary>
  [DebuggerDisplay(@"MeasureStatisticMean: Sum0={Sum0} Sum1={Sum1} GetValue={GetValue()}")]
  public class MeasureStatisticMean:MeasureStatisticMean2
  {
    #region Initialization
      #endregion
    #region Structuring
    #endregion

    #region Implementation
      /// <summary>
      /// Accumulate a value.
      /// </summary>
      /// <param name="value">Value to accumulate.</param>
      public override void Accumulate(double value)
      {
        // Values 2, 4 and 9 leave sum0 = 3 and sum1 = 15, the pair that GetValue passes to
        // Calc.Mean.
        this.sum0 += 1;
        this.sum1 += value;
      }

      /// <summary>
      /// Copies all properties and fields from this instance of this class into a new one.
      /// </summary>
      /// <returns>A copy of this object.</returns>
      public override object Clone()
      {
        // Creating the derived type keeps the single-value Accumulate on the clone; the inherited
        // MeasureStatisticMean2.Copy transfers both sums.
        MeasureStatisticMean clone = new MeasureStatisticMean();
        clone.Copy(this);
        return clone;
      }
      #endregion
  }
}
