/*
 * Execute of the hue, saturation and lightness primitive: builds the 4x3 colour twist matrix of
 * ColorTwistHelper for the BGR order and applies it to every pixel inside the borders,
 * out[c] = in[B]*m[0,c] + in[G]*m[1,c] + in[R]*m[2,c] + m[3,c]. Hue is the rotation angle in
 * degrees; Saturation and Lightness run from -100 to +100, 0 leaving the image unchanged.
 * Integer results are rounded and clipped to the pixel range, the alpha of Bgra32 is copied.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    internal partial class HueSaturationLightness2d
    {
        public override unsafe void Execute()
        {
            Image2d input = this.Input;
            Image2d output = this.Output;
            PixelType pixelType = input.PixelType;
            if (!this.SupportsInputPixelType(pixelType))
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, pixelType, 0);
            }

            double maxValue = pixelType == PixelType.Bgr48 ? ushort.MaxValue : pixelType == PixelType.Bgr96Float ? 1.0 : byte.MaxValue;
            // 100 + Saturation runs from 0 (grey) over 100 (unchanged) to 200, which
            // AdaptSaturation stretches to 400.
            double saturation = ColorTwistHelper.AdaptSaturation(100 + this.Saturation) / 100.0;
            Matrix m = ColorTwistHelper.CreateHueSaturationLightnessMatrixBGR(saturation, this.Hue, this.Lightness / 100.0, maxValue);

            this.siteHelper.Site = this.ExecuteSite;
            this.siteHelper.Maximum = input.Height;
            this.siteHelper.Reset();
            input.BeginAccess();
            output.BeginAccess();
            try
            {
                byte* inLine = (byte*)input.GetDataBufferAtOffset();
                byte* outLine = (byte*)output.GetDataBufferAtOffset();
                double* v = stackalloc double[3];
                for (int y = 0; y < input.Height; y++, inLine += input.Stride, outLine += output.Stride)
                {
                    for (int x = 0; x < input.Width; x++)
                    {
                        switch (pixelType)
                        {
                            case PixelType.Bgr24:
                            case PixelType.Bgra32:
                                {
                                    int size = pixelType == PixelType.Bgr24 ? 3 : 4;
                                    byte* pi = inLine + x * size;
                                    byte* po = outLine + x * size;
                                    Twist(m, pi[0], pi[1], pi[2], v);
                                    for (int c = 0; c < 3; c++)
                                    {
                                        po[c] = (byte)Math.Max(0.0, Math.Min(maxValue, Math.Round(v[c])));
                                    }
                                    if (size == 4)
                                    {
                                        po[3] = pi[3];
                                    }
                                    break;
                                }
                            case PixelType.Bgr48:
                                {
                                    ushort* pi = (ushort*)inLine + x * 3;
                                    ushort* po = (ushort*)outLine + x * 3;
                                    Twist(m, pi[0], pi[1], pi[2], v);
                                    for (int c = 0; c < 3; c++)
                                    {
                                        po[c] = (ushort)Math.Max(0.0, Math.Min(maxValue, Math.Round(v[c])));
                                    }
                                    break;
                                }
                            default:
                                {
                                    float* pi = (float*)inLine + x * 3;
                                    float* po = (float*)outLine + x * 3;
                                    Twist(m, pi[0], pi[1], pi[2], v);
                                    for (int c = 0; c < 3; c++)
                                    {
                                        po[c] = (float)v[c];
                                    }
                                    break;
                                }
                        }
                    }
                    this.siteHelper.IncreaseProgress(1);
                }
            }
            finally
            {
                output.EndAccess();
                input.EndAccess();
            }
        }

        private static unsafe void Twist(Matrix m, double b, double g, double r, double* result)
        {
            for (int c = 0; c < 3; c++)
            {
                result[c] = b * m[0, c] + g * m[1, c] + r * m[2, c] + m[3, c];
            }
        }
    }
}
