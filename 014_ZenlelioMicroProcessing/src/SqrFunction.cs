/*
 * Handles SQR by multiplying a number by itself, with images squared in place by Square.
 */
namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("SQR", ParameterCount = 1)]
  public class SqrFunction : UnaryFunction<Square>
  {
    #region Protected Methods

    protected override double Calculate(double param) => param * param;

    #endregion
  }
}
