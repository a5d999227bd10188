/*
 * Handles EXP, returning e raised to the number, with images processed in place by Exponential.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("EXP", ParameterCount = 1)]
  public class ExpFunction : UnaryFunction<Exponential>
  {
    #region Protected Methods

    protected override double Calculate(double param)
    {
      return Math.Exp(param);
    }

    #endregion
  }
}
