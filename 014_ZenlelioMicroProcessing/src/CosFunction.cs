/*
 * Handles COS for numbers only, taking the cosine of an angle in radians.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("COS", ParameterCount = 1)]
  public class CosFunction : UnaryFunction
  {
    #region Protected Methods

    protected override double Calculate(double param) => Math.Cos(param);

    #endregion
  }
}
