/*
 * Holds the settings for merging an exposure series: per-slice exposure times and factors, how
 * bias is handled, the camera range limit, and the output pixel type and output bias. Input is
 * limited to 8-bit and 16-bit grayscale. The values are plain fields with defaults, except
 * CameraRangeLimit, which is clamped when set.
 */
using System;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// This image processing primitive corrects offset and calculates the camera response curve.
    /// </summary>
    public class HighDynamicRangeMerge3d : ImageProcessingPrimitive3d1In1Out
    {
        /// <summary>
        /// The arrays are stored as the given references, so later changes the caller makes to the
        /// same array are seen here.
        /// </summary>
        private double[] exposureFactors;
        private double[] exposureTimes;

        #region Public Properties
        /// <summary>
        /// Sets and gets he exposure time of each slice.
        /// </summary>
        public double[] ExposureTimes
        {
            get { return exposureTimes; }
            set { exposureTimes = value; }
        }

        /// <summary>
        /// Sets and gets the exposure factor of each slice.
        /// </summary>
        public double[] ExposureFactors
        {
            get { return exposureFactors; }
            set { exposureFactors = value; }
        }

        /// <summary>
        /// Sets and gets the bias mode.
        /// </summary>
        public HighDynamicRangeMerge.HdrBiasMode BiasMode
        {
            get { return biasMode; }
            set { biasMode = value; }
        }

        /// <summary>
        /// Sets and gets the input bias.
        /// </summary>
        public ushort InputBias
        {
            get { return inputBias; }
            set { inputBias = value; }
        }

        /// <summary>
        /// Sets and gets the camera range limit.
        /// </summary>
        public double CameraRangeLimit
        {
            get { return cameraRangeLimit; }
            set
            {
                // The value is clamped to the range 0 to 100; for example, 150 becomes 100 and -5
                // becomes 0.
                double clampedValue = Math.Min(100, Math.Max(0, value));
                cameraRangeLimit = clampedValue;
            }
        }

        /// <summary>
        /// Sets and gets the output pixel type.
        /// </summary>
        public HighDynamicRangeMerge.HdrOutputPixelType OutputPixelType
        {
            get { return outputPixelType; }
            set { outputPixelType = value; }
        }

        /// <summary>
        /// Sets and gets the output bias.
        /// </summary>
        public ushort OutputBias
        {
            get { return outputBias; }
            set { outputBias = value; }
        }
        #endregion

        /// <summary>
        /// Checks whether the pixeltype is supported as input. 
        /// </summary>
        /// <param name="pixelType">pixel type to be checked.</param>
        /// <returns>True if the input pixel Type is given.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only Gray8 and Gray16 are accepted; every other type falls through to false.
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                {
                    return true;
                }
            }

            return false;
        }
        #region private member fields
        /// <summary>
        /// The defaults are InputTag bias mode, an input and output bias of 32, a camera range
        /// limit of 100 (the top of the clamp) and float output.
        /// </summary>
        private HighDynamicRangeMerge.HdrBiasMode biasMode = HighDynamicRangeMerge.HdrBiasMode.InputTag;
        private ushort inputBias = 32;
        private double cameraRangeLimit = 100;
        private HighDynamicRangeMerge.HdrOutputPixelType outputPixelType = HighDynamicRangeMerge.HdrOutputPixelType.FloatType;
        private ushort outputBias = 32; 
        #endregion
    }
}
