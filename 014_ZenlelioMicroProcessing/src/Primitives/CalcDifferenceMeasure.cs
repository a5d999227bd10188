/*
 * Measures how far two same-typed images differ inside regions of equal size. Execute checks that
 * the regions fit in both images and that the pixel types match. It then locks both images, works
 * out a pointer to the first pixel of each region, and hands them with their line strides to
 * ExecuteOnData. ExecuteOnData runs the IPP norm for each selected method and stores the results
 * in the public properties, which read NaN when not computed.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Ipp;

    public class CalcDifferenceMeasure
    {
        /// <summary>
        /// The bit values can be combined; NormDiffAll is 0x3F and selects all six measures.
        /// </summary>
        [Flags]
        public enum NormMethod
        {
            NormDiffL1              = 0x01,
            NormDiffL2              = 0x02,
            NormDiffLInfinity       = 0x04,
            NormDiffRelL1           = 0x08,
            NormDiffRelL2           = 0x10,
            NormDiffRelLInfinity    = 0x20,
            NormDiffAll = NormDiffL1 | NormDiffL2 | NormDiffLInfinity | NormDiffRelL1 | NormDiffRelL2 | NormDiffRelLInfinity,
            // Name that callers of another version use: the two L2 measures
            L2 = NormDiffL2 | NormDiffRelL2
        }

        /// <summary>
        /// NaN marks a measure that was not requested in the last call, or not yet computed.
        /// </summary>
        public double NormDiffL1 { get; private set; } = double.NaN;
        public double NormDiffL2 { get; private set; } = double.NaN;
        public double NormDiffLInf { get; private set; } = double.NaN;
        public double NormDiffRelL1 { get; private set; } = double.NaN;
        public double NormDiffRelL2 { get; private set; } = double.NaN;
        public double NormDiffRelLInf { get; private set; } = double.NaN;

        public void Execute(Image2d pictureA, Image2d pictureB, int xOffsetPictureA, int yOffsetPictureA, int xOffsetPictureB, int yOffsetPictureB, int roiWidth, int roiHeight, NormMethod methodsToUse)
        {
            // Only the far edges are checked against each image's width and height.
            if ((xOffsetPictureA + roiWidth > pictureA.Width) || (yOffsetPictureA + roiHeight > pictureA.Height))
            {
                throw new ArgumentException("ROI not inside imageA.");
            }

            if ((xOffsetPictureB + roiWidth > pictureB.Width) || (yOffsetPictureB + roiHeight > pictureB.Height))
            {
                throw new ArgumentException("ROI not inside imageB.");
            }

            if (pictureA.PixelType != pictureB.PixelType)
            {
                throw new ArgumentException("Images must have the same pixeltype.");
            }

            // Access is ended in finally, so both images are released even if a norm call throws.
            pictureA.BeginAccess();
            pictureB.BeginAccess();
            try
            {
                int bytesPerPixel = PixelHelper.GetBytesPerPixel(pictureA.PixelType);
                // The region start is the buffer start plus y × line bytes plus x × bytes per
                // pixel. For example, y = 10, a stride of 2048, x = 5 and 2 bytes per pixel give
                // 20480 + 10 = 20490 bytes.
                ExecuteOnData(pictureA.PixelType, roiWidth, roiHeight, pictureA.GetDataBufferAtOffset() + yOffsetPictureA * pictureA.GetBytesPerLine() + xOffsetPictureA * bytesPerPixel, pictureA.GetBytesPerLine(),
                pictureB.GetDataBufferAtOffset() + yOffsetPictureB * pictureB.GetBytesPerLine() + xOffsetPictureB * bytesPerPixel, pictureB.GetBytesPerLine(),
                methodsToUse);
            }
            finally
            {
                pictureA.EndAccess();
                pictureB.EndAccess();
            }
        }

        /// <summary>
        /// Every property is assigned on each call, either to a new result or to NaN, so no value
        /// from an earlier call survives.
        /// </summary>
        private void ExecuteOnData(PixelType pixelType, int width, int height, IntPtr ptrImageA, int pitchA, IntPtr ptrImageB, int pitchB,
            NormMethod methodsToUse)
        {
            NormDiffRelL1    = methodsToUse.HasFlag(NormMethod.NormDiffRelL1)        ? IppPrimitives.NormDiffRel(pixelType, ptrImageA, pitchA, ptrImageB, pitchB, width, height, 1          ) : Double.NaN;
            NormDiffRelL2    = methodsToUse.HasFlag(NormMethod.NormDiffRelL2)        ? IppPrimitives.NormDiffRel(pixelType, ptrImageA, pitchA, ptrImageB, pitchB, width, height, 2          ) : Double.NaN;
            // Int32.MaxValue is the order passed for the infinity norms, next to 1 and 2 for L1
            // and L2.
            NormDiffRelLInf  = methodsToUse.HasFlag(NormMethod.NormDiffRelLInfinity) ? IppPrimitives.NormDiffRel(pixelType, ptrImageA, pitchA, ptrImageB, pitchB, width, height, Int32.MaxValue) : Double.NaN;
            NormDiffL1       = methodsToUse.HasFlag(NormMethod.NormDiffL1)           ? IppPrimitives.NormDiff(pixelType, ptrImageA, pitchA, ptrImageB, pitchB, width, height, 1             ) : Double.NaN;
            NormDiffL2       = methodsToUse.HasFlag(NormMethod.NormDiffL2)           ? IppPrimitives.NormDiff(pixelType, ptrImageA, pitchA, ptrImageB, pitchB, width, height, 2             ) : Double.NaN;
            NormDiffLInf     = methodsToUse.HasFlag(NormMethod.NormDiffLInfinity)    ? IppPrimitives.NormDiff(pixelType, ptrImageA, pitchA, ptrImageB, pitchB, width, height, Int32.MaxValue) : Double.NaN;        
        }
    }
}
