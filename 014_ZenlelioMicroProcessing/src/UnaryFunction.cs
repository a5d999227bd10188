/*
 * Evaluates a one-parameter expression function on either a number or an image. CalculateCore
 * evaluates the single parameter first and then dispatches on the operand's runtime type. A number
 * goes to Calculate(double) and comes back as a new DoubleOperand. An image goes to
 * Calculate(ImageDocument) and the same operand is returned. Any other type raises a
 * ParserException.
 */
namespace Zenlelio.Micro.Processing
{
  public abstract class UnaryFunction : BaseFunction
  {
    #region Protected Methods

    protected abstract double Calculate(double param);

    /// <summary>
    /// By default images are rejected, so a subclass must override this to support image
    /// parameters, working on the image in place.
    /// </summary>
    protected virtual void Calculate(Imaging.ImageDocument image)
    {
      string message = Localizer.Instance.GetStringFormat(
        "ImageCalculatorOperatorsMessages_DoesntSupportImageParam",
        "The function '{0}' doesn't support image parameters.",
        Name);

      throw new ParserException(message);
    }

    protected override BaseOperand CalculateCore()
    {
      double subCost = 0;

      int paramSize = Parameters[0].SubtreeSize;
      // The parameter gets paramSize/(paramSize+1) of this node's weight, so a subtree size of 3
      // gives it 3/4.
      double divisor = paramSize + 1;

      BaseOperand param = Evaluate(Parameters[0], paramSize / divisor, ref subCost);

      DoubleOperand doubleResult = param as DoubleOperand;
      if (doubleResult != null)
        return new DoubleOperand(Calculate(doubleResult.GetDoubleValue()));

      ImageOperand imageResult = param as ImageOperand;
      if (imageResult != null)
      {
        Calculate(imageResult.GetImageValue());
        return imageResult;
      }

      string message = Localizer.Instance.GetStringFormat(
        "ImageCalculatorOperatorsMessages_DoesntSupportParamType",
        "The function '{0}' doesn't support parameters of type {1}.",
        Name, param.GetType());

        throw new ParserException(message);
    }

    #endregion
  }
}
