/*
 * Handles ROUND for numbers only; Math.Round rounds halves to even, so 2.5 gives 2.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("ROUND", ParameterCount = 1)]
  public class RoundFunction : UnaryFunction
  {
    #region Protected Methods

    protected override double Calculate(double param) => Math.Round(param);

    #endregion
  }
}
