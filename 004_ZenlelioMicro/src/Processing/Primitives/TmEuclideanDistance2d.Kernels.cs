/*
 * The pixel halves of TmEuclideanDistance2d (standard definitions): the squared distances live as
 * values of a Float32 image (uint.MaxValue for a pixel not reached yet), the three-line window
 * reads input pixels as 0 (zero pixel, a source) or 1, the recursive pass keeps the smaller of its
 * own and the independent distance, and the square root is written rounded and clipped to the
 * output type (the type's top for pixels no source reached).
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
   internal partial class TmEuclideanDistance2d
   {
      /// <summary>
      /// Squared distances at or above this float stand for uint.MaxValue, the unknown marker.
      /// </summary>
      private const float Unknown = uint.MaxValue;

      /// <summary>
      /// distance = min(distance, independent) for every pixel of the tile.
      /// </summary>
      private static unsafe void DoMinimumDistance(Image2dData independentImage, Image2dData distanceImage)
      {
         for (int y = 0; y < distanceImage.Height; ++y)
         {
            float* independent = ((float**)independentImage.dataLines)[y];
            float* distance = ((float**)distanceImage.dataLines)[y];
            for (int x = 0; x < distanceImage.Width; ++x)
            {
               if (independent[x] < distance[x])
               {
                  distance[x] = independent[x];
               }
            }
         }
      }

      private void DoSquareRootToGray8(Image2dData inputImage, Image2dData outputImage)
      {
         WriteSquareRoot(inputImage, outputImage, byte.MaxValue);
      }

      private void DoSquareRootToGray16(Image2dData inputImage, Image2dData outputImage)
      {
         WriteSquareRoot(inputImage, outputImage, ushort.MaxValue);
      }

      private void DoSquareRootToFloat32(Image2dData inputImage, Image2dData outputImage)
      {
         WriteSquareRoot(inputImage, outputImage, float.MaxValue);
      }

      /// <summary>
      /// Writes the square roots (input and output may be the same Float32 image).
      /// </summary>
      private static unsafe void WriteSquareRoot(Image2dData inputImage, Image2dData outputImage, double top)
      {
         for (int y = 0; y < outputImage.Height; ++y)
         {
            float* squares = ((float**)inputImage.dataLines)[y];
            byte* line = ((byte**)outputImage.dataLines)[y];
            for (int x = 0; x < outputImage.Width; ++x)
            {
               double value = squares[x] >= Unknown ? top : Math.Min(top, Math.Sqrt(squares[x]));
               switch (outputImage.PixelType)
               {
                  case PixelType.Gray8: line[x] = (byte)(value + 0.5); break;
                  case PixelType.Gray16: ((ushort*)line)[x] = (ushort)(value + 0.5); break;
                  default: ((float*)line)[x] = (float)value; break;
               }
            }
         }
      }

      private partial class DistanceHelper
      {
         public unsafe void Set(int x, int y, uint distanceSquare)
         {
            ((float**)this.distanceImage.dataLines)[y][x] = distanceSquare;
         }

         public unsafe long Get(int x, int y)
         {
            float value = ((float**)this.distanceImage.dataLines)[y][x];
            return value >= Unknown ? uint.MaxValue : (long)value;
         }

         /// <summary>
         /// Marks every pixel of the distance image as not reached.
         /// </summary>
         public void SetInfinityAll()
         {
            for (int y = 0; y < this.sizes.Y; ++y)
            {
               for (int x = 0; x < this.sizes.X; ++x)
               {
                  SetInfinity(x, y);
               }
            }
         }

         /// <summary>
         /// Reads input line lineNumber into window row indexOfThree: 0 for a zero pixel, 1 for
         /// any other; the pad columns take the clear value.
         /// </summary>
         void FetchLine(int indexOfThree, int lineNumber)
         {
            int[] row = this.threeLines[indexOfThree];
            row[0] = this.clearValue;
            row[this.esizesX - 1] = this.clearValue;
            for (int x = 0; x < this.sizes.X; ++x)
            {
               row[x + 1] = Image2dDataPixels.Get(this.inputImage, x, lineNumber, 0) != 0 ? 1 : 0;
            }
         }
      }
   }
}
