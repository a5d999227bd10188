/*
 * Computes the base 10 logarithm of one number, or of each numeric row of a table column,
 * collecting column results in a new column sized like the input.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// Base 10 logarithm
   /// </summary>
   [ExpressionCalulationFunctionAttribute("LOG10", ParamTypes = "N")]
   public class Log10Function : BaseFunction
   {
      public override BaseOperand Calculate()
      {
         // A call without a parameter or with more than one raises an ArgumentException.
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
            // LOG10(1000) is 3, LOG10(0) is negative infinity and negative inputs give NaN, all
            // without an error.
            return new DoubleOperand(Math.Log10((tmpOperand as DoubleOperand).GetDoubleValue()));
         }

         if (tmpOperand is TableColumnOperand)
         {
            // The new column has no source table, so its row count comes from this array's length.
            TableColumnOperand returnOperand = new TableColumnOperand(new object[(tmpOperand as TableColumnOperand).GetRowCount()]);

            for (int rowIndex = 0; rowIndex < (tmpOperand as TableColumnOperand).GetRowCount(); rowIndex++)
            {
               BaseOperand val = (tmpOperand as TableColumnOperand).GetOperandValue(rowIndex);

               if (val is DoubleOperand)
               {
                  returnOperand.SetOperandValue(rowIndex, (Math.Log10((val as DoubleOperand).GetDoubleValue())));
               }
            }

            return returnOperand;
         }


         throw new ArgumentException("Unknown parameter type for function " + this.Name);
      }
   }
}
