/*
 * Rounds one parameter to the nearest whole number, either a single number or each numeric row of
 * a table column, which returns a freshly allocated result column.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// Rounded to the nearest whole number
   /// </summary>
   [ExpressionCalulationFunctionAttribute("ROUND", ParamTypes = "N")]
   public class RoundFunction : BaseFunction
   {
      public override BaseOperand Calculate()
      {
         // Exactly one parameter is allowed; otherwise an ArgumentException is raised.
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
            // Math.Round without a mode rounds halves to the nearest even number, so ROUND(2.5) is
            // 2 and ROUND(3.5) is 4.
            return new DoubleOperand(Math.Round((tmpOperand as DoubleOperand).GetDoubleValue()));
         }

         if (tmpOperand is TableColumnOperand)
         {
            TableColumnOperand returnOperand = new TableColumnOperand(new object[(tmpOperand as TableColumnOperand).GetRowCount()]);

            for (int rowIndex = 0; rowIndex < (tmpOperand as TableColumnOperand).GetRowCount(); rowIndex++)
            {
               BaseOperand val = (tmpOperand as TableColumnOperand).GetOperandValue(rowIndex);

               // Rows that are not numeric are not rounded and stay null in the result.
               if (val is DoubleOperand)
               {
                  returnOperand.SetOperandValue(rowIndex, (Math.Round((val as DoubleOperand).GetDoubleValue())));
               }
            }

            return returnOperand;
         }


         throw new ArgumentException("Unknown parameter type for function " + this.Name);
      }
   }
}
