/*
 * The typed routines of ShadingCorrection2d, per pixel and channel c with the reference value r
 * (brought to the input's scale as the mean is: /255 for an 8-bit input with a 16-bit reference,
 * *255 the other way round) and average[c] = Offset + mean of the reference channel:
 * OffsetSub (Additive) v - r + average[c]; Divide (Multiplicative) v * (average[c] - Offset) / r +
 * Offset, v unchanged where r is 0. Integer results are rounded and clipped to the type.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ShadingCorrection2d
    {
        /// <summary>
        /// Returns the factor that brings reference values to the input's scale, judged from the
        /// input maximum and the reference type's maximum. An 8-bit input (255) with a 16-bit
        /// reference (65535) gives 1/255, so a reference value of 51000 becomes 200. A 16-bit input
        /// with an 8-bit reference gives 255. Any other pair, equal depths included, gives 1.
        /// </summary>
        private static double GetReferenceScale(double inputMax, Image2dData reference)
        {
            double referenceMax = reference.PixelType.GetMaxValue();
            if (inputMax == 255 && referenceMax == 65535)
            {
                return 1.0 / 255;
            }

            if (inputMax == 65535 && referenceMax == 255)
            {
                return 255;
            }

            // The float routines pass NaN as inputMax, and NaN is unequal to both 255 and 65535,
            // so float inputs always read the reference unscaled.
            return 1;
        }

        /// <summary>
        /// Additive correction of 8-bit pixels with interleaved channels: the output is v - r +
        /// average[c], rounded half away from zero and clipped to 0..255. For example, v 120, r 200
        /// and average 150 give 70, while v 10, r 200 and average 150 give -40, which is clipped to
        /// 0.
        /// </summary>
        private unsafe void OffsetSub8(byte** inLines, Image2dData input2, byte** outLines, float[] average, int sizeX, int sizeY, int channels)
        {
            double scale = GetReferenceScale(255.0, input2);
            // The reference's channel count bounds the channel index below, so a single-channel
            // reference serves every channel of a BGR input.
            int refChannels = Image2dDataPixels.GetChannels(input2.PixelType);
            for (int y = 0; y < sizeY; y++)
            {
                byte* pIn = inLines[y];
                byte* pOut = outLines[y];
                for (int x = 0; x < sizeX; x++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        // Channels are interleaved, so channel c of pixel x is at index x *
                        // channels + c of the line.
                        int i = x * channels + c;
                        double v = pIn[i];
                        // The reference is read at the same (x, y) as the input, so it must cover
                        // at least sizeX by sizeY pixels. Clamping c to refChannels - 1 reuses the
                        // last reference channel for the higher channels.
                        double refValue = Image2dDataPixels.Get(input2, x, y, Math.Min(c, refChannels - 1)) * scale;
                        // The average index is clamped the same way, so a one-entry average
                        // applies to all channels.
                        double r = v - refValue + average[Math.Min(c, average.Length - 1)];
                        // Math.Max(0, ...) is applied before the cast, so negative results become
                        // 0 instead of going through an out-of-range conversion to byte.
                        pOut[i] = (byte)Math.Max(0, Math.Min(255.0, Math.Round(r, MidpointRounding.AwayFromZero)));
                    }
                }
            }
        }

        /// <summary>
        /// The Gray8 and Bgr24 entry points differ only in the channel count they pass to
        /// OffsetSub8.
        /// </summary>
        private unsafe void OffsetSubGray8(byte** inLines, Image2dData input2, byte** outLines, float[] average, int sizeX, int sizeY)
        {
            OffsetSub8(inLines, input2, outLines, average, sizeX, sizeY, 1);
        }

        private unsafe void OffsetSubBgr24(byte** inLines, Image2dData input2, byte** outLines, float[] average, int sizeX, int sizeY)
        {
            OffsetSub8(inLines, input2, outLines, average, sizeX, sizeY, 3);
        }

        /// <summary>
        /// This is the 16-bit form of OffsetSub8, clipping to 0..65535. An 8-bit reference is
        /// multiplied by 255 first, so a reference value of 200 counts as 51000.
        /// </summary>
        private unsafe void OffsetSub16(ushort** inLines, Image2dData input2, ushort** outLines, float[] average, int sizeX, int sizeY, int channels)
        {
            double scale = GetReferenceScale(65535.0, input2);
            int refChannels = Image2dDataPixels.GetChannels(input2.PixelType);
            for (int y = 0; y < sizeY; y++)
            {
                ushort* pIn = inLines[y];
                ushort* pOut = outLines[y];
                for (int x = 0; x < sizeX; x++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        int i = x * channels + c;
                        double v = pIn[i];
                        double refValue = Image2dDataPixels.Get(input2, x, y, Math.Min(c, refChannels - 1)) * scale;
                        double r = v - refValue + average[Math.Min(c, average.Length - 1)];
                        pOut[i] = (ushort)Math.Max(0, Math.Min(65535.0, Math.Round(r, MidpointRounding.AwayFromZero)));
                    }
                }
            }
        }

        private unsafe void OffsetSubGray16(ushort** inLines, Image2dData input2, ushort** outLines, float[] average, int sizeX, int sizeY)
        {
            OffsetSub16(inLines, input2, outLines, average, sizeX, sizeY, 1);
        }

        private unsafe void OffsetSubBgr48(ushort** inLines, Image2dData input2, ushort** outLines, float[] average, int sizeX, int sizeY)
        {
            OffsetSub16(inLines, input2, outLines, average, sizeX, sizeY, 3);
        }

        /// <summary>
        /// The float form does no rounding or clipping: v - r + average[c] is stored as computed,
        /// so it may be negative or of any size.
        /// </summary>
        private unsafe void OffsetSub32Float(float** inLines, Image2dData input2, float** outLines, float[] average, int sizeX, int sizeY, int channels)
        {
            double scale = GetReferenceScale(double.NaN, input2);
            int refChannels = Image2dDataPixels.GetChannels(input2.PixelType);
            for (int y = 0; y < sizeY; y++)
            {
                float* pIn = inLines[y];
                float* pOut = outLines[y];
                for (int x = 0; x < sizeX; x++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        int i = x * channels + c;
                        double v = pIn[i];
                        double refValue = Image2dDataPixels.Get(input2, x, y, Math.Min(c, refChannels - 1)) * scale;
                        double r = v - refValue + average[Math.Min(c, average.Length - 1)];
                        pOut[i] = (float)r;
                    }
                }
            }
        }

        private unsafe void OffsetSubGray32Float(float** inLines, Image2dData input2, float** outLines, float[] average, int sizeX, int sizeY)
        {
            OffsetSub32Float(inLines, input2, outLines, average, sizeX, sizeY, 1);
        }

        private unsafe void OffsetSubBgr96Float(float** inLines, Image2dData input2, float** outLines, float[] average, int sizeX, int sizeY)
        {
            OffsetSub32Float(inLines, input2, outLines, average, sizeX, sizeY, 3);
        }

        /// <summary>
        /// Multiplicative correction: the output is v * (average[c] - offset) / r + offset, rounded
        /// half away from zero and clipped to 0..255. With offset 0, v 100, r 50 and average 80
        /// give 160, and r 200 gives 40. Where r is 0, the pixel keeps its input value and no
        /// division is done.
        /// </summary>
        private unsafe void Divide8(byte** inLines, Image2dData input2, byte** outLines, float[] average, int sizeX, int sizeY, int channels)
        {
            double scale = GetReferenceScale(255.0, input2);
            int refChannels = Image2dDataPixels.GetChannels(input2.PixelType);
            for (int y = 0; y < sizeY; y++)
            {
                byte* pIn = inLines[y];
                byte* pOut = outLines[y];
                for (int x = 0; x < sizeX; x++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        int i = x * channels + c;
                        double v = pIn[i];
                        double refValue = Image2dDataPixels.Get(input2, x, y, Math.Min(c, refChannels - 1)) * scale;
                        // The zero test applies to the scaled reference value. An 8-bit input with
                        // a 16-bit reference of 100 gives r of about 0.39, which is not 0, so it
                        // divides: v 10 with average 80 and offset 0 gives about 2040, which is
                        // then clipped to 255.
                        double r = refValue == 0 ? v : v * (average[Math.Min(c, average.Length - 1)] - offset) / refValue + offset;
                        pOut[i] = (byte)Math.Max(0, Math.Min(255.0, Math.Round(r, MidpointRounding.AwayFromZero)));
                    }
                }
            }
        }

        private unsafe void DivideGray8(byte** inLines, Image2dData input2, byte** outLines, float[] average, int sizeX, int sizeY)
        {
            Divide8(inLines, input2, outLines, average, sizeX, sizeY, 1);
        }

        private unsafe void DivideBgr24(byte** inLines, Image2dData input2, byte** outLines, float[] average, int sizeX, int sizeY)
        {
            Divide8(inLines, input2, outLines, average, sizeX, sizeY, 3);
        }

        /// <summary>
        /// This is the 16-bit form of Divide8, with the same r-is-zero rule and clipping to
        /// 0..65535. An 8-bit reference is multiplied by 255 before both the zero test and the
        /// division.
        /// </summary>
        private unsafe void Divide16(ushort** inLines, Image2dData input2, ushort** outLines, float[] average, int sizeX, int sizeY, int channels)
        {
            double scale = GetReferenceScale(65535.0, input2);
            int refChannels = Image2dDataPixels.GetChannels(input2.PixelType);
            for (int y = 0; y < sizeY; y++)
            {
                ushort* pIn = inLines[y];
                ushort* pOut = outLines[y];
                for (int x = 0; x < sizeX; x++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        int i = x * channels + c;
                        double v = pIn[i];
                        double refValue = Image2dDataPixels.Get(input2, x, y, Math.Min(c, refChannels - 1)) * scale;
                        double r = refValue == 0 ? v : v * (average[Math.Min(c, average.Length - 1)] - offset) / refValue + offset;
                        pOut[i] = (ushort)Math.Max(0, Math.Min(65535.0, Math.Round(r, MidpointRounding.AwayFromZero)));
                    }
                }
            }
        }

        private unsafe void DivideGray16(ushort** inLines, Image2dData input2, ushort** outLines, float[] average, int sizeX, int sizeY)
        {
            Divide16(inLines, input2, outLines, average, sizeX, sizeY, 1);
        }

        private unsafe void DivideBgr48(ushort** inLines, Image2dData input2, ushort** outLines, float[] average, int sizeX, int sizeY)
        {
            Divide16(inLines, input2, outLines, average, sizeX, sizeY, 3);
        }

        /// <summary>
        /// The float form applies the same formula and zero rule with the reference unscaled,
        /// storing the result without rounding or clipping.
        /// </summary>
        private unsafe void Divide32Float(float** inLines, Image2dData input2, float** outLines, float[] average, int sizeX, int sizeY, int channels)
        {
            double scale = GetReferenceScale(double.NaN, input2);
            int refChannels = Image2dDataPixels.GetChannels(input2.PixelType);
            for (int y = 0; y < sizeY; y++)
            {
                float* pIn = inLines[y];
                float* pOut = outLines[y];
                for (int x = 0; x < sizeX; x++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        int i = x * channels + c;
                        double v = pIn[i];
                        double refValue = Image2dDataPixels.Get(input2, x, y, Math.Min(c, refChannels - 1)) * scale;
                        double r = refValue == 0 ? v : v * (average[Math.Min(c, average.Length - 1)] - offset) / refValue + offset;
                        pOut[i] = (float)r;
                    }
                }
            }
        }

        private unsafe void DivideGray32Float(float** inLines, Image2dData input2, float** outLines, float[] average, int sizeX, int sizeY)
        {
            Divide32Float(inLines, input2, outLines, average, sizeX, sizeY, 1);
        }

        private unsafe void DivideBgr96Float(float** inLines, Image2dData input2, float** outLines, float[] average, int sizeX, int sizeY)
        {
            Divide32Float(inLines, input2, outLines, average, sizeX, sizeY, 3);
        }
    }
}
