/*
 * Defines the contract shared by all statistic accumulators: values come in through one of the
 * Accumulate overloads, partial results from other instances merge through
 * Accumulate(MeasureStatisticBase), Reset clears the state and GetValue reads the summary. Every
 * member is virtual with a do-nothing or zero default, so each derived class overrides only the
 * input count it supports, and calls with any other count are silently ignored.
 */
using System;

namespace Zenlelio.Micro.Analyzing.Measurement
{
  /// <summary>
  /// Base class for sample statistic functions.
  /// </summary>
  public abstract class MeasureStatisticBase:ICloneable
  {
    #region Initialization
      #endregion
    #region Structuring
    #endregion

    #region Properties
      #endregion
    #region Implementation
      /// <summary>
      /// Get function value.
      /// </summary>
      /// <returns>Resulting value.</returns>
      public virtual double GetValue()
      {
        // The default summary is 0; any subclass that does not override this overload reports it.
        return 0;
      }

      /// <summary>
      /// Get function value. Normalized with another value (e.g. for percentages).
      /// </summary>
      /// <param name="normValue">Normalization value.</param>
      /// <returns>Resulting value.</returns>
      public virtual double GetValue(double normValue)
      {
        // Among the shown classes only MeasureStatisticMeanPercentage overrides this overload;
        // calling it on any other statistic returns 0, whatever normValue is.
        return 0;
      }

      /// <summary>
      /// Accumulate a value.
      /// </summary>
      /// <param name="value">Value to accumulate.</param>
      public virtual void Accumulate(double value)
      {
      }

      /// <summary>
      /// Accumulate two values.
      /// </summary>
      /// <param name="value0">First value to accumulate.</param>
      /// <param name="value1">Second value to accumulate.</param>
      public virtual void Accumulate(double value0, double value1)
      {
      }

      /// <summary>
      /// Accumulate three values.
      /// </summary>
      /// <param name="value0">First value to accumulate.</param>
      /// <param name="value1">Second value to accumulate.</param>
      /// <param name="value2">Third value to accumulate.</param>
      public virtual void Accumulate(double value0, double value1, double value2)
      {
      }

      /// <summary>
      /// Accumulate from another MeasureStatisticBase instance.
      /// </summary>
      /// <param name="value">Instance to accuulate.</param>
      public virtual void Accumulate(MeasureStatisticBase value)
      {
      }

      /// <summary>
      /// Reset the target to zero.
      /// </summary>
      public virtual void Reset()
      {
      }

      /// <summary>
      /// Copies all properties and fields from another instance of this class into this one.
      /// </summary>
      /// <param name="src">Source object.</param>
      public virtual void Copy(MeasureStatisticBase src)
      {
      }

      /// <summary>
      /// Copies all properties and fields from this instance of this class into a new one.
      /// </summary>
      /// <returns>A copy of this object.</returns>
      public virtual object Clone()
      {
        // Returns null unless overridden; MeasureStatisticCollection.Copy adds whatever Clone
        // returns, so every concrete statistic needs its own Clone.
        return null;
      }
      #endregion
  }
}
