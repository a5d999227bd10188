/*
 * Raises a base to an exponent, both evaluated from exactly two parameters. A number raised to a
 * number gives a number. A column with a number exponent raises each numeric row to that exponent,
 * and two columns pair their rows by index. Column results always go into a new column sized to
 * the base column.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// Return the specified power of a number
   /// </summary>
   [ExpressionCalulationFunctionAttribute("POW", ParamTypes = "N")]
   public class PowFunction : BaseFunction
   {
      public override BaseOperand Calculate()
      {
         if (this.Params.Count == 0)
         {
            throw new ArgumentException("No parameters for function " + this.Name);
         }

         // invalid parameter count
         if (Params.Count != 2)
         {
            throw new ArgumentException("Function " + this.Name + " requires 2 parameters.");
         }

         BaseOperand tmpOperand = Params[0].Evaluate();
         BaseOperand exponentOperand = Params[1].Evaluate();

         if (tmpOperand is DoubleOperand && exponentOperand is DoubleOperand)
         {
            return new DoubleOperand(Math.Pow((tmpOperand as DoubleOperand).GetDoubleValue(), (exponentOperand as DoubleOperand).GetDoubleValue()));
         }

         if (tmpOperand is TableColumnOperand && exponentOperand is DoubleOperand)
         {
            // The exponent is read once before the loop, so POW(column, 2) over rows 3, text and 4
            // gives 9, null and 16.
            double exponent = (exponentOperand as DoubleOperand).GetDoubleValue();
            TableColumnOperand returnOperand = new TableColumnOperand(new object[(tmpOperand as TableColumnOperand).GetRowCount()]);

            for (int rowIndex = 0; rowIndex < (tmpOperand as TableColumnOperand).GetRowCount(); rowIndex++)
            {
               BaseOperand val = (tmpOperand as TableColumnOperand).GetOperandValue(rowIndex);

               if (val is DoubleOperand)
               {
                  returnOperand.SetOperandValue(rowIndex, (Math.Pow((val as DoubleOperand).GetDoubleValue(), exponent)));
               }
            }

            return returnOperand;
         }

         if (tmpOperand is TableColumnOperand && exponentOperand is TableColumnOperand)
         {
            TableColumnOperand returnOperand = new TableColumnOperand(new object[(tmpOperand as TableColumnOperand).GetRowCount()]);

            for (int rowIndex = 0; rowIndex < (tmpOperand as TableColumnOperand).GetRowCount(); rowIndex++)
            {
               BaseOperand val = (tmpOperand as TableColumnOperand).GetOperandValue(rowIndex);
               // The exponent column is read at the same row index, so it must have at least as
               // many rows as the base column; a row is computed only when both values are
               // numeric.
               BaseOperand exponentVal = (exponentOperand as TableColumnOperand).GetOperandValue(rowIndex);
               if (val is DoubleOperand && exponentVal is DoubleOperand)
               {
                  returnOperand.SetOperandValue(rowIndex, (Math.Pow((val as DoubleOperand).GetDoubleValue(), (exponentVal as DoubleOperand).GetDoubleValue())));
               }
            }

            return returnOperand;
         }

         // A number base with a column exponent, or any text operand, is not handled and reaches
         // this exception.
         throw new ArgumentException("Unknown parameter type for function " + this.Name);
      }
   }
}
