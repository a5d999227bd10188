// Stand-in for CameraImageStream of the native camera image primitives (absent assembly): one camera frame, held in an Image2d of the size and pixel type that it is initialised to.
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Cameras.Primitives
{
    public class CameraImageStream : IDisposable
    {
        private readonly Image2d image2d = new Image2d();

        public CameraImageStream()
        {
        }

        public CameraImageStream(CameraImageStream source)
        {
            this.image2d.InitializeFrom(source.image2d);
        }

        public Image2d Image2d
        {
            get { return this.image2d; }
        }

        public int Width
        {
            get { return this.image2d.Width; }
        }

        public int Height
        {
            get { return this.image2d.Height; }
        }

        public int Stride
        {
            get { return this.image2d.Stride; }
        }

        public PixelType PixelType
        {
            get { return this.image2d.PixelType; }
        }

        public void Initialize(int width, int height, PixelType pixelType)
        {
            this.image2d.Initialize(width, height, pixelType);
        }

        public void Dispose()
        {
            this.image2d.Dispose();
        }
    }
}
