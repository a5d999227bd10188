/*
 * Handles LOG10 for numbers only; zero gives negative infinity and negatives give NaN.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("LOG10", ParameterCount = 1)]
  public class Log10Function : UnaryFunction
  {
    #region Protected Methods

    protected override double Calculate(double param) => Math.Log10(param);

    #endregion
  }
}
