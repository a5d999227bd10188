/*
 * Takes the natural logarithm of one parameter, applying it to a single number or row by row to a
 * table column, where it returns a new column with the same row count.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// Natural log
   /// </summary>
   [ExpressionCalulationFunctionAttribute("LOG", ParamTypes = "N")]
   public class LogFunction : BaseFunction
   {
      public override BaseOperand Calculate()
      {
         // Zero or several parameters are rejected with an ArgumentException.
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
            // Math.Log returns negative infinity for 0 and NaN for negative input, e.g. LOG(0) is
            // negative infinity without any error.
            return new DoubleOperand(Math.Log((tmpOperand as DoubleOperand).GetDoubleValue()));
         }

         if (tmpOperand is TableColumnOperand)
         {
            TableColumnOperand returnOperand = new TableColumnOperand(new object[(tmpOperand as TableColumnOperand).GetRowCount()]);

            for (int rowIndex = 0; rowIndex < (tmpOperand as TableColumnOperand).GetRowCount(); rowIndex++)
            {
               BaseOperand val = (tmpOperand as TableColumnOperand).GetOperandValue(rowIndex);

               // Only numeric rows get a logarithm; others keep a null entry.
               if (val is DoubleOperand)
               {
                  returnOperand.SetOperandValue(rowIndex, (Math.Log((val as DoubleOperand).GetDoubleValue())));
               }
            }

            return returnOperand;
         }


         throw new ArgumentException("Unknown parameter type for function " + this.Name);
      }
   }
}
