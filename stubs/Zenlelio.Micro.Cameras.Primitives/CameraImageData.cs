// Stand-in for CameraImageData of the native camera image primitives (absent assembly): holds a camera frame's pixel buffer open (its image in access mode) until disposed; ImageData points at the packed rows.
using System;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Cameras.Primitives
{
    public class CameraImageData : IDisposable
    {
        private Image2d image;

        public CameraImageData(Image2d image)
        {
            this.image = image;
            this.image.BeginAccess();
            this.ImageData = this.image.GetDataBuffer();
        }

        public IntPtr ImageData { get; private set; }

        public void Dispose()
        {
            if (this.image != null)
            {
                this.image.EndAccess();
                this.image = null;
                this.ImageData = IntPtr.Zero;
            }
        }
    }
}
