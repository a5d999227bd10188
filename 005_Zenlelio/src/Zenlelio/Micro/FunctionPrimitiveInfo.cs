/*
 * A FunctionInfo that has only a key and type information, with description and category left
 * null.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro
{
   public class FunctionPrimitiveInfo : FunctionInfo
   {
      public FunctionPrimitiveInfo(string name, TypeInformation information)
         : base(name, null, null, information)
      {
      }
   }
}
