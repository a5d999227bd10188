/*
 * Fills, scans, rescales and copies raw pixel buffers, reached through pointers or pinned byte
 * arrays, for the gray, BGR, BGRA, float and complex pixel types. The public Fill overloads all
 * end in the float red/green/blue dispatcher, which hands each pixel type to a private FillXXX
 * writer; a writer uses a byte-wise memset when every byte of the pattern is equal. GetMinMax
 * copies a region of an accessor into a Gray32Float or Bgr96Float buffer and scans it with
 * GetPixelsMinMax, while ScalePixels reads such float buffers and writes them with offset and
 * factor into a target type. The CopyPixels overloads all end in the pointer version with a
 * cancellation token, which clips both rectangles, scales by nearest neighbour and converts each
 * pixel through ReadPixel, an optional component and mapping step, and WritePixel. All members are
 * static and keep no state between calls; they change only the caller's buffers and ref arrays.
 */
using System;
using System.Windows;

using Zenlelio.Micro.Win32;
using System.Threading;

namespace CyriTix
{
    /// <summary>
    /// provides helper methods, for copying, scaling, rotating image data of different types
    /// </summary>
    public partial class PixelConverter
    {
        #region interne FillXXX methods

        /// <summary>
        /// Components are truncated to ushort. When all three are zero every byte is zero, so a
        /// memset is used. Otherwise size is a byte count and size / 6 whole pixels are written; 20
        /// bytes give 3 pixels, and the last 2 bytes keep their values.
        /// </summary>
        private static unsafe void FillBgr48(IntPtr buffer, int size, float r, float g, float b)
        {
            ushort blueShort = (ushort)b;
            ushort greenShort = (ushort)g;
            ushort redShort = (ushort)r;
            if (blueShort == 0 && greenShort == 0 && redShort == 0)
            {
                FillByte(buffer, size, 0);
                return;
            }

            Bgr48Pixel* lPtr = (Bgr48Pixel*)buffer.ToPointer();
            Bgr48Pixel p = new Bgr48Pixel(blueShort, greenShort, redShort);
            int uSize = size / 6;
            for (int i = 0; i < uSize; ++i)
                lPtr[i] = p;
        }


        private static unsafe void FillGray64ComplexFloat(IntPtr buffer, int size, float re, float im)
        {
            // There is no zero shortcut here. size / 8 copies of the re/im pair are written, and
            // any bytes past the last multiple of 8 are left as they are.
            Gray64ComplexFloatPixel* lPtr = (Gray64ComplexFloatPixel*)buffer.ToPointer();

            Gray64ComplexFloatPixel p = new Gray64ComplexFloatPixel(re, im);
            int uSize = size / 8;
            for (int i = 0; i < uSize; ++i)
                lPtr[i] = p;
        }

        private static unsafe void FillBgr192ComplexFloat(IntPtr buffer, int size, float rr, float ir, float rg, float ig, float rb, float ib)
        {
            Bgr192ComplexFloatPixel* lPtr = (Bgr192ComplexFloatPixel*)buffer.ToPointer();
            // The constructor takes blue first. The memory order is therefore blue, green, red,
            // each as real then imaginary part, which is the layout ReadPixel reads for
            // Bgr192ComplexFloat.
            Bgr192ComplexFloatPixel p = new Bgr192ComplexFloatPixel(rb, ib, rg, ig, rr, ir);
            int uSize = size / 24;
            for (int i = 0; i < uSize; ++i)
                lPtr[i] = p;
        }

        private static unsafe void FillGray16(IntPtr buffer, int size, float r, float g, float b)
        {
            //ushort average gray value
            ushort shortColor = (ushort)((r + g + b) / 3);

            // A zero gray value means every byte is zero, so the memset path is enough.
            if (shortColor == 0)
            {
                FillByte(buffer, size, 0);
                return;
            }

            // The work is done in two passes. 64-bit words holding four copies fill most of the
            // buffer, then single ushorts fill the rest. With size 22 there are 11 values: 2
            // ulongs cover values 0..7 and the second loop writes 8..10.
            int uSize = size / (sizeof(short)) ; //bytesize  = size / 2 --> ushort-sizes = size/2

            int usuSize = size / (sizeof(long)) ; //ulongsize  = size / 8 --> 
            // The value goes into the low and next 16 bits, and the next line copies that 32-bit
            // half into the upper half, giving four identical ushorts per ulong.
            ulong fill = (ulong)shortColor << 16 | shortColor;
            fill |= fill << 32;

            ulong* uPtr = (ulong*)buffer.ToPointer();
            for (int i = 0; i < usuSize; ++i)
                uPtr[i] = fill;

            ushort* lPtr = (ushort*)buffer.ToPointer();
            // usuSize * 8 / 2 is the index of the first ushort that the ulong pass did not cover.
            for (int i = usuSize * 8 / sizeof(short); i < uSize; ++i)
                lPtr[i] = shortColor;
        }

        /// <summary>
        /// four repeated pixels, used to fill a buffer in larger blocks
        /// </summary>
        private struct FourBgr24Pixel
        {
            public Bgr24Pixel P1;
            public Bgr24Pixel P2;
            public Bgr24Pixel P3;
            public Bgr24Pixel P4;
            /// <summary>
            /// Each component is truncated to a byte and all four pixels are equal, so one
            /// assignment of this struct stores four pixels at once.
            /// </summary>
            public FourBgr24Pixel(float red, float green, float blue)
            {
                P1.Red = P2.Red = P3.Red = P4.Red = (byte)red;
                P1.Green = P2.Green = P3.Green = P4.Green = (byte)green;
                P1.Blue = P2.Blue = P3.Blue = P4.Blue = (byte)blue;
            }
        }

        private static unsafe void FillBgr24(IntPtr buffer, int size, float r, float g, float b)
        {
            byte blueShort = (byte)b;
            byte greenShort = (byte)g;
            byte redShort = (byte)r;
            // Equal components make every byte of the pattern the same value, so black, white and
            // every gray level go through memset.
            if (blueShort == greenShort && greenShort == redShort)
            {
                FillByte(buffer, size, blueShort);
                return;
            }

            // Number of whole four-pixel blocks. With 30 bytes there are 10 pixels, so 2 blocks
            // cover pixels 0..7.
            int uSize = size / 3 / 4;
            FourBgr24Pixel fillPixel = new FourBgr24Pixel(redShort, greenShort, blueShort);
            FourBgr24Pixel* lPtr = (FourBgr24Pixel*)buffer.ToPointer();
            for (int i = 0; i < uSize; i++)
                lPtr[i] = fillPixel;

            Bgr24Pixel* slPtr = (Bgr24Pixel*)buffer.ToPointer();
            int allsize = size / 3;
            // The tail loop writes the pixels after the last whole block, pixels 8 and 9 in the
            // 30-byte example.
            int fillFrom = uSize * 4;
            for (int i = fillFrom; i < allsize; i++)
                slPtr[i] = fillPixel.P1;
        }

