/*
 * Handles SINH for numbers only, returning the hyperbolic sine; images raise a ParserException.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("SINH", ParameterCount = 1)]
  public class SinhFunction : UnaryFunction
  {
    #region Protected Methods

    protected override double Calculate(double param) => Math.Sinh(param);

    #endregion
  }
}
