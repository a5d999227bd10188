/*
 * Evaluates the hyperbolic cosine of a single number or of each numeric row of a table column,
 * producing a separate result column so the source column keeps its values.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// Hyperbolic cosine
   /// </summary>
   [ExpressionCalulationFunctionAttribute("COSH", ParamTypes = "N")]
   public class CoshFunction : BaseFunction
   {
      public override BaseOperand Calculate()
      {
         // Both the empty and the multi-parameter case end in an ArgumentException naming this
         // function.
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
            // COSH(0) is 1, and the result is never below 1 for finite input.
            return new DoubleOperand(Math.Cosh((tmpOperand as DoubleOperand).GetDoubleValue()));
         }

         if (tmpOperand is TableColumnOperand)
         {
            TableColumnOperand returnOperand = new TableColumnOperand(new object[(tmpOperand as TableColumnOperand).GetRowCount()]);

            for (int rowIndex = 0; rowIndex < (tmpOperand as TableColumnOperand).GetRowCount(); rowIndex++)
            {
               BaseOperand val = (tmpOperand as TableColumnOperand).GetOperandValue(rowIndex);

               // A row holding text or no value fails this test and its result entry remains null.
               if (val is DoubleOperand)
               {
                  returnOperand.SetOperandValue(rowIndex, (Math.Cosh((val as DoubleOperand).GetDoubleValue())));
               }
            }

            return returnOperand;
         }


         throw new ArgumentException("Unknown parameter type for function " + this.Name);
      }
   }
}
