/*
 * Tracks the smallest value seen, starting from the double.MaxValue sentinel, which any real value
 * replaces. Single values come in through Accumulate(double) and minima from other instances
 * through Accumulate(MeasureStatisticBase). GetValue maps the untouched sentinel to 0, so an empty
 * statistic reports 0.
 */
using System;
using System.Diagnostics;
namespace Zenlelio.Micro.Analyzing.Measurement
{
  /// <summary>
  /// Class calculates minimum of predefined functions.
  /// </summary>
  [DebuggerDisplay(@"MeasureStatisticMin: Minimum={Minimum} GetValue={GetValue()}")]
  public class MeasureStatisticMin:MeasureStatisticBase
  {
    #region Fields
    /// <summary>
    /// Minimum value.
    /// </summary>
    protected double minimum = double.MaxValue;
    #endregion

    #region Initialization
    /// <summary>
    /// Initializes a new instance of the MeasureStatisticMin class.
    /// </summary>
    public MeasureStatisticMin()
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
        // Returns the raw field, so an empty statistic shows double.MaxValue here while GetValue
        // shows 0.
        return this.minimum;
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
        // Sentinel check: with nothing accumulated the result is 0, and a true minimum equal to
        // double.MaxValue also reads as 0.
        if (this.minimum == double.MaxValue)
          return 0;
        return this.minimum;
      }

      /// <summary>
      /// Accumulate a value.
      /// </summary>
      /// <param name="value">Value to accumulate.</param>
      public override void Accumulate(double value)
      {
        // Math.Min propagates NaN, so once a NaN is accumulated the minimum stays NaN until Reset.
        this.minimum = Math.Min(this.minimum, value);
      }

      /// <summary>
      /// Accumulate from another MeasureStatisticBase instance.
      /// </summary>
      /// <param name="src">Instance to accuulate.</param>
      public override void Accumulate(MeasureStatisticBase src)
      {
        // Only another MeasureStatisticMin or one of its subclasses is merged; any other statistic
        // is ignored without error.
        MeasureStatisticMin statisticMin = src as MeasureStatisticMin;
        if (statisticMin == null)
          return;

        // Merging an empty source changes nothing, because its double.MaxValue sentinel is never
        // below the current minimum.
        this.minimum = Math.Min(this.minimum, statisticMin.Minimum);
      }

      /// <summary>
      /// Reset the class variables.
      /// </summary>
      public override void Reset()
      {
        // Back to the sentinel, so GetValue returns 0 until the next value arrives.
        this.minimum = double.MaxValue;
      }

      /// <summary>
      /// Copies all properties and fields from another instance of this class into this one.
      /// </summary>
      /// <param name="src">Source object.</param>
      public void Copy(MeasureStatisticMin src)
      {
        base.Copy(src);

        // The raw value is copied, sentinel included, so an empty source yields an empty copy.
        this.minimum = src.Minimum;
      }

      /// <summary>
      /// Copies all properties and fields from this instance of this class into a new one.
      /// </summary>
      /// <returns>A copy of this object.</returns>
      public override object Clone()
      {
        MeasureStatisticMin clone = new MeasureStatisticMin();
        clone.Copy(this);
        return clone;
      }
      #endregion
  }
}
