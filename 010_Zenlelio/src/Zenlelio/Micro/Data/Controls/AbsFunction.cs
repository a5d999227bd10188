/*
 * Returns the absolute value of one parameter, for a single number or row by row for a table
 * column, where it produces a new column and leaves the input untouched.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// Return the absolute (positive) value of a number
   /// </summary>
   [ExpressionCalulationFunctionAttribute("ABS", ParamTypes = "N")]
   public class AbsFunction : BaseFunction
   {
      public override BaseOperand Calculate()
      {
         // The parameter count must be exactly one; other counts raise an ArgumentException.
         if (this.Params.Count == 0)
         {
            throw new ArgumentException("No parameter for function " + this.Name);
         }

         // invalid, too many parameter
         if (Params.Count > 1)
         {
            throw new ArgumentException("Too many parameters for function " + this.Name + ". " +
                                        "This function requires one parameter.");
         }

         BaseOperand tmpOperand = Params[0].Evaluate();

         if (tmpOperand is DoubleOperand)
         {
            // ABS(-3.5) is 3.5; the value keeps its magnitude and only loses the sign.
            return new DoubleOperand(Math.Abs((tmpOperand as DoubleOperand).GetDoubleValue()));
         }
         
         if (tmpOperand is TableColumnOperand)
         {
            TableColumnOperand returnOperand = new TableColumnOperand(new object[(tmpOperand as TableColumnOperand).GetRowCount()]);

            for (int rowIndex = 0; rowIndex < (tmpOperand as TableColumnOperand).GetRowCount(); rowIndex++)
            {
               BaseOperand val = (tmpOperand as TableColumnOperand).GetOperandValue(rowIndex);

               // Text or empty rows stay null because only numeric rows are written.
               if (val is DoubleOperand)
               {
                  returnOperand.SetOperandValue(rowIndex, (Math.Abs((val as DoubleOperand).GetDoubleValue())));
               }
            }

            return returnOperand;
         }


         throw new ArgumentException("Unknown parameter type for function " + this.Name);
      }
   }
}
