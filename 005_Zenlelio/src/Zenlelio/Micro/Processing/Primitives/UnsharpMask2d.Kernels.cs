/*
 * Sample-level kernels of the unsharp mask: setting up gains and thresholds, sharpening 8-bit and
 * 16-bit lines, and editing or measuring samples in place. CalculateThresholdLimits only fills
 * instance fields; the sharpening loops then pass each input sample with its blurred counterpart
 * to CalculateSharpPixelValue, which writes the output sample. All row access goes through Line,
 * which offsets the data buffer by y strides. The in-place edits share ForEachSample, which maps
 * every interleaved sample and clamps the result to the type's range, while the statistics build
 * one histogram per component and walk inwards from both ends.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class UnsharpMask2d
    {
        // Unsharp mask: output = original + strength × (original − Gaussian-smoothed), that is
        // original × gainPlus − blur × gain; thresholds are percentages of the valid pixel range.
        private void CalculateThresholdLimits(Image2d imageIn, Image2d imageBlur)
        {
            gain = strength;
            gainPlus = strength + 1.0;
            // With lowThreshold 10 and a pixelMax of 255, minThreshold = 25.5 + 0.5 = 26 after
            // truncation; results are capped at 65535 before the cast to ushort.
            long pixelMax = CalculatePixelMax(validBits, imageIn.PixelType);
            minThreshold = (ushort)Math.Min(65535.0, lowThreshold * pixelMax / 100.0 + 0.5);
            maxThreshold = (ushort)Math.Min(65535.0, highThreshold * pixelMax / 100.0 + 0.5);
        }

        private unsafe void CalculateSharpByteImage(Image2d imageIn, Image2d imageBlur, Image2d imageOut)
        {
            // samples counts interleaved values per row, e.g. 3 × width for Bgr24; rows are found
            // by stride, so padding at the end of a row is never touched.
            int samples = imageIn.Width * Components(imageIn.PixelType);
            // In luminance mode only the first slot (the lightness) is sharpened; saturation and hue pass.
            int step = IntensityOnly() ? Components(imageIn.PixelType) : 1;
            for (int y = 0; y < imageIn.Height; y++)
            {
                byte* pIn = Line(imageIn, y);
                byte* pBlur = Line(imageBlur, y);
                byte* pOut = Line(imageOut, y);
                for (int i = 0; i < samples; i++)
                {
                    // For a three-component row step 3 sharpens i = 0, 3, 6, …; the other samples
                    // are copied from the input so the output line is complete.
                    if (step == 1 || i % step == 0)
                    {
                        CalculateSharpPixelValue(pIn[i], pBlur[i], ref pOut[i]);
                    }
                    else
                    {
                        pOut[i] = pIn[i];
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as the byte version, with the row pointers read as 16-bit samples; samples
        /// still counts values, not bytes.
        /// </summary>
        private unsafe void CalculateSharpWordImage(Image2d imageIn, Image2d imageBlur, Image2d imageOut)
        {
            int samples = imageIn.Width * Components(imageIn.PixelType);
            // In luminance mode only the first slot (the lightness) is sharpened; saturation and hue pass.
            int step = IntensityOnly() ? Components(imageIn.PixelType) : 1;
            for (int y = 0; y < imageIn.Height; y++)
            {
                ushort* pIn = (ushort*)Line(imageIn, y);
                ushort* pBlur = (ushort*)Line(imageBlur, y);
                ushort* pOut = (ushort*)Line(imageOut, y);
                for (int i = 0; i < samples; i++)
                {
                    if (step == 1 || i % step == 0)
                    {
                        CalculateSharpPixelValue(pIn[i], pBlur[i], ref pOut[i]);
                    }
                    else
                    {
                        pOut[i] = pIn[i];
                    }
                }
            }
        }

        // Clipping to valid bits: every sample is limited to 2^validBits − 1.
        private void DoClipToValidBits(Image2d image)
        {
            long pixelMax = CalculatePixelMax(validBits, image.PixelType);
            // Values at or below pixelMax pass unchanged; ForEachSample then also clamps to the
            // type range.
            ForEachSample(image, (c, v) => v > pixelMax ? pixelMax : v);
        }

        // Per-channel minimum and maximum; Red is the first channel (the intensity in luminance mode
        // and the only one of a gray image), Green the second, Blue the third.
        internal static void GetImageStatistics(Image2d image, ref ImageStatistics stats)
        {
            // A fraction of 0 makes skip 0, so min and max are the lowest and highest values
            // present.
            GetStatistics(image, ref stats, 0.0);
        }

        // Tolerant minimum and maximum: the darkest and brightest TolerantFraction of each channel's
        // samples are passed over, so that sparse outliers don't set the range.
        internal static void GetTolerantImageStatistics(Image2d image, ref ImageStatistics stats)
        {
            GetStatistics(image, ref stats, TolerantFraction);
        }

        /// <summary>
        /// For a 1000 × 1000 image this skips up to 1000 samples at each end of every channel's
        /// histogram.
        /// </summary>
        private const double TolerantFraction = 0.001;

        // Adds a constant to every sample, limited to the range of the pixel type.
        internal static void AddConstant(Image2d image, int offset)
        {
            if (offset != 0)
            {
                // v + offset may fall below 0 or above the type's top; ForEachSample clamps it,
                // e.g. 250 + 10 gives 255 for 8 bit.
                ForEachSample(image, (c, v) => v + offset);
            }
        }

        // Multiplies every sample by a constant, rounded and limited to the range of the pixel type.
        internal static void MulConstant(Image2d image, double factor)
        {
            if (factor != 1.0)
            {
                // Adding 0.5 before the cast rounds non-negative products; a negative factor
                // yields negative values that ForEachSample clamps to 0.
                ForEachSample(image, (c, v) => (long)(v * factor + 0.5));
            }
        }

        /// <summary>
        /// Only Bgr24 and Bgr48 count as three components; any other type is handled as one sample
        /// per pixel.
        /// </summary>
        private static int Components(PixelType pixelType)
        {
            return pixelType == PixelType.Bgr24 || pixelType == PixelType.Bgr48 ? 3 : 1;
        }

        /// <summary>
        /// Only Gray16 and Bgr48 are 16-bit; every other type is handled as 8-bit samples.
        /// </summary>
        private static bool IsWord(PixelType pixelType)
        {
            return pixelType == PixelType.Gray16 || pixelType == PixelType.Bgr48;
        }

        private static unsafe byte* Line(Image2d image, int y)
        {
            return (byte*)image.GetDataBufferAtOffset() + (long)y * image.Stride;
        }

        /// <summary>
        /// map receives the component index and the current value and returns a long, so results
        /// beyond the type are clamped here instead of wrapping in the cast; the image is changed
        /// in place.
        /// </summary>
        private static unsafe void ForEachSample(Image2d image, Func<int, long, long> map)
        {
            int components = Components(image.PixelType);
            bool isWord = IsWord(image.PixelType);
            long typeMax = isWord ? 65535 : 255;
            for (int y = 0; y < image.Height; y++)
            {
                byte* line = Line(image, y);
                for (int x = 0; x < image.Width; x++)
                {
                    for (int c = 0; c < components; c++)
                    {
                        int i = x * components + c;
                        long v = map(c, isWord ? ((ushort*)line)[i] : line[i]);
                        v = v < 0 ? 0 : (v > typeMax ? typeMax : v);
                        if (isWord)
                        {
                            ((ushort*)line)[i] = (ushort)v;
                        }
                        else
                        {
                            line[i] = (byte)v;
                        }
                    }
                }
            }
        }

        private static unsafe void GetStatistics(Image2d image, ref ImageStatistics stats, double fraction)
        {
            int components = Components(image.PixelType);
            bool isWord = IsWord(image.PixelType);
            // One histogram per component, with 65536 bins for a 16-bit image and 256 otherwise.
            long[][] histograms = new long[components][];
            for (int c = 0; c < components; c++)
            {
                histograms[c] = new long[isWord ? 65536 : 256];
            }

            for (int y = 0; y < image.Height; y++)
            {
                byte* line = Line(image, y);
                for (int x = 0; x < image.Width; x++)
                {
                    for (int c = 0; c < components; c++)
                    {
                        int i = x * components + c;
                        histograms[c][isWord ? ((ushort*)line)[i] : line[i]]++;
                    }
                }
            }

            // skip is the number of samples that may be passed over at each end, e.g. 640 × 480 ×
            // 0.001 = 307.2, truncated to 307.
            long skip = (long)((long)image.Width * image.Height * fraction);
            ushort[] min = new ushort[3];
            ushort[] max = new ushort[3];
            for (int c = 0; c < components; c++)
            {
                long[] h = histograms[c];
                long count = 0;
                int lo = 0;
                // lo moves up while the passed bins stay within skip and never beyond the last
                // bin; with skip 307, h[0] = 200 and h[1] = 150, lo stops at 1 because 350 would
                // exceed 307.
                while (lo < h.Length - 1 && count + h[lo] <= skip)
                {
                    count += h[lo++];
                }

                count = 0;
                int hi = h.Length - 1;
                // hi stops at lo at the latest, so max is never below min, even for an image of a
                // single value.
                while (hi > lo && count + h[hi] <= skip)
                {
                    count += h[hi--];
                }

                min[c] = (ushort)lo;
                max[c] = (ushort)hi;
            }

            stats.RedMin = min[0];
            stats.RedMax = max[0];
            // A gray image copies its one channel into green and blue; the three-slot min and max
            // arrays match the largest count Components returns.
            stats.GreenMin = components > 1 ? min[1] : min[0];
            stats.GreenMax = components > 1 ? max[1] : max[0];
            stats.BlueMin = components > 1 ? min[2] : min[0];
            stats.BlueMax = components > 1 ? max[2] : max[0];
        }
    }
}
