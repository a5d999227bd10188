/*
 * Interpolates sampled real or complex data with a piecewise cubic polynomial for each interval
 * between sorted sample positions. Each constructor stores the sample positions and gets one
 * coefficient row per sample from CalculateCubicSplines. It then scales entries 2 and 3 by 1/2 and
 * 1/6, so every row can be evaluated as C0 + C1·X + C2·X² + C3·X³, where X is the distance from
 * that row's sample. A complex spline keeps separate rows for the real and imaginary parts. Every
 * evaluation first calls GetIndex to find the interval, and it starts that search from the index
 * cached by the previous call.
 */
using System;

namespace Zenlelio.Micro.Processing.Numerics
{

    /// <summary>
    /// Represents a cubic spline. The values (or the real and imaginary parts for a complex spline) 
    /// are provided as sampled values, e.g. an array. The spline is piecewise third order.
    /// 
    /// Sampled values can be equidistant abscissae or arbitrary spaced values.
    /// </summary>
    public partial class CubicSpline
    {

        #region Members

        /// <summary>
        /// The abscissae values.
        /// </summary>
        private double[] abscissaeSampled;
        /// <summary>    
        /// The cofficients for the equidistant abscissae.
        /// </summary>
        private double[][] coeffs;
        /// <summary>
        /// The cofficients for the equidistant abscissae, for the imaginary part of the spline.
        /// coeffsI may be null since the imaginary part of the spline may be zero.
        /// </summary>
        private double[][] coeffsI;

        /// <summary>
        /// Holds the interval found by the last GetIndex call and is used as the starting point of
        /// the next search. Queries that move steadily along the data therefore need only a few
        /// steps; all evaluation methods of one instance read and write this field.
        /// </summary>
        private int currentIndex;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a real cubic spline from an array of abscissae and sampled values.
        /// </summary>
        /// <param name="abscissae">The abscissae. If null, equidistant abscissae (0, 1, 2, ...) are used.</param>
        /// <param name="sampledFunctionValues">The sampled function values.</param>
        public CubicSpline(double[] abscissae, double[] sampledFunctionValues)
        {
            // A null abscissae array is replaced by 0, 1, 2, …, n − 1, with n taken from the
            // sample count.
            if (abscissae == null)
            {
                abscissae = GetDefaultAbscissae(sampledFunctionValues.Length);
            }
            // The stored positions are cut to the shorter of the two arrays, and only that many
            // coefficient rows are scaled below.
            int mSize = Math.Min(abscissae.Length, sampledFunctionValues.Length);
            this.abscissaeSampled = new double[mSize];
            Array.Copy(abscissae, this.abscissaeSampled, mSize);

            coeffs = CalculateCubicSplines(abscissae, sampledFunctionValues);
            for (long i = 0; i < mSize; ++i)
            {
                // The 1/2 and 1/6 factors are applied once, here, so that evaluation is a plain
                // Horner sum with no further division.
                coeffs[i][2] *= 0.5;
                coeffs[i][3] *= 1.0 / 6.0;
            }
        }

        /// <summary>
        /// Construct a complex cubic spline from an array of abscissae with sampled values.
        /// </summary>
        /// <param name="abscissae">The abscissae. If null, equidistant abscissae (0, 1, 2, ...) are used.</param>
        /// <param name="sampledFunctionValues">The complex sampled function values.</param>
        public CubicSpline(double[] abscissae, Number[] sampledFunctionValues)
        {
            if (abscissae == null)
            {
                abscissae = GetDefaultAbscissae(sampledFunctionValues.Length);
            }
            int mSize = Math.Min(abscissae.Length, sampledFunctionValues.Length);
            this.abscissaeSampled = new double[mSize];
            Array.Copy(abscissae, this.abscissaeSampled, mSize);

            // The real and imaginary parts are fitted as two independent real splines over the
            // same positions.
            coeffs = CalculateCubicSplines(abscissae, sampledFunctionValues, true);
            coeffsI = CalculateCubicSplines(abscissae, sampledFunctionValues, false);
            for (long i = 0; i < mSize; ++i)
            {
                coeffs[i][2] *= 0.5;
                coeffs[i][3] *= 1.0 / 6.0;
                coeffsI[i][2] *= 0.5;
                coeffsI[i][3] *= 1.0 / 6.0;
            }
        }


