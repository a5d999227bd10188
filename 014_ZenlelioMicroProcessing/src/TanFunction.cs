/*
 * Handles TAN through the numbers-only base, so an image parameter raises a ParserException.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("TAN", ParameterCount = 1)]
  public class TanFunction : DoubleFunction
  {
    #region Protected Methods

    protected override double Calculate(double[] args) => Math.Tan(args[0]);

    #endregion
  }
}
