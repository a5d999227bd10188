/*
 * The kernel of Invert2d: every value v becomes max - v, max the largest value of the pixel type
 * (255 for Gray8, 65535 for Gray16).
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Invert2d
    {
        /// <summary>
        /// Inverts the input data into the output data (same size and pixel type).
        /// </summary>
        public void ExecuteOnData(Image2dData input, Image2dData output)
        {
            if (!SupportsInputPixelType(input.PixelType))
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, input.PixelType);
            }

            double max = PixelHelper.GetMaxValue(input.PixelType);
            for (int y = 0; y < input.Height; y++)
            {
                for (int x = 0; x < input.Width; x++)
                {
                    Image2dDataPixels.Set(output, x, y, 0, max - Image2dDataPixels.Get(input, x, y, 0));
                }
            }
        }
    }
}
