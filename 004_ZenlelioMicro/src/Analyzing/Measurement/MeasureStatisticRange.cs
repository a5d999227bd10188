/*
 * Tracks the spread of single values: each Accumulate(double) moves both ends of the
 * MeasureStatisticRange2 interval, and everything else is inherited.
 */
using System;
using System.Diagnostics;

namespace Zenlelio.Micro.Analyzing.Measurement
{
  /// <summary>
  /// Class calculates range of a pre-accumulated value.
  /// </summary>
  [DebuggerDisplay(@"MeasureStatisticRange: Minimum={Minimum} Maximum={Maximum} GetValue={GetValue()}")]
  public class MeasureStatisticRange:MeasureStatisticRange2
  {
    #region Initialization
    /// <summary>
    /// Initializes a new instance of the MeasureStatisticRange class.
    /// </summary>
    public MeasureStatisticRange()
    {
    }
    #endregion
    #region Structuring
    #endregion

    #region Implementation
      /// <summary>
      /// Accumulate one value.
      /// </summary>
      /// <param name="value">Value to accumulate.</param>
      public override void Accumulate(double value)
      {
        // Values 5, 2 and 8 leave a minimum of 2 and a maximum of 8, so GetValue returns 6; a
        // single value gives 0.
        this.minimum = Math.Min(this.minimum, value);
        this.maximum = Math.Max(this.maximum, value);
      }
      #endregion
  }
}
