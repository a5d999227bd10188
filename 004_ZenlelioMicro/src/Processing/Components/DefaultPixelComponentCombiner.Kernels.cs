/*
 * The combining routines of DefaultPixelComponentCombiner (standard definitions): three gray planes
 * become the blue, green and red components of a colour pixel; a real and an imaginary plane become
 * the (real, imaginary) pairs of a complex pixel, per colour component for colour planes. The
 * sources are held in access by the caller; the target is opened here.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Components
{
   public partial class DefaultPixelComponentCombiner
   {
      private static void CombineGray8ToBgr24(Image2d blue, Image2d green, Image2d red, Image2d target) {
         Interleave(new[] { blue, green, red }, 1, 1, target);
      }

      private static void CombineGray16ToBgr48(Image2d blue, Image2d green, Image2d red, Image2d target) {
         Interleave(new[] { blue, green, red }, 1, 2, target);
      }

      private static void CombineGray32FloatToBgr96Float(Image2d blue, Image2d green, Image2d red, Image2d target) {
         Interleave(new[] { blue, green, red }, 1, 4, target);
      }

      private static void CombineGray64ComplexFloatToBgr192ComplexFloat(Image2d blue, Image2d green, Image2d red, Image2d target) {
         Interleave(new[] { blue, green, red }, 1, 8, target);
      }

      private static void CombineGray32FloatToGray64ComplexFloat(Image2d real, Image2d imaginaryPart, Image2d target) {
         Interleave(new[] { real, imaginaryPart }, 1, 4, target);
      }

      private static void CombineBgr96FloatToBgr192ComplexFloat(Image2d real, Image2d imaginaryPart, Image2d target) {
         Interleave(new[] { real, imaginaryPart }, 3, 4, target);
      }

      /// <summary>
      /// Each source pixel holds components units of unitBytes; the target pixel takes, for each
      /// component in turn, that unit of every source in order.
      /// </summary>
      private static unsafe void Interleave(Image2d[] sources, int components, int unitBytes, Image2d target) {
         target.BeginAccess();
         try {
            Image2dData targetData = target.Data;
            int sourceBytes = components * unitBytes;
            int targetBytes = sourceBytes * sources.Length;
            for (int y = 0; y < targetData.Height; y++) {
               byte* targetLine = ((byte**)targetData.dataLines)[y];
               for (int k = 0; k < sources.Length; k++) {
                  byte* sourceLine = ((byte**)sources[k].Data.dataLines)[y];
                  for (int x = 0; x < targetData.Width; x++) {
                     for (int c = 0; c < components; c++) {
                        byte* from = sourceLine + x * sourceBytes + c * unitBytes;
                        byte* to = targetLine + x * targetBytes + (c * sources.Length + k) * unitBytes;
                        for (int b = 0; b < unitBytes; b++) {
                           to[b] = from[b];
                        }
                     }
                  }
               }
            }
         } finally {
            target.EndAccess();
         }
      }
   }
}
