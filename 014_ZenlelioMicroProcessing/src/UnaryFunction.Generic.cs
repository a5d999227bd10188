/*
 * Gives a unary function image support by running a new T primitive over the image, with input and
 * output set to the same image so it is changed in place.
 */
namespace Zenlelio.Micro.Processing
{
  public abstract class UnaryFunction<T> : UnaryFunction where T : ImageProcessingFunction1In1Out, new()
  {
    #region Protected Methods

    protected override void Calculate(Imaging.ImageDocument image)
    {
      double curProgress = CalculationProgress.GetProgressInfo().PercentComplete;
      // With 40 percent already complete, 0.6 of the progress range is left for the primitive.
      double remainingProgress = (100 - curProgress) / 100;

      T func = new T();

      try
      {
        func.Input = image;
        func.Output = image;

        Execute(func, remainingProgress, ref curProgress);
      }
      finally
      {
        if (func != null)
        {
          func.Dispose();
        }
      }
    }

    #endregion
  }
}
