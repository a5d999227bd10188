using System;
using System.Collections.Generic;
using System.Threading;

namespace CyriTix
{
    /// <summary>
    /// Simple histogrammer (public for unit testing purposes)
    /// </summary>
    public static class SimpleHistogrammer
    {
        /// <summary>
        /// Accumulates the histogram. Hint: The first bin is always the luminescence for Bgr bitmaps.
        /// </summary>
        /// <param name="buffer">Start buffer</param>
        /// <param name="bufferSize">Size of the buffer</param>
        /// <param name="pixelType">Pixel type, ie. the stride within the buffer</param>
        /// <param name="binsArray">An array of floating point arrays with at least 1 bins entries (usually 4)</param>
        /// <param name="cancel">A cancellation object</param>
        public static unsafe void Accumulate(IntPtr buffer, long bufferSize, PixelType pixelType, float[][] binsArray, CancellationToken cancel)
        {
            // Pixel types not listed leave the bins unchanged.
            switch (pixelType)
            {
                case Imaging.PixelType.Gray8:
                    fixed (float* binsPtr = binsArray[0])
                    {
                        var pixelCount = bufferSize / sizeof(Byte);
                        var pix = (byte*)buffer;
                        var bw = 256 / binsArray[0].Length;
                        var bins = binsArray[0].Length;
                        // Iterate over the whole buffer to get the number of pixels for each bin
                        for (int i = 0; i < pixelCount; ++i)
                        {
                            // Cancellation is polled only every 256 pixels to keep the inner loop
                            // cheap; a cancelled run leaves partial counts in the bins.
                            if ((i & 0xff) == 0 && cancel.IsCancellationRequested)
                            {
                                break;
                            }

                            // Gray8 divides the value by the bin width bw, so
                            // with 64 bins the values 0 to 3 share bin 0.
                            binsPtr[((pix[i]) / bw)]++;
                        }
                    }

                    break;

                case Imaging.PixelType.Gray16:
                    fixed (float* binsPtr = binsArray[0])
                    {
                        var pixelCount = bufferSize / sizeof(ushort);
                        // Bin width for 16 bit data; with 256 bins each bin covers 256 values,
                        // e.g. 1000 goes to bin 3. The bin count must divide 65536 or high values
                        // index past the array.
                        var bw = (1 << 16) / binsArray[0].Length;
                        var pix = (ushort*)buffer;
                        var bins = binsArray[0].Length;
                        // Iterate over the whole buffer to get the number of pixels for each bin
                        for (int i = 0; i < pixelCount; ++i)
                        {
                            if ((i & 0xff) == 0 && cancel.IsCancellationRequested)
                            {
                                break;
                            }

                            binsPtr[((pix[i]) / bw)]++;
                        }
                    }

                    break;

                case Imaging.PixelType.Bgr24:
                    fixed (float* binsPtr0 = binsArray[0])
                    fixed (float* binsPtr1 = binsArray[1])
                    fixed (float* binsPtr2 = binsArray[2])
                    fixed (float* binsPtr3 = binsArray[3])
                    {
                        // Assume three channels
                        var pixelCount = bufferSize / 3;
                        var pix = (Bgr24Pixel*)buffer;
                        var bw = 256 / binsArray[0].Length;
                        var bins = binsArray[0].Length;
                        // Iterate over the whole buffer to get the number of pixels for each bin
                        for (int i = 0; i < pixelCount; ++i)
                        {
                            if ((i & 0xff) == 0 && cancel.IsCancellationRequested)
                            {
                                break;
                            }

                            // Calc luminescense
                            var r = pix[i].Red;
                            var g = pix[i].Green;
                            var b = pix[i].Blue;
                            // Integer mean of the three channels, e.g. (10 + 20 + 31) / 3 = 20.
                            var avg = (r + g + b) / 3;
                            binsPtr0[(avg / bw)]++; // Luminescence/Intensity
                            binsPtr1[(r / bw)]++;
                            binsPtr2[(g / bw)]++;
                            binsPtr3[(b / bw)]++;
                        }
                    }
                    break;

                case Imaging.PixelType.Bgr48:
                    fixed (float* binsPtr0 = binsArray[0])
                    fixed (float* binsPtr1 = binsArray[1])
                    fixed (float* binsPtr2 = binsArray[2])
                    fixed (float* binsPtr3 = binsArray[3])
                    {
                        // Assume three channels
                        var pixelCount = bufferSize / 6;
                        var pix = (Bgr48Pixel*)buffer;
                        var bw = (1 << 16) / binsArray[0].Length;
                        var bins = binsArray[0].Length;
                        // Iterate over the whole buffer to get the number of pixels for each bin
                        for (int i = 0; i < pixelCount; ++i)
                        {
                            if ((i & 0xff) == 0 && cancel.IsCancellationRequested)
                            {
                                break;
                            }

                            // Calc luminescense
                            var r = pix[i].Red;
                            var g = pix[i].Green;
                            var b = pix[i].Blue;
                            var avg = (r + g + b) / 3;
                            binsPtr0[(avg / bw) ]++; // Luminescence/Intensity
                            binsPtr1[(r / bw)]++;
                            binsPtr2[(g / bw)]++;
                            binsPtr3[(b / bw)]++;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the min and max values of the arrays
        /// </summary>
        /// <param name="arrays">The float arrays, must not be null</param>
        /// <returns></returns>
        public static Tuple<double, double> GetMinMax(IEnumerable<float[]> arrays)
        {
            if (arrays == null)
            {
                throw new ArgumentNullException("arrays");
            }

            // Empty input returns float.MaxValue as min and float.MinValue as max, which Normalize
            // rejects since maximum would not exceed minimum.
            var min = float.MaxValue;
            var max = float.MinValue;

            foreach (var array in arrays)
            {
                for (int i = 0; i < array.Length; ++i)
                {
                    if (array[i] < min)
                    {
                        min = array[i];
                    }
                    if (array[i] > max)
                    {
                        max = array[i];
                    }
                }
            }

            return Tuple.Create((double)min, (double)max);
        }

        /// <summary>
        /// Normalizes the given float array
        /// </summary>
        /// <param name="arrays">The array, must not be null</param>
        /// <param name="minimum">The min value</param>
        /// <param name="maximum">The max value (must be >minimum)</param>
        public static void Normalize(IEnumerable<float[]> arrays, double minimum, double maximum)
        {
            if (arrays == null)
            {
                throw new ArgumentNullException("arrays");
            }

            if (maximum <= minimum)
            {
                throw new ArgumentException("maximum must be > minimum");
            }

            // Division is expensive, so we pull it out of the loop
            var oneThruRange = 1.0 / (maximum - minimum);

            foreach (var array in arrays)
            {
                for (int i = 0; i < array.Length; ++i)
                {
                    // Maps minimum to 0 and maximum to 1, e.g. with 10..50 the value 30 becomes
                    // 0.5; values outside the range go below 0 or above 1.
                    array[i] = (float)((array[i] - minimum) * oneThruRange) ;
                }
            }
        }
    }
}
