/*
 * Tracks the largest value seen, starting from the double.MinValue sentinel, which any real value
 * replaces. Single values come in through Accumulate(double) and maxima from other instances
 * through Accumulate(MeasureStatisticBase). GetValue maps the untouched sentinel to 0, so an empty
 * statistic reports 0.
 */
using System;
using System.Diagnostics;

namespace Zenlelio.Micro.Analyzing.Measurement
{
  /// <summary>
  /// Class calculates maximum of predefined functions.
  /// </summary>
  [DebuggerDisplay(@"MeasureStatisticMax: Maximum={Maximum} GetValue={GetValue()}")]
  public class MeasureStatisticMax:MeasureStatisticBase
  {
    #region Fields
    /// <summary>
    /// Maximum value.
    /// </summary>
    protected double maximum = double.MinValue;
    #endregion

    #region Initialization
    /// <summary>
    /// Initializes a new instance of the MeasureStatisticMax class.
    /// </summary>
    public MeasureStatisticMax()
    {
    }
    #endregion
    #region Structuring
    #endregion

    #region Properties
    /// <summary>
    /// Gets Maximum.
    /// </summary>
    public double Maximum
    {
      get
      {
        // Returns the raw field, so an empty statistic shows double.MinValue here while GetValue
        // shows 0.
        return this.maximum;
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
        // Sentinel check: with nothing accumulated the result is 0, and a true maximum equal to
        // double.MinValue also reads as 0.
        if (this.maximum == double.MinValue)
          return 0;
        return this.maximum;
      }

      /// <summary>
      /// Accumulate a value.
      /// </summary>
      /// <param name="value">Value to accumulate.</param>
      public override void Accumulate(double value)
      {
        // Math.Max propagates NaN, so once a NaN is accumulated the maximum stays NaN until Reset.
        this.maximum = Math.Max(this.maximum, value);
      }

      /// <summary>
      /// Accumulate from another MeasureStatisticBase instance.
      /// </summary>
      /// <param name="src">Instance to accuulate.</param>
      public override void Accumulate(MeasureStatisticBase src)
      {
        // Only another MeasureStatisticMax or one of its subclasses is merged; any other statistic
        // is ignored without error.
        MeasureStatisticMax statisticMax = src as MeasureStatisticMax;
        if (statisticMax == null)
          return;

        // Merging an empty source changes nothing, because its double.MinValue sentinel never
        // exceeds the current maximum.
        this.maximum = Math.Max(this.maximum, statisticMax.Maximum);
      }

      /// <summary>
      /// Reset the class variables.
      /// </summary>
      public override void Reset()
      {
        // Back to the sentinel, so GetValue returns 0 until the next value arrives.
        this.maximum = double.MinValue;
      }

      /// <summary>
      /// Copies all properties and fields from another instance of this class into this one.
      /// </summary>
      /// <param name="src">Source object.</param>
      public void Copy(MeasureStatisticMax src)
      {
        base.Copy(src);

        // The raw value is copied, sentinel included, so an empty source yields an empty copy.
        this.maximum = src.Maximum;
      }

      /// <summary>
      /// Copies all properties and fields from this instance of this class into a new one.
      /// </summary>
      /// <returns>A copy of this object.</returns>
      public override object Clone()
      {
        MeasureStatisticMax clone = new MeasureStatisticMax();
        clone.Copy(this);
        return clone;
      }
      #endregion
  }
}
