/*
 * Raises e to the power of one parameter, giving a number for a number, or a fresh table column
 * where each numeric row is exponentiated and non-numeric rows are left null.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// E raised to the power of a number
   /// </summary>
   [ExpressionCalulationFunctionAttribute("EXP", ParamTypes = "N")]
   public class ExpFunction : BaseFunction
   {
      public override BaseOperand Calculate()
      {
         // Exactly one parameter is required; both other cases raise an ArgumentException.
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
            // EXP(0) is 1, EXP(1) is about 2.71828, and inputs above roughly 709 overflow to
            // positive infinity.
            return new DoubleOperand(Math.Exp((tmpOperand as DoubleOperand).GetDoubleValue()));
         }

         if (tmpOperand is TableColumnOperand)
         {
            TableColumnOperand returnOperand = new TableColumnOperand(new object[(tmpOperand as TableColumnOperand).GetRowCount()]);

            for (int rowIndex = 0; rowIndex < (tmpOperand as TableColumnOperand).GetRowCount(); rowIndex++)
            {
               BaseOperand val = (tmpOperand as TableColumnOperand).GetOperandValue(rowIndex);

               if (val is DoubleOperand)
               {
                  returnOperand.SetOperandValue(rowIndex, (Math.Exp((val as DoubleOperand).GetDoubleValue())));
               }
            }

            return returnOperand;
         }


         // Text and every other unsupported operand type end in this exception.
         throw new ArgumentException("Unknown parameter type for function " + this.Name);
      }
   }
}
