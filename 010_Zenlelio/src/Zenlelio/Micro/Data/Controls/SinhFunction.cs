/*
 * Computes the hyperbolic sine of one parameter, returning a number for a number and, for a table
 * column, a new column whose numeric rows hold the result while other rows stay null.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// Hyperbolic sine
   /// </summary>
   [ExpressionCalulationFunctionAttribute("SINH", ParamTypes = "N")]
   public class SinhFunction : BaseFunction
   {
      public override BaseOperand Calculate()
      {
         // The function takes exactly one parameter; missing or extra ones raise an
         // ArgumentException.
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
            // Large magnitudes overflow to infinity in Math.Sinh rather than throwing, e.g.
            // SINH(1000) is positive infinity.
            return new DoubleOperand(Math.Sinh((tmpOperand as DoubleOperand).GetDoubleValue()));
         }

         if (tmpOperand is TableColumnOperand)
         {
            // Sizing the array from the input row count makes the result column report that same
            // count.
            TableColumnOperand returnOperand = new TableColumnOperand(new object[(tmpOperand as TableColumnOperand).GetRowCount()]);

            for (int rowIndex = 0; rowIndex < (tmpOperand as TableColumnOperand).GetRowCount(); rowIndex++)
            {
               BaseOperand val = (tmpOperand as TableColumnOperand).GetOperandValue(rowIndex);

               if (val is DoubleOperand)
               {
                  returnOperand.SetOperandValue(rowIndex, (Math.Sinh((val as DoubleOperand).GetDoubleValue())));
               }
            }

            return returnOperand;
         }


         throw new ArgumentException("Unknown parameter type for function " + this.Name);
      }
   }
}
