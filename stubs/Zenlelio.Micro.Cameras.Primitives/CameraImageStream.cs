// Stand-in for CameraImageStream of the native camera image primitives (absent assembly): one camera frame, held in an Image2d of the size and pixel type that it is initialised to, with the header a camera writes (decoder parameters and context, bias, metadata) and the pixel statistics and geometric steps that the camera code applies to it.
using System;
using System.Windows;
using CyriTix;
using CyriTix.Codecs;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Cameras.Primitives
{
    public class CameraImageStream : IDisposable
    {
        private Image2d image2d;
        private int width;
        private int height;
        private PixelType pixelType;

        public CameraImageStream()
        {
            this.image2d = new Image2d();
            this.CameraImageMetadata = new CameraImageMetadata();
        }

        /// <summary>
        /// A copy of the frame: its pixels and its header.
        /// </summary>
        public CameraImageStream(CameraImageStream source)
            : this()
        {
            this.width = source.Width;
            this.height = source.Height;
            this.pixelType = source.PixelType;
            if (source.image2d.IsMemoryAllocated)
            {
                this.Initialize(source.Width, source.Height, source.PixelType);
                CameraPixels.Write(this.image2d, CameraPixels.Read(source.image2d));
            }

            this.CopyHeaderFrom(source);
        }

        /// <summary>
        /// A frame around the given image, whose pixels have the given number of valid bits.
        /// </summary>
        public CameraImageStream(Image2d image, int validBits)
        {
            this.image2d = image;
            this.ValidBits = validBits;
            this.width = image.Width;
            this.height = image.Height;
            this.pixelType = image.PixelType;
            this.CameraImageMetadata = new CameraImageMetadata();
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

        public CameraImageState DataState { get; set; }

        public CameraImageMetadata CameraImageMetadata { get; set; }

        /// <summary>
        /// The kind of image the frame holds, as the camera tags it (empty: a plain camera image).
        /// </summary>
        public string ImageType { get; set; }

        /// <summary>
        /// How the frame's raw data are to be decoded (null: the data are the image).
        /// </summary>
        public IDecoderParameters DecoderParameters { get; set; }

        /// <summary>
        /// Side data that the decoder needs (references), if any.
        /// </summary>
        public BinaryData DecoderContext { get; set; }

        public ZisRawCompression DecoderId { get; set; }

        /// <summary>
        /// Whether the frame holds raw data that a decoder must turn into the image (it has decoder parameters).
        /// </summary>
        public bool IsRaw
        {
            get { return this.DecoderParameters != null; }
        }

        /// <summary>
        /// The size of the image the frame gives once decoded.
        /// </summary>
        public System.Drawing.Size DecodedImageSize
        {
            get { return this.IsRaw ? this.DecoderParameters.GetTargetImageSize() : new System.Drawing.Size(this.Width, this.Height); }
        }

        public PixelType DecodedPixelType
        {
            get { return this.IsRaw ? this.DecoderParameters.GetTargetPixelType() : this.PixelType; }
        }

        public int CameraBias { get; set; }

        public double CameraPixelAccuracy { get; set; }

        public int CameraPixelMaximum { get; set; }

        public int CameraPixelMinimum { get; set; }

        public int ValidPixelMaximum { get; set; }

        public Image2d Image2d
        {
            get { return this.image2d; }
        }

        /// <summary>
        /// The frame's width; set ahead of Initialize by cameras that describe the frame first.
        /// </summary>
        public int Width
        {
            get { return this.image2d.IsMemoryAllocated ? this.image2d.Width : this.width; }
            set { this.width = value; }
        }

        public int Height
        {
            get { return this.image2d.IsMemoryAllocated ? this.image2d.Height : this.height; }
            set { this.height = value; }
        }

        public int Stride
        {
            get { return this.image2d.Stride; }
        }

        public PixelType PixelType
        {
            get { return this.image2d.IsMemoryAllocated ? this.image2d.PixelType : this.pixelType; }
            set { this.pixelType = value; }
        }

        /// <summary>
        /// Keeps the frame's pixel buffer open until the handle is disposed.
        /// </summary>
        public CameraImageData DataHandle
        {
            get { return new CameraImageData(this.image2d); }
        }

        public void Initialize(int width, int height, PixelType pixelType)
        {
            this.width = width;
            this.height = height;
            this.pixelType = pixelType;
            this.image2d.Initialize(width, height, pixelType);
        }

        /// <summary>
        /// Makes the frame the size of the given image, of the given pixel type and valid bits; copyData copies
        /// (and converts) the image's pixels.
        /// </summary>
        public void InitializeFrom(Image2d image, PixelType pixelType, int validBits, bool copyData)
        {
            this.Initialize(image.Width, image.Height, pixelType);
            this.ValidBits = validBits;
            if (copyData)
            {
                double[] values = CameraPixels.Read(image);
                if (PixelHelper.GetComponentCount(image.PixelType) == PixelHelper.GetComponentCount(pixelType))
                {
                    CameraPixels.Write(this.image2d, values);
                }
                else
                {
                    this.image2d.InitializeFrom(image, Image2dInitializeModes.CopyContent, pixelType);
                }
            }
        }

        /// <summary>
        /// Makes the frame a copy of the source frame: its pixels and its header.
        /// </summary>
        public void AssignFrom(CameraImageStream source)
        {
            this.width = source.Width;
            this.height = source.Height;
            this.pixelType = source.PixelType;
            if (source.image2d.IsMemoryAllocated)
            {
                this.Initialize(source.Width, source.Height, source.PixelType);
                CameraPixels.Write(this.image2d, CameraPixels.Read(source.image2d));
            }

            this.CopyHeaderFrom(source);
        }

        /// <summary>
        /// Exchanges pixels and header with the other frame.
        /// </summary>
        public void Swap(CameraImageStream other)
        {
            Image2d image = this.image2d;
            this.image2d = other.image2d;
            other.image2d = image;
            CameraImageStream header = new CameraImageStream(image, 0);
            header.CopyHeaderFrom(this);
            this.CopyHeaderFrom(other);
            other.CopyHeaderFrom(header);
            int w = this.width, h = this.height;
            PixelType p = this.pixelType;
            this.width = other.width;
            this.height = other.height;
            this.pixelType = other.pixelType;
            other.width = w;
            other.height = h;
            other.pixelType = p;
        }

        /// <summary>
        /// Makes the frame the given size and pixel type and copies its pixels from the buffer, whose rows lie
        /// stride bytes apart.
        /// </summary>
        public void CopyFromBufferWithStride(IntPtr buffer, int width, int height, int stride, PixelType pixelType)
        {
            this.Initialize(width, height, pixelType);
            this.image2d.BeginAccess();
            try
            {
                IntPtr target = this.image2d.GetDataBuffer();
                int rowBytes = Math.Min(stride, this.image2d.Stride);
                byte[] row = new byte[rowBytes];
                for (int y = 0; y < height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(IntPtr.Add(buffer, y * stride), row, 0, rowBytes);
                    System.Runtime.InteropServices.Marshal.Copy(row, 0, IntPtr.Add(target, y * this.image2d.Stride), rowBytes);
                }
            }
            finally
            {
                this.image2d.EndAccess();
            }
        }

        public void CopyToImage2d(Image2d target, Image2dBorder border)
        {
            target.Initialize(this.Width, this.Height, this.PixelType, border);
            CameraPixels.Write(target, CameraPixels.Read(this.image2d));
        }

        /// <summary>
        /// Notes a step that was applied to the frame (acquisition, filters) in its history.
        /// </summary>
        public void AddToHistory(string description)
        {
            this.history.Add(description);
        }

        public void ClearHistory()
        {
            this.history.Clear();
        }

        private readonly System.Collections.Generic.List<string> history = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Minimum, maximum, mean (rounded) and standard deviation of all pixel components.
        /// </summary>
        public void GetStatistics(ref int minimum, ref int maximum, ref int average, ref double sigma)
        {
            double[] values = CameraPixels.Read(this.image2d);
            if (values.Length == 0)
            {
                return;
            }

            double min = double.MaxValue, max = double.MinValue, sum = 0, sum2 = 0;
            foreach (double v in values)
            {
                min = Math.Min(min, v);
                max = Math.Max(max, v);
                sum += v;
                sum2 += v * v;
            }

            double mean = sum / values.Length;
            minimum = (int)min;
            maximum = (int)max;
            average = (int)Math.Round(mean);
            sigma = Math.Sqrt(Math.Max(0, sum2 / values.Length - mean * mean));
        }

        /// <summary>
        /// Minimum and maximum of all pixel components (perChannel: not supported apart from that).
        /// </summary>
        public void GetMinMax(ref int minimum, ref int maximum, bool perChannel)
        {
            double[] values = CameraPixels.Read(this.image2d);
            if (values.Length == 0)
            {
                return;
            }

            double min = double.MaxValue, max = double.MinValue;
            foreach (double v in values)
            {
                min = Math.Min(min, v);
                max = Math.Max(max, v);
            }

            minimum = (int)min;
            maximum = (int)max;
        }

        public void GetPixelAverageMono(ref double gray)
        {
            double[] values = CameraPixels.Read(this.image2d);
            double sum = 0;
            foreach (double v in values)
            {
                sum += v;
            }

            gray = values.Length == 0 ? 0 : sum / values.Length;
        }

        public void GetPixelAverageRGB(ref double red, ref double green, ref double blue)
        {
            this.GetPixelSumRGB(ref red, ref green, ref blue);
            long pixels = (long)this.Width * this.Height;
            if (pixels > 0)
            {
                red /= pixels;
                green /= pixels;
                blue /= pixels;
            }
        }

        /// <summary>
        /// Sums of the red, green and blue components over the frame.
        /// </summary>
        public void GetPixelSumRGB(ref double red, ref double green, ref double blue)
        {
            int count = PixelHelper.GetComponentCount(this.PixelType);
            double[] values = CameraPixels.Read(this.image2d);
            red = green = blue = 0;
            for (int i = 0; i + count - 1 < values.Length; i += count)
            {
                blue += values[i];
                green += values[i + (count > 1 ? 1 : 0)];
                red += values[i + (count > 2 ? 2 : 0)];
            }
        }

        /// <summary>
        /// Counts the pixels whose red, green or blue component is at the maximum of the valid bits; size: the pixel count.
        /// </summary>
        public void GetPixelOverexposedRGB(ref long red, ref long green, ref long blue, ref long size)
        {
            int count = PixelHelper.GetComponentCount(this.PixelType);
            double limit = this.ValidBits > 0 && this.ValidBits < 32 ? (1L << this.ValidBits) - 1 : CameraPixels.MaxValue(this.PixelType);
            double[] values = CameraPixels.Read(this.image2d);
            for (int i = 0; i + count - 1 < values.Length; i += count)
            {
                if (values[i] >= limit) blue++;
                if (values[i + (count > 1 ? 1 : 0)] >= limit) green++;
                if (values[i + (count > 2 ? 2 : 0)] >= limit) red++;
            }

            size = (long)this.Width * this.Height;
        }

        /// <summary>
        /// Minimum and maximum of one component (0 blue, 1 green, 2 red), leaving out the given fraction of the
        /// darkest and brightest pixels.
        /// </summary>
        public void GetTolerantMinMaxOfChannel(ref int minimum, ref int maximum, double tolerance, int channel)
        {
            int count = PixelHelper.GetComponentCount(this.PixelType);
            double[] values = CameraPixels.Read(this.image2d);
            int pixels = values.Length / Math.Max(1, count);
            if (pixels == 0)
            {
                return;
            }

            double[] component = new double[pixels];
            for (int i = 0; i < pixels; i++)
            {
                component[i] = values[i * count + Math.Min(channel, count - 1)];
            }

            Array.Sort(component);
            int skip = (int)(Math.Max(0, tolerance) * pixels);
            skip = Math.Min(skip, (pixels - 1) / 2);
            minimum = (int)component[skip];
            maximum = (int)component[pixels - 1 - skip];
        }

        /// <summary>
        /// Moves every component towards the other frame's by 1/count (a running average over count frames);
        /// the frame takes the other's header.
        /// </summary>
        public void Average(CameraImageStream other, uint count)
        {
            double[] values = CameraPixels.Read(this.image2d);
            double[] next = CameraPixels.Read(other.image2d);
            if (values.Length != next.Length)
            {
                throw new ArgumentException("The frames differ in size.", "other");
            }

            for (int i = 0; i < values.Length; i++)
            {
                values[i] += (next[i] - values[i]) / Math.Max(1u, count);
            }

            CameraPixels.Write(this.image2d, values);
            this.CopyHeaderFrom(other);
        }

        /// <summary>
        /// Replaces every component value v by table[v] (integer pixel types).
        /// </summary>
        public void ApplyMappingTable(ushort[] table)
        {
            if (table == null)
            {
                return;
            }

            double[] values = CameraPixels.Read(this.image2d);
            for (int i = 0; i < values.Length; i++)
            {
                int v = (int)values[i];
                if (v >= 0 && v < table.Length)
                {
                    values[i] = table[v];
                }
            }

            CameraPixels.Write(this.image2d, values);
        }

        /// <summary>
        /// Cuts the frame to the given rectangle; false when the rectangle does not lie inside the frame.
        /// </summary>
        public bool ClipRect(int left, int top, int width, int height)
        {
            if (left < 0 || top < 0 || width <= 0 || height <= 0 || left + width > this.Width || top + height > this.Height)
            {
                return false;
            }

            this.ExtractSubimage(new Int32Rect(left, top, width, height));
            return true;
        }

        public void ExtractSubimage(Int32Rect frame)
        {
            using (CameraImageStream source = new CameraImageStream(this))
            {
                ExtractSubimage(this, source, frame);
            }
        }

        /// <summary>
        /// Makes target the given rectangle of source.
        /// </summary>
        public static void ExtractSubimage(CameraImageStream target, CameraImageStream source, Int32Rect frame)
        {
            int count = PixelHelper.GetComponentCount(source.PixelType);
            int sourceWidth = source.Width;
            double[] values = CameraPixels.Read(source.image2d);
            double[] part = new double[frame.Width * frame.Height * count];
            for (int y = 0; y < frame.Height; y++)
            {
                Array.Copy(values, ((frame.Y + y) * sourceWidth + frame.X) * count, part, y * frame.Width * count, frame.Width * count);
            }

            PixelType pixelType = source.PixelType;
            if (!object.ReferenceEquals(target, source))
            {
                target.CopyHeaderFrom(source);
            }

            target.Initialize(frame.Width, frame.Height, pixelType);
            CameraPixels.Write(target.image2d, part);
        }

        /// <summary>
        /// Turns the frame's pixels into the given orientation: Flip turns it upside down, Reverse mirrors it left to
        /// right, Rotate then turns it 90 degrees clockwise.
        /// </summary>
        public bool RealizeOrientation(ImageOrientation orientation)
        {
            int w = this.Width, h = this.Height;
            int count = PixelHelper.GetComponentCount(this.PixelType);
            if (orientation == ImageOrientation.Original || w == 0 || h == 0)
            {
                this.DataOrientation = orientation;
                return true;
            }

            double[] values = CameraPixels.Read(this.image2d);
            bool flip = (orientation & ImageOrientation.Flip) != 0;
            bool reverse = (orientation & ImageOrientation.Reverse) != 0;
            bool rotate = (orientation & ImageOrientation.Rotate) != 0;
            int outWidth = rotate ? h : w, outHeight = rotate ? w : h;
            double[] result = new double[values.Length];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int sx = reverse ? w - 1 - x : x;
                    int sy = flip ? h - 1 - y : y;
                    int tx = rotate ? h - 1 - y : x;
                    int ty = rotate ? x : y;
                    Array.Copy(values, (sy * w + sx) * count, result, (ty * outWidth + tx) * count, count);
                }
            }

            PixelType pixelType = this.PixelType;
            this.Initialize(outWidth, outHeight, pixelType);
            CameraPixels.Write(this.image2d, result);
            this.DataOrientation = orientation;
            return true;
        }

        private void CopyHeaderFrom(CameraImageStream source)
        {
            this.ValidBits = source.ValidBits;
            this.DataOrientation = source.DataOrientation;
            this.AcquisitionTime = source.AcquisitionTime;
            this.DataState = source.DataState;
            this.DecoderParameters = source.DecoderParameters;
            this.DecoderContext = source.DecoderContext;
            this.DecoderId = source.DecoderId;
            this.CameraBias = source.CameraBias;
            this.CameraPixelAccuracy = source.CameraPixelAccuracy;
            this.CameraPixelMaximum = source.CameraPixelMaximum;
            this.CameraPixelMinimum = source.CameraPixelMinimum;
            this.ValidPixelMaximum = source.ValidPixelMaximum;
            this.ImageType = source.ImageType;
            this.CameraImageMetadata = new CameraImageMetadata
            {
                Name = source.CameraImageMetadata.Name,
                UniqueName = source.CameraImageMetadata.UniqueName,
                AcquisitionParameters = source.CameraImageMetadata.AcquisitionParameters,
                IsLive = source.CameraImageMetadata.IsLive,
            };
        }

        public void Dispose()
        {
            this.image2d.Dispose();
        }
    }
}
