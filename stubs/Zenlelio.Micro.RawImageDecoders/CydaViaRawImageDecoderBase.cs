// Stand-in for CydaViaRawImageDecoderBase of the raw image decoder assembly (absent): decodes a CydaVia camera's raw frame into the output frame through the camera model's raw conversion (ConvertRawImage).
using System;
using CyriTix;
using CyriTix.Codecs;
using Zenlelio.Micro.Cameras.Primitives;

namespace Zenlelio.Micro.RawImageDecoders
{
    public abstract class CydaViaRawImageDecoderBase : BasicRawImageDecoder
    {
        /// <summary>
        /// Size in bytes of the raw frame being decoded, and of the decoded frame.
        /// </summary>
        protected int ImageDataSize { get; set; }

        protected int OutputImageSize { get; set; }

        public abstract ZisRawCompression GetDecoderId();

        public abstract string GetDecoderType();

        /// <summary>
        /// Converts one raw frame (inputData) into the decoded frame (outputData) with the decoder context; 0 on success.
        /// </summary>
        public abstract int ConvertRawImage(IntPtr context, IntPtr outputData, IntPtr inputData);

        public override IDecoderParameters CreateDecoderParameters()
        {
            return new CydaViaRawImageDecoderParameters(this.GetDecoderId(), this.GetDecoderType());
        }

        public override void DecodeImage(CameraImageStream output, CameraImageStream input)
        {
            CydaViaRawImageDecoderParameters parameters = input.DecoderParameters as CydaViaRawImageDecoderParameters;
            if (parameters == null)
            {
                return;
            }

            output.DataOrientation = parameters.CameraOrientation;
            output.ValidBits = parameters.ValidBits;
            output.Initialize(parameters.Width, parameters.Height, parameters.PixelType);
            this.ImageDataSize = parameters.ImageDataSize;
            this.OutputImageSize = output.Stride * output.Height;
            byte[] context = input.DecoderContext != null ? input.DecoderContext.GetBytes() : new byte[0];
            using (CameraImageData outputData = output.DataHandle)
            using (CameraImageData inputData = input.DataHandle)
            {
                unsafe
                {
                    fixed (byte* pointer = context)
                    {
                        int result = this.ConvertRawImage((IntPtr)pointer, outputData.ImageData, inputData.ImageData);
                        if (result != 0)
                        {
                            throw new InvalidOperationException(string.Format("DecodeImage - ConvertRawImage returned {0}", result));
                        }
                    }
                }
            }
        }
    }
}
