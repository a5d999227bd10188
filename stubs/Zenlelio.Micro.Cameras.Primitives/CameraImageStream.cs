// Stand-in for CameraImageStream of the native camera image primitives (absent assembly): one camera frame, held in an Image2d of the size and pixel type that it is initialised to.
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Cameras.Primitives
{
    public class CameraImageStream : IDisposable
    {
        private readonly Image2d image2d;

        public CameraImageStream()
        {
            this.image2d = new Image2d();
        }

        public CameraImageStream(CameraImageStream source)
            : this()
        {
            this.image2d.InitializeFrom(source.image2d);
            this.ValidBits = source.ValidBits;
            this.DataOrientation = source.DataOrientation;
            this.AcquisitionTime = source.AcquisitionTime;
        }

        /// <summary>
        /// A frame around the given image, whose pixels have the given number of valid bits.
        /// </summary>
        public CameraImageStream(Image2d image, int validBits)
        {
            this.image2d = image;
            this.ValidBits = validBits;
        }

        /// <summary>
        /// The number of bits of a pixel that carry data.
        /// </summary>
        public int ValidBits { get; set; }

        /// <summary>
        /// The orientation in which the frame's data lie.
        /// </summary>
        public ImageOrientation DataOrientation { get; set; }

        /// <summary>
        /// When the frame was taken, if known.
        /// </summary>
        public DateTime? AcquisitionTime { get; set; }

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

        /// <summary>
        /// Notes a step that was applied to the frame (acquisition, filters) in its history.
        /// </summary>
        public void AddToHistory(string description)
        {
            this.history.Add(description);
        }

        private readonly System.Collections.Generic.List<string> history = new System.Collections.Generic.List<string>();

        public void Dispose()
        {
            this.image2d.Dispose();
        }
    }
}
