/*
 * Handles COSH for numbers only; an image parameter raises a ParserException from the base.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("COSH", ParameterCount = 1)]
  public class CoshFunction : UnaryFunction
  {
    #region Protected Methods

    protected override double Calculate(double param) => Math.Cosh(param);

    #endregion
  }
}