        /// <summary>
        /// Components are truncated to bytes. All three zero takes the memset path; otherwise size
        /// / 4 pixels are written from one Bgra32Pixel value.
        /// </summary>
        private static unsafe void FillBgra32(IntPtr buffer, int size, float r, float g, float b)
        {
            byte blueShort = (byte)b;
            byte greenShort = (byte)g;
            byte redShort = (byte)r;
            if (blueShort == 0 && greenShort == 0 && redShort == 0)
            {
                FillByte(buffer, size, 0);
                return;
            }

            Bgra32Pixel p = new Bgra32Pixel(blueShort, greenShort, redShort);
            Bgra32Pixel* lPtr = (Bgra32Pixel*)buffer.ToPointer();
            int uSize = size / 4;
            for (int i = 0; i < uSize; ++i)
                lPtr[i] = p;
        }

        private static unsafe void FillGray32Float(IntPtr buffer, int size, float r, float g, float b)
        {
            // The mean is not truncated here.
            float gr = (float)(r + g + b) / 3;
            // Only an exact 0.0f takes the memset path, because an all-zero 4-byte pattern is
            // +0.0f in IEEE 754.
            if (gr == 0.0f)
            {
                FillByte(buffer, size, 0);
                return;
            }

            float* lPtr = (float*)buffer.ToPointer();
            int tmp = size / 4;
            for (int i = 0; i < tmp; ++i)
                lPtr[i] = gr;
        }

        private static unsafe void FillBgr96Float(IntPtr buffer, int size, float r, float g, float b)
        {
            Bgr96FloatPixel* lPtr = (Bgr96FloatPixel*)buffer.ToPointer();
            // The constructor takes blue first, matching the blue, green, red float order that
            // ReadPixel and GetPixelsMinMax use. There is no zero shortcut.
            Bgr96FloatPixel p = new Bgr96FloatPixel(b, g, r);
            int tmp = size / 12;
            for (int i = 0; i < tmp; ++i)
                lPtr[i] = p;
        }

        #endregion

