/*
 * Handles DIV, which divides one image by a second image with a numeric factor through the
 * Division primitive. The result is stored in the first image, and that operand is returned. Any
 * other combination of operand types raises a ParserException.
 */
using System.Linq;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("DIV", ParameterCount = 3)]
  public class DivisionFunction : BaseFunction
  {
    #region Protected Methods

    protected override BaseOperand CalculateCore()
    {
      double subCost = 0;
      int[] subSizes = Parameters.Select(p => p.SubtreeSize).ToArray();
      // Each parameter gets its subtree size over the total plus one, leaving 1/divisor for the
      // division itself; sizes 2, 1 and 1 give 0.4, 0.2 and 0.2, with 0.2 left for the division.
      double divisor = subSizes.Sum() + 1;

      BaseOperand firstParam = Evaluate(Parameters[0], subSizes[0] / divisor, ref subCost);
      BaseOperand secondParam = Evaluate(Parameters[1], subSizes[1] / divisor, ref subCost);
      BaseOperand thirdParam = Evaluate(Parameters[2], subSizes[2] / divisor, ref subCost);

      if (firstParam is ImageOperand && secondParam is ImageOperand && thirdParam is DoubleOperand)
      {
        using (var div = new Division())
        {
          div.Input = (Imaging.ImageDocument)firstParam.GetValue();
          div.Input2 = (Imaging.ImageDocument)secondParam.GetValue();
          div.Factor = (double)thirdParam.GetValue();
          div.Output = div.Input;
          Execute(div, 1 / divisor, ref subCost);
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
