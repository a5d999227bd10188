/*
 * Defines the common operand type for formula values and maps the four arithmetic operators onto
 * virtual methods of the left operand, so each subclass decides how it combines with a right
 * operand. CreateInstance turns any raw value into a number operand when its text parses as a
 * number, and into a text operand otherwise. The Left variants let a column compute with the other
 * operand kept on the left side. The value itself sits in one untyped field that subclasses read
 * through casts.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data.Controls
{
   public class BaseOperand
   {
      /// <summary>
      /// For binary '+' operation, this function would be fired
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public static BaseOperand operator +(BaseOperand obj1, BaseOperand obj2)
      {
         // Dispatch always goes to the left operand; a right-side column is handled by the left
         // operand passing itself to the column's Left method.
         return obj1.AddOperation(obj2);
      }

      /// <summary>
      /// For unary operator '+', this function would be fired
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public static BaseOperand operator +(BaseOperand obj1)
      {
         return obj1.UnaryPlusOperation();
      }

      /// <summary>
      /// For binary '-', this function would be fired
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public static BaseOperand operator -(BaseOperand obj1, BaseOperand obj2)
      {
         return obj1.SubOperation(obj2);
      }

      /// <summary>
      /// For unary  '-', this function would be fired
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public static BaseOperand operator -(BaseOperand obj1)
      {
         return obj1.UnaryMinusOperation();
      }

      /// <summary>
      /// To handle '*' operator
      /// </summary>
      /// <param name="obj1"></param>
      /// <param name="obj2"></param>
      /// <returns></returns>
      public static BaseOperand operator *(BaseOperand obj1, BaseOperand obj2)
      {
         return obj1.MultiOperation(obj2);
      }


      /// <summary>
      /// To handle '/' operator
      /// </summary>
      /// <param name="obj1"></param>
      /// <param name="obj2"></param>
      /// <returns></returns>
      public static BaseOperand operator /(BaseOperand obj1, BaseOperand obj2)
      {
         return obj1.DivOperation(obj2);
      }

      /// <summary>
      /// Check if the value of the operand is numeric
      /// </summary>
      /// <param name="stringToTest"></param>
      /// <param name="newVal"></param>
      /// <returns></returns>
      public static bool IsNumeric(string stringToTest, out double newVal)
      {
         // The Utilities conversion counts as failed exactly when it yields NaN, so NaN is the
         // marker for text that is not numeric.
         newVal = stringToTest.ObjectToDouble(true);
         return !double.IsNaN(newVal);
      }

      /// <summary>
      /// Values are classified through their text: 2.5 and "2.5" both become a number operand,
      /// while "abc" becomes a text operand. The argument must not be null because ToString is
      /// called on it.
      /// </summary>
      public static BaseOperand CreateInstance(object obj)
      {
         double dVal;

         if (IsNumeric(obj.ToString(), out dVal))
         {
            return new DoubleOperand(dVal);
         }
         else
         {
            return new StringOperand(obj.ToString());
         }
      }

      /// <summary>
      /// to add of operation by right operand
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public virtual BaseOperand AddOperation(BaseOperand obj)
      {
         // The base versions all return null, which callers receive as the result whenever a
         // subclass does not override an operation.
         return null;
      }

      /// <summary>
      /// to add of operation by left operand
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public virtual BaseOperand AddLeftOperation(BaseOperand obj)
      {
         return null;
      }

      /// <summary>
      /// Unary +
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public virtual BaseOperand UnaryPlusOperation()
      {
         return null;
      }

      /// <summary>
      /// (-)
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public virtual BaseOperand SubOperation(BaseOperand obj)
      {
         return null;
      }

      /// <summary>
      /// (-) by left operand
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public virtual BaseOperand SubLeftOperation(BaseOperand obj)
      {
         return null;
      }

      public virtual BaseOperand UnaryMinusOperation()
      {
         return null;
      }

      /// <summary>
      /// (*)
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public virtual BaseOperand MultiOperation(BaseOperand obj)
      {
         return null;
      }

      public virtual BaseOperand DivOperation(BaseOperand obj)
      {
         return null;
      }

      public virtual BaseOperand DivLeftOperation(BaseOperand obj)
      {
         return null;
      }

      /// <summary>
      /// create copy of current operand
      /// </summary>
      /// <returns></returns>
      public virtual BaseOperand CreateCopy()
      {
         return null;
      }

      /// <summary>
      /// Get value of base operand
      /// </summary>
      /// <returns>Value of base operand</returns>
      private object value;
      public object GetValue()
      {
         return value;
      }

      public void SetValue(object value)
      {
         this.value = value;
      }

      /// <summary>
      /// Requires a value to have been set; the stored value's text is also what concatenation and
      /// reparsing through CreateInstance use.
      /// </summary>
      public override string ToString()
      {
         return this.value.ToString();
      }
   }
}
