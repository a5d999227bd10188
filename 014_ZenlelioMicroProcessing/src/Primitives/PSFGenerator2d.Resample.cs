/*
 * The resampling steps of PSFGenerator2d, from the oversampled grids of Execute back to Output's
 * size. Both act on frequency data: oversampling covers the same extent with a finer step, so the
 * frequency step stays and the frequency range grows by the factor.
 * ResampleR: the Hankel rows (full width 2 * width - 1, as PSFConverterPrimitive) are read at the
 * frequencies of the coarse grid (linear interpolation) and divided by factor^2 (the finer ring
 * sum over the same area). ResampleZ: the block shifted (centred) rows keep the central
 * Output.Height rows around height / 2, divided by the factor.
 */
using System;

using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class PSFGenerator2d
    {
        /// <summary>
        /// Returns a new image of width input.Width / factor holding the resampled rows of input.
        /// </summary>
        private Image2d ResampleR(Image2d input, int factor)
        {
            Image2d output = new Image2d(Math.Max(1, input.Width / factor), input.Height, input.PixelType);
            ResampleR(input, output, factor);
            return output;
        }

        /// <summary>
        /// Fills output with the Hankel rows of input, oversampled radially by factor.
        /// </summary>
        private void ResampleR(Image2d input, Image2d output, int factor)
        {
            using (new ImageDataLock(input, output))
            {
                Image2dData src = input.Data, dst = output.Data;
                int rows = Math.Min(src.height, dst.height);
                // Frequency k of the coarse grid lies at k * (2 * Win - 1) / (factor * (2 * Wout - 1)) on the fine one.
                double step = (2.0 * src.width - 1) / (factor * (2.0 * dst.width - 1));
                double scale = 1.0 / ((double)factor * factor);
                for (int y = 0; y < rows; ++y)
                {
                    for (int k = 0; k < dst.width; ++k)
                    {
                        double p = k * step;
                        int p0 = Math.Min((int)p, src.width - 1);
                        int p1 = Math.Min(p0 + 1, src.width - 1);
                        double t = p - p0;
                        double re = (1 - t) * PSFConverterPrimitive.GetReal(src, p0, y) + t * PSFConverterPrimitive.GetReal(src, p1, y);
                        double im = (1 - t) * PSFConverterPrimitive.GetImaginary(src, p0, y) + t * PSFConverterPrimitive.GetImaginary(src, p1, y);
                        PSFConverterPrimitive.SetValue(dst, k, y, re * scale, im * scale);
                    }
                }
            }
        }

        /// <summary>
        /// Fills output with the central rows of the axially oversampled, block shifted spectrum.
        /// </summary>
        private void ResampleZ(Image2d input, Image2d output, int factor)
        {
            using (new ImageDataLock(input, output))
            {
                Image2dData src = input.Data, dst = output.Data;
                int columns = Math.Min(src.width, dst.width);
                int shift = src.height / 2 - dst.height / 2;
                double scale = 1.0 / factor;
                for (int y = 0; y < dst.height; ++y)
                {
                    int sy = y + shift;
                    for (int x = 0; x < columns; ++x)
                    {
                        if (sy < 0 || sy >= src.height)
                            PSFConverterPrimitive.SetValue(dst, x, y, 0, 0);
                        else
                            PSFConverterPrimitive.SetValue(dst, x, y, PSFConverterPrimitive.GetReal(src, x, sy) * scale, PSFConverterPrimitive.GetImaginary(src, x, sy) * scale);
                    }
                }
            }
        }
    }
}
