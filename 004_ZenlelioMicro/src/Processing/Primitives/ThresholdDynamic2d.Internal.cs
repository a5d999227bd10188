/*
 * The thresholding half of ThresholdDynamic2d (dynamic, i.e. local, threshold): a pixel is kept
 * where its value exceeds the mean of its window by more than Threshold (InvertResult keeps the
 * others). CreateBinary writes a Gray8 mask (255 kept, 0 not); otherwise the output keeps the
 * input's pixel type, kept pixels their values and the others 0.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ThresholdDynamic2d
    {
        private void InternalThresholdDynamic2d(Image2d mean, Image2d input, Image2d output)
        {
            PixelType outType = CreateBinary ? PixelType.Gray8 : input.PixelType;
            if (output.Width != input.Width || output.Height != input.Height || output.PixelType != outType)
            {
                output.Initialize(input.Width, input.Height, outType);
            }

            using (new ImageDataLock(mean, input, output))
            {
                Image2dData meanData = mean.Data;
                Image2dData inData = input.Data;
                Image2dData outData = output.Data;
                for (int y = 0; y < inData.Height; y++)
                {
                    for (int x = 0; x < inData.Width; x++)
                    {
                        double v = Image2dDataPixels.Get(inData, x, y, 0);
                        bool keep = v - Image2dDataPixels.Get(meanData, x, y, 0) > Threshold;
                        if (InvertResult)
                        {
                            keep = !keep;
                        }

                        Image2dDataPixels.Set(outData, x, y, 0, CreateBinary ? (keep ? 255 : 0) : (keep ? v : 0));
                    }
                }
            }
        }
    }
}