        /// <param name="sourceBuffer">Start Adress in the Source Buffer</param>
        /// <param name="size">Total Size of ImageData</param>
        /// <param name="imagePixelType">Needed PixelType, cause the conversion is linear</param>
        public unsafe static void GetPixelsMinMax(IntPtr sourceBuffer, int size, PixelType imagePixelType, ref float[] min, ref float[] max)
        {
            // The loops treat size as a pixel count: each iteration reads one pixel, and three
            // components for the colour types, which is why GetMinMax passes buffer.Length / 3 for
            // Bgr96Float. min and max are only lowered or raised, never reset. Callers must seed
            // them, as GetMinMax does with float.MaxValue and float.MinValue, and repeated calls
            // accumulate. Index 0 is the first component in memory, which is blue for the BGR
            // types. Pixel types without a case leave both arrays unchanged.
            IntPtr sourcePtr = sourceBuffer;

            switch (imagePixelType)
            {
                case PixelType.Bgr24:
                    {
                        // j walks the bytes, advancing three per pixel while i counts pixels.
                        for (int i = 0, j = 0; i < size; i++)
                        {
                            byte p8 = ((byte*)sourcePtr)[j++];
                            if (p8 < min[0])
                                min[0] = p8;
                            if (p8 > max[0])
                                max[0] = p8;
                            p8 = ((byte*)sourcePtr)[j++];
                            if (p8 < min[1])
                                min[1] = p8;
                            if (p8 > max[1])
                                max[1] = p8;
                            p8 = ((byte*)sourcePtr)[j++];
                            if (p8 < min[2])
                                min[2] = p8;
                            if (p8 > max[2])
                                max[2] = p8;
                        }
                        break;
                    }
                case PixelType.Gray8:
                    {
                        for (int i = 0; i < size; i++)
                        {
                            byte p = ((byte*)sourcePtr)[i];
                            if (p < min[0])
                                min[0] = p;
                            if (p > max[0])
                                max[0] = p;
                        }
                        break;
                    }
                case PixelType.Bgr48:
                    {
                        for (int i = 0, j = 0; i < size; i++)
                        {
                            // The 16-bit word at j is read as unsigned, so values up to 65535
                            // compare correctly.
                            ushort p16bit = *(ushort*)(((short*)sourcePtr) + j++);
                            if (p16bit < min[0])
                                min[0] = p16bit;
                            if (p16bit > max[0])
                                max[0] = p16bit;
                            p16bit = *(ushort*)(((short*)sourcePtr) + j++);
                            if (p16bit < min[1])
                                min[1] = p16bit;
                            if (p16bit > max[1])
                                max[1] = p16bit;
                            p16bit = *(ushort*)(((short*)sourcePtr) + j++);
                            if (p16bit < min[2])
                                min[2] = p16bit;
                            if (p16bit > max[2])
                                max[2] = p16bit;
                        }
                        break;
                    }
                case PixelType.Gray16:
                    {
                        for (int i = 0; i < size; i++)
                        {
                            ushort p16bit = *(ushort*)(((short*)sourcePtr) + i);
                            if (p16bit < min[0])
                                min[0] = p16bit;
                            if (p16bit > max[0])
                                max[0] = p16bit;
                        }
                        break;
                    }
                case PixelType.Bgr96Float:
                    {
                        for (int i = 0, j = 0; i < size; i++)
                        {
                            // The 32-bit word is reinterpreted as a float, not converted from an
                            // integer.
                            float p32bit = *(float*)(((int*)sourcePtr) + j++);
                            if (p32bit < min[0])
                                min[0] = p32bit;
                            if (p32bit > max[0])
                                max[0] = p32bit;
                            p32bit = *(float*)(((int*)sourcePtr) + j++);
                            if (p32bit < min[1])
                                min[1] = p32bit;
                            if (p32bit > max[1])
                                max[1] = p32bit;
                            p32bit = *(float*)(((int*)sourcePtr) + j++);
                            if (p32bit < min[2])
                                min[2] = p32bit;
                            if (p32bit > max[2])
                                max[2] = p32bit;
                        }
                        break;
                    }
                case PixelType.Gray32Float:
                    {
                        for (int i = 0; i < size; i++)
                        {
                            float p32bit = *(float*)(((int*)sourcePtr) + i);
                            if (p32bit < min[0])
                                min[0] = p32bit;
                            if (p32bit > max[0])
                                max[0] = p32bit;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// The source is always read as floats, one per component, whatever imagePixelType is.
        /// imagePixelType only chooses the destination layout. The colour types are forwarded to
        /// the per-channel overload with the same factor and offset for every channel. Pixel types
        /// without a case write nothing.
        /// </summary>
        public unsafe static void ScalePixels(IntPtr sourceBuffer, IntPtr destinationBuffer, int size, PixelType imagePixelType, float factor, float offset)
        {
            IntPtr sourcePtr = sourceBuffer;
            IntPtr destTmpPtr = destinationBuffer;

            switch (imagePixelType)
            {
                case PixelType.Bgr24:
                    {
                        ScalePixels(sourceBuffer, destinationBuffer, size, imagePixelType, factor, offset, factor, offset, factor, offset);
                        break;
                    }
                case PixelType.Gray8:
                    {
                        for (int i = 0; i < size; i++)
                        {
                            // The offset is added before the factor is applied. Adding 0.5 before
                            // the clamp and the truncating cast rounds to nearest: a value of 3.86
                            // with offset 1 and factor 10 gives 49.1 and is stored as 49. The
                            // clamp also keeps out-of-range results from reaching the byte cast.
                            float f = ((*(float*)(((int*)sourcePtr) + i)) + offset) * factor + 0.5f;
                            ((byte*)destTmpPtr)[i] = (byte)(f < 255f ? (f > 0 ? f : 0) : 255);
                        }
                        break;
                    }
                case PixelType.Bgr48:
                    {
                        ScalePixels(sourceBuffer, destinationBuffer, size, imagePixelType, factor, offset, factor, offset, factor, offset);
                        break;
                    }
                case PixelType.Gray16:
                    {
                        for (int i = 0; i < size; i++)
                        {
                            // The same rounding and clamping is used with the 16-bit limit, 65535.
                            float f = ((*(float*)(((int*)sourcePtr) + i)) + offset) * factor + 0.5f;
                            *(ushort*)(((short*)destTmpPtr) + i) = (ushort)(f < 65535f ? (f > 0 ? f : 0) : 65535f);
                        }
                        break;
                    }
                case PixelType.Bgr96Float:
                    {
                        ScalePixels(sourceBuffer, destinationBuffer, size, imagePixelType, factor, offset, factor, offset, factor, offset);
                        break;
                    }
                case PixelType.Gray32Float:
                    {
                        // A float destination gets the scaled value with no rounding and no clamp.
                        for (int i = 0; i < size; i++)
                        {
                            ((float*)destinationBuffer.ToPointer())[i] = (*(float*)(((int*)sourcePtr) + i) + offset) * factor;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// j counts components in both buffers, so the k-th source float becomes the k-th
        /// destination component. The first component of each pixel uses the blue factor and
        /// offset. size is a pixel count, and any type other than the three colour types throws.
        /// </summary>
        public unsafe static void ScalePixels(IntPtr sourceBuffer, IntPtr destinationBuffer, int size, PixelType imagePixelType, float factorRed, float offsetRed, float factorGreen, float offsetGreen, float factorBlue, float offsetBlue)
        {
            IntPtr dest = destinationBuffer;
            IntPtr src = sourceBuffer;

            switch (imagePixelType)
            {
                case PixelType.Bgr24:
                    {
                        for (int i = 0, j = 0; i < size; i++)
                        {
                            // (v + offsetBlue) * factorBlue + 0.5 is clamped to 0..255 and
                            // truncated, which rounds to nearest byte.
                            float f = ((*(float*)(((int*)src) + j)) + offsetBlue) * factorBlue + 0.5f;
                            ((byte*)dest)[j++] = (byte)(f < 255f ? (f > 0 ? f : 0) : 255);
                            f = ((*(float*)(((int*)src) + j)) + offsetGreen) * factorGreen + 0.5f;
                            ((byte*)dest)[j++] = (byte)(f < 255f ? (f > 0 ? f : 0) : 255);
                            f = ((*(float*)(((int*)src) + j)) + offsetRed) * factorRed + 0.5f;
                            ((byte*)dest)[j++] = (byte)(f < 255f ? (f > 0 ? f : 0) : 255);
                        }
                        break;
                    }
                case PixelType.Bgr48:
                    {
                        for (int i = 0, j = 0; i < size; i++)
                        {
                            float f = ((*(float*)(((int*)src) + j)) + offsetBlue) * factorBlue + 0.5f;
                            *(ushort*)(((short*)dest) + j++) = (ushort)(f < 65535f ? (f > 0 ? f : 0) : 65535f);
                            f = ((*(float*)(((int*)src) + j)) + offsetGreen) * factorGreen + 0.5f;
                            *(ushort*)(((short*)dest) + j++) = (ushort)(f < 65535f ? (f > 0 ? f : 0) : 65535f);
                            f = ((*(float*)(((int*)src) + j)) + offsetRed) * factorRed + 0.5f;
                            *(ushort*)(((short*)dest) + j++) = (ushort)(f < 65535f ? (f > 0 ? f : 0) : 65535f);
                        }

                        break;
                    }
                case PixelType.Bgr96Float:
                    {
                        for (int i = 0, j = 0; i < size; i++)
                        {
                            // Float output is neither rounded nor clamped.
                            float f = ((*(float*)(((int*)src) + j)) + offsetBlue) * factorBlue;
                            ((float*)dest)[j++] = f;
                            f = ((*(float*)(((int*)src) + j)) + offsetGreen) * factorGreen;
                            ((float*)dest)[j++] = f;
                            f = ((*(float*)(((int*)src) + j)) + offsetRed) * factorRed;
                            ((float*)dest)[j++] = f;
                        }
                        break;
                    }
                default: throw new ArgumentException("Only RGB Pixeltypes are allowed");
            }
        }

        public static void GetMinMax(ImageDocument imageDocument, System.Windows.Int32Rect rect, out float minVal, out float maxVal)
        {
            // Each accessor that Split2d returns is scanned on its own and the results are
            // combined. With an empty collection the method returns float.MaxValue as minimum and
            // float.MinValue as maximum.
            ImageAccessorCollection accList = imageDocument.CreateAccessor().Split2d();
            float min = float.MaxValue, max = float.MinValue;
            for (int acc = 0; acc < accList.Count; acc++)
            {
                float tempMax, tempMin;
                GetMinMax(accList[acc], rect, out tempMin, out tempMax);
                max = Math.Max(tempMax, max);
                min = Math.Min(tempMin, min);
            }
            minVal = min;
            maxVal = max;
        }
        public static unsafe void GetMinMax(ImageAccessor imageAccessor, System.Windows.Int32Rect rect, out float minVal, out float maxVal)
        {
            if (!imageAccessor.PixelType.GetIsColor())
            {
                // Gray sources are converted to Gray32Float, so integer and float gray images are
                // scanned the same way.
                int bpp = (PixelHelper.GetBytesPerPixel(PixelType.Gray32Float));
                int lineBytes = rect.Width * bpp;
                // The buffer holds one float per pixel of rect.
                float[] buffer = new float[rect.Width * rect.Height];
                float[] min = new float[] { float.MaxValue };
                float[] max = new float[] { float.MinValue };
                // Pinning keeps the array in place while the copy and the scan use its raw
                // address.
                fixed (float* lpBuffer = buffer)
                {
                    imageAccessor.CopyPixelsToBuffer(imageAccessor.Bounds, Int32Rect.Empty, (IntPtr)lpBuffer, buffer.Length * bpp, lineBytes, PixelType.Gray32Float, rect, Int32Rect.Empty, null, BoundsOrigin.Absolute);
                    // buffer.Length is the pixel count here because there is one float per pixel.
                    GetPixelsMinMax((IntPtr)lpBuffer, buffer.Length, PixelType.Gray32Float, ref min, ref max);
                }
                maxVal = max[0];
                minVal = min[0];
                return;
            }
            else
            {
                int bpp = (PixelHelper.GetBytesPerPixel(PixelType.Bgr96Float));
                int lineBytes = rect.Width * bpp;
                // Colour sources are converted to Bgr96Float, three floats per pixel.
                float[] buffer = new float[rect.Width * rect.Height * 3];
                float[] min = new float[] { float.MaxValue, float.MaxValue, float.MaxValue };
                float[] max = new float[] { float.MinValue, float.MinValue, float.MinValue };
                fixed (float* lpBuffer = buffer)
                {
                    imageAccessor.CopyPixelsToBuffer(imageAccessor.Bounds, Int32Rect.Empty, (IntPtr)lpBuffer, buffer.Length * bpp, lineBytes, PixelType.Bgr96Float, rect, Int32Rect.Empty, null, BoundsOrigin.Absolute);
                    GetPixelsMinMax((IntPtr)lpBuffer, buffer.Length / 3, PixelType.Bgr96Float, ref min, ref max);
                }
                // The three channel ranges are merged into one range, so the result spans every
                // channel.
                maxVal = Math.Max(Math.Max(max[0], max[1]), max[2]);
                minVal = Math.Min(Math.Min(min[0], min[1]), min[2]);
                return;
            }
        }

        /// <summary>
        /// Each output row i takes input row (int)(i * heightIn / heightOut) + ystart, clamped to
        /// the range of linesIn. The row pointer is then moved xstart * pixelsize bytes to the
        /// right. With heightIn 100 and heightOut 40 the factor is 2.5, so output row 3 reads input
        /// row 7 + ystart.
        /// </summary>
        unsafe public static IntPtr[] GetLinePtrTable(IntPtr[] linesIn, int ystart, int xstart, int pixelsize, int heightIn, int heightOut)
        {
            IntPtr[] destLinesPtrs = new IntPtr[heightOut];
            float factorY = (float)heightIn / heightOut;
            int upperLeftPixel = (xstart * pixelsize);
            int maxLineRect = linesIn.Length;
            for (int i = 0; i < heightOut; i++)
            {
                int sIndex;
                // Equal heights take the index directly, with no float product that could round.
                if (heightIn == heightOut)
                    sIndex = i + ystart;
                else
                    sIndex = ((int)(i * factorY)) + ystart;
                if (sIndex < 0)
                    sIndex = 0;
                // Rows past the end repeat the last input row.
                if (sIndex >= maxLineRect)
                    sIndex = maxLineRect - 1;
                // This test fails only when linesIn is empty: the clamp then sets -1, and those
                // entries stay IntPtr.Zero.
                if (sIndex >= 0)
                    destLinesPtrs[i] = (upperLeftPixel == 0 ? linesIn[sIndex] : new IntPtr(((byte*)linesIn[sIndex].ToPointer() + (upperLeftPixel))));
            }
            return destLinesPtrs;
        }

        /// <summary>
        /// Nearest-lower column mapping. With xstart 0, widthIn 10 and widthOut 4 the factor is 2.5
        /// and the table is 0, 2, 5, 7. The clamp is against widthIn - 1, xstart included. widthOut
        /// 0 gives an empty table.
        /// </summary>
        public static int[] GetPixelIndexTable(int xstart, int widthIn, int widthOut)
        {
            float factorx = (float)widthIn / widthOut;
            int[] pixelindex = new int[widthOut];
            for (int i = 0; i < widthOut; i++)
            {
                int index = (int)(i * factorx) + xstart;
                if (index < 0)
                    index = 0;
                if (index >= widthIn)
                    index = widthIn - 1;
                pixelindex[i] = index;
            }
            return pixelindex;
        }

        public static void CopyPixels(byte[] sourceArray, int sourceOffset, int sourceStride, System.Windows.Int32Rect sourceRect, PixelType sourcePixelType, System.Windows.Int32Rect sourceClipRect, byte[] destinationArray, int destinationOffset, int destinationStride, System.Windows.Int32Rect destinationRect, PixelType destinationPixelType, System.Windows.Int32Rect destinationClipRect, CyriTix.DataMapping dataMapping)
        {
            CopyPixels(sourceArray, sourceOffset, sourceStride, sourceRect, sourcePixelType, sourceClipRect, destinationArray, destinationOffset, destinationStride, destinationRect, destinationPixelType, destinationClipRect, dataMapping, CancellationToken.None);
        }
        public unsafe static void CopyPixels(byte[] sourceArray, int sourceOffset, int sourceStride, System.Windows.Int32Rect sourceRect, PixelType sourcePixelType, System.Windows.Int32Rect sourceClipRect, byte[] destinationArray, int destinationOffset, int destinationStride, System.Windows.Int32Rect destinationRect, PixelType destinationPixelType, System.Windows.Int32Rect destinationClipRect, CyriTix.DataMapping dataMapping, CancellationToken cancel)
        {
            // Both arrays are pinned for the whole copy. The offsets are byte offsets added before
            // stride and rectangle positions apply.
            fixed (byte* srcPtr = sourceArray, destPtr = destinationArray)
            {
                IntPtr pSource = new IntPtr(srcPtr + sourceOffset);
                IntPtr pDest = new IntPtr(destPtr + destinationOffset);
                PixelConverter.CopyPixels(pSource, sourceStride, sourceRect, sourcePixelType, sourceClipRect, pDest, destinationStride, destinationRect, destinationPixelType, destinationClipRect, dataMapping, cancel);
            }
        }

        /// <summary>
        /// Copies without a data mapping.
        /// </summary>
        public static void CopyPixels(IntPtr sourceBuffer, int sourceStride, System.Windows.Int32Rect sourceRect, PixelType sourcePixelType, System.Windows.Int32Rect sourceClipRect, IntPtr destinationBuffer, int destinationStride, System.Windows.Int32Rect destinationRect, PixelType destinationPixelType, System.Windows.Int32Rect destinationClipRect)
        {
            CopyPixels(sourceBuffer, sourceStride, sourceRect, sourcePixelType, sourceClipRect, destinationBuffer, destinationStride, destinationRect, destinationPixelType, destinationClipRect, null, CancellationToken.None);
        }

        public static void CopyPixels(IntPtr sourceBuffer, int sourceStride, System.Windows.Int32Rect sourceRect, PixelType sourcePixelType, System.Windows.Int32Rect sourceClipRect, IntPtr destinationBuffer, int destinationStride, System.Windows.Int32Rect destinationRect, PixelType destinationPixelType, System.Windows.Int32Rect destinationClipRect, CyriTix.DataMapping dataMapping)
        {
            CopyPixels(sourceBuffer, sourceStride, sourceRect, sourcePixelType, sourceClipRect, destinationBuffer, destinationStride, destinationRect, destinationPixelType, destinationClipRect, dataMapping, CancellationToken.None);
        }

        /// <summary>
        /// Copies sourceRect of the source buffer into destinationRect of the destination buffer,
        /// converting the pixel type and scaling by nearest neighbour where the two sizes differ.
        /// Both rectangles are pixel positions from the start of their buffer. Only source pixels
        /// inside sourceClipRect are read and only destination pixels inside destinationClipRect
        /// are written (Int32Rect.Empty: no clipping); the other destination pixels keep their
        /// values. An empty rectangle takes the other one. A data mapping's PixelComponent (0..2)
        /// takes that component of a colour source; a mapping with other than the default window maps
        /// each component through its window and gamma onto the full range of the destination type.
        /// </summary>
        public unsafe static void CopyPixels(IntPtr sourceBuffer, int sourceStride, System.Windows.Int32Rect sourceRect, PixelType sourcePixelType, System.Windows.Int32Rect sourceClipRect, IntPtr destinationBuffer, int destinationStride, System.Windows.Int32Rect destinationRect, PixelType destinationPixelType, System.Windows.Int32Rect destinationClipRect, CyriTix.DataMapping dataMapping, CancellationToken cancel)
        {
            if (sourceRect.IsEmpty)
            {
                sourceRect = destinationRect;
            }
            if (destinationRect.IsEmpty)
            {
                destinationRect = sourceRect;
            }
            // If both rectangles were empty, the swap above leaves them empty and nothing is done.
            // Zero or negative sizes also return without writing.
            if (sourceRect.IsEmpty || sourceRect.Width <= 0 || sourceRect.Height <= 0 || destinationRect.Width <= 0 || destinationRect.Height <= 0)
            {
                return;
            }

            // The destination pixels to write: destinationRect within destinationClipRect.
            int x0 = destinationRect.X, y0 = destinationRect.Y;
            int x1 = x0 + destinationRect.Width, y1 = y0 + destinationRect.Height;
            // The destination clip intersects the target area. The result may be empty, which the
            // next test handles.
            if (!destinationClipRect.IsEmpty)
            {
                x0 = Math.Max(x0, destinationClipRect.X);
                y0 = Math.Max(y0, destinationClipRect.Y);
                x1 = Math.Min(x1, destinationClipRect.X + destinationClipRect.Width);
                y1 = Math.Min(y1, destinationClipRect.Y + destinationClipRect.Height);
            }
            if (x0 >= x1 || y0 >= y1)
            {
                return;
            }

            // The source pixels that may be read: sourceRect within sourceClipRect.
            int sx0 = sourceRect.X, sy0 = sourceRect.Y;
            int sx1 = sx0 + sourceRect.Width, sy1 = sy0 + sourceRect.Height;
            // There is no early return for the source clip. An empty intersection marks every
            // column -1 below, so nothing is written.
            if (!sourceClipRect.IsEmpty)
            {
                sx0 = Math.Max(sx0, sourceClipRect.X);
                sy0 = Math.Max(sy0, sourceClipRect.Y);
                sx1 = Math.Min(sx1, sourceClipRect.X + sourceClipRect.Width);
                sy1 = Math.Min(sy1, sourceClipRect.Y + sourceClipRect.Height);
            }

            int sourceBpp = PixelHelper.GetBytesPerPixel(sourcePixelType);
            int destinationBpp = PixelHelper.GetBytesPerPixel(destinationPixelType);

            // Source column of each destination column; -1 where it lies outside the source clip.
            int width = x1 - x0;
            int[] columns = new int[width];
            for (int i = 0; i < width; i++)
            {
                // Nearest neighbour by truncating the proportional position. The long keeps the
                // product from overflowing. With a source rect of width 100 at X 0 and a
                // destination rect of width 50 at X 10, destination column 13 reads source column
                // (13 - 10) * 100 / 50 = 6.
                int sx = sourceRect.X + (int)((long)(x0 + i - destinationRect.X) * sourceRect.Width / destinationRect.Width);
                columns[i] = (sx >= sx0 && sx < sx1) ? sx : -1;
            }

            // A mapping may only select a colour component (PixelComponent, as the processing
            // functions' component extractors hand it): its window applies unless it is the default one.
            int component = dataMapping != null && dataMapping.PixelComponent >= 0 && dataMapping.PixelComponent < 3 ? dataMapping.PixelComponent : -1;
            // The component is captured before a default-window mapping is dropped. This order
            // lets a component selection take effect even when the window itself leaves values
            // unchanged.
            if (dataMapping != null && IsDefaultWindow(dataMapping))
            {
                dataMapping = null;
            }
            // A plain copy needs identical types and no value step, so the pixel bytes can be
            // moved unchanged.
            bool plainCopy = sourcePixelType == destinationPixelType && dataMapping == null && component < 0;
            bool unscaledX = sourceRect.Width == destinationRect.Width;
            // The lookup is built once per call for integer sources, so each pixel costs an array
            // index instead of a mapping and Pow evaluation.
            double[] lookup = dataMapping != null ? GetMappingLookup(dataMapping, sourcePixelType) : null;
            // Mapped values are 0..1. Integer destinations stretch them to their full range, and
            // float destinations keep 0..1.
            double destinationMaximum = PixelHelper.GetIsInteger(destinationPixelType) ? PixelHelper.GetMaxValue(destinationPixelType) : 1.0;
            // One six-value scratch area serves every pixel. It is allocated outside the loops so
            // the stack does not grow per pixel.
            double* value = stackalloc double[6];
            // Between 8 and 16 bit integer components the high byte is kept, as the pixel
            // structures convert (Gray16Pixel.ToGray8Pixel, Gray8Pixel.ToGray16Pixel).
            int depthShift = 0;
            // Only the sign of depthShift is used. It is 8 for 8 to 16 bit, -8 for 16 to 8 bit,
            // and 0 for equal depths or when a float type is involved.
            if (PixelHelper.GetIsInteger(sourcePixelType) && PixelHelper.GetIsInteger(destinationPixelType))
            {
                depthShift = PixelHelper.GetComponentBitCount(destinationPixelType) - PixelHelper.GetComponentBitCount(sourcePixelType);
            }

            for (int y = y0; y < y1; y++)
            {
                // Cancellation is checked once per row. A cancelled copy returns with the rows
                // already written left in the destination.
                if (cancel.IsCancellationRequested)
                {
                    return;
                }
                // Rows use the same truncating proportional mapping as the columns.
                int sy = sourceRect.Y + (int)((long)(y - destinationRect.Y) * sourceRect.Height / destinationRect.Height);
                // A destination row whose source row lies outside the source clip is skipped and
                // keeps its old content.
                if (sy < sy0 || sy >= sy1)
                {
                    continue;
                }
                // The long multiplication keeps large strides times row numbers from overflowing.
                byte* sourceLine = (byte*)sourceBuffer.ToPointer() + (long)sy * sourceStride;
                byte* destinationLine = (byte*)destinationBuffer.ToPointer() + (long)y * destinationStride;

                // When unscaled, the source columns are consecutive and the source clip is one
                // contiguous range. If both end columns lie inside it, every column does, so the
                // whole row is one block move.
                if (plainCopy && unscaledX && columns[0] >= 0 && columns[width - 1] >= 0)
                {
                    long bytes = (long)width * sourceBpp;
                    // plainCopy implies equal types, so sourceBpp equals destinationBpp and one
                    // byte count fits both sides.
                    Buffer.MemoryCopy(sourceLine + (long)columns[0] * sourceBpp, destinationLine + (long)x0 * destinationBpp, bytes, bytes);
                    continue;
                }

                for (int i = 0; i < width; i++)
                {
                    int sx = columns[i];
                    if (sx < 0)
                    {
                        continue;
                    }
                    byte* source = sourceLine + (long)sx * sourceBpp;
                    byte* destination = destinationLine + (long)(x0 + i) * destinationBpp;
                    // A scaled plain copy duplicates the raw bytes of the chosen source pixel.
                    if (plainCopy)
                    {
                        for (int b = 0; b < sourceBpp; b++)
                        {
                            destination[b] = source[b];
                        }
                        continue;
                    }
                    bool complex = ReadPixel(source, sourcePixelType, value);
                    // Every channel, real and imaginary, takes the selected component, so a gray
                    // destination gets that channel instead of the mean.
                    if (component >= 0)
                    {
                        value[0] = value[1] = value[2] = value[component];
                        value[3] = value[4] = value[5] = value[component + 3];
                    }
                    // The mapped values replace the pixel, and the imaginary parts are cleared.
                    // complex is set false so WritePixel treats the mapped values as plain values
                    // instead of taking a log magnitude.
                    if (dataMapping != null)
                    {
                        for (int c = 0; c < 3; c++)
                        {
                            value[c] = MapValue(dataMapping, lookup, value[c]) * destinationMaximum;
                            value[c + 3] = 0;
                        }
                        complex = false;
                    }
                    else if (depthShift != 0)
                    {
                        for (int c = 0; c < 3; c++)
                        {
                            // 8 to 16 bit multiplies by 256, so 0x12 becomes 0x1200. 16 to 8 bit
                            // keeps the high byte, so 0x1234 = 4660 becomes floor(18.2) = 18 =
                            // 0x12.
                            value[c] = depthShift > 0 ? value[c] * 256 : Math.Floor(value[c] / 256);
                        }
                    }
                    WritePixel(destination, destinationPixelType, value, complex);
                }
            }
        }

        /// <summary>
        /// Reads one pixel into blue, green, red (0..2) and their imaginary parts (3..5); a gray
        /// value is given to all three channels. Returns true for a complex source.
        /// </summary>
        private unsafe static bool ReadPixel(byte* source, PixelType pixelType, double* value)
        {
            // Real pixel types leave the imaginary slots at zero.
            value[3] = value[4] = value[5] = 0;
            switch (pixelType)
            {
                case PixelType.Gray8:
                    value[0] = value[1] = value[2] = *source;
                    return false;
                case PixelType.Gray16:
                    value[0] = value[1] = value[2] = *(ushort*)source;
                    return false;
                case PixelType.Gray32Float:
                    value[0] = value[1] = value[2] = *(float*)source;
                    return false;
                case PixelType.Bgr24:
                // For Bgra32 the fourth byte, alpha, is not read.
                case PixelType.Bgra32:
                    value[0] = source[0];
                    value[1] = source[1];
                    value[2] = source[2];
                    return false;
                case PixelType.Bgr48:
                    value[0] = ((ushort*)source)[0];
                    value[1] = ((ushort*)source)[1];
                    value[2] = ((ushort*)source)[2];
                    return false;
                case PixelType.Bgr96Float:
                    value[0] = ((float*)source)[0];
                    value[1] = ((float*)source)[1];
                    value[2] = ((float*)source)[2];
                    return false;
                case PixelType.Gray64ComplexFloat:
                    value[0] = value[1] = value[2] = ((float*)source)[0];
                    value[3] = value[4] = value[5] = ((float*)source)[1];
                    return true;
                case PixelType.Bgr192ComplexFloat:
                    // Real and imaginary part of blue, then green, then red.
                    value[0] = ((float*)source)[0];
                    value[3] = ((float*)source)[1];
                    value[1] = ((float*)source)[2];
                    value[4] = ((float*)source)[3];
                    value[2] = ((float*)source)[4];
                    value[5] = ((float*)source)[5];
                    return true;
                default:
                    throw new ArgumentException("Unsupported pixel type " + pixelType);
            }
        }

        /// <summary>
        /// Writes one pixel from the values that ReadPixel gives. Integer types round and clamp;
        /// gray takes the mean of the channels; a complex source gives integer types the log
        /// magnitude (as Gray64ComplexFloatPixel.ToByte) and float types the real part.
        /// </summary>
        private unsafe static void WritePixel(byte* destination, PixelType pixelType, double* value, bool complexSource)
        {
            // Types not listed throw. The output layout must match the one ReadPixel reads for the
            // same type.
            switch (pixelType)
            {
                case PixelType.Gray8:
                    *destination = ToByte(Gray(value, complexSource, 255));
                    break;
                case PixelType.Gray16:
                    *(ushort*)destination = ToUInt16(Gray(value, complexSource, 65535));
                    break;
                // The mean of the real parts is used even for a complex source, so no log
                // magnitude applies here.
                case PixelType.Gray32Float:
                    *(float*)destination = (float)((value[0] + value[1] + value[2]) / 3);
                    break;
                case PixelType.Bgr24:
                case PixelType.Bgra32:
                    for (int c = 0; c < 3; c++)
                    {
                        destination[c] = ToByte(Component(value, c, complexSource, 255));
                    }
                    if (pixelType == PixelType.Bgra32)
                    {
                        // Alpha is always written opaque.
                        destination[3] = 0xff;
                    }
                    break;
                case PixelType.Bgr48:
                    for (int c = 0; c < 3; c++)
                    {
                        ((ushort*)destination)[c] = ToUInt16(Component(value, c, complexSource, 65535));
                    }
                    break;
                // Float colour output takes the real parts unchanged, with no clamp.
                case PixelType.Bgr96Float:
                    for (int c = 0; c < 3; c++)
                    {
                        ((float*)destination)[c] = (float)value[c];
                    }
                    break;
                // The complex gray value is the mean of the real parts and the mean of the
                // imaginary parts.
                case PixelType.Gray64ComplexFloat:
                    ((float*)destination)[0] = (float)((value[0] + value[1] + value[2]) / 3);
                    ((float*)destination)[1] = (float)((value[3] + value[4] + value[5]) / 3);
                    break;
                case PixelType.Bgr192ComplexFloat:
                    for (int c = 0; c < 3; c++)
                    {
                        ((float*)destination)[2 * c] = (float)value[c];
                        ((float*)destination)[2 * c + 1] = (float)value[c + 3];
                    }
                    break;
                default:
                    throw new ArgumentException("Unsupported pixel type " + pixelType);
            }
        }

        private unsafe static double Gray(double* value, bool complexSource, double maximum)
        {
            // The mean of three components. For a complex source each component is its scaled log
            // magnitude.
            return (Component(value, 0, complexSource, maximum) + Component(value, 1, complexSource, maximum) + Component(value, 2, complexSource, maximum)) / 3;
        }

        private unsafe static double Component(double* value, int channel, bool complexSource, double maximum)
        {
            if (complexSource)
            {
                // Complex components become log(1 + magnitude) * 0.04 of the maximum. A magnitude
                // of 0 gives 0, and log(1 + m) = 25 (m about 7.2e10) reaches the maximum; beyond
                // that ToByte or ToUInt16 clamps.
                double magnitude = Math.Sqrt(value[channel] * value[channel] + value[channel + 3] * value[channel + 3]);
                return Math.Log(1 + magnitude) * 0.04 * maximum;
            }
            return value[channel];
        }

        private static byte ToByte(double value)
        {
            // Rounds half up and clamps to 0..255: 127.5 gives 128, -0.4 gives 0, 300 gives 255.
            // NaN fails the first comparison and gives 255.
            return value < 254.5 ? (value > -0.5 ? (byte)(value + 0.5) : (byte)0) : (byte)255;
        }

        private static ushort ToUInt16(double value)
        {
            // Rounds half up and clamps to 0..65535, as ToByte does for bytes.
            return value < 65534.5 ? (value > -0.5 ? (ushort)(value + 0.5) : (ushort)0) : (ushort)65535;
        }

        private static bool IsDefaultWindow(DataMapping dataMapping)
        {
            // The window fields are compared with a newly constructed DataMapping. PixelComponent
            // is not among them, so a component selection does not keep a mapping active.
            var defaultMapping = new DataMapping();
            return dataMapping.Low == defaultMapping.Low && dataMapping.High == defaultMapping.High && dataMapping.Gamma == defaultMapping.Gamma
                && dataMapping.ComponentLowValue == defaultMapping.ComponentLowValue && dataMapping.ComponentHighValue == defaultMapping.ComponentHighValue
                && dataMapping.IsSplineMode == defaultMapping.IsSplineMode;
        }

        /// <summary>
        /// The mapped values (0..1) of every value of an 8 or 16 bit source, or null for float sources.
        /// </summary>
        private static double[] GetMappingLookup(DataMapping dataMapping, PixelType sourcePixelType)
        {
            if (!PixelHelper.GetIsInteger(sourcePixelType))
            {
                return null;
            }
            // Sources with more than 8 bits per component get 65536 entries, otherwise 256.
            // ReadPixel yields whole numbers within those ranges for integer types.
            int count = PixelHelper.GetComponentBitCount(sourcePixelType) > 8 ? 65536 : 256;
            var lookup = new double[count];
            for (int i = 0; i < count; i++)
            {
                // The lookup passed is null, so MapValue computes each entry directly instead of
                // indexing the table being built.
                lookup[i] = MapValue(dataMapping, null, i);
            }
            return lookup;
        }

        private static double MapValue(DataMapping dataMapping, double[] lookup, double value)
        {
            if (lookup != null)
            {
                // The value is truncated to an index. This is valid only for the integral values
                // of integer sources.
                return lookup[(int)value];
            }
            double normalized = dataMapping.GetNormalizedMappedValue(value);
            double gamma = dataMapping.Gamma;
            // Pow is skipped for gamma 1 and for values at or below 0. Zero stays zero, and a
            // negative base with a fractional exponent is kept from turning into NaN. Example:
            // 0.25 with gamma 0.5 gives 0.5.
            return gamma == 1.0 || normalized <= 0 ? normalized : Math.Pow(normalized, gamma);
        }

        public static void FillByte(byte[] buffer, byte data)
        {
            FillByte(buffer, 0, buffer.Length, data);
        }

        public static void FillByte(byte[] buffer, int offset, byte data)
        {
            // Fills from offset to the end of the array.
            FillByte(buffer, offset, buffer.Length - offset, data);
        }

        public unsafe static void FillByte(byte[] buffer, int offset, int size, byte data)
        {
            // The array is pinned and size is passed on unchanged.
            fixed (byte* ptr = buffer)
                FillByte(new IntPtr(ptr + offset), size, data);
        }

        public static void FillByte(IntPtr buffer, int size, byte data)
        {
            //memset used to set the same byte in a buffer region
            NativeMethods.memset(buffer, data, size);
        }

        public unsafe static void Fill(byte[] buffer, int offset, int size, PixelType imagePixelType, int value)
        {
            // The int value is passed on as a float, used for all three channels.
            fixed (byte* ptr = buffer)
                Fill(new IntPtr(ptr + offset), size, imagePixelType, value);
        }

        public static void Fill(IntPtr buffer, int size, PixelType imagePixelType, int value)
        {
            Fill(buffer, size, imagePixelType, (float)value);
        }



        public static void Fill(IntPtr buffer, int size, PixelType imagePixelType, float value)
        {
            // The same value for red, green and blue makes the gray types' mean equal to it.
            Fill(buffer, size, imagePixelType, value, value, value);
        }



        public unsafe static void Fill(byte[] buffer, int offset, int size, PixelType imagePixelType, int red, int green, int blue)
        {
            fixed (byte* ptr = buffer)
            {
                // Size is clamped to the bytes left after offset, which the other byte[] overloads
                // do not do.
                size = Math.Min(size, (buffer.Length - offset));
                Fill(new IntPtr(ptr + offset), size, imagePixelType, red, green, blue);
            }
        }

        public static void Fill(IntPtr buffer, int size, PixelType imagePixelType, int red, int green, int blue)
        {
            Fill(buffer, size, imagePixelType, (float)red, (float)green, (float)blue);
        }



        public static void Fill(IntPtr buffer, int size, PixelType imagePixelType, float red, float green, float blue)
        {
            // size is a byte count. Pixel types without a case leave the buffer unchanged.
            switch (imagePixelType)
            {
                default:
                    {
                        break;
                    }
                case PixelType.Gray8:
                    {
                        FillGray8(buffer, size, red, green, blue);
                        break;
                    }
                case PixelType.Bgr24:
                    {
                        FillBgr24(buffer, size, red, green, blue);
                        break;
                    }
                case PixelType.Bgra32:
                    {
                        FillBgra32(buffer, size, red, green, blue);
                        break;
                    }
                case PixelType.Gray16:
                    {
                        FillGray16(buffer, size, red, green, blue);
                        break;
                    }
                case PixelType.Bgr48:
                    {
                        FillBgr48(buffer, size, red, green, blue);
                        break;
                    }
                case PixelType.Gray32Float:
                    {
                        FillGray32Float(buffer, size, red, green, blue);
                        break;
                    }
                case PixelType.Bgr96Float:
                    {
                        FillBgr96Float(buffer, size, red, green, blue);
                        break;
                    }
                case PixelType.Gray64ComplexFloat:
                    {
                        // Complex types are filled with the given real parts and zero imaginary
                        // parts.
                        Fill(buffer, size, imagePixelType, red, 0, green, 0, blue, 0);
                        break;
                    }
                case PixelType.Bgr192ComplexFloat:
                    {
                        Fill(buffer, size, imagePixelType, red, 0, green, 0, blue, 0);
                        break;
                    }
            }
        }



        public static void Fill(IntPtr buffer, int size, PixelType imagePixelType, float realRed, float imagRed, float realGreen, float imagGreen, float realBlue, float imagBlue)
        {
            float imgRed, imgGrn;
            switch (imagePixelType)
            {
                case PixelType.Gray64ComplexFloat:
                    {
                        // Gray complex gets the mean of the three real parts and the mean of the
                        // three imaginary parts.
                        imgRed = (realRed + realBlue + realGreen) / 3;
                        imgGrn = (imagRed + imagBlue + imagGreen) / 3;
                        FillGray64ComplexFloat(buffer, size, imgRed, imgGrn);
                        break;
                    }
                case PixelType.Bgr192ComplexFloat:
                    {
                        FillBgr192ComplexFloat(buffer, size, realRed, imagRed, realGreen, imagGreen, realBlue, imagBlue);
                        break;
                    }
                default:
                    {
                        // Non-complex types take the real parts only; the imaginary arguments are
                        // dropped.
                        Fill(buffer, size, imagePixelType, realRed, realGreen, realBlue);
                        break;
                    }
            }
        }



        public static void Fill(IntPtr buffer, int size, PixelType imagePixelType, float real, float imag)
        {
            switch (imagePixelType)
            {
                case PixelType.Gray64ComplexFloat:
                    {
                        FillGray64ComplexFloat(buffer, size, real, imag);
                        break;
                    }
                default:
                    {
                        // Other types get the real value in all channels. Bgr192ComplexFloat
                        // reaches the complex Fill through the dispatcher, so its imaginary parts
                        // become zero and imag is dropped.
                        Fill(buffer, size, imagePixelType, real);
                        break;
                    }
            }
        }

        private static void FillGray8(IntPtr buffer, int size, float r, float g, float b)
        {
            //calc average gray value
            byte gray = (byte)((r + g + b) / 3);
            FillByte(buffer, size, gray);
        }
    }
}
