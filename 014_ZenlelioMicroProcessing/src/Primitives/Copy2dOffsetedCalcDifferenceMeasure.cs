/*
 * Copies a source image into a destination at an offset, clipped to the destination, and first
 * measures how far the source differs from what the destination already holds there, limited by a
 * Gray8 mask. Execute takes the source from Input, the mask from Input2 and the destination from
 * Output. It brackets all three with BeginAccess and EndAccess and passes them to ExecuteOnData.
 * Only the norms whose flags are set are computed; the rest read as NaN. After the copy the mask
 * is set to 255 over the copied area, so a later run with the same mask sees that area as covered.
 */
using System;
using CyriTix.Primitives;
using CyriTix;
using Zenlelio.Micro.Utilities;
using System.Drawing;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Processing.Primitives
{
  public class Copy2dOffsetedCalcDifferenceMeasure 
      : CyriTix.Primitives.ImageProcessingPrimitive2d2In1Out
  {
      /// <summary>
      /// Bit flags, so several results can be requested at once: NormDiffL1 | CountPixels (value
      /// 65) computes the L1 norm and the pixel count and leaves every other norm at NaN.
      /// </summary>
      [Flags]
      public enum NormMethod
      {
          NormDiffL1 = 1,
          NormDiffL2 = 2,
          NormDiffLInfinity = 4,
          NormDiffRelL1 = 8,
          NormDiffRelL2 = 16,
          NormDiffRelLInfinity = 32,
          CountPixels = 64,
          // Names that callers of another version use: no measure, and the measures that the
          // pyramid's tile composition reads (difference L2, relative L2 and the pixel count)
          Uninitialized = 0,
          Intersection_NormDifferenceHalfRootCountL2 = NormDiffL2 | NormDiffRelL2 | CountPixels,
      }

      /// <summary>
      /// Position of the source's top-left pixel in destination coordinates. It may be negative, in
      /// which case the source's leading rows or columns fall outside and are skipped.
      /// </summary>
      private int offsetX;
      private int offsetY;

      /// <summary>
      /// x-Offset of the source image relative to the destination image
      /// </summary>
      public int OffsetX 
      { 
          get { return offsetX; } 
          set { offsetX = value; }
      }

      /// <summary>
      /// y-Offset of the source image relative to the destination image
      /// </summary>
      public int OffsetY 
      { 
          get { return offsetY; } 
          set { offsetY = value; } 
      }

      /// <summary>
      /// Every run rewrites these results: NaN for a norm whose flag is not set, and all NaN with a
      /// count of 0 after a validation failure or an empty overlap.
      /// </summary>
      private Copy2dOffsetedCalcDifferenceMeasure.NormMethod differenceNormMethod;
      private double normDiffL1;
      private double normDiffL2;
      private double normDiffLInf;
      private double normDiffRelL1;
      private double normDiffRelL2;
      private double normDiffRelLInf;
      private int pixelCountUsedForNorm;

      /// <summary>
      /// Number of mask pixels in 1..255 inside the overlap, read before the mask is filled; 0
      /// unless CountPixels is set.
      /// </summary>
      public int PixelCount
      {
          get { return pixelCountUsedForNorm; }
          private set { pixelCountUsedForNorm = value; }
      }

      public Copy2dOffsetedCalcDifferenceMeasure.NormMethod DifferenceNormMethod
      {
          get { return differenceNormMethod; }
          set { differenceNormMethod = value; }
      }
      public double NormDiffL1
      {
          get { return normDiffL1; }
          private set { normDiffL1 = value; }
      }
      public double NormDiffL2
      {
          get { return normDiffL2; }
          private set { normDiffL2 = value; }
      }
      public double NormDiffInf
      {
          get { return normDiffLInf; }
          private set { normDiffLInf = value; }
      }
      public double NormDiffRelL1
      {
          get { return normDiffRelL1; }
          set { normDiffRelL1 = value; }
      }
      public double NormDiffRelL2
      {
          get { return normDiffRelL2; }
          set { normDiffRelL2 = value; }
      }
      public double NormDiffRelLInf
      {
          get { return normDiffRelLInf; }
          set { normDiffRelLInf = value; }
      }

      public override bool SupportsInputPixelType(CyriTix.PixelType pixelType)
      {
          switch (pixelType)
          {
              case CyriTix.PixelType.Gray8:
              case CyriTix.PixelType.Gray16:
              case CyriTix.PixelType.Bgr24:
              case CyriTix.PixelType.Bgr48:
                  return true;
              default:
                  return false;
          }
      }
      public override void Execute()
      {
          Input.BeginAccess();
          Input2.BeginAccess();
          Output.BeginAccess();
          try
          {
              ExecuteOnData(Input, Output, OffsetX, OffsetY, Input2);
          }
          finally
          {
              Input.EndAccess();
              Input2.EndAccess();
              Output.EndAccess();
          }
      }

      /// <summary>
      /// Source and destination must share a pixel type, and the mask must be Gray8 and the
      /// destination's size. Each failure clears the results before throwing, so values from an
      /// earlier run are not left behind.
      /// </summary>
      private void ExecuteOnData(Image2d sourceImage, Image2d destImage, int offsetX, int offsetY, Image2d mask)
      {
          if (sourceImage.PixelType != destImage.PixelType)
          {
              ClearResults();
              throw new ArgumentException("Source and Destination must have the same pixeltype.");
          }
          if (mask.Width != destImage.Width || mask.Height != destImage.Height)
          {
              ClearResults();
              throw new ArgumentException("Destination and Mask must have the same size.");
          }
          if (mask.PixelType != PixelType.Gray8)
          {
              ClearResults();
              throw new ArgumentException("Mask must have pixeltype \"Gray8\".");
          }
          // The overlap is the source rectangle placed at the offset, intersected with the
          // destination. Example: a 10x10 source at (-3, 5) on a 20x20 destination gives (-3, 5,
          // 10, 10), and the overlap is (0, 5, 7, 10).
          Rectangle sourceRectOnDest = new Rectangle(offsetX, offsetY, sourceImage.Width, sourceImage.Height);
          Rectangle destRect = new Rectangle(0, 0, destImage.Width, destImage.Height);
          Rectangle areaToCalculateOnDestImage = Rectangle.Intersect(sourceRectOnDest, destRect);
          // With no overlap there is nothing to compare or copy, so the results are cleared and
          // all three images stay unchanged.
          if (areaToCalculateOnDestImage.Area() == 0)
          {
              this.ClearResults();
              return;
          }

          // Moves to the overlap's top-left in the destination; in the example that is row 5,
          // column 0.
          IntPtr destPointer = destImage.GetDataBufferAtOffset();
          destPointer += areaToCalculateOnDestImage.Top * destImage.GetBytesPerLine() + areaToCalculateOnDestImage.Left * destImage.GetBytesPerPixel();
          // Skips only the part of the source that hangs off the top or left edge. With offset
          // (-3, 5) that is Max(-5, 0) = 0 rows and Max(3, 0) = 3 columns, so reading starts at
          // source row 0, column 3.
          IntPtr sourcePointer = sourceImage.GetDataBufferAtOffset();
          sourcePointer += Math.Max(-offsetY, 0) * sourceImage.GetBytesPerLine() + Math.Max(-offsetX, 0) * sourceImage.GetBytesPerPixel();
          IntPtr maskPointer = mask.GetDataBufferAtOffset();
          // Columns advance one byte each, because the mask is Gray8.
          maskPointer += areaToCalculateOnDestImage.Top * mask.GetBytesPerLine() + areaToCalculateOnDestImage.Left;

          // The last argument is the norm order passed for each flag: 1, 2, or int.MaxValue for
          // infinity. All norms run before the copy, so they compare the source with the
          // destination's earlier contents under the mask.
          NormDiffRelL1 = (DifferenceNormMethod.HasFlag(NormMethod.NormDiffRelL1)) ?
              IppPrimitives.NormDiffRel(sourceImage.PixelType, sourcePointer, sourceImage.GetBytesPerLine(), destPointer, destImage.GetBytesPerLine(), maskPointer, mask.GetBytesPerLine(), areaToCalculateOnDestImage.Width, areaToCalculateOnDestImage.Height, 1) : double.NaN;
          NormDiffRelL2 = (DifferenceNormMethod.HasFlag(NormMethod.NormDiffRelL2)) ?
              IppPrimitives.NormDiffRel(sourceImage.PixelType, sourcePointer, sourceImage.GetBytesPerLine(), destPointer, destImage.GetBytesPerLine(), maskPointer, mask.GetBytesPerLine(), areaToCalculateOnDestImage.Width, areaToCalculateOnDestImage.Height, 2) : double.NaN;
          NormDiffRelLInf = (DifferenceNormMethod.HasFlag(NormMethod.NormDiffRelLInfinity)) ?
              IppPrimitives.NormDiffRel(sourceImage.PixelType, sourcePointer, sourceImage.GetBytesPerLine(), destPointer, destImage.GetBytesPerLine(), maskPointer, mask.GetBytesPerLine(), areaToCalculateOnDestImage.Width, areaToCalculateOnDestImage.Height, int.MaxValue) : double.NaN;

          NormDiffL1 = (DifferenceNormMethod.HasFlag(NormMethod.NormDiffL1)) ?
              IppPrimitives.NormDiff(sourceImage.PixelType, sourcePointer, sourceImage.GetBytesPerLine(), destPointer, destImage.GetBytesPerLine(), maskPointer, mask.GetBytesPerLine(), areaToCalculateOnDestImage.Width, areaToCalculateOnDestImage.Height, 1) : double.NaN;
          NormDiffL2 = (DifferenceNormMethod.HasFlag(NormMethod.NormDiffL2)) ?
              IppPrimitives.NormDiff(sourceImage.PixelType, sourcePointer, sourceImage.GetBytesPerLine(), destPointer, destImage.GetBytesPerLine(), maskPointer, mask.GetBytesPerLine(), areaToCalculateOnDestImage.Width, areaToCalculateOnDestImage.Height, 2) : double.NaN;
          NormDiffInf = (DifferenceNormMethod.HasFlag(NormMethod.NormDiffLInfinity)) ?
              IppPrimitives.NormDiff(sourceImage.PixelType, sourcePointer, sourceImage.GetBytesPerLine(), destPointer, destImage.GetBytesPerLine(), maskPointer, mask.GetBytesPerLine(), areaToCalculateOnDestImage.Width, areaToCalculateOnDestImage.Height, int.MaxValue) : double.NaN;

          // Writes only the overlap; destination pixels outside it keep their values.
          IppPrimitives.Copy(sourceImage.PixelType, sourcePointer, sourceImage.GetBytesPerLine(), destPointer, destImage.GetBytesPerLine(), areaToCalculateOnDestImage.Width, areaToCalculateOnDestImage.Height);

          // Counts mask pixels that are already nonzero. It has to run before the fill below, or
          // the count would always equal the overlap area.
          PixelCount = (DifferenceNormMethod.HasFlag(NormMethod.CountPixels)) ?
              IppPrimitives.CountInRange(mask.PixelType, maskPointer, mask.GetBytesPerLine(), areaToCalculateOnDestImage.Width, areaToCalculateOnDestImage.Height, 1, 255) : 0;

          // Marks the just-copied area of the mask as 255.
          IppPrimitives.Fill(PixelType.Gray8, maskPointer, mask.GetBytesPerLine(), areaToCalculateOnDestImage.Width, areaToCalculateOnDestImage.Height, (byte)255, (byte)255, (byte)255);
      }

      private void ClearResults()
      {
          NormDiffL1 = NormDiffL2 = NormDiffInf = NormDiffRelL1 = NormDiffRelL2 = NormDiffRelLInf = double.NaN;
          PixelCount = 0;
      }

  }
}
