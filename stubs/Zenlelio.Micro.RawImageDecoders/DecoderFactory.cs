// Stand-in for DecoderFactory of the raw image decoder assembly (absent): finds the raw image decoder registered for a decoder id (RawImageDataDecoder attribute) and creates its parameters or decodes a frame with it.
using System;
using CyriTix.Codecs;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.RawImageDecoders
{
    public static class DecoderFactory
    {
        /// <summary>
        /// The default decoder parameters of the decoder with the given id (null when no decoder has that id).
        /// </summary>
        public static IDecoderParameters CreateDecoderParameters(ZisRawCompression decoderId)
        {
            BasicRawImageDecoder decoder = GetDecoder(decoderId);
            return decoder == null ? null : decoder.CreateDecoderParameters();
        }

        /// <summary>
        /// Decodes the input frame into output with the decoder of the input's decoder id.
        /// </summary>
        public static void DecodeImage(CameraImageStream output, CameraImageStream input)
        {
            BasicRawImageDecoder decoder = GetDecoder(input.DecoderId);
            if (decoder == null)
            {
                throw new NotSupportedException("No raw image decoder for " + input.DecoderId);
            }

            decoder.DecodeImage(output, input);
        }

        private static BasicRawImageDecoder GetDecoder(ZisRawCompression decoderId)
        {
            if (decoderId == ZisRawCompression.Flex || decoderId == ZisRawCompression.BasicCameraProcessing)
            {
                return new BasicRawImageDecoder();
            }

            if (decoderId == ZisRawCompression.BlackImage)
            {
                return new BlackImageRawImageDecoder();
            }

            return AssemblyAttributeReflector.Instance.InstanceFromAttributeKey(typeof(RawImageDataDecoder), decoderId.ToString()) as BasicRawImageDecoder;
        }
    }
}
