/*
 * Replaces each output pixel with the grey value that occurs most often in a rectangular window
 * around it, for 8-bit, 16-bit and float grey images. Execute locks both images, settles the
 * number of histogram bins, and hands RunKernel a newly allocated ushort histogram together with
 * the MajorityFunc overload for the pixel type. Each MajorityFunc call handles one output line. It
 * fills the histogram from the first window, then slides right one column at a time, removing the
 * leftmost column, adding the new rightmost one and rescanning the bins for the most frequent
 * value. The same histogram array serves every line, so each call empties it again before
 * returning. GetBorder2d supplies a zero-filled margin of half the kernel on each side, so windows
 * at the image edge count zeros.
 */
using System;

using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

/**
 * Primitive computing the majority at each pixel
 */

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Implements a simple majority filter.
    /// </summary>
    public class Majority2d : FilterBase2d
    {
        /// <summary>
        /// Raw kernel sizes as set by the caller. They are read only through the getters below,
        /// which turn them into odd positive sizes.
        /// </summary>
        private int kernelSizeX;
        private int kernelSizeY;

        /// <summary>
        /// Gets or sets the kernel size in x direction.
        /// </summary>
        public int KernelSizeX
        {
            // Takes the absolute value and rounds an even value up to the next odd one, so the
            // window always has a centre pixel: 5 stays 5, 4 becomes 4 - (0 - 1) = 5, -3 becomes 3
            // and 0 becomes 1.
            get { int absKernelSize = Math.Abs(kernelSizeX);
                  return absKernelSize - ((absKernelSize % 2) - 1); }
            set { kernelSizeX = value; }
        }

        /// <summary>
        /// Gets or sets the kernel size in y direction.
        /// </summary>
        public int KernelSizeY
        {
            // Same odd rounding as KernelSizeX, so 6 becomes 7 and -2 becomes 3.
            get { int absKernelSize = Math.Abs(kernelSizeY);
                  return absKernelSize - ((absKernelSize % 2) - 1); }
            set { kernelSizeY = value; }
        }

        /// <summary>
        /// Gets or sets the range of grey values in the image (e.g., 256).
        /// </summary>
        public int GreyRange { get; set; }

        /// <summary>
        /// Run the primitive.
        /// </summary>
        public override void Execute()
        {
            // The lock covers both images for the whole run and is released when the using block
            // ends, also when filtering throws.
            using (var l = new ImageDataLock(new Image2d[] { Input, Output }))
            {
                // check grey range
                var greyRange = GreyRange;
                // A zero or negative GreyRange means the bin count is derived from the input: the
                // first statistics entry's maximum, truncated to int, plus one, so the brightest
                // value still has a bin. A maximum of 200 gives 201 bins. The property itself is
                // left unchanged.
                if (greyRange <= 0)
                {
                    greyRange = (int)Input.Statistics()[0].Maximum + 1;
                }

                // run it
                ExecuteOnData(Input.Data, Output.Data, greyRange);
            }
        }

        /// <summary>
        /// Execute kernel on the actual image data.
        /// </summary>
        /// <param name="inputData">Input image data.</param>
        /// <param name="outputData">Output image data.</param>
        /// <param name="greyRange">Grey range of the image.</param>
        public virtual unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData, int greyRange)
        {
            // Compares the input against the odd-rounded kernel sizes, so a kernel set to 4 on an
            // input 4 pixels wide throws, because it is used as 5.
            if ((inputData.TotalWidth < KernelSizeX) || (inputData.TotalHeight < KernelSizeY))
            {
                throw new ArgumentException("Kernel size too large");
            }

            SiteHelper.Message = "Majority 2d ...";
            // Every pixel type gets a ushort histogram with one bin per grey value. It is
            // allocated once per call and passed through RunKernel's extra arguments, where
            // MajorityFunc reads it back as list[0].
            switch (inputData.PixelType)
            {
                case PixelType.Gray8:
                    RunKernel(
                        inputData,
                        outputData,
                        new KernelByte(MajorityFunc),
                        new ushort[greyRange]);
                    break;
                case PixelType.Gray16:
                    RunKernel(
                        inputData,
                        outputData,
                        new KernelWord(MajorityFunc),
                        new ushort[greyRange]);
                    break;
                case PixelType.Gray32Float:
                    RunKernel(
                        inputData,
                        outputData,
                        new KernelFloat(MajorityFunc),
                        new ushort[greyRange]);
                    break;
                default:
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, inputData.PixelType);

            }
        }

        /// <summary>
        /// Checks if the primitive supports the given pixel type for input images.
        /// </summary>
        /// <returns>True if the primitive supports the given pixel type for input images.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray8 ||
                   pixelType == PixelType.Gray16 ||
                   pixelType == PixelType.Gray32Float;
        }

        /// <summary>
        ///  Get required image border
        /// </summary>
        /// <returns>The required width for the image border.</returns>
        public override Image2dBorder GetBorder2d()
        {
            // Half the odd kernel size, rounded down, on each side: a 5 wide kernel needs 2
            // columns on the left and 2 on the right. SetZero fills these border pixels with 0, so
            // windows at the image edge include zeros in their counts.
            Int32 borderLeft  = KernelSizeX / 2;
            Int32 borderRight = KernelSizeX / 2;
            Int32 borderUp    = KernelSizeY / 2;
            Int32 borderDown  = KernelSizeY / 2;

            return new Image2dBorder (borderLeft, borderUp, borderRight, borderDown, BorderMode.Zero);
        }

        /// <summary>
        /// The implementation for the Majority filter for byte images
        /// </summary>
        private static unsafe void MajorityFunc(byte*[] ppInp, byte* pOut, int xSize, int kx, int ky, params object[] list)
        {
            // Number of pixels in one window. The mode search stops once its running sum of counts
            // reaches this many, so bins above the highest value present are never read.
            Int32 numPixel = kx * ky;
            var  values    = (UInt16[])(list[0]);
            
            // Pinning keeps the histogram in place while Bin hands out raw pointers into it.
            fixed (UInt16* pValues = values)
            {
                // init
                for (int row = 0; row < ky; row++)
                {
                    // ppInp holds one pointer per kernel row, and columns 0 to kx-1 of these rows
                    // form the window for the first output pixel. The histogram must be all zero
                    // on entry for the counts to be right.
                    var pInp = ppInp[row];
                    for (int col = 0; col < kx; col++)
                    {
                        // Bin throws ArgumentOutOfRangeException for a value outside the grey
                        // range, so a GreyRange that is too small aborts the whole filter.
                        UInt16* value = Bin(pValues, values.Length, pInp[col]);
                        *value = (UInt16)(*value + 1);
                    }
                }

                // find value that appears most often
                // search over the first bin
                int p = 0;
                int j = 0;
                int m = 0;
                int n = 0;
                // Scans bins upwards from 0. The strict comparison keeps the first maximum, so
                // ties go to the lowest grey value. With a 3x3 window and counts 2, 4, 3 in bins 0
                // to 2, m becomes 2, then 4 with n = 1; bin 2 does not beat 4, p reaches 9 and the
                // loop ends with n = 1.
                while (p < numPixel)
                {
                    int v = values[j++];
                    p += v;
                    if (v > m)
                    {
                        m = v;
                        n = j - 1;
                    }
                }
                *pOut = (byte)(n);

                int i;
                // Each pass moves the window one column right, for output pixel i+1. Column i
                // leaves and column i+kx enters, so only 2*ky bins change instead of all kx*ky
                // pixels being recounted.
                for (i = 0; i < xSize - 1; i++)
                {
                     // scroll to next kernel window:
                     // Boundary cases
                     // 1. frame about to leave the iamge: need to treat last entries
                     for (int j1 = 0; j1 < ky; j1++)
                     {
                         var v = Bin(pValues, values.Length, ppInp[j1][i]);
                         *v = (UInt16)(*v - 1);
                         v = Bin(pValues, values.Length, ppInp[j1][i + kx]);
                         *v = (UInt16)(*v + 1);
                     }
                     // find value that appears most often
                     // search over the first bin
                     p = 0;
                     j = 0;
                     m = 0;
                     while (p < numPixel)
                     {
                         int v = values[j++];
                         p += v;
                         if (v > m)
                         {
                             m = v;
                             n = j - 1;
                         }
                     }
                     // Written one position ahead of i because output pixel 0 was written before
                     // the loop.
                     pOut[i+1] = (byte)(n);
                 }

                // up to the end of the line
                for (; i < xSize + kx - 1; i++)
                {
                    // 1. frame about to leave the iamge: need to treat last entries
                    for (int j1 = 0; j1 < ky; j1++)
                    {
                        // After the sliding loop the histogram still holds columns xSize-1 to
                        // xSize+kx-2. Removing them here returns every bin to zero, which the next
                        // line's call depends on because the same array is reused. For xSize 10
                        // and kx 3 this removes columns 9, 10 and 11.
                        var v = Bin(pValues, values.Length, ppInp[j1][i]);
                        *v = (UInt16)(*v - 1);
                    }
                }
            }
        }

        /// <summary>
        /// The implementation for the Majority filter for 16 bit integer images
        /// </summary>
        private static unsafe void MajorityFunc(UInt16*[] ppInp, UInt16* pOut, int xSize, int kx, int ky, params object[] list)
        {
            // Same sliding histogram as the byte version. 16-bit values index the bins directly,
            // so the grey range must exceed the largest value present.
            Int32 numPixel = kx * ky;
            var  values    = (UInt16[])(list[0]);
            
            fixed (UInt16* pValues = values)
            {
                // init
                for (int row = 0; row < ky; row++)
                {
                    var pInp = ppInp[row];
                    for (int col = 0; col < kx; col++)
                    {
                        UInt16* value = Bin(pValues, values.Length, pInp[col]);
                        *value = (UInt16)(*value + 1);
                    }
                }

                // find value that appears most often
                // search over the first bin
                int p = 0;
                int j = 0;
                int m = 0;
                int n = 0;
                while (p < numPixel)
                {
                    int v = values[j++];
                    p += v;
                    if (v > m)
                    {
                        m = v;
                        n = j - 1;
                    }
                }
               * pOut = (UInt16)(n);

                int i;
                for (i = 0; i < xSize - 1; i++)
                {
                     // scroll to next kernel window:
                     // Boundary cases
                     // 1. frame about to leave the iamge: need to treat last entries
                     for (int j1 = 0; j1 < ky; j1++)
                     {
                         var v = Bin(pValues, values.Length, ppInp[j1][i]);
                         *v = (UInt16)(*v - 1);
                         v = Bin(pValues, values.Length, ppInp[j1][i + kx]);
                         *v = (UInt16)(*v + 1);
                     }
                     // find value that appears most often
                     // search over the first bin
                     p = 0;
                     j = 0;
                     m = 0;
                     while (p < numPixel)
                     {
                         int v = values[j++];
                         p += v;
                         if (v > m)
                         {
                             m = v;
                             n = j - 1;
                         }
                     }
                     pOut[i+1] = (UInt16)(n);
                 }

                // up to the end of the line
                for (; i < xSize + kx - 1; i++)
                {
                    // 1. frame about to leave the iamge: need to treat last entries
                    for (int j1 = 0; j1 < ky; j1++)
                    {
                        var v = Bin(pValues, values.Length, ppInp[j1][i]);
                        *v = (UInt16)(*v - 1);
                    }
                }
            }
        }

        /// <summary>
        /// The implementation for the Majority filter for float images
        /// </summary>
        private static unsafe void MajorityFunc(float*[] ppInp, float* pOut, int xSize, int kx, int ky, params object[] list)
        {
            // Float pixels are counted by their truncated integer part through the float Bin
            // overload, so 3.2 and 3.9 share bin 3.
            Int32 numPixel = kx * ky;
            var  values    = (UInt16[])(list[0]);
            
            fixed (UInt16* pValues = values)
            {
                // init
                for (int row = 0; row < ky; row++)
                {
                    var pInp = ppInp[row];
                    for (int col = 0; col < kx; col++)
                    {
                        UInt16* value = Bin(pValues, values.Length, pInp[col]);
                        *value = (UInt16)(*value + 1);
                    }
                }

                // find value that appears most often
                // search over the first bin
                int p = 0;
                int j = 0;
                int m = 0;
                int n = 0;
                while (p < numPixel)
                {
                    int v = values[j++];
                    p += v;
                    if (v > m)
                    {
                        m = v;
                        n = j - 1;
                    }
                }
               * pOut = n;

                int i;
                for (i = 0; i < xSize - 1; i++)
                {
                     // scroll to next kernel window:
                     // Boundary cases
                     // 1. frame about to leave the iamge: need to treat last entries
                     for (int j1 = 0; j1 < ky; j1++)
                     {
                         var v = Bin(pValues, values.Length, ppInp[j1][i]);
                         *v = (UInt16)(*v - 1);
                         v = Bin(pValues, values.Length, ppInp[j1][i + kx]);
                         *v = (UInt16)(*v + 1);
                     }
                     // find value that appears most often
                     // search over the first bin
                     p = 0;
                     j = 0;
                     m = 0;
                     while (p < numPixel)
                     {
                         int v = values[j++];
                         p += v;
                         if (v > m)
                         {
                             m = v;
                             n = j - 1;
                         }
                     }
                     // The stored mode is a bin index, so the float output always holds a whole
                     // number.
                     pOut[i+1] = n;
                 }

                // up to the end of the line
                for (; i < xSize + kx - 1; i++)
                {
                    // 1. frame about to leave the iamge: need to treat last entries
                    for (int j1 = 0; j1 < ky; j1++)
                    {
                        var v = Bin(pValues, values.Length, ppInp[j1][i]);
                        *v = (UInt16)(*v - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the histogram bin of an integer grey value.
        /// </summary>
        private static unsafe UInt16* Bin(UInt16* pValues, int binCount, int greyValue)
        {
            // Valid indices are 0 to binCount-1; with 256 bins, a value of 256 throws.
            if (greyValue < 0 || greyValue >= binCount)
            {
                throw new ArgumentOutOfRangeException("greyValue", "Grey value outside the grey range");
            }
            return pValues + greyValue;
        }

        /// <summary>
        /// Gets the histogram bin of a float grey value.
        /// </summary>
        private static unsafe UInt16* Bin(UInt16* pValues, int binCount, float greyValue)
        {
            // Accepts values above -1 and below binCount, and the cast then truncates toward zero:
            // -0.5 lands in bin 0, and 255.9 lands in bin 255 when binCount is 256. NaN fails both
            // comparisons and throws.
            if (!(greyValue > -1.0f && greyValue < (double)binCount))
            {
                throw new ArgumentOutOfRangeException("greyValue", "Grey value outside the grey range");
            }
            return pValues + (int)greyValue;
        }
    }
}
