// Stand-in for BasicRawImageDecoder of the raw image decoder assembly (absent): decodes a raw camera frame by copying its packed pixel rows into the output frame, sized and typed by the frame's decoder parameters.
using System;
using CyriTix;
using CyriTix.Codecs;
using Zenlelio.Micro.Cameras.Primitives;

namespace Zenlelio.Micro.RawImageDecoders
{
    public class BasicRawImageDecoder : CameraRawImageDecoderBase
    {
        public virtual IDecoderParameters CreateDecoderParameters()
        {
            return new BasicRawImageDecoderParameters();
        }

        public override unsafe void DecodeImage(CameraImageStream output, CameraImageStream input)
        {
            BasicRawImageDecoderParameters dp = input.DecoderParameters as BasicRawImageDecoderParameters;
            int width = dp != null ? dp.Width : input.Width;
            int height = dp != null ? dp.Height : input.Height;
            PixelType pixelType = dp != null ? dp.PixelType : input.PixelType;
            output.Initialize(width, height, pixelType);
            output.ValidBits = dp != null ? dp.ValidBits : input.ValidBits;
            int bytesPerLine = width * PixelHelper.GetBytesPerPixel(pixelType);
            // The input holds the rows packed one after the other; the output's rows come from its row table.
            input.Image2d.BeginAccess();
            output.Image2d.BeginAccess();
            try
            {
                byte* src = (byte*)input.Image2d.GetDataBuffer();
                byte** dst = (byte**)output.Image2d.GetDataLines();
                for (int y = 0; y < height; y++)
                {
                    Buffer.MemoryCopy(src, dst[y], bytesPerLine, bytesPerLine);
                    src += bytesPerLine;
                }
            }
            finally
            {
                output.Image2d.EndAccess();
                input.Image2d.EndAccess();
            }
        }
    }
}
