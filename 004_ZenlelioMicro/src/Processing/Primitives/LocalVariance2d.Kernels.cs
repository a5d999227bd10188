/*
 * The window kernels of LocalVariance2d: the variance of the KernelSizeX x KernelSizeY window
 * around each pixel, (sum(v^2) - n * sum(v)^2) * f, with n the normalization value and f the
 * factor that ExecuteOnData passes (1/N and 1/(N - 1) by default: the sample variance). Negative
 * normalization modes scale the result by (value + NormOffset) * NormFactor; integer outputs are
 * rounded and clipped to their range. BGR forms do each channel on its own.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class LocalVariance2d
    {
        /// <summary>
        /// The kernels sum every window themselves; the table passed on is empty.
        /// </summary>
        private float[,] InitialKernelSum(Image2dData inputData)
        {
            // A zero-by-zero array holds no elements, so nothing is allocated per pixel or per
            // row.
            return new float[0, 0];
        }

        private double Variance(double sum, double sumOfSquares, object[] list)
        {
            // The list must hold at least three entries, because indices 1 and 2 are read here.
            // Either value is converted to double whatever numeric type it was boxed as.
            double n = Convert.ToDouble(list[1]);
            double f = Convert.ToDouble(list[2]);
            // Example for a 1 x 2 window of 1 and 3 with n = 1/2 and f = 1: s = 4, q = 10, and 10
            // - 0.5 * 16 = 2. Math.Max keeps a result that floating-point cancellation pushes
            // slightly below zero from going negative.
            double value = Math.Max(0, (sumOfSquares - n * sum * sum) * f);
            // In Auto mode the unscaled value is returned, and only the running range is widened.
            if (this.Normalization == NormalizeMode.Auto)
            {
                // A function's first pass gathers the range its second pass scales by.
                this.NormMin = Math.Min(this.NormMin, (float)value);
                this.NormMax = Math.Max(this.NormMax, (float)value);
            }
            else if ((int)this.Normalization < 0)
            {
                // Example with value 4, NormOffset 1 and NormFactor 2: the result is (4 + 1) * 2 =
                // 10, before any rounding or clipping by the caller.
                value = (value + this.NormOffset) * this.NormFactor;
            }

            return value;
        }

        private static double Round(double value, double max)
        {
            // AwayFromZero turns 2.5 into 3 rather than the default even 2. The clip to [0, max]
            // keeps the following integer cast from wrapping, so a variance of 300 written as a
            // byte becomes 255.
            return Math.Max(0, Math.Min(max, Math.Round(value, MidpointRounding.AwayFromZero)));
        }

        private unsafe void LocalVarianceFunc(byte*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            // The window for output x spans input columns x to x + kernelSizeX - 1. Each row
            // pointer must therefore reach sizeX + kernelSizeX - 1 values.
            for (int x = 0; x < sizeX; x++)
            {
                // Both sums restart for each pixel, and the whole window is summed again, costing
                // kernelSizeX * kernelSizeY reads per output.
                double s = 0, q = 0;
                for (int j = 0; j < kernelSizeY; j++)
                    for (int i = 0; i < kernelSizeX; i++)
                    {
                        // Row j of the window comes from ppInp[j]. With kernelSizeY rows, ppInp
                        // needs at least that many pointers.
                        double v = ppInp[j][x + i];
                        s += v;
                        q += v * v;
                    }
                pOut[x] = (byte)Round(this.Variance(s, q, list), byte.MaxValue);
            }
        }

        private unsafe void LocalVarianceFuncBGR(byte*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            // Pixels are interleaved in threes, so the channel loop sits inside the pixel loop and
            // writes each pixel's three outputs together.
            for (int x = 0; x < sizeX; x++)
                for (int c = 0; c < 3; c++)
                {
                    double s = 0, q = 0;
                    for (int j = 0; j < kernelSizeY; j++)
                        for (int i = 0; i < kernelSizeX; i++)
                        {
                            // Channel c of window column x + i is at index (x + i) * 3 + c.
                            // Channels never mix in a sum.
                            double v = ppInp[j][(x + i) * 3 + c];
                            s += v;
                            q += v * v;
                        }
                    // Variance runs once per channel, so in Auto mode one NormMin/NormMax range
                    // covers all three channels.
                    pOut[x * 3 + c] = (byte)Round(this.Variance(s, q, list), byte.MaxValue);
                }
        }

        private unsafe void LocalVarianceFunc(ushort*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            for (int x = 0; x < sizeX; x++)
            {
                double s = 0, q = 0;
                for (int j = 0; j < kernelSizeY; j++)
                    for (int i = 0; i < kernelSizeX; i++)
                    {
                        // A single 16-bit square reaches about 4.3e9. Summed as doubles, these
                        // stay exact far past any practical window size.
                        double v = ppInp[j][x + i];
                        s += v;
                        q += v * v;
                    }
                // Rounding clips to 65535 before the cast.
                pOut[x] = (ushort)Round(this.Variance(s, q, list), ushort.MaxValue);
            }
        }

        private unsafe void LocalVarianceFuncBGR(ushort*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            for (int x = 0; x < sizeX; x++)
                for (int c = 0; c < 3; c++)
                {
                    double s = 0, q = 0;
                    for (int j = 0; j < kernelSizeY; j++)
                        for (int i = 0; i < kernelSizeX; i++)
                        {
                            double v = ppInp[j][(x + i) * 3 + c];
                            s += v;
                            q += v * v;
                        }
                    pOut[x * 3 + c] = (ushort)Round(this.Variance(s, q, list), ushort.MaxValue);
                }
        }

        private unsafe void LocalVarianceFunc(float*[] ppInp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            for (int x = 0; x < sizeX; x++)
            {
                double s = 0, q = 0;
                for (int j = 0; j < kernelSizeY; j++)
                    for (int i = 0; i < kernelSizeX; i++)
                    {
                        // Float inputs may be negative or fractional. The variance formula needs
                        // no change for them.
                        double v = ppInp[j][x + i];
                        s += v;
                        q += v * v;
                    }
                // A float output is neither rounded nor clipped, so it keeps the full variance or
                // its scaled value.
                pOut[x] = (float)this.Variance(s, q, list);
            }
        }

        /// <summary>
        /// Float input and byte output make large variances saturate at 255. A negative
        /// normalization mode with a small NormFactor can bring them into range first.
        /// </summary>
        private unsafe void LocalVarianceFunc(float*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            for (int x = 0; x < sizeX; x++)
            {
                double s = 0, q = 0;
                for (int j = 0; j < kernelSizeY; j++)
                    for (int i = 0; i < kernelSizeX; i++)
                    {
                        double v = ppInp[j][x + i];
                        s += v;
                        q += v * v;
                    }
                pOut[x] = (byte)Round(this.Variance(s, q, list), byte.MaxValue);
            }
        }

        private unsafe void LocalVarianceFuncBGR(float*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            for (int x = 0; x < sizeX; x++)
                for (int c = 0; c < 3; c++)
                {
                    double s = 0, q = 0;
                    for (int j = 0; j < kernelSizeY; j++)
                        for (int i = 0; i < kernelSizeX; i++)
                        {
                            // The layout is the same as the byte BGR form, only with float
                            // samples.
                            double v = ppInp[j][(x + i) * 3 + c];
                            s += v;
                            q += v * v;
                        }
                    pOut[x * 3 + c] = (byte)Round(this.Variance(s, q, list), byte.MaxValue);
                }
        }

        /// <summary>
        /// This is the float-input form with 16-bit output, saturating at 65535.
        /// </summary>
        private unsafe void LocalVarianceFunc(float*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            for (int x = 0; x < sizeX; x++)
            {
                double s = 0, q = 0;
                for (int j = 0; j < kernelSizeY; j++)
                    for (int i = 0; i < kernelSizeX; i++)
                    {
                        double v = ppInp[j][x + i];
                        s += v;
                        q += v * v;
                    }
                pOut[x] = (ushort)Round(this.Variance(s, q, list), ushort.MaxValue);
            }
        }

        private unsafe void LocalVarianceFuncBGR(float*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            for (int x = 0; x < sizeX; x++)
                for (int c = 0; c < 3; c++)
                {
                    double s = 0, q = 0;
                    for (int j = 0; j < kernelSizeY; j++)
                        for (int i = 0; i < kernelSizeX; i++)
                        {
                            double v = ppInp[j][(x + i) * 3 + c];
                            s += v;
                            q += v * v;
                        }
                    // The result is rounded and clipped per channel to the 16-bit range.
                    pOut[x * 3 + c] = (ushort)Round(this.Variance(s, q, list), ushort.MaxValue);
                }
        }
    }
}
