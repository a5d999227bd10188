/*
 * The kernel of Noise2D: every pixel of the output plane gets the next value of the Random that
 * the Noise function hands in, uniform over the pixel type's range (0..255, 0..65535; 0..1 for
 * Gray32Float).
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Noise2D
    {
        /// <summary>
        /// Fills the output data with white noise.
        /// </summary>
        public unsafe void ExecuteOnData(Image2dData outputData)
        {
            if (!SupportsInputPixelType(outputData.PixelType))
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, outputData.PixelType, 0);
            }
            byte** lines = (byte**)outputData.dataLines;
            for (int y = 0; y < outputData.Height; y++)
            {
                NoiseLine.Fill(random, lines[y], outputData.Width, outputData.PixelType);
            }
        }
    }

    /// <summary>
    /// One line of white noise, shared by Noise2D and Noise3D.
    /// </summary>
    internal static class NoiseLine
    {
        public static unsafe void Fill(System.Random random, byte* line, int width, PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    for (int x = 0; x < width; x++)
                    {
                        line[x] = (byte)random.Next(256);
                    }
                    break;
                case PixelType.Gray16:
                    for (int x = 0; x < width; x++)
                    {
                        ((ushort*)line)[x] = (ushort)random.Next(65536);
                    }
                    break;
                case PixelType.Gray32Float:
                    for (int x = 0; x < width; x++)
                    {
                        ((float*)line)[x] = (float)random.NextDouble();
                    }
                    break;
            }
        }
    }
}
