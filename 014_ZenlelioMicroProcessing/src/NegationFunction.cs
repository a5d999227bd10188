/*
 * Handles NEG, which runs the Negation primitive on an image with a numeric operand, overwriting
 * that image and returning its operand. Any other operand types raise a ParserException.
 */
using System.Linq;

namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("NEG", ParameterCount = 2)]
  public class NegationFunction : BaseFunction
  {
    #region Protected Methods

    protected override BaseOperand CalculateCore()
    {
      double subCost = 0;
      int[] subSizes = Parameters.Select(p => p.SubtreeSize).ToArray();
      // Weights are each subtree size over the sum plus one, with 1/divisor kept for the negation;
      // sizes 1 and 1 give a third to each part.
      double divisor = subSizes.Sum() + 1;

      BaseOperand firstParam = Evaluate(Parameters[0], subSizes[0] / divisor, ref subCost);
      BaseOperand secondParam = Evaluate(Parameters[1], subSizes[1] / divisor, ref subCost);

      if (firstParam is ImageOperand && secondParam is DoubleOperand)
      {
        using (var neg = new Negation())
        {
          neg.Input = (Imaging.ImageDocument)firstParam.GetValue();
          neg.Operand = (double)secondParam.GetValue();
          neg.Output = neg.Input;
          Execute(neg, 1 / divisor, ref subCost);
        }
        return firstParam;
      }
      else
      {
        string message = Localizer.Instance.GetStringFormat(
        "ImageCalculatorOperatorsMessages_WrongParamType",
        "Wrong parameter type for function '{0}'.(loc)",
        Name);

        throw new ParserException(message);
      }
    }

    #endregion
  }
}
