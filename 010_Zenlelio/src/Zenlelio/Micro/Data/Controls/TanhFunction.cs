/*
 * Applies the hyperbolic tangent to one parameter, giving a number for a number or, for a table
 * column, a new column of equal length filled only where rows are numeric.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// Hyperbolic tangent
   /// </summary>
   [ExpressionCalulationFunctionAttribute("TANH", ParamTypes = "N")]
   public class TanhFunction : BaseFunction
   {
      public override BaseOperand Calculate()
      {
         // A missing parameter and surplus parameters are reported by separate ArgumentException
         // messages.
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
            // Results lie between -1 and 1; TANH(0) is 0 and very large inputs approach 1.
            return new DoubleOperand(Math.Tanh((tmpOperand as DoubleOperand).GetDoubleValue()));
         }

         if (tmpOperand is TableColumnOperand)
         {
            TableColumnOperand returnOperand = new TableColumnOperand(new object[(tmpOperand as TableColumnOperand).GetRowCount()]);

            for (int rowIndex = 0; rowIndex < (tmpOperand as TableColumnOperand).GetRowCount(); rowIndex++)
            {
               BaseOperand val = (tmpOperand as TableColumnOperand).GetOperandValue(rowIndex);

               if (val is DoubleOperand)
               {
                  returnOperand.SetOperandValue(rowIndex, (Math.Tanh((val as DoubleOperand).GetDoubleValue())));
               }
            }

            return returnOperand;
         }


         // Any operand that is neither a number nor a column, such as text, reaches this
         // exception.
         throw new ArgumentException("Unknown parameter type for function " + this.Name);
      }
   }
}
