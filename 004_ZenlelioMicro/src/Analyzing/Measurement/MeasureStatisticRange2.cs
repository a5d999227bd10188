/*
 * Keeps the smallest and largest value seen, starting from the sentinels double.MaxValue and
 * double.MinValue, and reports their difference. Accumulate(double, double) takes already reduced
 * pairs, the first argument feeding the minimum and the second the maximum, as when each region
 * supplies its IntensityMinimum and IntensityMaximum. Partial ranges from other instances merge
 * end by end.
 */
using System;
using System.Diagnostics;

namespace Zenlelio.Micro.Analyzing.Measurement
{
  /// <summary>
  /// Class calculates range of a pre-accumulated value.
  /// </summary>
  [DebuggerDisplay(@"MeasureStatisticRange2: Minimum={Minimum} Maximum={Maximum} GetValue={GetValue()}")]
  public class MeasureStatisticRange2:MeasureStatisticBase
  {
    #region Fields
    /// <summary>
    /// Minimum value.
    /// </summary>
    protected double minimum = double.MaxValue;

    /// <summary>
    /// Maximum value.
    /// </summary>
    protected double maximum = double.MinValue;
    #endregion

    #region Initialization
    /// <summary>
    /// Initializes a new instance of the MeasureStatisticRange2 class.
    /// </summary>
    public MeasureStatisticRange2()
    {
    }
    #endregion
    #region Structuring
    #endregion

    #region Properties
    /// <summary>
    /// Gets Minimum.
    /// </summary>
    public double Minimum
    {
      get
      {
        // Raw field: an empty statistic shows the sentinels through Minimum and Maximum while
        // GetValue shows 0.
        return this.minimum;
      }
    }

    /// <summary>
    /// Gets Maximum.
    /// </summary>
    public double Maximum
    {
      get
      {
        return this.maximum;
      }
    }
    #endregion

    #region Implementation
      /// <summary>
      /// Get range value.
      /// </summary>
      /// <returns>Resulting value.</returns>
      public override double GetValue()
      {
        // Only minimum is tested because every Accumulate overload updates both ends together, so
        // an untouched minimum means nothing was accumulated.
        if (this.minimum == double.MaxValue)
          return 0;
        return this.maximum - this.minimum;
      }

      /// <summary>
      /// Accumulate a value.
      /// </summary>
      /// <param name="value0">Value to accumulate.</param>
      /// <param name="value1">Value to accumulate.</param>
      public override void Accumulate(double value0, double value1)
      {
        // The pairs (3, 7) and (1, 5) leave minimum 1 and maximum 7, so GetValue returns 6; the
        // two arguments of one call are not compared with each other.
        this.minimum = Math.Min(this.minimum, value0);
        this.maximum = Math.Max(this.maximum, value1);
      }

      /// <summary>
      /// Accumulate from another MeasureStatisticBase instance.
      /// </summary>
      /// <param name="src">Instance to accuulate.</param>
      public override void Accumulate(MeasureStatisticBase src)
      {
        // The cast also accepts MeasureStatisticRange, which shares these fields; other statistics
        // are ignored.
        MeasureStatisticRange2 statisticRange = src as MeasureStatisticRange2;
        if (statisticRange == null)
          return;

        // An empty source keeps its sentinels, which never win against real values, so merging it
        // changes nothing.
        this.minimum = Math.Min(this.minimum, statisticRange.Minimum);
        this.maximum = Math.Max(this.maximum, statisticRange.Maximum);
      }

      /// <summary>
      /// Reset the class variables.
      /// </summary>
      public override void Reset()
      {
        // Restores both sentinels so that GetValue reports 0 again.
        this.minimum = double.MaxValue;
        this.maximum = double.MinValue;
      }

      /// <summary>
      /// Copies all properties and fields from another instance of this class into this one.
      /// </summary>
      /// <param name="src">Source object.</param>
      public void Copy(MeasureStatisticRange2 src)
      {
        base.Copy(src);

        // Sentinels are copied as they are, so an empty source yields an empty copy.
        this.minimum = src.Minimum;
        this.maximum = src.Maximum;
      }

      /// <summary>
      /// Copies all properties and fields from this instance of this class into a new one.
      /// </summary>
      /// <returns>A copy of this object.</returns>
      public override object Clone()
      {
        MeasureStatisticRange2 clone = (MeasureStatisticRange2)this.MemberwiseClone();
        clone.Copy(this);
        return clone;
      }
      #endregion
  }
}
