// Stand-in for CameraWYSIWYG of the native camera image primitives (absent assembly): keeps live frames looking like the snap: live runs at the snap exposure divided by a power of two (at most 100 ms a frame) and each live frame is brightened by that power of two above the bias.
using System;

namespace Zenlelio.Micro.Cameras.Primitives
{
    public class CameraWYSIWYG
    {
        private const double MaxLiveExposure = 100.0;

        public CameraWYSIWYG()
        {
            this.ExposureIncrement = 1.0;
            this.ExposureScaling = 1.0;
            this.CameraBitDepth = 16;
        }

        /// <summary>
        /// The exposure time (ms) that a snap would be taken with.
        /// </summary>
        public double SnapExposureTime { get; set; }

        public double MinExposure { get; set; }

        public double ExposureIncrement { get; set; }

        /// <summary>
        /// Factor between snap and live exposure units of the camera.
        /// </summary>
        public double ExposureScaling { get; set; }

        public ushort CameraBias { get; set; }

        /// <summary>
        /// Valid bits of the live frames.
        /// </summary>
        public int CameraBitDepth { get; set; }

        /// <summary>
        /// The power of two by which the live exposure is shorter than the snap exposure (the live frame's digital gain).
        /// </summary>
        public int LiveShiftCount
        {
            get
            {
                int shift = 0;
                double exposure = this.SnapExposureTime;
                while (exposure > MaxLiveExposure && this.CameraBitDepth + shift < 16 && exposure / 2.0 >= this.MinExposure)
                {
                    exposure /= 2.0;
                    shift++;
                }

                return shift;
            }
        }

        /// <summary>
        /// The exposure time to run live with, rounded to the exposure increment.
        /// </summary>
        public double LiveExposureTime
        {
            get
            {
                double exposure = this.SnapExposureTime / (1 << this.LiveShiftCount) * this.ExposureScaling;
                if (this.ExposureIncrement > 0)
                {
                    exposure = Math.Round(exposure / this.ExposureIncrement) * this.ExposureIncrement;
                }

                return Math.Max(this.MinExposure, exposure);
            }
        }

        /// <summary>
        /// Brightens a live frame by 2^LiveShiftCount above the bias, clipped to the valid bits.
        /// </summary>
        public void AdjustLiveImage(CameraImageStream image)
        {
            int shift = this.LiveShiftCount;
            if (shift == 0)
            {
                return;
            }

            double gain = 1 << shift;
            double limit = image.ValidBits > 0 && image.ValidBits < 32 ? (1L << image.ValidBits) - 1 : CameraPixels.MaxValue(image.PixelType);
            double[] values = CameraPixels.Read(image.Image2d);
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = Math.Min(limit, Math.Max(0.0, (values[i] - this.CameraBias) * gain + this.CameraBias));
            }

            CameraPixels.Write(image.Image2d, values);
        }
    }
}
