/*
 * The common run of the 3x3 gradient and contour filters of the analysis functions (GradientSum2d,
 * GradientMax2d, EnhanceContour2d): edges repeated, one result per pixel and channel; under Auto
 * the range of the results is gathered in NormMin/NormMax (the functions' first pass), under the
 * negative (scaling) modes that range is stretched over the output type, as in the 3D filters.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public abstract class GradientFilter2d : FilterBase2d
    {
        protected GradientFilter2d()
        {
        }

        /// <inheritdoc />
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16 || pixelType == PixelType.Gray32Float
                || pixelType == PixelType.Bgr24 || pixelType == PixelType.Bgr48 || pixelType == PixelType.Bgr96Float;
        }

        /// <inheritdoc />
        public override void Execute()
        {
            if (!SupportsInputPixelType(Input.PixelType))
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, Input.PixelType);
            }

            if (Output.Width != Input.Width || Output.Height != Input.Height || Output.PixelType != Input.PixelType)
            {
                Output.Initialize(Input.Width, Input.Height, Input.PixelType);
            }

            using (new ImageDataLock(Input, Output))
            {
                if ((int)Normalization < 0)
                {
                    float typeWidth = (float)(PixelHelper.GetMaxValue(Output.PixelType) - PixelHelper.GetMinValue(Output.PixelType));
                    float range = NormMax - NormMin;
                    NormOffset = -NormMin;
                    if (range == 0)
                    {
                        range = 2;
                        NormOffset = 1 - NormMin;
                    }

                    NormFactor = typeWidth / range;
                }
                else if (Normalization == NormalizeMode.Auto)
                {
                    NormMin = float.MaxValue;
                    NormMax = float.MinValue;
                }

                Image2dData input = Input.Data;
                Image2dData output = Output.Data;
                int channels = Image2dDataPixels.GetChannels(input.PixelType);
                double[] window = new double[9];
                for (int y = 0; y < input.Height; y++)
                {
                    for (int x = 0; x < input.Width; x++)
                    {
                        for (int c = 0; c < channels; c++)
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                for (int i = 0; i < 3; i++)
                                {
                                    window[j * 3 + i] = Image2dDataPixels.GetClamped(input, x + i - 1, y + j - 1, c);
                                }
                            }

                            double r = Compute(window);
                            if (Normalization == NormalizeMode.Auto)
                            {
                                NormMin = Math.Min(NormMin, (float)r);
                                NormMax = Math.Max(NormMax, (float)r);
                            }

                            Image2dDataPixels.SetNormalized(output, x, y, c, r, Normalization, NormOffset, NormFactor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computes the result of one pixel from its 3x3 window (row by row, the pixel at 4).
        /// </summary>
        protected abstract double Compute(double[] window);

        /// <summary>
        /// Gets the absolute differences across the pixel in the four directions: horizontal,
        /// vertical and the two diagonals.
        /// </summary>
        protected static void GetGradients(double[] w, out double g0, out double g90, out double g45, out double g135)
        {
            g0 = Math.Abs(w[5] - w[3]);
            g90 = Math.Abs(w[7] - w[1]);
            g45 = Math.Abs(w[2] - w[6]);
            g135 = Math.Abs(w[8] - w[0]);
        }
    }
}
