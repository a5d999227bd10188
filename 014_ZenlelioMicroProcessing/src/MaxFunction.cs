/*
 * Handles MAX over any number of numeric parameters, returning the largest value.
 */
using System.Linq;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("MAX", ParameterCount = -1)]
  public class MaxFunction : DoubleFunction
  {
    #region Protected Methods

    protected override double Calculate(double[] args) => args.Max();

    #endregion
  }
}
