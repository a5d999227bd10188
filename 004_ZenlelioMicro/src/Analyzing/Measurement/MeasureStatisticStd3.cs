/*
 * Accumulates the three sums a standard deviation is computed from: sum0 for counts or weights,
 * sum1 for values and sum2 for squared values. Accumulate(double, double, double) adds already
 * summed triples, such as the IntensitySum0, IntensitySum1 and IntensitySum2 of one region, and
 * partial results from other instances merge by adding the totals. GetValue reports 0 for an empty
 * statistic and otherwise passes the three totals to Calc.Std.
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
  [DebuggerDisplay(@"MeasureStatisticStd3: Sum0={Sum0} Sum1={Sum1} Sum2={Sum2} GetValue={GetValue()}")]
  public class MeasureStatisticStd3:MeasureStatisticBase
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

    /// <summary>
    /// Sum of weighted squared values.
    /// </summary>
    protected double sum2;
    #endregion

    #region Initialization
    /// <summary>
    /// Initializes a new instance of the MeasureStatisticStd3 class.
    /// </summary>
    public MeasureStatisticStd3()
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
        // Zero weight means nothing was accumulated, so Calc.Std is not called and 0 is returned.
        if (this.sum0 == 0)
          return 0;

        return Calc.Std(this.sum0, this.sum1, this.sum2);
      }

      /// <summary>
      /// Accumulate 3 value.
      /// </summary>
      /// <param name="value0">Value0 to accumulate.</param>
      /// <param name="value1">Value1 to accumulate.</param>
      /// <param name="value2">Value2 to accumulate.</param>
      public override void Accumulate(double value0, double value1, double value2)
      {
        // The triples (4, 40, 410) and (6, 90, 1360) give totals of 10, 130 and 1770; the
        // arguments are added as given, and nothing is squared here.
        this.sum0 += value0;
        this.sum1 += value1;
        this.sum2 += value2;
      }

      /// <summary>
      /// Accumulate from another MeasureStatisticBase instance.
      /// </summary>
      /// <param name="src">Instance to accuulate.</param>
      public override void Accumulate(MeasureStatisticBase src)
      {
        // The cast also accepts MeasureStatisticStd, which shares these fields; other types are
        // ignored.
        MeasureStatisticStd3 statisticStd = src as MeasureStatisticStd3;
        if (statisticStd == null)
          return;

        this.sum0 += statisticStd.Sum0;
        this.sum1 += statisticStd.Sum1;
        this.sum2 += statisticStd.Sum2;
      }

      /// <summary>
      /// Reset the class variables.
      /// </summary>
      public override void Reset()
      {
        // The base Reset does nothing, so the three assignments below are what clears the state.
        base.Reset();

        this.sum0 = 0;
        this.sum1 = 0;
        this.sum2 = 0;
      }

      /// <summary>
      /// Copies all properties and fields from another instance of this class into this one.
      /// </summary>
      /// <param name="src">Source object.</param>
      public void Copy(MeasureStatisticStd3 src)
      {
        base.Copy(src);

        // The protected fields of src are read directly, which the language allows because src is
        // of this class.
        this.sum0 = src.sum0;
        this.sum1 = src.sum1;
        this.sum2 = src.sum2;
      }

      /// <summary>
      /// Copies all properties and fields from this instance of this class into a new one.
      /// </summary>
      /// <returns>A copy of this object.</returns>
      public override object Clone()
      {
        MeasureStatisticStd3 clone = (MeasureStatisticStd3)this.MemberwiseClone();
        clone.Copy(this);
        return clone;
      }
      #endregion
  }
}
