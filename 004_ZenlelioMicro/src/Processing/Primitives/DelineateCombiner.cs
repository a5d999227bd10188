/*
 * The last step of Delineate (edge sharpening by toggle contrast): where the local contrast, the
 * dilated minus the eroded value, exceeds Threshold, a pixel takes whichever of the two is nearer
 * to its own value (the dilated one on a tie); elsewhere it keeps its value.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public class DelineateCombiner
    {
        /// <summary>
        /// Gets or sets the contrast above which a pixel is moved to the dilated or eroded value.
        /// </summary>
        public int Threshold { get; set; }

        /// <summary>
        /// Gets or sets the site of the running function (progress and cancellation).
        /// </summary>
        public IFunctionExecuteSite ExecuteSite { get; set; }

        /// <summary>
        /// The gray and colour pixel types whose samples the combiner reads and writes.
        /// </summary>
        public bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16 || pixelType == PixelType.Gray32Float ||
                   pixelType == PixelType.Bgr24 || pixelType == PixelType.Bgr48 || pixelType == PixelType.Bgr96Float;
        }

        /// <summary>
        /// Combines the image with its dilated and eroded versions into the output.
        /// </summary>
        public void Execute(Image2d input, Image2d dilated, Image2d eroded, Image2d output)
        {
            if (!ReferenceEquals(output, input) && (output.Width != input.Width || output.Height != input.Height || output.PixelType != input.PixelType))
            {
                output.Initialize(input.Width, input.Height, input.PixelType);
            }

            using (new ImageDataLock(input, dilated, eroded, output))
            {
                Image2dData inData = input.Data;
                Image2dData dilData = dilated.Data;
                Image2dData eroData = eroded.Data;
                Image2dData outData = output.Data;
                int channels = Image2dDataPixels.GetChannels(inData.PixelType);
                for (int y = 0; y < inData.Height; y++)
                {
                    for (int x = 0; x < inData.Width; x++)
                    {
                        for (int c = 0; c < channels; c++)
                        {
                            double v = Image2dDataPixels.Get(inData, x, y, c);
                            double max = Image2dDataPixels.Get(dilData, x, y, c);
                            double min = Image2dDataPixels.Get(eroData, x, y, c);
                            if (max - min > Threshold)
                            {
                                v = max - v <= v - min ? max : min;
                            }

                            Image2dDataPixels.Set(outData, x, y, c, v);
                        }
                    }
                }
            }
        }
    }
}
