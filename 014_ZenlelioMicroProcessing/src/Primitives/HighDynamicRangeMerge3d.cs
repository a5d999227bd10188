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
        /// <summary>
        /// Merges the exposure series (one exposure per slice of Input) into one radiance plane,
        /// written to every slice of Output. The bias (per BiasMode) is taken off each value;
        /// values at or above CameraRangeLimit percent of the input range count as saturated and
        /// are left out. Each remaining value is scaled to the longest exposure (exposure time
        /// times exposure factor; 1 where not given) and weighted by its distance from the bias
        /// and from the saturation limit. A pixel saturated in every slice takes the scaled value
        /// of its shortest exposure. OutputBias is added, and integer outputs are clamped.
        /// </summary>
        public override unsafe void Execute()
        {
            using (new ImageDataLock(Input, Output))
            {
                int width = Input.Width;
                int height = Input.Height;
                int depth = Input.Depth;
                double maxValue = Input.PixelType == PixelType.Gray8 ? byte.MaxValue : ushort.MaxValue;
                double limit = maxValue * cameraRangeLimit / 100.0;

                double[] exposures = new double[depth];
                double longest = 0;
                int shortestSlice = 0;
                for (int z = 0; z < depth; z++)
                {
                    double time = exposureTimes != null && z < exposureTimes.Length && exposureTimes[z] > 0 ? exposureTimes[z] : 1.0;
                    double factor = exposureFactors != null && z < exposureFactors.Length && exposureFactors[z] > 0 ? exposureFactors[z] : 1.0;
                    exposures[z] = time * factor;
                    longest = Math.Max(longest, exposures[z]);
                    if (exposures[z] < exposures[shortestSlice])
                    {
                        shortestSlice = z;
                    }
                }

                double[][] planes = new double[depth][];
                for (int z = 0; z < depth; z++)
                {
                    planes[z] = ReadPlane(Input, z, width, height);
                }

                double bias = GetBias(planes);
                double[] sum = new double[width * height];
                double[] weights = new double[width * height];
                for (int z = 0; z < depth; z++)
                {
                    double scale = longest / exposures[z];
                    double[] plane = planes[z];
                    for (int i = 0; i < plane.Length; i++)
                    {
                        double value = plane[i];
                        if (value >= limit)
                        {
                            continue;
                        }

                        // Hat weight: highest halfway between bias and saturation, with a small
                        // floor so that dark but valid values still count.
                        double weight = Math.Max(Math.Min(value - bias, limit - value), 0) + 1e-3;
                        sum[i] += weight * (value - bias) * scale;
                        weights[i] += weight;
                    }
                }

                double[] radiance = new double[width * height];
                double shortestScale = longest / exposures[shortestSlice];
                for (int i = 0; i < radiance.Length; i++)
                {
                    radiance[i] = weights[i] > 0
                        ? sum[i] / weights[i]
                        : (planes[shortestSlice][i] - bias) * shortestScale;
                    radiance[i] = Math.Max(radiance[i], 0) + outputBias;
                }

                for (int z = 0; z < Output.Depth; z++)
                {
                    WritePlane(Output, z, width, height, radiance);
                }
            }
        }

        /// <summary>The bias that BiasMode names: the input bias (also for InputTag and BiasImage, whose values the callers hand in as InputBias), the smallest input value, or zero.</summary>
        private double GetBias(double[][] planes)
        {
            switch (biasMode)
            {
                case HighDynamicRangeMerge.HdrBiasMode.ZeroValue:
                    return 0;
                case HighDynamicRangeMerge.HdrBiasMode.InputMinimum:
                    double minimum = double.MaxValue;
                    foreach (double[] plane in planes)
                    {
                        foreach (double value in plane)
                        {
                            minimum = Math.Min(minimum, value);
                        }
                    }

                    return minimum == double.MaxValue ? 0 : minimum;
                default:
                    return inputBias;
            }
        }

        private static unsafe double[] ReadPlane(Image3d image, int z, int width, int height)
        {
            double[] values = new double[width * height];
            Image2dData slice = image.Data.GetImage2dDataSlice(z);
            byte* buffer = (byte*)slice.GetDataBuffer();
            for (int y = 0; y < height; y++)
            {
                byte* row = buffer + (long)y * slice.Stride;
                for (int x = 0; x < width; x++)
                {
                    values[y * width + x] = image.PixelType == PixelType.Gray8 ? row[x] : ((ushort*)row)[x];
                }
            }

            return values;
        }

        private static unsafe void WritePlane(Image3d image, int z, int width, int height, double[] values)
        {
            Image2dData slice = image.Data.GetImage2dDataSlice(z);
            byte* buffer = (byte*)slice.GetDataBuffer();
            for (int y = 0; y < height; y++)
            {
                byte* row = buffer + (long)y * slice.Stride;
                for (int x = 0; x < width; x++)
                {
                    double value = values[y * width + x];
                    switch (image.PixelType)
                    {
                        case PixelType.Gray8:
                            row[x] = (byte)Math.Min(byte.MaxValue, Math.Round(value));
                            break;
                        case PixelType.Gray16:
                            ((ushort*)row)[x] = (ushort)Math.Min(ushort.MaxValue, Math.Round(value));
                            break;
                        default:
                            ((float*)row)[x] = (float)value;
                            break;
                    }
                }
            }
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
