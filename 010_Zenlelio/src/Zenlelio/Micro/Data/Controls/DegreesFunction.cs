/*
 * Converts radians to degrees by dividing by pi and multiplying by 180, either for a single number
 * or row by row for a table column, creating a separate result column.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// Converts radians to degrees
   /// </summary>
   [ExpressionCalulationFunctionAttribute("DEGREES", ParamTypes = "N")]
   public class DegreesFunction : BaseFunction
   {
      public override BaseOperand Calculate()
      {
         // Exactly one parameter is valid; none or several raise an ArgumentException.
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
            // For example pi gives pi / pi * 180, which is 180, and 1 gives about 57.2958.
            return new DoubleOperand((tmpOperand as DoubleOperand).GetDoubleValue() / Math.PI * 180);
         }

         if (tmpOperand is TableColumnOperand)
         {
            TableColumnOperand returnOperand = new TableColumnOperand(new object[(tmpOperand as TableColumnOperand).GetRowCount()]);

            for (int rowIndex = 0; rowIndex < (tmpOperand as TableColumnOperand).GetRowCount(); rowIndex++)
            {
               BaseOperand val = (tmpOperand as TableColumnOperand).GetOperandValue(rowIndex);

               // Only numeric rows are converted; text and empty rows keep a null entry.
               if (val is DoubleOperand)
               {
                  returnOperand.SetOperandValue(rowIndex, (((val as DoubleOperand).GetDoubleValue() / Math.PI) * 180));
               }
            }

            return returnOperand;
         }


         throw new ArgumentException("Unknown parameter type for function " + this.Name);
      }
   }
}
