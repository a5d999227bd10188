/*
 * Base for functions that take only numbers: it evaluates each parameter in order, requires every
 * result to be a DoubleOperand, and passes the collected values to Calculate(double[]).
 */
using System.Linq;

namespace Zenlelio.Micro.Processing
{
  public abstract class DoubleFunction : BaseFunction
  {
    #region Protected Methods

    protected abstract double Calculate(double[] args);

    protected override BaseOperand CalculateCore()
    {
      double subCost = 0;

      int paramsCount = ParameterCount;

      // A ParameterCount of -1 means any number of parameters, so every supplied one is used.
      if (paramsCount == -1)
      {
        paramsCount = Parameters.Count;
      }

      int[] subSizes = Parameters
        .Take(paramsCount)
        .Select(p => p.SubtreeSize)
        .ToArray();

      int sumSize = subSizes.Sum();
      // Weights are each size over the total, with no share kept for this node; sizes 1 and 3 give
      // 0.25 and 0.75, and a total of zero uses 1 to avoid dividing by zero.
      double divisor = (sumSize == 0) ? 1 : sumSize;

      double[] args = new double[paramsCount];

      for (int i = 0; i < paramsCount; i++)
      {
        BaseOperand parameter = Evaluate(Parameters[i], subSizes[i] / divisor, ref subCost);

        DoubleOperand doubleParam = parameter as DoubleOperand;

        if (doubleParam != null)
        {
          args[i] = doubleParam.GetDoubleValue();
        }
        else
        {
          string message = Localizer.Instance.GetStringFormat(
              "ImageCalculatorOperatorsMessages_UnknownParamType",
              "Unknown parameter type for function '{0}'.",
              Name);
          throw new ParserException(message);
        }
      }

      return new DoubleOperand(Calculate(args));
    }

    #endregion
  }
}