        /// <summary>
        /// Construct a real cubic spline from an array of abscissae and sampled values.
        /// The sampled values are stored as float[n].
        /// </summary>
        public unsafe CubicSpline(double[] abscissae, float* pSampledFunctionValues)
        {
            // abscissae must not be null, and pSampledFunctionValues must point to at least
            // abscissae.Length floats, because no length check is made against the pointer.
            int mSize = abscissae.Length;
            this.abscissaeSampled = new double[mSize];

            coeffs = CalculateCubicSplines(abscissae, pSampledFunctionValues);
            for (long i = 0; i < mSize; ++i)
            {
                this.abscissaeSampled[i] = abscissae[i];
                coeffs[i][2] *= 0.5;
                coeffs[i][3] *= 1.0 / 6.0;
            }
        }

        /// <summary>
        /// Construct a real cubic spline with equidistant abscissae (0, 1, 2, ...) and sampled values.
        /// The sampled values are stored as float[n].
        /// </summary>
        public unsafe CubicSpline(int size, float* pSampledFunctionValues)
        {
            // The positions are 0 to size − 1, so pSampledFunctionValues must hold at least size
            // floats.
            this.abscissaeSampled = GetDefaultAbscissae(size);

            coeffs = CalculateCubicSplines(abscissaeSampled, pSampledFunctionValues);
            for (long i = 0; i < size; ++i)
            {
                coeffs[i][2] *= 0.5;
                coeffs[i][3] *= 1.0 / 6.0;
            }
        }

        #endregion

        #region Get...

        /// <summary>
        /// Returns the interpolated function value at the given abscissa.
        /// </summary>
        public double GetValue(double abscissa)
        {
            // Positions below the first sample use row 0 with a negative X, and positions at or
            // beyond the last sample use the last row, so out-of-range queries extrapolate.
            // Example with samples at 0…9: x = 2.25 gives index 2 and X = 0.25, so the value is C0
            // + 0.25·(C1 + 0.25·(C2 + 0.25·C3)).
            GetIndex(abscissaeSampled, abscissa, ref currentIndex);

            double[] C = coeffs[currentIndex];
            double X = abscissa - abscissaeSampled[currentIndex];
            return C[0] + X * (C[1] + X * (C[2] + X * C[3]));
        }

        /// <summary>
        /// Return the interpolated (complex) function values at the given abscissa.
        /// </summary>
        public Number GetComplexValue(double abscissa)
        {
            // A spline built from real data has no imaginary rows, so the call falls back to the
            // real evaluation.
            if (coeffsI == null)
            {
                return new Number(GetValue(abscissa));
            }

            GetIndex(abscissaeSampled, abscissa, ref currentIndex);

            double[] C = coeffs[currentIndex];
            double[] CI = coeffsI[currentIndex];
            double X = abscissa - abscissaeSampled[currentIndex];
            return new Number(C[0] + X * (C[1] + X * (C[2] + X * C[3])),
                (CI[0] + X * (CI[1] + X * (CI[2] + X * CI[3]))));
        }

        /// <summary>
        /// Return the interpolated function value at the given abscissa, store it in a float.
        /// </summary>
        public unsafe void GetValue(float abscissa, float* pValue)
        {
            // The float position is widened to double, and pValue must point to a writable float.
            GetIndex(abscissaeSampled, abscissa, ref currentIndex);

            double[] C = coeffs[currentIndex];
            double X = abscissa - abscissaeSampled[currentIndex];
            *pValue = (float)(C[0] + X * (C[1] + X * (C[2] + X * C[3])));
        }

        /// <summary>
        /// Set new abscissae and interpolate function values accordingly.
        /// </summary>
        /// <param name="abscissae">The new abscissae</param>
        /// <returns>The interpolated function values</returns>
        public double[] GetValues(double[] abscissae)
        {
            // Each lookup starts from the previous index, so sorted abscissae make the search step
            // short.
            double[] result = new double[abscissae.Length];

            for (int i = 0; i < abscissae.Length; i++)
                {
                    GetIndex(abscissaeSampled, abscissae[i], ref currentIndex);

                    double[] C = coeffs[currentIndex];
                    double X = abscissae[i] - abscissaeSampled[currentIndex];
                    result[i] = C[0] + X * (C[1] + X * (C[2] + X * C[3]));
                }
            return result;
        }

