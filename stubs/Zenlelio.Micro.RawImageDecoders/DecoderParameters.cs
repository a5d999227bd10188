// Stand-in for DecoderParameters of the raw image decoder assembly (absent): the decoder parameters of a frame that a decoder makes from nothing but them (the black slices of 013's FillZStackFilter, decoder BlackImage): size, pixel type and valid bits.
using CyriTix.Codecs;

namespace Zenlelio.Micro.RawImageDecoders
{
    public class DecoderParameters : BasicRawImageDecoderParameters
    {
        public DecoderParameters()
        {
        }

        public DecoderParameters(ZisRawCompression decoderId, string decoderName)
            : base(decoderId, decoderName)
        {
        }
    }
}
