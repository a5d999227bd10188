/*
 * Handles ABS, the absolute value of a number, with images processed in place by AbsoluteValue.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("ABS", ParameterCount = 1)]
  public class AbsFunction : UnaryFunction<AbsoluteValue>
  {
    #region Protected Methods

    protected override double Calculate(double param)
    {
      return Math.Abs(param);
    }

    #endregion
  }
}