        /// <summary>
        /// Set new abscissae and interpolate complex function values accordingly.
        /// </summary>
        /// <param name="abscissae">The new abscissae</param>
        /// <returns>The interpolated complex function values</returns>
        public Number[] GetComplexValues(double[] abscissae)
        {
            Number[] result = new Number[abscissae.Length];

            // A real spline fills every result with its real value and an imaginary part of zero.
            if (coeffsI == null)
            {
                double[] real = GetValues(abscissae);
                for (int i = 0; i < abscissae.Length; i++)
                {
                    result[i].Re = real[i];
                    result[i].Im = 0;
                }
                return result;
            }

            for (int i = 0; i < abscissae.Length; i++)
            {
                GetIndex(abscissaeSampled, abscissae[i], ref currentIndex);

                double[] C = coeffs[currentIndex];
                double[] CI = coeffsI[currentIndex];
                double X = abscissae[i] - abscissaeSampled[currentIndex];
                result[i].Re = C[0] + X * (C[1] + X * (C[2] + X * C[3]));
                result[i].Im = CI[0] + X * (CI[1] + X * (CI[2] + X * CI[3]));
            }
            return result;
        }


        /// <summary>
        /// Set new abscissae and interpolate function values accordingly, store the values in the given array of floats.
        /// </summary>
        /// <param name="abscissae">The new abscissae</param>
        /// <param name="pValues">The interpolated function values</param>
        public unsafe void GetValues(double[] abscissae, float* pValues)
        {
            // The array is pinned for the loop, and pValues must hold at least abscissae.Length
            // floats.
            fixed (double* pAbscissae = abscissae)
            {
                for (int j = 0; j < abscissae.Length; j++)
                {
                    GetIndex(abscissaeSampled, pAbscissae[j], ref currentIndex);

                    double[] C = coeffs[currentIndex];
                    double X = pAbscissae[j] - abscissaeSampled[currentIndex];
                    pValues[j] = (float)(C[0] + X * (C[1] + X * (C[2] + X * C[3])));
                }
            }

        }

        /// <summary>
        /// Get the interpolation weights for the given index (equidistant) into the sampled data.
        /// </summary>
        /// <returns>The interpolation weigths</returns>
        public double[] GetWeights(int index)
        {
            // The returned array is the stored row holding the already scaled coefficients, not a
            // copy, so a caller that writes to it changes later interpolations. An index out of
            // range returns null.
            if (index < 0 || index >= coeffs.Length)
            {
                return null;
            }
            return coeffs[index];
        }

        /// <summary>
        /// Get the interpolation complex weights for the given index (equidistant) into the sampled data.
        /// </summary>
        /// <returns>The interpolation weigths</returns>
        public Number[] GetComplexWeights(int index)
        {
            if (index < 0 || index >= coeffs.Length)
            {
                return null;
            }
            if (coeffsI == null)
            {
                // A real spline wraps each real coefficient on its own in a Number.
                return new Number[] { new Number(coeffs[index][0]), new Number(coeffs[index][1]), new Number(coeffs[index][2]), new Number(coeffs[index][3]) };
            }
            return new Number[] { new Number(coeffs[index][0], coeffsI[index][0]), new Number(coeffs[index][1], coeffsI[index][1]), new Number(coeffs[index][2], coeffsI[index][2]), new Number(coeffs[index][3], coeffsI[index][3]) };
        }

        #endregion

        #region Spline calculations

        /// <summary>
        /// Natural cubic spline through (fx[i], fy[i]) for the first min(fx.Length, fy.Length)
        /// samples: row i holds the value, first, second and third derivative of the cubic on
        /// [fx[i], fx[i+1]] at fx[i]; the last row continues the last interval's cubic.
        /// </summary>
        internal static double[][] CalculateCubicSplines(double[] fx, double[] fy)
        {
            int n = Math.Min(fx.Length, fy.Length);
            double[][] result = new double[n][];
            if (n == 0)
            {
                return result;
            }
            if (n == 1)
            {
                result[0] = new double[] { fy[0], 0, 0, 0 };
                return result;
            }

            // Second derivatives M with M[0] = M[n-1] = 0, by the tridiagonal (Thomas) solve.
            double[] m = new double[n];
            double[] c = new double[n];
            double[] d = new double[n];
            for (int i = 1; i < n - 1; i++)
            {
                double h0 = fx[i] - fx[i - 1];
                double h1 = fx[i + 1] - fx[i];
                double diag = 2.0 * (h0 + h1) - h0 * c[i - 1];
                c[i] = h1 / diag;
                d[i] = (6.0 * ((fy[i + 1] - fy[i]) / h1 - (fy[i] - fy[i - 1]) / h0) - h0 * d[i - 1]) / diag;
            }
            for (int i = n - 2; i > 0; i--)
            {
                m[i] = d[i] - c[i] * m[i + 1];
            }

            for (int i = 0; i < n - 1; i++)
            {
                double h = fx[i + 1] - fx[i];
                double slope = (fy[i + 1] - fy[i]) / h - h * (2.0 * m[i] + m[i + 1]) / 6.0;
                result[i] = new double[] { fy[i], slope, m[i], (m[i + 1] - m[i]) / h };
            }
            double[] last = result[n - 2];
            double hl = fx[n - 1] - fx[n - 2];
            result[n - 1] = new double[] { fy[n - 1], last[1] + hl * (last[2] + 0.5 * hl * last[3]), m[n - 1], last[3] };
            return result;
        }

