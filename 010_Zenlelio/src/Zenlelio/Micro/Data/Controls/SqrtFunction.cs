/*
 * Takes the square root of one parameter: a number gives a number, and a table column gives a new
 * column holding the root of each numeric row, leaving the input column unchanged.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// Square root of a number
   /// </summary>
   [ExpressionCalulationFunctionAttribute("SQRT", ParamTypes = "N")]
   public class SqrtFunction : BaseFunction
   {
      public override BaseOperand Calculate()
      {
         // Zero or more than one parameter raises an ArgumentException naming the function.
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
            // Negative input yields NaN from Math.Sqrt, e.g. SQRT(-4) returns NaN, not an error.
            return new DoubleOperand(Math.Sqrt((tmpOperand as DoubleOperand).GetDoubleValue()));
         }

         if (tmpOperand is TableColumnOperand)
         {
            TableColumnOperand returnOperand = new TableColumnOperand(new object[(tmpOperand as TableColumnOperand).GetRowCount()]);

            for (int rowIndex = 0; rowIndex < (tmpOperand as TableColumnOperand).GetRowCount(); rowIndex++)
            {
               BaseOperand val = (tmpOperand as TableColumnOperand).GetOperandValue(rowIndex);

               // Rows that are text or empty keep a null entry; only numeric rows receive a root.
               if (val is DoubleOperand)
               {
                  returnOperand.SetOperandValue(rowIndex, (Math.Sqrt((val as DoubleOperand).GetDoubleValue())));
               }
            }

            return returnOperand;
         }


         throw new ArgumentException("Unknown parameter type for function " + this.Name);
      }
   }
}
