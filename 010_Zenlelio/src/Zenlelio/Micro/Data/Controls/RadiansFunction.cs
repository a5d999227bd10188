/*
 * Converts degrees to radians by multiplying by pi over 180, for one number or for every numeric
 * row of a table column, which returns a new column of the same length.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// Converts degrees to radians
   /// </summary>
   [ExpressionCalulationFunctionAttribute("RADIANS", ParamTypes = "N")]
   public class RadiansFunction : BaseFunction
   {
      public override BaseOperand Calculate()
      {
         // An ArgumentException is raised when the parameter is missing or more than one is
         // supplied.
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
            // For example 180 degrees becomes 180 * pi / 180, which is pi, and 90 becomes about
            // 1.5708.
            return new DoubleOperand((tmpOperand as DoubleOperand).GetDoubleValue() * Math.PI / 180);
         }

         if (tmpOperand is TableColumnOperand)
         {
            TableColumnOperand returnOperand = new TableColumnOperand(new object[(tmpOperand as TableColumnOperand).GetRowCount()]);

            for (int rowIndex = 0; rowIndex < (tmpOperand as TableColumnOperand).GetRowCount(); rowIndex++)
            {
               BaseOperand val = (tmpOperand as TableColumnOperand).GetOperandValue(rowIndex);

               // Rows that are not numbers remain null in the result.
               if (val is DoubleOperand)
               {
                  returnOperand.SetOperandValue(rowIndex, (((val as DoubleOperand).GetDoubleValue() * Math.PI / 180)));
               }
            }

            return returnOperand;
         }


         throw new ArgumentException("Unknown parameter type for function " + this.Name);
      }
   }
}
