/*
 * Handles ASIN for numbers only, returning radians; inputs outside -1 to 1 give NaN.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("ASIN", ParameterCount = 1)]
  public class ASinFunction : UnaryFunction
  {
    #region Protected Methods

    protected override double Calculate(double param) => Math.Asin(param);

    #endregion
  }
}
