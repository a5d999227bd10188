/*
 * The scaling pass of FFT3d (absent; the same standard definition as FFT2d's): every value of the
 * input volume (each channel; the real part of complex pixels) is written to the output as
 * (value + offset) * factor, clipped to the output pixel type, slice by slice.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class FFT3d
    {
        private static void Normalize(Image3dData inputData, Image3dData outputData, float factor, float offset)
        {
            int channels = Image2dDataPixels.GetChannels(outputData.PixelType);
            for (int z = 0; z < outputData.depth; z++)
            {
                Image2dData input = inputData.GetImage2dDataSlice(z);
                Image2dData output = outputData.GetImage2dDataSlice(z);
                for (int y = 0; y < output.height; y++)
                {
                    for (int x = 0; x < output.width; x++)
                    {
                        for (int c = 0; c < channels; c++)
                        {
                            Image2dDataPixels.Set(output, x, y, c, (Image2dDataPixels.Get(input, x, y, c) + offset) * factor);
                        }
                    }
                }
            }
        }
    }
}
