// Stand-in for CameraBlackReference of the native camera image primitives (absent assembly): dark-frame (black reference) correction of camera frames: a bias frame (shortest exposure), a dark frame taken at the reference exposure and, for linear gain, a frame at the reference gain; a frame is corrected by subtracting the dark signal expected for its exposure (and gain).
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Cameras.Primitives
{
    public class CameraBlackReference : IDisposable
    {
        private Int32Rect referenceFrame;
        private int validBits;

        public CameraBlackReference()
        {
            this.ReferenceExposureTime = 1000.0;
            this.ReferenceGain = 1.0;
            this.BadPixelFactor = 3.0;
            this.BadPixelThreshold = 0;
        }

        /// <summary>
        /// Full-sensor frames: bias (shortest exposure), dark (ReferenceExposureTime) and gain (ReferenceGain).
        /// </summary>
        public ExternalImage2d BiasReference { get; private set; }

        public ExternalImage2d DarkReference { get; private set; }

        public ExternalImage2d GainReference { get; private set; }

        /// <summary>
        /// The references cut to the current correction frame and binning (SetCorrectionFrame).
        /// </summary>
        public Image2d BiasCorrection { get; private set; }

        public Image2d DarkCorrection { get; private set; }

        public Image2d GainCorrection { get; private set; }

        /// <summary>
        /// Exposure time (ms) of the dark reference.
        /// </summary>
        public double ReferenceExposureTime { get; set; }

        /// <summary>
        /// Linear gain of the gain reference.
        /// </summary>
        public double ReferenceGain { get; set; }

        /// <summary>
        /// A pixel whose dark signal exceeds the mean by this many standard deviations counts as bad.
        /// </summary>
        public double BadPixelFactor { get; set; }

        /// <summary>
        /// Bad pixels are searched only when this is above 0; it is then the lowest dark signal of a bad pixel.
        /// </summary>
        public double BadPixelThreshold { get; set; }

        public int BadPixelCount { get; private set; }

        public bool UseLinearGainReference { get; set; }

        public bool LogStatistics { get; set; }

        /// <summary>
        /// Whether bias and dark references are present (and the gain reference, when linear gain is used).
        /// </summary>
        public bool IsValid
        {
            get
            {
                return IsSet(this.BiasReference) && IsSet(this.DarkReference) && (!this.UseLinearGainReference || IsSet(this.GainReference));
            }
        }

        /// <summary>
        /// The reference's settings as text (exposure, gain, linear gain use, bad pixel settings).
        /// </summary>
        public string State
        {
            get
            {
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0};{1};{2};{3};{4}",
                    this.ReferenceExposureTime,
                    this.ReferenceGain,
                    this.UseLinearGainReference,
                    this.BadPixelFactor,
                    this.BadPixelThreshold);
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                string[] parts = value.Split(';');
                if (parts.Length != 5)
                {
                    throw new FormatException("Black reference state: " + value);
                }

                this.ReferenceExposureTime = double.Parse(parts[0], CultureInfo.InvariantCulture);
                this.ReferenceGain = double.Parse(parts[1], CultureInfo.InvariantCulture);
                this.UseLinearGainReference = bool.Parse(parts[2]);
                this.BadPixelFactor = double.Parse(parts[3], CultureInfo.InvariantCulture);
                this.BadPixelThreshold = double.Parse(parts[4], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Allocates the full-sensor references.
        /// </summary>
        public BlackReferenceError SetCameraSize(int width, int height, PixelType pixelType, int validBits)
        {
            if (width <= 0 || height <= 0)
            {
                return BlackReferenceError.InvalidSize;
            }

            this.DisposeImages();
            this.validBits = validBits;
            this.BiasReference = new ExternalImage2d(width, height, pixelType);
            this.DarkReference = new ExternalImage2d(width, height, pixelType);
            this.GainReference = new ExternalImage2d(width, height, pixelType);
            this.referenceFrame = new Int32Rect(0, 0, width, height);
            return BlackReferenceError.Success;
        }

        /// <summary>
        /// The sensor frame (and binning) that the references were taken with.
        /// </summary>
        public BlackReferenceError SetReferenceFrame(Int32Rect frame, int binX, int binY)
        {
            if (!CameraReferenceData.Inside(this.BiasReference, new Int32Rect(0, 0, frame.Width / Math.Max(1, binX), frame.Height / Math.Max(1, binY))))
            {
                return BlackReferenceError.InvalidFrame;
            }

            this.referenceFrame = frame;
            this.CountBadPixels();
            return BlackReferenceError.Success;
        }

        /// <summary>
        /// Cuts the references to the sensor frame and binning that the frames to correct are taken with.
        /// </summary>
        public BlackReferenceError SetCorrectionFrame(Int32Rect frame, int binX, int binY)
        {
            if (!this.IsValid)
            {
                return BlackReferenceError.NoReference;
            }

            Int32Rect local = new Int32Rect(frame.X - this.referenceFrame.X, frame.Y - this.referenceFrame.Y, frame.Width, frame.Height);
            if (!CameraReferenceData.Inside(this.BiasReference, local))
            {
                return BlackReferenceError.InvalidFrame;
            }

            this.BiasCorrection = Cut(this.BiasReference, local, binX, binY);
            this.DarkCorrection = Cut(this.DarkReference, local, binX, binY);
            this.GainCorrection = this.UseLinearGainReference ? Cut(this.GainReference, local, binX, binY) : null;
            return BlackReferenceError.Success;
        }

        /// <summary>
        /// Takes the correction images from decoder side data (each size bytes of the given pixel type); gain may be absent.
        /// </summary>
        public bool CopyCorrectionData(IntPtr dark, IntPtr bias, IntPtr gain, long size, PixelType pixelType)
        {
            if (dark == IntPtr.Zero || bias == IntPtr.Zero || size <= 0)
            {
                return false;
            }

            this.DarkCorrection = CameraReferenceData.FromMemory(dark, size, pixelType, 0);
            this.BiasCorrection = CameraReferenceData.FromMemory(bias, size, pixelType, 0);
            this.GainCorrection = gain == IntPtr.Zero ? null : CameraReferenceData.FromMemory(gain, size, pixelType, 0);
            return true;
        }

        public BlackReferenceError CorrectImage(CameraImageStream image, double exposureTime)
        {
            return this.Correct(image, exposureTime, double.NaN);
        }

        public BlackReferenceError CorrectImage(CameraImageStream image, double exposureTime, double linearGain)
        {
            return this.Correct(image, exposureTime, linearGain);
        }

        /// <summary>
        /// The mean of the bias frame (at the reference gain when a gain is given and linear gain is used).
        /// </summary>
        public ushort GetBiasValue()
        {
            return ToUShort(Mean(this.BiasReference, -1));
        }

        public ushort GetBiasValue(long linearGain)
        {
            if (!this.UseLinearGainReference || !IsSet(this.GainReference) || this.ReferenceGain <= 1.0)
            {
                return this.GetBiasValue();
            }

            double bias = Mean(this.BiasReference, -1);
            double gain = Mean(this.GainReference, -1);
            return ToUShort(bias + (gain - bias) * (linearGain - 1.0) / (this.ReferenceGain - 1.0));
        }

        public void GetColorBias(ref ushort red, ref ushort green, ref ushort blue)
        {
            blue = ToUShort(Mean(this.BiasReference, 0));
            green = ToUShort(Mean(this.BiasReference, 1));
            red = ToUShort(Mean(this.BiasReference, 2));
        }

        /// <summary>
        /// The references and settings as binary data (LoadBinaryData reads them back).
        /// </summary>
        public BinaryData GetBinaryData()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(this.State);
                writer.Write(this.validBits);
                writer.Write(this.referenceFrame.X);
                writer.Write(this.referenceFrame.Y);
                writer.Write(this.referenceFrame.Width);
                writer.Write(this.referenceFrame.Height);
                CameraReferenceData.WriteImage(writer, this.BiasReference);
                CameraReferenceData.WriteImage(writer, this.DarkReference);
                CameraReferenceData.WriteImage(writer, this.GainReference);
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
                this.State = reader.ReadString();
                this.validBits = reader.ReadInt32();
                this.referenceFrame = new Int32Rect(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
                this.BiasReference = CameraReferenceData.ReadImage(reader);
                this.DarkReference = CameraReferenceData.ReadImage(reader);
                this.GainReference = CameraReferenceData.ReadImage(reader);
                this.CountBadPixels();
            }
        }

        /// <summary>
        /// Loads the references from a file written from GetBinaryData; NoReference when there is
        /// no such file.
        /// </summary>
        public BlackReferenceError Load(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return BlackReferenceError.NoReference;
            }

            BinaryData data = new BinaryData();
            data.SetData(File.ReadAllBytes(fileName));
            this.LoadBinaryData(data);
            return BlackReferenceError.Success;
        }

        public void Dispose()
        {
            this.DisposeImages();
        }

        private BlackReferenceError Correct(CameraImageStream image, double exposureTime, double linearGain)
        {
            Image2d bias = this.BiasCorrection, dark = this.DarkCorrection;
            if (bias == null || dark == null)
            {
                return BlackReferenceError.NoReference;
            }

            if (bias.Width != image.Width || bias.Height != image.Height)
            {
                return BlackReferenceError.InvalidFrame;
            }

            double[] pixels = CameraPixels.Read(image.Image2d);
            double[] b = CameraPixels.Read(bias);
            double[] d = CameraPixels.Read(dark);
            double[] g = !double.IsNaN(linearGain) && this.GainCorrection != null ? CameraPixels.Read(this.GainCorrection) : null;
            if (pixels.Length != b.Length)
            {
                return BlackReferenceError.InvalidFrame;
            }

            // Dark signal grows linearly with the exposure time: dark - bias at the reference exposure.
            double exposureFactor = this.ReferenceExposureTime > 0 ? exposureTime / this.ReferenceExposureTime : 0.0;
            double gainFactor = g != null && this.ReferenceGain > 1.0 ? (linearGain - 1.0) / (this.ReferenceGain - 1.0) : 0.0;
            for (int i = 0; i < pixels.Length; i++)
            {
                double offset = g != null ? (g[i] - b[i]) * gainFactor : 0.0;
                pixels[i] = pixels[i] - (d[i] - b[i]) * exposureFactor - offset;
            }

            CameraPixels.Write(image.Image2d, pixels);
            return BlackReferenceError.Success;
        }

        private void CountBadPixels()
        {
            this.BadPixelCount = 0;
            if (this.BadPixelThreshold <= 0 || !IsSet(this.DarkReference) || !IsSet(this.BiasReference))
            {
                return;
            }

            double[] d = CameraPixels.Read(this.DarkReference);
            double[] b = CameraPixels.Read(this.BiasReference);
            double sum = 0, sum2 = 0;
            for (int i = 0; i < d.Length; i++)
            {
                double v = d[i] - b[i];
                sum += v;
                sum2 += v * v;
            }

            double mean = sum / Math.Max(1, d.Length);
            double sigma = Math.Sqrt(Math.Max(0, sum2 / Math.Max(1, d.Length) - mean * mean));
            for (int i = 0; i < d.Length; i++)
            {
                double v = d[i] - b[i];
                if (v >= this.BadPixelThreshold && v > mean + this.BadPixelFactor * sigma)
                {
                    this.BadPixelCount++;
                }
            }
        }

        private static Image2d Cut(Image2d reference, Int32Rect frame, int binX, int binY)
        {
            int width, height;
            double[] values = CameraReferenceData.Cut(reference, frame, binX, binY, out width, out height);
            Image2d image = new Image2d(width, height, reference.PixelType);
            CameraPixels.Write(image, values);
            return image;
        }

        private static double Mean(Image2d image, int channel)
        {
            if (!IsSet(image))
            {
                return 0.0;
            }

            int count = PixelHelper.GetComponentCount(image.PixelType);
            double[] values = CameraPixels.Read(image);
            double sum = 0;
            int n = 0;
            for (int i = 0; i < values.Length; i++)
            {
                if (channel < 0 || i % count == Math.Min(channel, count - 1))
                {
                    sum += values[i];
                    n++;
                }
            }

            return n == 0 ? 0.0 : sum / n;
        }

        private static ushort ToUShort(double value)
        {
            return (ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(value)));
        }

        private static bool IsSet(Image2d image)
        {
            return image != null && image.IsMemoryAllocated;
        }

        private void DisposeImages()
        {
            foreach (Image2d image in new Image2d[] { this.BiasReference, this.DarkReference, this.GainReference })
            {
                if (image != null)
                {
                    image.Dispose();
                }
            }

            this.BiasReference = this.DarkReference = this.GainReference = null;
            this.BiasCorrection = this.DarkCorrection = this.GainCorrection = null;
        }
    }
}
