// Stand-in for TestImageGenerator of the native camera image primitives (absent assembly): the test camera's synthetic frames: a pattern of bright discs on a gradient whose brightness follows the exposure time (20 ms gives half the range) and which moves from frame to frame (Dynamic), slowly (SemiDynamic) or not (Static).
using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Cameras.Primitives
{
    public class TestImageGenerator
    {
        private readonly int width;
        private readonly int height;
        private readonly CameraTestImageMode mode;
        private int frameNumber;

        public TestImageGenerator(int width, int height, int mode)
        {
            this.width = width;
            this.height = height;
            this.mode = (CameraTestImageMode)mode;
            this.MaxValue = 1 << 16;
            this.Exposure = 20.0;
        }

        public enum CameraTestImageMode
        {
            Dynamic = 0,
            SemiDynamic = 1,
            Static = 2,
        }

        /// <summary>
        /// Whether the frames are BGR (3 components of 16 bits) rather than gray (16 bits).
        /// </summary>
        public bool ColorMode { get; set; }

        /// <summary>
        /// The exposure time (ms): brightness grows with it, 20 ms gives half the range.
        /// </summary>
        public double Exposure { get; set; }

        /// <summary>
        /// One more than the largest pixel value (1 &lt;&lt; valid bits).
        /// </summary>
        public int MaxValue { get; set; }

        /// <summary>
        /// Writes the next frame, width x height pixels of 16-bit components, into the buffer (size bytes).
        /// </summary>
        public void CreateImage(IntPtr buffer, int size)
        {
            int count = this.ColorMode ? 3 : 1;
            int pixels = Math.Min(this.width * this.height, size / (2 * count));
            double shift = this.mode == CameraTestImageMode.Static ? 0 : this.mode == CameraTestImageMode.SemiDynamic ? this.frameNumber / 10 : this.frameNumber;
            this.frameNumber++;
            double top = this.MaxValue - 1;
            double scale = Math.Min(1.0, this.Exposure / 40.0);
            short[] line = new short[this.width * count];
            double radius = Math.Max(2.0, Math.Min(this.width, this.height) / 8.0);
            for (int y = 0; y < this.height && y * this.width < pixels; y++)
            {
                for (int x = 0; x < this.width; x++)
                {
                    double gradient = 0.25 * (x + y) / Math.Max(1, this.width + this.height);
                    double cx = (x + shift) % (4 * radius) - 2 * radius, cy = y % (4 * radius) - 2 * radius;
                    double disc = cx * cx + cy * cy <= radius * radius ? 0.75 : 0.0;
                    for (int c = 0; c < count; c++)
                    {
                        double colour = count == 1 ? 1.0 : 0.6 + 0.2 * c;
                        double value = Math.Min(top, (gradient + disc * colour) * scale * 2.0 * top);
                        line[x * count + c] = unchecked((short)(ushort)value);
                    }
                }

                int lineCount = Math.Min(line.Length, (pixels - y * this.width) * count);
                Marshal.Copy(line, 0, buffer + y * this.width * count * 2, lineCount);
            }
        }
    }
}
