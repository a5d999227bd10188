/*
 * The recursion of IIRFilter2d on Float32 lines, along X and/or Y as Dimension says (Deriche's
 * recursive filters, 1987/1990): SmoothOrder2 sums a causal pass
 * y[n] = a0 x[n] + a1 x[n-1] + b1 y[n-1] + b2 y[n-2] and an anti-causal pass
 * y'[n] = a2 x[n+1] + a3 x[n+2] + b1 y'[n+1] + b2 y'[n+2] (coefficients a0..a3, b1, b2 of
 * SecondOrderCoeff); SmoothOrder1 runs the exponential smoothing y[n] = (1 - c) x[n] + c y[n-1]
 * forwards and then backwards; LaplaceOfGauss sums y[n] = x[n-1] + b1 y[n-1] + b2 y[n-2] and its
 * mirror, scaled by the gain, minus the gain-scaled smoothing of x itself (second difference of
 * the smoothed line). Values before and after a line repeat its edge values.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
    public partial class IIRFilter2d
    {
        private void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            int width = Math.Min(inputData.Width, outputData.Width);
            int height = Math.Min(inputData.Height, outputData.Height);
            var image = new double[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    image[y * width + x] = Zenlelio.Micro.Processing.Primitives.Image2dDataPixels.Get(inputData, x, y, 0);

            bool alongX = (this.Dimension & ProcessingDimensions.X) != 0 || this.Dimension == 0;
            bool alongY = (this.Dimension & ProcessingDimensions.Y) != 0 || this.Dimension == 0;
            if (this.filterType == IirFilterType.LaplaceOfGauss && alongX && alongY && this.coefficients != null)
            {
                image = this.LaplacianOfGaussian(image, width, height);
                alongX = alongY = false;
            }

            if (alongX)
            {
                var line = new double[width];
                for (int y = 0; y < height; y++)
                {
                    Array.Copy(image, y * width, line, 0, width);
                    line = this.FilterLine(line);
                    Array.Copy(line, 0, image, y * width, width);
                }
            }

            if (alongY)
            {
                var line = new double[height];
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                        line[y] = image[y * width + x];
                    line = this.FilterLine(line);
                    for (int y = 0; y < height; y++)
                        image[y * width + x] = line[y];
                }
            }

            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    Zenlelio.Micro.Processing.Primitives.Image2dDataPixels.Set(outputData, x, y, 0, image[y * width + x]);
        }

        private double[] FilterLine(double[] x)
        {
            int n = x.Length;
            var c = this.coefficients;
            var result = new double[n];
            if (n == 0 || c == null)
            {
                Array.Copy(x, result, n);
                return result;
            }

            Func<int, double> at = i => x[i < 0 ? 0 : (i >= n ? n - 1 : i)];
            switch (this.filterType)
            {
                case IirFilterType.SmoothOrder1:
                {
                    double previous = x[0];
                    for (int i = 0; i < n; i++)
                    {
                        previous = (1 - c[0]) * x[i] + c[0] * previous;
                        result[i] = previous;
                    }

                    previous = result[n - 1];
                    for (int i = n - 1; i >= 0; i--)
                    {
                        previous = (1 - c[1]) * result[i] + c[1] * previous;
                        result[i] = previous;
                    }

                    return result;
                }

                case IirFilterType.SmoothOrder2:
                {
                    double a0 = c[0], a1 = c[1], a2 = c[2], a3 = c[3], b1 = c[4], b2 = c[5];
                    // Steady state of a constant edge value v: y = v (a0 + a1) / (1 - b1 - b2).
                    double causal1 = at(0) * (a0 + a1) / (1 - b1 - b2), causal2 = causal1;
                    for (int i = 0; i < n; i++)
                    {
                        double y = a0 * x[i] + a1 * at(i - 1) + b1 * causal1 + b2 * causal2;
                        causal2 = causal1;
                        causal1 = y;
                        result[i] = y;
                    }

                    double anti1 = at(n - 1) * (a2 + a3) / (1 - b1 - b2), anti2 = anti1;
                    for (int i = n - 1; i >= 0; i--)
                    {
                        double y = a2 * at(i + 1) + a3 * at(i + 2) + b1 * anti1 + b2 * anti2;
                        anti2 = anti1;
                        anti1 = y;
                        result[i] += y;
                    }

                    return result;
                }

                case IirFilterType.LaplaceOfGauss:
                {
                    double b1 = c[0], b2 = c[1], gain = c[2];
                    double causal1 = at(0) / (1 - b1 - b2), causal2 = causal1;
                    for (int i = 0; i < n; i++)
                    {
                        double y = at(i - 1) + b1 * causal1 + b2 * causal2;
                        causal2 = causal1;
                        causal1 = y;
                        result[i] = y;
                    }

                    double anti1 = at(n - 1) / (1 - b1 - b2), anti2 = anti1;
                    for (int i = n - 1; i >= 0; i--)
                    {
                        double y = at(i + 1) + b1 * anti1 + b2 * anti2;
                        anti2 = anti1;
                        anti1 = y;
                        result[i] = gain * (result[i] + y) - 2 * gain * x[i] / (1 - b1 - b2);
                    }

                    return result;
                }

                default:
                    Array.Copy(x, result, n);
                    return result;
            }
        }
    }
}
