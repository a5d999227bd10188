/*
 * Returns the arc sine in radians of its single parameter, applied directly to a number or row by
 * row to a table column, where it builds a fresh result column of the same length.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// Calculate the arc sine of a number
   /// </summary>
   [ExpressionCalulationFunctionAttribute("ASIN", ParamTypes = "N")]
   public class ASinFunction : BaseFunction
   {
      public override BaseOperand Calculate()
      {
         // An empty or over-long parameter list is rejected with an ArgumentException before
         // anything is evaluated.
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
            // Inputs outside [-1, 1] give NaN; for example ASIN(1) is about 1.5708 while ASIN(1.5)
            // is NaN.
            return new DoubleOperand(Math.Asin((tmpOperand as DoubleOperand).GetDoubleValue()));
         }

         if (tmpOperand is TableColumnOperand)
         {
            TableColumnOperand returnOperand = new TableColumnOperand(new object[(tmpOperand as TableColumnOperand).GetRowCount()]);

            for (int rowIndex = 0; rowIndex < (tmpOperand as TableColumnOperand).GetRowCount(); rowIndex++)
            {
               BaseOperand val = (tmpOperand as TableColumnOperand).GetOperandValue(rowIndex);

               if (val is DoubleOperand)
               {
                  returnOperand.SetOperandValue(rowIndex, (Math.Asin((val as DoubleOperand).GetDoubleValue())));
               }
            }

            return returnOperand;
         }


         // Text results and other operand types cannot be converted, so they end here.
         throw new ArgumentException("Unknown parameter type for function " + this.Name);
      }
   }
}
