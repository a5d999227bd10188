/*
 * Handles SQRT, where negative numbers give NaN and images are processed in place by SquareRoot.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("SQRT", ParameterCount = 1)]
  public class SqrtFunction : UnaryFunction<SquareRoot>
  {
    #region Protected Methods

    protected override double Calculate(double param) => Math.Sqrt(param);

    #endregion
  }
}
