/*
 * The timing image of FFTHelpers.FFTCost (absent; written from its caller): a two-dimensional
 * chirp exp(i * pi * (x^2 / width + y^2 / height)), which has energy at every frequency, so the
 * timed transform does the full work. Real-to-complex transforms get its real part as
 * Gray32Float, the others the complex values as Gray64ComplexFloat.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class FFTHelpers
    {
        private static unsafe Image2d GenerateTestChirp(FourierTransformMode kind, int width, int height)
        {
            bool complex = kind != FourierTransformMode.RealToComplex;
            Image2d chirp = new Image2d(width, height, complex ? PixelType.Gray64ComplexFloat : PixelType.Gray32Float, Image2dBorder.Empty);
            using (new ImageDataLock(chirp))
            {
                Image2dData data = chirp.Data;
                for (int y = 0; y < height; y++)
                {
                    float* line = ((float**)data.dataLines)[y];
                    for (int x = 0; x < width; x++)
                    {
                        double phase = Math.PI * ((double)x * x / width + (double)y * y / height);
                        if (complex)
                        {
                            line[2 * x] = (float)Math.Cos(phase);
                            line[2 * x + 1] = (float)Math.Sin(phase);
                        }
                        else
                        {
                            line[x] = (float)Math.Cos(phase);
                        }
                    }
                }
            }

            return chirp;
        }
    }
}
