// Stand-in for the base of the raw image decoder assembly's (absent) camera frame decoders: decodes a raw camera frame into an output frame.
using Zenlelio.Micro.Cameras.Primitives;

namespace Zenlelio.Micro.RawImageDecoders
{
    public abstract class CameraRawImageDecoderBase
    {
        public abstract void DecodeImage(CameraImageStream output, CameraImageStream input);
    }
}
