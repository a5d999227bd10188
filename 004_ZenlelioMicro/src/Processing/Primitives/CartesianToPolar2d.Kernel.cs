/*
 * The computing half of CartesianToPolar2d (absent; a standard definition): output row i is the
 * ray at the angle of CosTheta[i]/SineTheta[i] from the centre of the input plane, column r the
 * point at radius r on it; the input is read by the Interpolation mode (bilinear for Linear and
 * Cubic, else the nearest pixel), 0 outside the input and its border.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class CartesianToPolar2d
    {
        private void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            double cx = inputData.width / 2.0, cy = inputData.height / 2.0;
            int channels = Image2dDataPixels.GetChannels(outputData.PixelType);
            int rows = Math.Min(outputData.height, this.cosTheta.Length);
            for (int i = 0; i < rows; i++)
            {
                for (int r = 0; r < outputData.width; r++)
                {
                    double x = cx + r * this.cosTheta[i], y = cy + r * this.sineTheta[i];
                    for (int c = 0; c < channels; c++)
                    {
                        Image2dDataPixels.Set(outputData, r, i, c, PolarSampling.Sample(inputData, x, y, c, this.Interpolation));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads an Image2dData at a non-integer position for the polar transforms.
    /// </summary>
    internal static class PolarSampling
    {
        internal static double Sample(Image2dData data, double x, double y, int c, Interpolation interpolation)
        {
            if (interpolation == Interpolation.NearestNeighbour)
            {
                int ix = (int)Math.Round(x), iy = (int)Math.Round(y);
                return Inside(data, ix, iy) ? Image2dDataPixels.Get(data, ix, iy, c) : 0;
            }

            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            double fx = x - x0, fy = y - y0, sum = 0;
            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < 2; i++)
                {
                    double w = (i == 0 ? 1 - fx : fx) * (j == 0 ? 1 - fy : fy);
                    if (w != 0 && Inside(data, x0 + i, y0 + j))
                    {
                        sum += w * Image2dDataPixels.Get(data, x0 + i, y0 + j, c);
                    }
                }
            }

            return sum;
        }

        private static bool Inside(Image2dData data, int x, int y)
        {
            return x >= -data.border.left && y >= -data.border.top && x < data.width + data.border.right && y < data.height + data.border.bottom;
        }
    }
}
