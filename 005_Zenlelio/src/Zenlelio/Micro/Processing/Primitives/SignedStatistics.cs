using System;
using CyriTix;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Statistics primitive that tries to respect sign of input pixels.
    /// </summary>
    public class SignedStatistics
    {
        /// <summary>
        /// Sum of pixel values.
        /// </summary>
        private double sum1;
        /// <summary>
        /// Sum of pixel values squared.
        /// </summary>
        private double sum2;
        /// <summary>
        /// Sum of pixel values cubic.
        /// </summary>
        private double sum3;
        /// <summary>
        /// Sum of pixel values quadric.
        /// </summary>
        private double sum4;
        /// <summary>
        /// Linear mean calculated from pixel values.
        /// </summary>
        private double mean;
        /// <summary>
        /// Standard deviation calculated from pixel values.
        /// </summary>
        private double stdev;
        private double min;
        private double max;
        private double var;
        private double kur;
        private double skew;
        /// <summary>
        /// Size, number of pixels.
        /// </summary>
        private ulong size;
        private bool isValid;

        /// <summary>
        /// Create a default statistics object.
        /// </summary>
        public SignedStatistics()
        {
            min = Double.MaxValue;
            max = Double.MinValue;
            size = 0;
            isValid = false;
            sum1 = sum2 = sum3 = sum4 = 0.0d;
        }

        /// <summary>
        /// Gets maximum pixel value.
        /// </summary>
        public double Maximum
        {
            get
            {
                if (!isValid)
                    return Double.NaN;
                return max;
            }
        }

        /// <summary>
        /// Gets minimum value.
        /// </summary>
        public double Minimum
        {
            get
            {
                if (!isValid)
                    return Double.NaN;
                return min;
            }
        }

        /// <summary>
        /// Gets the linear mean calculated.
        /// </summary>
        public double Mean
        {
            get
            {
                if (!isValid)
                    return Double.NaN;
                return mean;
            }
        }

        /// <summary>
        /// Gets the sum of pixels stored in <see cref="Statistics"/>.
        /// </summary>
        public double Sum
        {
            get
            {
                if (!isValid)
                    return Double.NaN;
                return sum1;
            }
        }

        /// <summary>
        /// Gets the standard deviation value
        /// </summary>
        public double StandardDeviation
        {
            get
            {
                if (!isValid)
                    return Double.NaN;
                return stdev;
            }
        }

        /// <summary>
        /// Gets the variance value.
        /// </summary>
        public double Variance
        {
            get
            {
                if (!isValid)
                    return Double.NaN;
                return var;
            }
        }

        /// <summary>
        /// Gets the Kurtosis value.
        /// </summary>
        public double Kurtosis
        {
            get
            {
                if (!isValid)
                    return Double.NaN;
                return kur;
            }
        }

        /// <summary>
        /// Gets the Skewness value.
        /// </summary>
        public double Skewness
        {
            get
            {
                if (!isValid)
                    return Double.NaN;
                return skew;
            }
        }

        /// <summary>
        /// Gets the Count of pixels
        /// </summary>
        public double Count
        {
            get
            {
                if (!isValid)
                    return Double.NaN;
                return size;
            }
        }

        /// <summary>
        /// Calculates an array of statistics, one per color channel in the image.
        /// </summary>
        /// <param name="buffer">The image buffer.</param>
        /// <param name="size">Size of buffer in byte.</param>
        /// <param name="pixelType">The pixel type.</param>
        /// <param name="evaluationMode">The evaluation mode.</param>
        public static unsafe object CalculateFromImageData(IntPtr buffer, int size, PixelType pixelType, StatisticsEvaluationMode evaluationMode)
        {
            /* prepare calculation */
            int channels = PixelHelper.GetComponentCount(pixelType);
            if (evaluationMode == StatisticsEvaluationMode.Absolute)
            {
                if (!PixelHelper.GetIsInteger(pixelType))
                {
                    /* Images with two or six component are complex */
                    if (channels == 2 || channels == 6)
                        channels /= 2;
                }
            }

            /* create output array of statistocs */
            SignedStatistics[] rc = new SignedStatistics[channels];
            for (int i = 0; i < channels; ++i)
                rc[i] = new SignedStatistics();

            // Raw power sums are gathered per channel and turned into moments later by
            // CalculateStatistics, so several buffers can be combined by Merge without a second
            // pass.
            double[] sum1 = new double[channels];
            double[] sum2 = new double[channels];
            double[] sum3 = new double[channels];
            double[] sum4 = new double[channels];
            double[] minVal = new double[channels];
            double[] maxVal = new double[channels];
            for (int i = 0; i < channels; ++i)
            {
                sum1[i] = sum2[i] = 0.0d;
                sum3[i] = sum4[i] = 0.0d;
                // Min starts at the largest double and max at the most negative one, so the first
                // sample always replaces both.
                minVal[i] = Double.MaxValue;
                maxVal[i] = Double.MinValue;
            }

            /* evaluate according to pixel type */
            switch (pixelType)
            {
                // Only Gray8, Bgr24, Gray16 and Bgr48 are handled here; any other pixel type
                // throws, including float types that the channel halving above may have adjusted
                // for.
                case PixelType.Gray8:
                    size /= sizeof(byte);
                    {
                        /* assume to deal with int8 data, signed */
                        sbyte* ptr = (sbyte*)buffer;
                        for (int i = 0; i < size; )
                        {
                            // Each sample is converted to double before the powers are formed, so
                            // the products are added to the double sums unrounded.
                            double value = ptr[i++];
                            double value2 = value * value;
                            if (value < minVal[0]) minVal[0] = value;
                            if (value > maxVal[0]) maxVal[0] = value;
                            sum1[0] += value;
                            sum2[0] += value2;
                            sum3[0] += value2 * value;
                            sum4[0] += (value2 * value2);
                        }
                    }
                    break;
                case PixelType.Bgr24:
                    size /= sizeof(byte);
                    {
                        /* assume to deal with int8 data, signed */
                        sbyte* ptr = (sbyte*)buffer;
                        for (int i = 0; i < size; )
                        {
                            // Samples are interleaved, so j walks the three channels of one pixel
                            // in the order they are stored. The loop assumes size is a multiple of
                            // three.
                            for (int j = 0; j < 3; ++j)
                            {
                                double value = ptr[i++];
                                double value2 = value * value;
                                if (value < minVal[j]) minVal[j] = value;
                                if (value > maxVal[j]) maxVal[j] = value;
                                sum1[j] += value;
                                sum2[j] += value2;
                                sum3[j] += value2 * value;
                                sum4[j] += (value2 * value2);
                            }
                        }
                        // After the loop size counts samples; dividing by three gives the pixel
                        // count that each channel's statistics divide by. For example, 300 bytes
                        // give 100 pixels per channel.
                        size /= 3;
                    }
                    break;
                case PixelType.Gray16:
                    // Byte size is turned into a sample count. For example, 200 bytes give 100
                    // signed 16-bit samples.
                    size /= sizeof(short);
                    {
                        short* ptr = (short*)buffer;
                        for (int i = 0; i < size; )
                        {
                            double value = ptr[i++];
                            double value2 = value * value;
                            if (value < minVal[0]) minVal[0] = value;
                            if (value > maxVal[0]) maxVal[0] = value;
                            sum1[0] += value;
                            sum2[0] += value2;
                            sum3[0] += value2 * value;
                            sum4[0] += (value2 * value2);
                        }
                    }
                    break;
                case PixelType.Bgr48:
                    size /= sizeof(short);
                    {
                        short* ptr = (short*)buffer;
                        for (int i = 0; i < size; )
                        {
                            for (int j = 0; j < 3; ++j)
                            {
                                double value = ptr[i++];
                                double value2 = value * value;
                                if (value < minVal[j]) minVal[j] = value;
                                if (value > maxVal[j]) maxVal[j] = value;
                                sum1[j] += value;
                                sum2[j] += value2;
                                sum3[j] += value2 * value;
                                sum4[j] += (value2 * value2);
                            }
                        }
                        // Sample count is turned into pixel count. For example, 600 bytes give 300
                        // shorts and 100 pixels.
                        size /= 3;
                    }
                    break;
                default:
                    throw new Exception("Pixel type not supported");
            }

            /* prepare a statistics object per channel */
            for (int i = 0; i < channels; ++i)
            {
                rc[i].sum1 = sum1[i];
                rc[i].sum2 = sum2[i];
                rc[i].sum3 = sum3[i];
                rc[i].sum4 = sum4[i];
                rc[i].min = minVal[i];
                rc[i].max = maxVal[i];
                // Every channel receives the same pixel count, because each pixel contributes one
                // sample to every channel.
                rc[i].size = (ulong)size;
                rc[i].CalculateStatistics();
            }

            return rc;
        }

        /// <summary>
        /// Merge the other into this statistics object.
        /// </summary>
        /// <param name="other">The other statistics object.</param>
        public void Merge(SignedStatistics other)
        {
            // An invalid (empty) operand is ignored, so merging an empty object leaves this one
            // unchanged.
            if (other.isValid)
            {
                /* accumulate sums */
                sum1 += other.sum1;
                // Power sums and counts are additive, so the merged result equals a single pass
                // over both data sets.
                sum2 += other.sum2;
                sum3 += other.sum3;
                sum4 += other.sum4;

                /* accumulate size */
                size += other.size;

                /* take care of single min and max */
                min = Math.Min(min, other.min);
                max = Math.Max(max, other.max);

                /* re-calculate statistics */
                CalculateStatistics();
            }
        }

        /// <summary>
        /// Print formatted statistics.
        /// </summary>
        public override string ToString()
        {
            // The getters return NaN while the object is invalid, so an empty object prints NaN
            // values.
            return String.Format("Min:{0:g} Max:{1:g} Mean:{2:g6}", Minimum, Maximum, Mean);
        }

        /// <summary>
        /// Calculate mean and standard deviation.
        /// </summary>
        protected void CalculateStatistics()
        {
            // All derived values are reset to NaN first, so an empty input (size 0) leaves the
            // object invalid and every getter returns NaN.
            isValid = false;
            var = Double.NaN;
            stdev = Double.NaN;
            skew = Double.NaN;
            kur = Double.NaN;
            mean = Double.NaN;

            if (size == 0)
                return;

            // These are raw moments E[x], E[x²], E[x³] and E[x⁴] taken over the pixel count.
            double n1 = sum1 / size;
            double n2 = sum2 / size;
            double n3 = sum3 / size;
            double n4 = sum4 / size;

            double a2 = n1 * n1;

            // Population variance from E[x²] − E[x]². For values −1 and 1: n1 = 0, n2 = 1, d2 = 1.
            double d2 = n2 - a2;

            mean = n1;

            // The n/(n−1) correction needs at least two pixels; with one pixel the variance and
            // the deviation stay NaN while the mean is still set.
            if (size > 1)
            {
                // For values −1 and 1: correction = 2/1, var = 2, stdev ≈ 1.414.
                double correction = (double)size / (size - 1);

                var = d2 * correction;
                stdev = Math.Sqrt(var);
            }

            // This is σ³ of the population variance, the denominator of the skewness.
            double d2sqrt = Math.Sqrt(d2) * d2;
            // Constant data give d2 = 0, and skewness is then reported as 0 instead of dividing by
            // zero.
            skew = 0;
            if (d2sqrt != 0)
                skew = (n3 - 3 * n1 * n2 + 2 * n1 * a2) / d2sqrt;

            double d42 = d2 * d2;
            // Constant data give a zero denominator, and kurtosis is then reported as 0.
            kur = 0;
            if (d42 != 0)
                kur = (n4 - 4 * n1 * n3 + 6 * n2 * a2 - 3 * a2 * a2) / d42 - 3;

            // Set last, so the getters expose values only after the whole calculation has
            // finished.
            isValid = true;
        }
    }
}
