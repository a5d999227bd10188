/*
 * Sampled Gaussian kernels and the separable one-dimensional convolution that the Gaussian
 * derivative primitives share. A kernel has 2r + 1 taps for the offsets -r..r, r being three sigma
 * rounded up. The derivative kernel is scaled so that a ramp of slope 1 gives exactly 1. The
 * convolution repeats the edge values outside the image.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    internal static class GaussianKernels
    {
        /// <summary>Normalized Gaussian of sigma (a single tap of 1 when sigma is 0 or less).</summary>
        public static double[] Smoothing(double sigma)
        {
            int radius = Radius(sigma);
            var kernel = new double[2 * radius + 1];
            double sum = 0;
            for (int k = -radius; k <= radius; k++)
            {
                kernel[k + radius] = sigma > 0 ? Math.Exp(-(k * k) / (2 * sigma * sigma)) : 1.0;
                sum += kernel[k + radius];
            }

            for (int i = 0; i < kernel.Length; i++)
            {
                kernel[i] /= sum;
            }

            return kernel;
        }

        /// <summary>
        /// First derivative of the Gaussian of sigma: tap k is k G(k) / sum of j^2 G(j), applied as
        /// the sum of tap k times f(x + k). Sigma 0 or less gives the central difference.
        /// </summary>
        public static double[] Derivative(double sigma)
        {
            int radius = Math.Max(Radius(sigma), 1);
            var kernel = new double[2 * radius + 1];
            double moment = 0;
            for (int k = -radius; k <= radius; k++)
            {
                double g = sigma > 0 ? Math.Exp(-(k * k) / (2 * sigma * sigma)) : (Math.Abs(k) == 1 ? 1.0 : 0.0);
                kernel[k + radius] = k * g;
                moment += k * k * g;
            }

            for (int i = 0; i < kernel.Length; i++)
            {
                kernel[i] /= moment;
            }

            return kernel;
        }

        /// <summary>
        /// Convolves a row-major width x height image along X (alongX) or Y with a kernel made by
        /// Smoothing or Derivative: out(x) = sum of kernel[k + r] * f(x + k).
        /// </summary>
        public static float[] Convolve(float[] values, int width, int height, bool alongX, double[] kernel)
        {
            int radius = kernel.Length / 2;
            var result = new float[values.Length];
            int length = alongX ? width : height;
            int lines = alongX ? height : width;
            for (int n = 0; n < lines; n++)
            {
                for (int t = 0; t < length; t++)
                {
                    double sum = 0;
                    for (int k = -radius; k <= radius; k++)
                    {
                        int u = t + k;
                        u = u < 0 ? 0 : (u >= length ? length - 1 : u);
                        sum += kernel[k + radius] * (alongX ? values[n * width + u] : values[u * width + n]);
                    }

                    result[alongX ? n * width + t : t * width + n] = (float)sum;
                }
            }

            return result;
        }

        private static int Radius(double sigma)
        {
            return sigma > 0 ? (int)Math.Ceiling(3 * sigma) : 0;
        }
    }
}
