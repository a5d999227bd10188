// Stand-in for CameraShadingReference of the native camera image primitives (absent assembly): flat-field (shading) correction of camera frames: a frame of an evenly lit field is the reference; a frame is corrected by multiplying each pixel (less the bias) by the reference's mean over the reference pixel (less the bias).
using System;
using System.IO;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Cameras.Primitives
{
    public class CameraShadingReference : IDisposable
    {
        private Int32Rect referenceFrame;
        private double[] bias = new double[] { 0.0 };

        public CameraShadingReference()
        {
            this.ShadingStrength = 1.0;
            this.UseBias = true;
            this.BrightImageFactor = 1.0;
            this.DarkImageFactor = 0.0;
            this.Identifier = string.Empty;
        }

        /// <summary>
        /// The full-sensor reference frame.
        /// </summary>
        public ExternalImage2d ShadingReferenceImage { get; private set; }

        /// <summary>
        /// The reference cut to the current correction frame and binning (SetCorrectionFrame).
        /// </summary>
        public Image2d ShadingCorrectionImage { get; private set; }

        public bool HasShadingFile { get; set; }

        public string Identifier { get; set; }

        /// <summary>
        /// The largest value a corrected pixel may take.
        /// </summary>
        public ushort MaxPixelValue { get; set; }

        /// <summary>
        /// Scales the reference's brightest level (1: as measured).
        /// </summary>
        public double BrightImageFactor { get; set; }

        /// <summary>
        /// Share of the reference's darkest level that is treated as background (0: none).
        /// </summary>
        public double DarkImageFactor { get; set; }

        /// <summary>
        /// How much of the correction is applied (0: none, 1: full).
        /// </summary>
        public double ShadingStrength { get; set; }

        /// <summary>
        /// Whether the bias is taken off before and put back after the correction.
        /// </summary>
        public bool UseBias { get; set; }

        public bool LogStatistics { get; set; }

        public bool IsValid
        {
            get { return this.ShadingReferenceImage != null && this.ShadingReferenceImage.IsMemoryAllocated; }
        }

        public void SetBias(ushort gray)
        {
            this.bias = new double[] { gray };
        }

        public void SetBias(ushort red, ushort green, ushort blue)
        {
            this.bias = new double[] { blue, green, red };
        }

        public ShadingReferenceError SetCameraSize(int width, int height, PixelType pixelType)
        {
            if (width <= 0 || height <= 0)
            {
                return ShadingReferenceError.InvalidSize;
            }

            this.DisposeImages();
            this.ShadingReferenceImage = new ExternalImage2d(width, height, pixelType);
            this.referenceFrame = new Int32Rect(0, 0, width, height);
            return ShadingReferenceError.Success;
        }

        public ShadingReferenceError SetReferenceFrame(Int32Rect frame, int binX, int binY)
        {
            if (!CameraReferenceData.Inside(this.ShadingReferenceImage, new Int32Rect(0, 0, frame.Width / Math.Max(1, binX), frame.Height / Math.Max(1, binY))))
            {
                return ShadingReferenceError.InvalidFrame;
            }

            this.referenceFrame = frame;
            return ShadingReferenceError.Success;
        }

        public ShadingReferenceError SetCorrectionFrame(Int32Rect frame, int binX, int binY)
        {
            if (!this.IsValid)
            {
                return ShadingReferenceError.NoReference;
            }

            Int32Rect local = new Int32Rect(frame.X - this.referenceFrame.X, frame.Y - this.referenceFrame.Y, frame.Width, frame.Height);
            if (!CameraReferenceData.Inside(this.ShadingReferenceImage, local))
            {
                return ShadingReferenceError.InvalidFrame;
            }

            int width, height;
            double[] values = CameraReferenceData.Cut(this.ShadingReferenceImage, local, binX, binY, out width, out height);
            Image2d image = new Image2d(width, height, this.ShadingReferenceImage.PixelType);
            CameraPixels.Write(image, values);
            this.ShadingCorrectionImage = image;
            return ShadingReferenceError.Success;
        }

        /// <summary>
        /// Takes the correction image from decoder side data (size bytes of the given pixel type).
        /// </summary>
        public bool CopyCorrectionData(IntPtr data, long size, PixelType pixelType)
        {
            if (data == IntPtr.Zero || size <= 0)
            {
                return false;
            }

            this.ShadingCorrectionImage = CameraReferenceData.FromMemory(data, size, pixelType, 0);
            return true;
        }

        public ShadingReferenceError CorrectImage(CameraImageStream image)
        {
            Image2d reference = this.ShadingCorrectionImage;
            if (reference == null)
            {
                return ShadingReferenceError.NoReference;
            }

            double[] pixels = CameraPixels.Read(image.Image2d);
            double[] r = CameraPixels.Read(reference);
            if (pixels.Length != r.Length)
            {
                return ShadingReferenceError.InvalidFrame;
            }

            int count = PixelHelper.GetComponentCount(image.PixelType);
            double[] mean = new double[count];
            double[] minimum = new double[count];
            for (int c = 0; c < count; c++)
            {
                minimum[c] = double.MaxValue;
            }

            for (int i = 0; i < r.Length; i++)
            {
                double v = r[i] - this.Bias(i % count);
                mean[i % count] += v;
                minimum[i % count] = Math.Min(minimum[i % count], v);
            }

            for (int c = 0; c < count; c++)
            {
                mean[c] = mean[c] / Math.Max(1, r.Length / count) * this.BrightImageFactor;
            }

            double limit = this.MaxPixelValue > 0 ? this.MaxPixelValue : CameraPixels.MaxValue(image.PixelType);
            for (int i = 0; i < pixels.Length; i++)
            {
                int c = i % count;
                double b = this.UseBias ? this.Bias(c) : 0.0;
                double background = this.DarkImageFactor * minimum[c];
                double level = r[i] - this.Bias(c) - background;
                double factor = level > 0 ? (mean[c] - background) / level : 1.0;
                factor = 1.0 + this.ShadingStrength * (factor - 1.0);
                pixels[i] = Math.Min(limit, (pixels[i] - b) * factor + b);
            }

            CameraPixels.Write(image.Image2d, pixels);
            return ShadingReferenceError.Success;
        }

        public BinaryData GetBinaryData()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(this.referenceFrame.X);
                writer.Write(this.referenceFrame.Y);
                writer.Write(this.referenceFrame.Width);
                writer.Write(this.referenceFrame.Height);
                CameraReferenceData.WriteImage(writer, this.ShadingReferenceImage);
                writer.Flush();
                BinaryData data = new BinaryData();
                data.SetData(stream.ToArray());
                return data;
            }
        }

        public void LoadBinaryData(BinaryData data)
        {
            using (MemoryStream stream = new MemoryStream(data.GetBytes()))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                this.DisposeImages();
                this.referenceFrame = new Int32Rect(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
                this.ShadingReferenceImage = CameraReferenceData.ReadImage(reader);
            }
        }

        public void Dispose()
        {
            this.DisposeImages();
        }

        private double Bias(int channel)
        {
            return this.bias[Math.Min(channel, this.bias.Length - 1)];
        }

        private void DisposeImages()
        {
            if (this.ShadingReferenceImage != null)
            {
                this.ShadingReferenceImage.Dispose();
            }

            this.ShadingReferenceImage = null;
            this.ShadingCorrectionImage = null;
        }
    }
}
