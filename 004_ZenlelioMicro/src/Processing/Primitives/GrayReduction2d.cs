/*
 * Gray value reduction: every value shifted right by BitCount bits (with BitCount 2, 203 gives 50).
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public class GrayReduction2d : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Gets or sets the number of low bits dropped.
        /// </summary>
        public int BitCount { get; set; }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16 || pixelType == PixelType.Bgr24 || pixelType == PixelType.Bgr48;
        }

        public override void Execute()
        {
            if (!SupportsInputPixelType(Input.PixelType))
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, Input.PixelType);
            }

            if (Output.Width != Input.Width || Output.Height != Input.Height || Output.PixelType != Input.PixelType)
            {
                Output.Initialize(Input.Width, Input.Height, Input.PixelType);
            }

            using (new ImageDataLock(Input, Output))
            {
                Image2dData input = Input.Data;
                Image2dData output = Output.Data;
                int channels = Image2dDataPixels.GetChannels(input.PixelType);
                int shift = BitCount < 0 ? 0 : BitCount;
                for (int y = 0; y < input.Height; y++)
                {
                    for (int x = 0; x < input.Width; x++)
                    {
                        for (int c = 0; c < channels; c++)
                        {
                            uint v = (uint)Image2dDataPixels.Get(input, x, y, c);
                            Image2dDataPixels.Set(output, x, y, c, shift >= 32 ? 0 : v >> shift);
                        }
                    }
                }
            }
        }
    }
}
