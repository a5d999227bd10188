/*
 * Completion event arguments that add the finished function to the error, cancel flag and user
 * state of AsyncCompletedEventArgs. One constructor takes a FunctionBase and the other a
 * FunctionBase2, and each fills only its own field, so the property for the other kind stays null.
 * Both constructors reject a null function with ArgumentNullException.
 */
using System;
using System.ComponentModel;

namespace Zenlelio.Micro
{
   using Zenlelio.Micro.Reflection;

   public class FunctionCompletedEventArgs : AsyncCompletedEventArgs
   {
      private readonly FunctionBase  function;
      private readonly FunctionBase2 function2;


      public FunctionCompletedEventArgs([NotNull] FunctionBase function, Exception error, bool canceled, object userState)
         : base(error, canceled, userState)
      {
         if (function == null)
         {
            throw new ArgumentNullException("function");
         }

         this.function = function;
      }


      public FunctionCompletedEventArgs([NotNull] FunctionBase2 function2, Exception error, bool canceled, object userState)
         : base(error, canceled, userState)
      {
         if (function2 == null)
         {
            throw new ArgumentNullException("function2");
         }

         this.function2 = function2;
      }


      /// <summary>
      /// Null when this instance was built with the FunctionBase constructor.
      /// </summary>
      public FunctionBase2 Function2
      {
         get
         {
            return this.function2;
         }
      }

      [NotNull]
      public FunctionBase Function
      {
         get
         {
            return this.function;
         }
      }
   }
}
