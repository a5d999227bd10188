// Stand-in for CameraAutoExposure of the native camera image primitives (absent assembly): measures a frame within the auto-exposure frame and proposes the exposure time that puts its brightest pixels (the 99.9th percentile) at 80 % of the range above the bias.
using System;
using System.Windows;
using CyriTix;

namespace Zenlelio.Micro.Cameras.Primitives
{
    public class CameraAutoExposure
    {
        private const double TargetLevel = 0.8;
        private const double Percentile = 0.999;

        private double maxPixelValue = ushort.MaxValue;
        private double bias;
        private double minExposure;
        private double maxExposure = double.MaxValue;

        public CameraAutoExposure()
        {
            this.ExposureAdjust = 1.0;
            this.ExposureScaling = 1.0;
            this.ExposureTolerance = 0.05;
            this.MaxExposureCount = 5;
        }

        /// <summary>
        /// Factor by which the measured exposure is brightened (1: as measured).
        /// </summary>
        public double ExposureAdjust { get; set; }

        /// <summary>
        /// Factor between the exposure time of the measured frames and the proposed one (live frames at a shorter exposure).
        /// </summary>
        public double ExposureScaling { get; set; }

        /// <summary>
        /// Relative deviation from the target below which the exposure counts as found.
        /// </summary>
        public double ExposureTolerance { get; set; }

        /// <summary>
        /// Most frames a measurement may take.
        /// </summary>
        public int MaxExposureCount { get; set; }

        /// <summary>
        /// Set when the last frame stayed too dark even at the longest exposure.
        /// </summary>
        public bool LowIntensity { get; private set; }

        /// <summary>
        /// Takes the camera's exposure limits from the parameters, its largest pixel value and its bias.
        /// </summary>
        public void Setup(CameraParameterCollection parameters, ushort maxPixelValue, ushort bias)
        {
            this.maxPixelValue = maxPixelValue > 0 ? maxPixelValue : ushort.MaxValue;
            this.bias = bias;
            this.minExposure = parameters.HasExposureTime ? parameters.MinExposureTime : 0.0;
            this.maxExposure = parameters.HasExposureTime && parameters.MaxExposureTime > 0 ? parameters.MaxExposureTime : double.MaxValue;
            this.LowIntensity = false;
        }

        /// <summary>
        /// Measures the frame (within frame, all of it when frame is empty) taken with exposureTime and sets
        /// exposureTime to the proposed one.
        /// </summary>
        public AutoExposureResult AnalyseImage(ref double exposureTime, CameraImageStream image, Rect frame)
        {
            int width = image.Width, height = image.Height;
            int count = PixelHelper.GetComponentCount(image.PixelType);
            Int32Rect area = frame.IsEmpty || frame.Width < 1 || frame.Height < 1
                ? new Int32Rect(0, 0, width, height)
                : new Int32Rect((int)Math.Max(0, frame.X), (int)Math.Max(0, frame.Y), (int)Math.Min(frame.Width, width - Math.Max(0, frame.X)), (int)Math.Min(frame.Height, height - Math.Max(0, frame.Y)));
            if (area.Width <= 0 || area.Height <= 0 || exposureTime <= 0)
            {
                return AutoExposureResult.Failed;
            }

            double[] values = CameraPixels.Read(image.Image2d);
            double[] levels = new double[area.Width * area.Height];
            int n = 0;
            for (int y = area.Y; y < area.Y + area.Height; y++)
            {
                for (int x = area.X; x < area.X + area.Width; x++)
                {
                    double level = 0;
                    for (int c = 0; c < count; c++)
                    {
                        level = Math.Max(level, values[(y * width + x) * count + c]);
                    }

                    levels[n++] = level;
                }
            }

            Array.Sort(levels);
            double range = Math.Max(1.0, this.maxPixelValue - this.bias);
            double measured = levels[Math.Min(n - 1, (int)(Percentile * n))] - this.bias;
            double target = TargetLevel * range;
            double next;
            if (measured >= range - 0.5)
            {
                // Saturated: the true level is unknown, so the exposure is quartered.
                next = exposureTime / 4.0;
            }
            else if (measured < 1.0)
            {
                next = exposureTime * 10.0;
            }
            else
            {
                next = exposureTime * target / measured;
            }

            next = next * this.ExposureScaling;
            this.LowIntensity = false;
            if (next > this.maxExposure)
            {
                next = this.maxExposure;
                this.LowIntensity = measured < target;
            }

            next = Math.Max(next, this.minExposure);
            bool found = measured < range - 0.5 && measured >= 1.0 && Math.Abs(1.0 - target / measured) <= this.ExposureTolerance;
            bool atLimit = Math.Abs(next - exposureTime * this.ExposureScaling) < 1e-9;
            exposureTime = next;
            return found || atLimit ? AutoExposureResult.Success : AutoExposureResult.Repeat;
        }
    }
}
