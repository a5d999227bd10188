/*
 * Handles ATAN, returning radians for a number, with images processed in place by ArcTangent.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("ATAN", ParameterCount = 1)]
  public class ATanFunction : UnaryFunction<ArcTangent>
  {
    #region Protected Methods

    protected override double Calculate(double param)
    {
      return Math.Atan(param);
    }
    #endregion
  }
}
