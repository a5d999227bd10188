/*
 * Handles POW, raising the first numeric parameter to the power of the second with Math.Pow.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("POW", ParameterCount = 2)]
  public class PowFunction : DoubleFunction
  {
    #region Protected Methods

    protected override double Calculate(double[] args)
    {
      return Math.Pow(args[0], args[1]);
    }

    #endregion
  }
}
