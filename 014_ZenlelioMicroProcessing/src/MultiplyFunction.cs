/*
 * Handles MUL, which combines two images with a numeric factor through the Multiplication
 * primitive. The result is stored in the first image, and that operand is returned. Any other
 * operand types raise a ParserException.
 */
using System.Linq;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("MUL", ParameterCount = 3)]
  public class MultiplyFunction : BaseFunction
  {
    #region Protected Methods

    protected override BaseOperand CalculateCore()
    {
      double subCost = 0;
      int[] subSizes = Parameters.Select(p => p.SubtreeSize).ToArray();
      // Each parameter's weight is its subtree size over the sum plus one, and the multiplication
      // takes the remaining 1/divisor; sizes 3, 1 and 0 give 0.6, 0.2 and 0, with 0.2 left for the
      // multiplication.
      double divisor = subSizes.Sum() + 1;

      BaseOperand firstParam = Evaluate(Parameters[0], subSizes[0] / divisor, ref subCost);
      BaseOperand secondParam = Evaluate(Parameters[1], subSizes[1] / divisor, ref subCost);
      BaseOperand thirdParam = Evaluate(Parameters[2], subSizes[2] / divisor, ref subCost);

      if (firstParam is ImageOperand && secondParam is ImageOperand && thirdParam is DoubleOperand)
      {
        using (var mul = new Multiplication())
        {
          mul.Input = (Imaging.ImageDocument)firstParam.GetValue();
          mul.Input2 = (Imaging.ImageDocument)secondParam.GetValue();
          mul.Factor = (double)thirdParam.GetValue();
          mul.Output = mul.Input;
          Execute(mul, 1 / divisor, ref subCost);
        }
        return firstParam;
      }
      else
      {
        string message = Localizer.Instance.GetStringFormat(
        "ImageCalculatorOperatorsMessages_WrongParamType",
        "Wrong parameter type for function '{0}'.",
        Name);

        throw new ParserException(message);
      }
    }

    #endregion
  }
}
