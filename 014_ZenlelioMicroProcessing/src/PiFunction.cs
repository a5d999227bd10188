/*
 * Handles PI, a function with no parameters that returns the constant pi as a number.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("PI", ParameterCount = 0)]
  public class PiFunction : BaseFunction
  {
    #region Protected Methods

    protected override BaseOperand CalculateCore()
    {
      return new DoubleOperand(Math.PI);
    }

    #endregion
  }
}
