/*
 * Returns the largest number among all arguments; a table column argument contributes each of its
 * numeric rows, and other values are skipped.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
	/// Function to calculate the maximum value of all entries. Parameters is type of number.
	[ExpressionCalulationFunction("MAX", ParamTypes = "N")]
	public class MaxFunction : BaseFunction
	{
        public override BaseOperand Calculate()
        {
          if (Params.Count == 0)
          {
            throw new ArgumentException("No parameters for function " + Name);
          }

          // The first numeric operand found is kept and raised in place with SetValue, and a new
          // DoubleOperand is returned at the end. For the arguments 3 and a column [5, text, 2],
          // the running value goes 3, 5, 5, 5 and the result is 5.
          DoubleOperand maxValue = null;

          for (int i = 0; i < Params.Count; ++i)
          {
            BaseOperand op = Params[i].Evaluate();

            if (op is DoubleOperand)
            {
              if (maxValue == null)
              {
                maxValue = (DoubleOperand)op;
              }
              else
              {
                maxValue.SetValue(Math.Max(maxValue.GetDoubleValue(), (op as DoubleOperand).GetDoubleValue()));
              }
            }
            else if (op is TableColumnOperand)
            {
              for (int j = 0; j < (op as TableColumnOperand).GetRowCount(); ++j)
              {
                BaseOperand columnValue = (op as TableColumnOperand).GetOperandValue(j);

                if (maxValue == null && columnValue is DoubleOperand)
                {
                  maxValue = (DoubleOperand)columnValue;
                }
                else if (columnValue is DoubleOperand)
                {
                  maxValue.SetValue(Math.Max(maxValue.GetDoubleValue(), (columnValue as DoubleOperand).GetDoubleValue()));
                }
              }
            }
          }

          // When there is no numeric value at all, such as a column of only text, the result is
          // null rather than an exception.
          if (maxValue == null)
          {
            return null;
          }

          return new DoubleOperand(maxValue.GetDoubleValue());
        }
    }
}
