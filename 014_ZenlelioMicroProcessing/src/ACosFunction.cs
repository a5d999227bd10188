/*
 * Handles ACOS for numbers only, returning radians; inputs outside -1 to 1 give NaN.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("ACOS", ParameterCount = 1)]
  public class ACosFunction : UnaryFunction
  {
    #region Protected Methods

    protected override double Calculate(double param) => Math.Acos(param);

    #endregion Protected Methods
  }
}
