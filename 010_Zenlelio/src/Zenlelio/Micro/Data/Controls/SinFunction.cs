/*
 * Implements SIN, COS, TAN and ATAN, each taking exactly one argument. A number gives a number,
 * with the Math functions working in radians. A table column gives a new column of the same row
 * count, with the function applied to each numeric row. Any other operand type throws an
 * ArgumentException.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
	[ExpressionCalulationFunction("SIN", ParamTypes = "N")]
	public class SinFunction : BaseFunction
	{
		public override BaseOperand Calculate()
		{
			// Both zero arguments and more than one, as in "SIN(a;b)", are rejected before
			// anything is evaluated.
			if (Params.Count == 0)
			{
				throw new ArgumentException("No parameter for function " + Name);
			}
			if (Params.Count > 1)
			{
				throw new ArgumentException("Too many parameters for function " + Name + ". This function requires one parameter.");
			}

			BaseOperand op = Params[0].Evaluate();
			// The argument is evaluated once, and its runtime type picks the number path or the
			// column path.
			if (op is DoubleOperand)
			{
					// Example: SIN(0) gives 0, and SIN(1.5708) gives about 1.
					return new DoubleOperand(Math.Sin((op as DoubleOperand).GetDoubleValue()));
			}
			else if(op is TableColumnOperand)
			{
				// The result column is built from an empty object array of the input's row count,
				// so row i of the input maps to row i of the result.
				TableColumnOperand columnOperand = new TableColumnOperand(new object[(op as TableColumnOperand).GetRowCount()]);
				for(int i=0; i< (op as TableColumnOperand).GetRowCount(); i++ )
				{
					BaseOperand val = (op as TableColumnOperand).GetOperandValue(i);
					if(val is DoubleOperand)
					{
						columnOperand.SetOperandValue(i, Math.Sin((val as DoubleOperand).GetDoubleValue()));
					}
					else
					{
						// Rows that are not numbers are copied unchanged into the result.
						columnOperand.SetOperandValue(i, val);
					}
				}
				return columnOperand;
			}
			else
			{
				throw new ArgumentException("Unknown parameter type for function " + Name);
			}
		}
	}

	[ExpressionCalulationFunction("COS", ParamTypes = "N")]
	public class CosFunction : BaseFunction
	{
		public override BaseOperand Calculate()
		{
			if (Params.Count == 0)
			{
				throw new ArgumentException("No parameter for function " + Name);
			}
			if (Params.Count > 1)
			{
				throw new ArgumentException("Too many parameters for function " + Name + ". This function requires one parameter.");
			}

			BaseOperand op = Params[0].Evaluate();
			if (op is DoubleOperand)
			{
        return new DoubleOperand( Math.Cos((op as DoubleOperand).GetDoubleValue()));
			}
			else if(op is TableColumnOperand)
			{
				// Unlike SIN, COS writes only numeric rows, and other rows stay as the empty array
				// left them.
				TableColumnOperand columnOperand = new TableColumnOperand(new object[(op as TableColumnOperand).GetRowCount()]);
				for(int i=0; i< (op as TableColumnOperand).GetRowCount(); i++ )
				{
					BaseOperand val = (op as TableColumnOperand).GetOperandValue(i);
					if(val is DoubleOperand)
					{
						columnOperand.SetOperandValue(i, Math.Cos((val as DoubleOperand).GetDoubleValue()));
					}
				}
				return columnOperand;
			}
			else
			{
				throw new ArgumentException("Unknown parameter type for function " + Name);
			}
		}
	}

	[ExpressionCalulationFunction("TAN", ParamTypes = "N")]
	public class TanFunction : BaseFunction
	{
		public override BaseOperand Calculate()
		{
			if (Params.Count == 0)
			{
				throw new ArgumentException("No parameter for function " + Name);
			}
			if (Params.Count > 1)
			{
				throw new ArgumentException("Too many parameters for function " + Name + ". This function requires one parameter.");
			}

			BaseOperand op = Params[0].Evaluate();
			if (op is DoubleOperand)
			{
        // Math.Tan near an odd multiple of π/2 returns a very large finite value rather than
        // throwing.
        return new DoubleOperand(Math.Tan((op as DoubleOperand).GetDoubleValue()));
			}
			else if(op is TableColumnOperand)
			{
				// As with COS, non-numeric rows are left unset.
				TableColumnOperand columnOperand = new TableColumnOperand(new object[(op as TableColumnOperand).GetRowCount()]);
				for(int i=0; i< (op as TableColumnOperand).GetRowCount(); i++ )
				{
					BaseOperand val = (op as TableColumnOperand).GetOperandValue(i);
					if(val is DoubleOperand)
					{
            columnOperand.SetOperandValue(i, Math.Tan((val as DoubleOperand).GetDoubleValue()));
					}
				}
				return columnOperand;
			}
			else
			{
				throw new ArgumentException("Unknown parameter type for function " + Name);
			}
		}
	}

	[ExpressionCalulationFunction("ATAN", ParamTypes = "N")]
	public class ATanFunction : BaseFunction
	{
		public override BaseOperand Calculate()
		{
			if (Params.Count == 0)
			{
				throw new ArgumentException("No parameter for function " + Name);
			}
			if (Params.Count > 1)
			{
				throw new ArgumentException("Too many parameters for function " + Name + ". This function requires one parameter.");
			}

			BaseOperand op = Params[0].Evaluate();
			if (op is DoubleOperand)
			{
        // Results lie between -π/2 and π/2; ATAN(1) is about 0.7854.
        return new DoubleOperand(Math.Atan((op as DoubleOperand).GetDoubleValue()));
			}
			else if(op is TableColumnOperand)
			{
				// Non-numeric rows are left unset here too.
				TableColumnOperand columnOperand = new TableColumnOperand(new object[(op as TableColumnOperand).GetRowCount()]);
				for(int i=0; i< (op as TableColumnOperand).GetRowCount(); i++ )
				{
					BaseOperand val = (op as TableColumnOperand).GetOperandValue(i);
					if(val is DoubleOperand)
					{
						columnOperand.SetOperandValue(i, Math.Atan((val as DoubleOperand).GetDoubleValue()));
					}
				}
				return columnOperand;
			}
			else
			{
				throw new ArgumentException("Unknown parameter type for function " + Name);
			}
		}
	}
}
