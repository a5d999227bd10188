/*
 * Holds text and supports only addition, which joins text; every other operation returns null.
 */
namespace Zenlelio.Micro.Data.Controls
{
   public class StringOperand : BaseOperand
   {
      public StringOperand()
      {

      }

      public StringOperand(string value)
      {
         SetValue(value);
      }

      public override BaseOperand AddOperation(BaseOperand obj)
      {
         if (obj is TableColumnOperand)
         {
            // A column on the right is asked to compute with this text on the left, so "ID" + [1,
            // 2] gives ["ID1", "ID2"].
            return (obj as TableColumnOperand).AddLeftOperation(this);
         }

         string val1 = this.GetStringValue();
         string val2 = obj.ToString();
         // Any other right operand is appended through its text form, e.g. "a" + 2 gives "a2".
         return new StringOperand(val1 + val2);
      }

      public override BaseOperand AddLeftOperation(BaseOperand obj)
      {
         if (obj is TableColumnOperand)
         {
            // A column on the left computes with this text as its right operand.
            return (obj as TableColumnOperand).AddOperation(this);
         }

         string val1 = this.GetStringValue();
         string val2 = obj.ToString();
         // Here the other operand comes first, so with obj 2 and this "a" the result is "2a".
         return new StringOperand(val2 + val1);
      }

      public override BaseOperand UnaryPlusOperation()
      {
         return null;
      }

      public override BaseOperand SubOperation(BaseOperand obj)
      {
         return null;
      }

      public override BaseOperand SubLeftOperation(BaseOperand obj)
      {
         return null;
      }

      public override BaseOperand UnaryMinusOperation()
      {
         return null;
      }

      public override BaseOperand MultiOperation(BaseOperand obj)
      {
         return null;
      }

      public override BaseOperand DivOperation(BaseOperand obj)
      {
         return null;
      }

      public string GetStringValue()
      {
         return (string)GetValue();
      }

      public override BaseOperand CreateCopy()
      {
         return new StringOperand(this.GetStringValue());
      }
   }
}
