/*
 * Handles INV, which applies the Inversion primitive to an image with a numeric operand, writing
 * into that image and returning its operand. Any other operand types raise a ParserException.
 */
namespace Zenlelio.Micro.Processing
{
  [ExpressionCalculationFunction("INV", ParameterCount = 2)]
  public class InversionFunction : BaseFunction
  {
    #region Protected Methods

    protected override BaseOperand CalculateCore()
    {
      double subCost = 0;
      int leftParamSize = this.Parameters[0].SubtreeSize;
      int rightParamSize = this.Parameters[1].SubtreeSize;
      // The divisor is an int, so the weights multiply by 1.0 to avoid integer division; sizes 2
      // and 1 give 0.5 and 0.25, with 0.25 left for the inversion.
      int divisor = leftParamSize + rightParamSize + 1;

      BaseOperand firstParam = Evaluate(Parameters[0], leftParamSize * 1.0 / divisor, ref subCost);
      BaseOperand secondParam = Evaluate(Parameters[1], rightParamSize * 1.0 / divisor, ref subCost);

      if (firstParam is ImageOperand && secondParam is DoubleOperand)
      {
        using (Inversion inv = new Inversion())
        {
          inv.Input = (Imaging.ImageDocument)firstParam.GetValue();
          inv.Operand = (double)secondParam.GetValue();
          inv.Output = inv.Input;
          Execute(inv, 1.0 / divisor, ref subCost);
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
