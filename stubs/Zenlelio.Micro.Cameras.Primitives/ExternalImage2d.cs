// Stand-in for ExternalImage2d of the native camera image primitives (absent assembly): an Image2d that a camera fills directly (reference and transfer buffers) and hands on as a camera frame.
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Cameras.Primitives
{
    public class ExternalImage2d : Image2d
    {
        public ExternalImage2d()
        {
        }

        public ExternalImage2d(int width, int height, PixelType pixelType)
            : base(width, height, pixelType)
        {
        }

        /// <summary>
        /// A camera frame over this image's pixels, with the given valid bits.
        /// </summary>
        public CameraImageStream CameraImageStream(int validBits)
        {
            return new CameraImageStream(this, validBits);
        }
    }
}
