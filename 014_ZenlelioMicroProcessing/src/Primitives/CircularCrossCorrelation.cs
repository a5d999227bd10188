/*
 * The frequency-domain arithmetic that Correlation2dFFT and Correlation2dDFT share: the circular
 * cross-correlation C(p) = sum over u of F(u) * M(u - p) of two equally large images, held as
 * row-major arrays, computed as the inverse transform of FFT(F) * conj(FFT(M)). With phaseOnly the
 * cross-power spectrum is reduced to unit magnitude first (phase correlation), which gives a peak
 * near 1 at the shift. The FFT variant uses radix-2 transforms where a side is a power of two; the
 * DFT variant (and any other side length) uses the direct transform.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    internal static class CircularCrossCorrelation
    {
        /// <summary>
        /// Returns C (width * height values, row-major); C[0] is the zero shift, and shift p lies
        /// at index p modulo the size on each axis.
        /// </summary>
        public static double[] Compute(double[] fixedImage, double[] movingImage, int width, int height, bool phaseOnly, bool directOnly)
        {
            int n = width * height;
            var fr = new double[n];
            var fi = new double[n];
            var mr = new double[n];
            var mi = new double[n];
            Array.Copy(fixedImage, fr, n);
            Array.Copy(movingImage, mr, n);

            Transform2d(fr, fi, width, height, false, directOnly);
            Transform2d(mr, mi, width, height, false, directOnly);

            for (int k = 0; k < n; k++)
            {
                // F * conj(M)
                double re = fr[k] * mr[k] + fi[k] * mi[k];
                double im = fi[k] * mr[k] - fr[k] * mi[k];
                if (phaseOnly)
                {
                    double magnitude = Math.Sqrt(re * re + im * im);
                    if (magnitude > 0)
                    {
                        re /= magnitude;
                        im /= magnitude;
                    }
                }

                fr[k] = re;
                fi[k] = im;
            }

            Transform2d(fr, fi, width, height, true, directOnly);
            return fr;
        }

        /// <summary>
        /// In-place 2D discrete Fourier transform of a row-major complex array; the inverse divides
        /// by the number of values.
        /// </summary>
        private static void Transform2d(double[] re, double[] im, int width, int height, bool inverse, bool directOnly)
        {
            var rowRe = new double[width];
            var rowIm = new double[width];
            for (int y = 0; y < height; y++)
            {
                Array.Copy(re, y * width, rowRe, 0, width);
                Array.Copy(im, y * width, rowIm, 0, width);
                Transform1d(rowRe, rowIm, inverse, directOnly);
                Array.Copy(rowRe, 0, re, y * width, width);
                Array.Copy(rowIm, 0, im, y * width, width);
            }

            var colRe = new double[height];
            var colIm = new double[height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    colRe[y] = re[y * width + x];
                    colIm[y] = im[y * width + x];
                }

                Transform1d(colRe, colIm, inverse, directOnly);
                for (int y = 0; y < height; y++)
                {
                    re[y * width + x] = colRe[y];
                    im[y * width + x] = colIm[y];
                }
            }

            if (inverse)
            {
                double scale = 1.0 / re.Length;
                for (int k = 0; k < re.Length; k++)
                {
                    re[k] *= scale;
                    im[k] *= scale;
                }
            }
        }

        private static void Transform1d(double[] re, double[] im, bool inverse, bool directOnly)
        {
            int n = re.Length;
            double sign = inverse ? 1 : -1;
            if (directOnly || (n & (n - 1)) != 0)
            {
                var outRe = new double[n];
                var outIm = new double[n];
                for (int k = 0; k < n; k++)
                {
                    for (int t = 0; t < n; t++)
                    {
                        double a = sign * 2 * Math.PI * ((long)k * t % n) / n;
                        double c = Math.Cos(a), s = Math.Sin(a);
                        outRe[k] += re[t] * c - im[t] * s;
                        outIm[k] += re[t] * s + im[t] * c;
                    }
                }

                Array.Copy(outRe, re, n);
                Array.Copy(outIm, im, n);
                return;
            }

            // Bit-reversal permutation, then the butterflies.
            for (int j = 1, b = 0; j < n; j++)
            {
                int bit = n >> 1;
                for (; (b & bit) != 0; bit >>= 1)
                {
                    b ^= bit;
                }

                b ^= bit;
                if (j < b)
                {
                    double t = re[j]; re[j] = re[b]; re[b] = t;
                    t = im[j]; im[j] = im[b]; im[b] = t;
                }
            }

            for (int length = 2; length <= n; length <<= 1)
            {
                double a = sign * 2 * Math.PI / length;
                double wr = Math.Cos(a), wi = Math.Sin(a);
                for (int start = 0; start < n; start += length)
                {
                    double cr = 1, ci = 0;
                    for (int k = 0; k < length / 2; k++)
                    {
                        int p = start + k, q = start + k + length / 2;
                        double tr = re[q] * cr - im[q] * ci;
                        double ti = re[q] * ci + im[q] * cr;
                        re[q] = re[p] - tr;
                        im[q] = im[p] - ti;
                        re[p] += tr;
                        im[p] += ti;
                        double nr = cr * wr - ci * wi;
                        ci = cr * wi + ci * wr;
                        cr = nr;
                    }
                }
            }
        }
    }
}
