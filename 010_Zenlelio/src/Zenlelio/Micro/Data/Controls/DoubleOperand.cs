/*
 * Holds a number and implements arithmetic with it as the left operand. Two numbers are combined
 * directly, and a number plus text joins the two as text. A table column on the right is handed to
 * the column so the work runs row by row. Division by zero gives an empty text operand instead of
 * infinity.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   public class DoubleOperand : BaseOperand
   {
      public DoubleOperand()
      {

      }

      public DoubleOperand(double value)
      {
         this.SetValue(value);
      }

      public override BaseOperand AddOperation(BaseOperand obj)
      {
         if (obj is DoubleOperand)
         {
            // A new operand receives the sum, so neither input is modified; e.g. 2 + 3.5 yields a
            // separate 5.5.
            DoubleOperand result = new DoubleOperand((double)this.GetValue());
            DoubleOperand rightOperand = (DoubleOperand)obj;
            result.SetValue((double)this.GetValue() + (double)rightOperand.GetValue());

            return result;
         }
         else if (obj is StringOperand)
         {
            // Number plus text joins their text forms, e.g. 2 + "mm" gives "2mm".
            return new StringOperand(this.ToString() + obj.ToString());
         }
         else if (obj is TableColumnOperand)
         {
            return obj.AddLeftOperation(this);
         }

         throw new ArgumentException("Undefined '+' operation for right operand " + obj.GetValue().ToString());
      }

      public override BaseOperand UnaryPlusOperation()
      {
         return new DoubleOperand(((double)this.GetValue()));
      }

      public override BaseOperand SubOperation(BaseOperand obj)
      {
         if (obj is DoubleOperand)
         {
            DoubleOperand result = new DoubleOperand((double)this.GetValue());
            DoubleOperand rightOperand = (DoubleOperand)obj;
            result.SetValue((double)this.GetValue() - (double)rightOperand.GetValue());

            return result;
         }
         else if (obj is TableColumnOperand)
         {
            // Subtracting a column is rewritten as negating the column and adding this number: 10
            // - [3, 4] becomes [-3, -4] + 10, giving [7, 6]. The column is negated in place.
            return obj.UnaryMinusOperation() + this;
         }

         throw new ArgumentException("Undefined '-' operation for right operand " + obj.GetValue().ToString());
      }

      public override BaseOperand UnaryMinusOperation()
      {
         return new DoubleOperand(-((double)this.GetValue()));
      }

      public override BaseOperand MultiOperation(BaseOperand obj)
      {
         if (obj is DoubleOperand)
         {
            DoubleOperand result = new DoubleOperand((double)this.GetValue());
            DoubleOperand rightOperand = (DoubleOperand)obj;
            result.SetValue(((double)this.GetValue() * (double)rightOperand.GetValue()));

            return result;
         }
         else if (obj is TableColumnOperand)
         {
            // The column multiplies its own rows by this number, stores the products in itself,
            // and is then returned: 2 * [1, 3] gives that column holding [2, 6].
            obj.MultiOperation(this);
            return obj;
         }

         throw new ArgumentException("Undefined operation '*' for right operand " + obj.GetValue().ToString());
      }

      public override BaseOperand DivOperation(BaseOperand obj)
      {
         if (obj is DoubleOperand)
         {
            DoubleOperand rightOperand = (DoubleOperand)obj;
            double divisor = rightOperand.GetDoubleValue();

            // A zero divisor yields an empty text operand rather than infinity or an exception.
            if (divisor == 0)
            {
               return new StringOperand(string.Empty);
            }


            DoubleOperand result = new DoubleOperand((double)this.GetValue());
            result.SetValue(((double)this.GetValue() / (double)rightOperand.GetValue()));
            return result;
         }
         else if (obj is TableColumnOperand)
         {
            // DivLeftOperation keeps this number as the dividend for every row, so 12 / [3, 4]
            // gives [4, 3] in the column itself.
            obj.DivLeftOperation(this);
            return obj;
         }

         throw new ArgumentException("Undefined operation '/' for right operand " + obj.GetValue().ToString());
      }

      public double GetDoubleValue()
      {
         return (double)this.GetValue();
      }

      public override BaseOperand CreateCopy()
      {
         return new DoubleOperand(this.GetDoubleValue());
      }
   }
}
