/*
 * Handles TANH for numbers only, returning the hyperbolic tangent; images raise a ParserException.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("TANH", ParameterCount = 1)]
  public class TanhFunction : UnaryFunction
  {
    #region Protected Methods

    protected override double Calculate(double param) => Math.Tanh(param);

    #endregion
  }
}
