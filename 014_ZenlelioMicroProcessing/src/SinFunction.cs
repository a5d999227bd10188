/*
 * Handles SIN for numbers only, taking the sine of an angle in radians.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("SIN", ParameterCount = 1)]
  public class SinFunction : UnaryFunction
  {
    #region Protected Methods

    protected override double Calculate(double param) => Math.Sin(param);

    #endregion
  }
}
