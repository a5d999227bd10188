/*
 * Handles LOG, the natural logarithm of a number, with images processed in place by Logarithm.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("LOG", ParameterCount = 1)]
  public class LogFunction : UnaryFunction<Logarithm>
  {
    #region Protected Methods

    protected override double Calculate(double param)
    {
      return Math.Log(param);
    }

    #endregion
  }
}
