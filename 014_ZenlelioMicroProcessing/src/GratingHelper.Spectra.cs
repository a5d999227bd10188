/*
 * The grating helper's spectra and smoothing: the windowed DFT of projection profiles (half
 * spectrum, bins 0..N/2), the 1D binomial smoothing, and the projection of an image by the
 * Projection function.
 */
using System;
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
    public static partial class GratingHelper
    {
        /// <summary>
        /// DFT of each row (standard definition, X(k) = sum x(n) w(n) exp(-2 pi i k n / N)) for
        /// k = 0..N/2, the row weighted by the window first.
        /// </summary>
        public static Gray64ComplexFloatPixel[][] DftArray(float[][] inputArray, DftWindowMode dftWindow)
        {
            var output = new Gray64ComplexFloatPixel[inputArray.Length][];
            for (int row = 0; row < inputArray.Length; row++)
            {
                float[] input = inputArray[row];
                int n = input.Length;
                float[] window = GetWindow(n, dftWindow);
                var spectrum = new Gray64ComplexFloatPixel[n / 2 + 1];
                for (int k = 0; k < spectrum.Length; k++)
                {
                    double real = 0;
                    double imaginary = 0;
                    for (int i = 0; i < n; i++)
                    {
                        double angle = -2 * Math.PI * k * i / n;
                        double value = input[i] * window[i];
                        real += value * Math.Cos(angle);
                        imaginary += value * Math.Sin(angle);
                    }

                    spectrum[k] = new Gray64ComplexFloatPixel((float)real, (float)imaginary);
                }

                output[row] = spectrum;
            }

            return output;
        }

        /// <summary>
        /// Binomial smoothing, nIterations passes of the kernel [1 2 1] / 4 with the end values
        /// repeated (0 passes return a copy).
        /// </summary>
        private static float[] BinomialFilter(float[] input, int nIterations)
        {
            float[] current = (float[])input.Clone();
            int count = current.Length;
            for (int iteration = 0; iteration < nIterations && count > 1; iteration++)
            {
                var next = new float[count];
                for (int i = 0; i < count; i++)
                {
                    float left = current[Math.Max(i - 1, 0)];
                    float right = current[Math.Min(i + 1, count - 1)];
                    next[i] = 0.25f * left + 0.5f * current[i] + 0.25f * right;
                }

                current = next;
            }

            return current;
        }

        private static float[] GetWindow(int size, DftWindowMode dftWindow)
        {
            switch (dftWindow)
            {
                case DftWindowMode.Hann:
                case DftWindowMode.Hanning:
                    var hann = new float[size];
                    for (int i = 0; i < size; i++)
                    {
                        hann[i] = size > 1 ? (float)(0.5 - 0.5 * Math.Cos(2 * Math.PI * i / (size - 1))) : 1f;
                    }

                    return hann;

                case DftWindowMode.Hamming:
                case DftWindowMode.Blackman:
                case DftWindowMode.Bartlett:
                case DftWindowMode.Welch:
                    return FFTHelpers.CreateWindow(size, false, false, dftWindow);

                default:
                    var rectangular = new float[size];
                    for (int i = 0; i < size; i++)
                    {
                        rectangular[i] = 1f;
                    }

                    return rectangular;
            }
        }

        private sealed partial class Projection
        {
            /// <summary>
            /// The mean projection profile of each phase (H index) of the image at the angle; with
            /// useCenter2sSlice, of the centre Z plane only.
            /// </summary>
            public static float[][] GetProjection(IImage image, double rotationAngle, bool useCenter2sSlice)
            {
                IImage input = image;
                if (useCenter2sSlice && image.Bounds.IsZStack)
                {
                    SubsetBounds bounds = image.Bounds.Clone();
                    bounds.StartZ += bounds.SizeZ / 2;
                    bounds.SizeZ = 1;
                    if (image is ImageDocument document)
                    {
                        input = document.CreateAccessor(bounds);
                    }
                    else if (image is ImageAccessor accessor)
                    {
                        input = accessor.CreateAccessor(bounds);
                    }
                }

                using (var projection = new Projection { IsJobmanagerVisible = false, Angle = rotationAngle })
                {
                    projection.Input = input;
                    projection.Execute();
                    if (projection.LastError != null)
                    {
                        throw projection.LastError;
                    }

                    return projection.Output;
                }
            }
        }
    }
}
