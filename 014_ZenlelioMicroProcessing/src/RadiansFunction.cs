/*
 * Handles RADIANS for numbers only, converting degrees to radians, so 180 becomes pi.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("RADIANS", ParameterCount = 1)]
  public class RadiansFunction : UnaryFunction
  {
    #region Protected Methods

    protected override double Calculate(double param) => param * Math.PI / 180;

    #endregion
  }
}