        private static unsafe double[][] CalculateCubicSplines(double[] fx, float* fy)
        {
            double[] values = new double[fx.Length];
            for (int i = 0; i < fx.Length; i++)
            {
                values[i] = fy[i];
            }
            return CalculateCubicSplines(fx, values);
        }

        private static unsafe double[][] CalculateCubicSplines(double[] fx, Number[] fy, bool useRealPart)
        {
            // Only the first min(fx.Length, fy.Length) values are split out, taking either the Re
            // or the Im part depending on useRealPart.
            int size = Math.Min(fx.Length, fy.Length);
            double[] realOrImagPart = new double[size];
            for (int i = 0; i < size; i++)
                realOrImagPart[i] = useRealPart ? fy[i].Re : fy[i].Im;

            return CalculateCubicSplines(fx, realOrImagPart);
        }


        /// <summary>
        /// Finds the index of the interval of the sorted abscissae <paramref name="fx" /> that contains
        /// <paramref name="x" />, starting the search at the given index.
        /// </summary>
        private static unsafe void GetIndex(double[] fx, double x, ref int index)
        {
            // Finds l so that fx[l] ≤ x < fx[l+1] when the positions increase; positions before
            // the start give 0 and positions after the end give n − 1. Example with fx = 0…9,
            // starting index 2 and x = 7.3: the upward hunt moves l to 3, 4 and 6 while u jumps to
            // 4, 6 and 10. Bisection then tests m = 8, which sets u = 8, and m = 7, which sets l =
            // 7, so the index becomes 7.
            int l, u, m, delta;

            int n = fx.Length;
            l = index;

            if (l < 0)
            {
                l = 0;
            }

            if (l >= n)
            {
                l = n - 1;
            }

            u = l + 1;
            delta = 1;

            fixed (double* pFx = fx)
            {
                // The direction of the data is judged from the first and last positions only.
                // Equal end values, including a single sample, take the decreasing branch.
                if (pFx[n - 1] > pFx[0])
                {
                    // Hunts downward with steps that double each time, so a distant interval is
                    // bracketed in a logarithmic number of steps; an overshoot below zero is
                    // clamped just after.
                    while (l > 0 && pFx[l] > x)
                    {
                        u = l;
                        l -= delta;
                        delta += delta;
                    }

                    if (l < 0)
                    {
                        l = 0;
                    }

                    // Hunts upward in the same doubling way until fx[u] exceeds x or u runs past
                    // the end.
                    while (u < n && pFx[u] <= x)
                    {
                        l = u;
                        u += delta;
                        delta += delta;
                    }


                    // Clamping u to n keeps the bisection below from reading past the array; m
                    // never reaches n while l < n − 1.
                    if (u > n)
                    {
                        u = n;
                    }

                    // Halves [l, u) while keeping fx[l] ≤ x; a position equal to a sample selects
                    // the interval that starts at that sample.
                    while ((m = (l + u) >> 1) != l)
                    {
                        if (x >= pFx[m])
                        {
                            l = m;
                        }
                        else
                        {
                            u = m;
                        }
                    }
                }
                else
                {
                    // This mirrors the increasing branch with every comparison reversed, for
                    // positions sorted in descending order.
                    while (l > 0 && pFx[l] < x)
                    {
                        u = l;
                        l -= delta;
                        delta += delta;
                    }

                    if (l < 0)
                    {
                        l = 0;
                    }

                    while (u < n && pFx[u] >= x)
                    {
                        l = u;
                        u += delta;
                        delta += delta;
                    }

                    if (u > n)
                    {
                        u = n;
                    }

                    while ((m = (l + u) >> 1) != l)
                    {
                        if (x <= pFx[m])
                        {
                            l = m;
                        }
                        else
                        {
                            u = m;
                        }
                    }
                }
            }
            index = l;
        }

        static double[] GetDefaultAbscissae(int size)
        {
            // Fills the positions 0, 1, …, size − 1 used when no abscissae are given.
            double[] defaultAbscissae = new double[size];
            for (int i = 0; i < size; i++)
                defaultAbscissae[i] = i;

            return defaultAbscissae;
        }

        #endregion
    }
        
}
