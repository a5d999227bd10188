/*
 * Computes the arc cosine in radians of a single parameter. The parameter can be one number, or a
 * table column, in which case every numeric row is converted into a new column of equal length.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// Calculate the arc cosine of a number
   /// </summary>
   [ExpressionCalulationFunctionAttribute("ACOS", ParamTypes = "N")]
   public class ACosFunction : BaseFunction
   {
      public override BaseOperand Calculate()
      {
         // Exactly one parameter is required; none or several raise an ArgumentException.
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
            // Math.Acos gives NaN outside [-1, 1], so ACOS(2) returns NaN rather than failing.
            return new DoubleOperand(Math.Acos((tmpOperand as DoubleOperand).GetDoubleValue()));
         }

         if (tmpOperand is TableColumnOperand)
         {
            TableColumnOperand returnOperand = new TableColumnOperand(new object[(tmpOperand as TableColumnOperand).GetRowCount()]);

            for (int rowIndex = 0; rowIndex < (tmpOperand as TableColumnOperand).GetRowCount(); rowIndex++)
            {
               BaseOperand val = (tmpOperand as TableColumnOperand).GetOperandValue(rowIndex);

               // Text or empty rows are skipped and stay null in the result column, whose array
               // was sized to the input row count.
               if (val is DoubleOperand)
               {
                  returnOperand.SetOperandValue(rowIndex, (Math.Acos((val as DoubleOperand).GetDoubleValue())));
               }
            }

            return returnOperand;
         }


         throw new ArgumentException("Unknown parameter type for function " + this.Name);
      }
   }
}
