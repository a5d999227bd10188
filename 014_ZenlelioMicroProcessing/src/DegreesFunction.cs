/*
 * Handles DEGREES for numbers only, converting radians to degrees, so pi becomes 180.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("DEGREES", ParameterCount = 1)]
  public class DegreesFunction : UnaryFunction
  {
    #region Protected Methods

    protected override double Calculate(double param) => param / Math.PI * 180;

    #endregion
  }
}
