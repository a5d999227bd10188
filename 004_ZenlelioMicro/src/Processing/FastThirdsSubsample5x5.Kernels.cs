/*
 * The computing halves of the thirds subsampling (absent; a standard definition): each output
 * pixel (x, y) is the 5x5 weighted mean around the centre (3x + 1, 3y + 1) of its 3x3 input block,
 * with the separable weights 1 2 3 2 1 (a 3-box convolved with a 3-box, sum 9 per axis), so no
 * input pixel is lost and no aliasing comes in. FastThirdsSubsample5x5Filter2dWithBorder reads
 * the one-pixel border it requests; FastThirdsSubsample5x5Filter2d has none and clamps the window
 * to the input. Integer results are rounded (and clipped to the range of the pixel type).
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
    internal static class ThirdsSubsample5x5
    {
        internal static readonly int[] Weights = { 1, 2, 3, 2, 1 };

        /// <summary>
        /// Weighted sum of channel c over the 5x5 window of output pixel (x, y); read gives one
        /// input value (x, y, c), reaching one pixel into the border.
        /// </summary>
        internal static double Value(int x, int y, int c, Func<int, int, int, double> read)
        {
            double sum = 0;
            for (int j = 0; j < 5; j++)
            {
                for (int i = 0; i < 5; i++)
                {
                    sum += Weights[j] * Weights[i] * read(3 * x - 1 + i, 3 * y - 1 + j, c);
                }
            }

            return sum / 81.0;
        }
    }

    internal unsafe sealed partial class FastThirdsSubsample5x5Filter2dWithBorder
    {
        private static void CalculateRow(int y, int xend, byte** ppInp, byte** ppOut)
        {
            CalculateRow(y, xend, 1, (x, r, c) => ppInp[r][x], (x, c, v) => ppOut[y][x] = (byte)Math.Round(v));
        }

        private static void CalculateRow(int y, int xend, ushort** ppInp, ushort** ppOut)
        {
            CalculateRow(y, xend, 1, (x, r, c) => ppInp[r][x], (x, c, v) => ppOut[y][x] = (ushort)Math.Round(v));
        }

        private static void CalculateRow(int y, int xend, float** ppInp, float** ppOut)
        {
            CalculateRow(y, xend, 1, (x, r, c) => ppInp[r][x], (x, c, v) => ppOut[y][x] = (float)v);
        }

        private static void CalculateRow(int y, int xend, Bgr24Pixel** ppInp, Bgr24Pixel** ppOut)
        {
            byte** inp = (byte**)ppInp, outp = (byte**)ppOut;
            CalculateRow(y, xend, 3, (x, r, c) => inp[r][x * 3 + c], (x, c, v) => outp[y][x * 3 + c] = (byte)Math.Round(v));
        }

        private static void CalculateRow(int y, int xend, Bgra32Pixel** ppInp, Bgra32Pixel** ppOut)
        {
            byte** inp = (byte**)ppInp, outp = (byte**)ppOut;
            CalculateRow(y, xend, 4, (x, r, c) => inp[r][x * 4 + c], (x, c, v) => outp[y][x * 4 + c] = (byte)Math.Round(v));
        }

        private static void CalculateRow(int y, int xend, Bgr48Pixel** ppInp, Bgr48Pixel** ppOut)
        {
            ushort** inp = (ushort**)ppInp, outp = (ushort**)ppOut;
            CalculateRow(y, xend, 3, (x, r, c) => inp[r][x * 3 + c], (x, c, v) => outp[y][x * 3 + c] = (ushort)Math.Round(v));
        }

        private static void CalculateRow(int y, int xend, Bgr96FloatPixel** ppInp, Bgr96FloatPixel** ppOut)
        {
            float** inp = (float**)ppInp, outp = (float**)ppOut;
            CalculateRow(y, xend, 3, (x, r, c) => inp[r][x * 3 + c], (x, c, v) => outp[y][x * 3 + c] = (float)v);
        }

        private static void CalculateRow(int y, int xend, int channels, Func<int, int, int, double> read, Action<int, int, double> write)
        {
            for (int x = 0; x < xend; x++)
            {
                for (int c = 0; c < channels; c++)
                {
                    write(x, c, ThirdsSubsample5x5.Value(x, y, c, read));
                }
            }
        }
    }

    public partial class FastThirdsSubsample5x5Filter2d
    {
        private static void ExecuteOnData(Image2d input, Image2d output)
        {
            Image2dData inputData = input.Data, outputData = output.Data;
            int channels = output.PixelType.GetComponentCount();
            int maxX = inputData.width - 1, maxY = inputData.height - 1;
            for (int y = 0; y < outputData.height; y++)
            {
                for (int x = 0; x < outputData.width; x++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        double value = ThirdsSubsample5x5.Value(x, y, c, (ix, iy, ic) => Image2dDataPixels.Get(inputData, Math.Max(0, Math.Min(maxX, ix)), Math.Max(0, Math.Min(maxY, iy)), ic));
                        Image2dDataPixels.Set(outputData, x, y, c, value);
                    }
                }
            }
        }
    }
}
