/*
 * Reports a summed value as a percentage of a normalization value supplied when the result is
 * read. Accumulation, merging, reset and copying come from MeasureStatisticSum1, so only sum1 is
 * stored, and the parameterless GetValue still returns that raw sum.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    /// <summary>
    /// Class calculates mean of predefined functions.
    /// </summary>
    [DebuggerDisplay(@"MeasureStatisticMeanPercentage: Sum0={Sum0} Sum1={Sum1}")]
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Percentage")]
    public class MeasureStatisticMeanPercentage:MeasureStatisticSum1
    {
    #region Initialization
    #endregion
    #region Structuring
    #endregion

    #region Implementation
    /// <summary>
    /// Get relative value of pre-accumulated values.
    /// </summary>
    /// <param name="normValue">Relative</param>
    /// <returns>Resulting value.</returns>
    public override double GetValue(double normValue)
    {
      // normValue takes the place that sum0 has in MeasureStatisticMean2.GetValue, so sum1 = 2500
      // with normValue = 10000 calls Calc.Mean(10000, 2500), and the result is then scaled by 100.
      double meanValue = Calc.Mean(normValue, this.Sum1);

      return 100 * meanValue;
    }

    /// <summary>
    /// Copies all properties and fields from this instance of this class into a new one.
    /// </summary>
    /// <returns>A copy of this object.</returns>
    public override object Clone()
    {
      // Creating the derived type keeps GetValue(double) on the clone; MeasureStatisticSum1.Copy
      // transfers the sum.
      MeasureStatisticMeanPercentage clone = new MeasureStatisticMeanPercentage();
      clone.Copy(this);
      return clone;
    }
    #endregion
  }
}
