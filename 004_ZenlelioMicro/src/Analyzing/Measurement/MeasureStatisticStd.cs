/*
 * Builds a standard deviation from single values by counting them and summing both the values and
 * their squares, leaving GetValue and merging to MeasureStatisticStd3.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.Measurement
{
  /// <summary>
  /// Class calculates standard deviation of predefined functions.
  /// </summary>
  [DebuggerDisplay(@"MeasureStatisticStd: Sum0={Sum0} Sum1={Sum1} Sum2={Sum2} GetValue={GetValue()}")]
  public class MeasureStatisticStd:MeasureStatisticStd3
  {
    #region Initialization
    /// <summary>
    /// Initializes a new instance of the MeasureStatisticStd class.
    /// </summary>
    public MeasureStatisticStd()
    {
    }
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
        // Values 2 and 4 give sum0 = 2, sum1 = 6 and sum2 = 4 + 16 = 20, the triple that GetValue
        // passes to Calc.Std.
        this.sum0 += 1;
        this.sum1 += value;
        this.sum2 += value * value;
      }
      #endregion
  }
}
