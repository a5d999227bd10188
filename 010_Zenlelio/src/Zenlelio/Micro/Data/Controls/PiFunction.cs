/*
 * Returns the constant pi as a number and ignores any parameters it is given.
 */
using System;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// PI
   /// </summary>
   [ExpressionCalulationFunctionAttribute("PI", ParamTypes = "N")]
   public class PiFunction : BaseFunction
   {
      public override BaseOperand Calculate()
      {
         return new DoubleOperand(Math.PI);
      }
   }
}
