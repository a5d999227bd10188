/*
 * The computing half of TimeConvolution3d (absent; a standard definition): for every pixel the
 * time series of the input is first smoothed InputSmoothingIterations times with the binomial
 * 1 2 1 / 4 (ends repeated), then output frame t is sum(Kernel[k] * series[t + k]); Clip clamps
 * the result to the output type's range, Absolute takes its magnitude first (ClipAbs).
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class TimeConvolution3d
    {
        /// <summary>
        /// Each pixel's whole time series is gathered from every input slice, smoothed in place and
        /// then convolved; series[t + k] needs inputData.depth &gt;= outputData.depth +
        /// floatKernel.Length - 1.
        /// </summary>
        private unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            byte*** inputSlices = (byte***)inputData.dataSlices;
            byte*** outputSlices = (byte***)outputData.dataSlices;
            PixelType outputType = outputData.PixelType;
            // For Gray32Float the limits are plus and minus float.MaxValue, so clipping only has
            // an effect on integer outputs, whose range is 0 to the type's maximum.
            float maximum = outputType == PixelType.Gray32Float ? float.MaxValue : (float)PixelHelper.GetMaxValue(outputType);
            float minimum = outputType == PixelType.Gray32Float ? -float.MaxValue : 0f;
            // The normalization is picked once here instead of being tested for each pixel.
            NormalizationDelegate normalize = normalizationMode == NormalizeMode.Absolute ? new NormalizationDelegate(ClipAbs) : Clip;
            FilterDelegate smooth = Smooth;
            float[] series = new float[inputData.depth];
            siteHelper.Site = ExecuteSite;
            siteHelper.Maximum = outputData.height;
            siteHelper.Reset();
            // line pins series, so Smooth works on the same array that the convolution loop
            // indexes afterwards.
            fixed (float* line = series)
            {
                for (int y = 0; y < outputData.height; y++)
                {
                    for (int x = 0; x < outputData.width; x++)
                    {
                        for (int t = 0; t < series.Length; t++)
                        {
                            series[t] = Read(inputSlices[t][y], x, inputData.PixelType);
                        }

                        for (int i = 0; i < InputSmoothingIterations; i++)
                        {
                            smooth(line, series.Length);
                        }

                        for (int t = 0; t < outputData.depth; t++)
                        {
                            float sum = 0;
                            for (int k = 0; k < floatKernel.Length; k++)
                            {
                                sum += floatKernel[k] * series[t + k];
                            }

                            Write(outputSlices[t][y], x, outputType, normalize(sum, maximum, minimum));
                        }
                    }

                    // Progress counts output rows; a cancel leaves the remaining rows unwritten.
                    if (siteHelper.SetProgress_CheckCancel())
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The binomial pass works in place. previous keeps the original value before i because
        /// line[i - 1] has already been overwritten, and each end reuses itself as its missing
        /// neighbour. Example: 0, 4, 8 becomes 1, 4, 7.
        /// </summary>
        private static unsafe void Smooth(float* line, int length)
        {
            float previous = line[0];
            for (int i = 0; i < length; i++)
            {
                float current = line[i];
                float next = i + 1 < length ? line[i + 1] : current;
                line[i] = (previous + 2 * current + next) / 4;
                previous = current;
            }
        }

        /// <summary>
        /// Example for Gray8: 300 becomes 255 and -5 becomes 0.
        /// </summary>
        private static float Clip(float value, float maximum, float minimum)
        {
            return Math.Max(minimum, Math.Min(maximum, value));
        }

        private static unsafe float Read(byte* line, int x, PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8: return line[x];
                case PixelType.Gray16: return ((ushort*)line)[x];
                default: return ((float*)line)[x];
            }
        }

        /// <summary>
        /// Math.Round sends midpoints to the even neighbour, so 2.5 is written as 2 and 3.5 as 4;
        /// the integer casts expect a value already inside the type's range.
        /// </summary>
        private static unsafe void Write(byte* line, int x, PixelType pixelType, float value)
        {
            switch (pixelType)
            {
                case PixelType.Gray8: line[x] = (byte)Math.Round(value); break;
                case PixelType.Gray16: ((ushort*)line)[x] = (ushort)Math.Round(value); break;
                default: ((float*)line)[x] = value; break;
            }
        }
    }
}
