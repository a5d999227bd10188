/*
 * The scaling pass of FFT2d (absent; a standard definition): every value of the input
 * transform (each channel; the real part of complex pixels) is written to the output as
 * (value + offset) * factor, clipped to the output pixel type, so the range NormMin..NormMax
 * fills the type's full range.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class FFT2d
    {
        private static void Normalize(Image2dData inputData, Image2dData outputData, float factor, float offset)
        {
            int channels = Image2dDataPixels.GetChannels(outputData.PixelType);
            for (int y = 0; y < outputData.height; y++)
            {
                for (int x = 0; x < outputData.width; x++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        double value = Image2dDataPixels.Get(inputData, x, y, c);
                        Image2dDataPixels.Set(outputData, x, y, c, (value + offset) * factor);
                    }
                }
            }
        }
    }
}
