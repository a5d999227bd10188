using CyriTix;

namespace Zenlelio.Micro.Processing.Components
{
   public partial class CopyPixelsOutputAssembler
   {
      /// <summary>
      /// The assembler that copies into target and leaves the outputs to their owner.
      /// </summary>
      public static CopyPixelsOutputAssembler GetOutputAssembler(ImageAccessor target) {
         return GetOutputAssembler(target, false);
      }
   }
}
