// Stand-in for the black image decoder of the raw image decoder assembly (absent): makes a black frame of the size, pixel type and valid bits that the input's decoder parameters give; the input holds no pixels.
using CyriTix;
using Zenlelio.Micro.Cameras.Primitives;

namespace Zenlelio.Micro.RawImageDecoders
{
    public class BlackImageRawImageDecoder : BasicRawImageDecoder
    {
        public override void DecodeImage(CameraImageStream output, CameraImageStream input)
        {
            BasicRawImageDecoderParameters dp = (BasicRawImageDecoderParameters)input.DecoderParameters;
            output.Initialize(dp.Width, dp.Height, dp.PixelType);
            output.ValidBits = dp.ValidBits;
            CameraPixels.Write(output.Image2d, new double[dp.Width * dp.Height * PixelHelper.GetComponentCount(dp.PixelType)]);
        }
    }
}
