/*
 * The computing half of TimeAverage3d (absent; a gliding mean): output frame t is the mean of the
 * input frames t .. t + KernelSize - 1, pixel by pixel, multiplied by ScalingFactor; integer
 * outputs are rounded and clipped to their range.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class TimeAverage3d
    {
        /// <summary>
        /// Output slice z reads input slices z through z + kernelSize - 1, so the input needs at
        /// least outputData.depth + kernelSize - 1 slices.
        /// </summary>
        private unsafe void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            byte*** inputSlices = (byte***)inputData.dataSlices;
            byte*** outputSlices = (byte***)outputData.dataSlices;
            PixelType pixelType = outputData.PixelType;
            // max stays 0 for Gray32Float, which turns off the rounding and clipping below;
            // integer types get their top value.
            double max = pixelType == PixelType.Gray32Float ? 0 : PixelHelper.GetMaxValue(pixelType);
            siteHelper.Site = ExecuteSite;
            siteHelper.Maximum = outputData.depth;
            siteHelper.Reset();
            for (int z = 0; z < outputData.depth; z++)
            {
                for (int y = 0; y < outputData.height; y++)
                {
                    byte* outLine = outputSlices[z][y];
                    for (int x = 0; x < outputData.width; x++)
                    {
                        double sum = 0;
                        for (int k = 0; k < kernelSize; k++)
                        {
                            sum += Read(inputSlices[z + k][y], x, inputData.PixelType);
                        }

                        // Example: kernelSize 3 over 10, 20 and 31 with scaling 1 gives 61 / 3 =
                        // 20.33, which rounds to 20. An exact 20.5 becomes 21 because midpoints
                        // round away from zero, and negative values clip to 0.
                        double value = sum / kernelSize * scaling;
                        if (max > 0)
                        {
                            value = Math.Max(0, Math.Min(max, Math.Round(value, MidpointRounding.AwayFromZero)));
                        }

                        // Integer outputs get values that are already rounded and clamped to
                        // 0..max, so their casts drop no fraction.
                        switch (pixelType)
                        {
                            case PixelType.Gray8: outLine[x] = (byte)value; break;
                            case PixelType.Gray16: ((ushort*)outLine)[x] = (ushort)value; break;
                            default: ((float*)outLine)[x] = (float)value; break;
                        }
                    }
                }

                // Progress advances once for each output slice; a cancel leaves the later slices
                // unwritten.
                if (siteHelper.SetProgress_CheckCancel())
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Reads one pixel of a Gray8, Gray16 or float line as a double; any other type is read as
        /// float.
        /// </summary>
        private static unsafe double Read(byte* line, int x, PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8: return line[x];
                case PixelType.Gray16: return ((ushort*)line)[x];
                default: return ((float*)line)[x];
            }
        }
    }
}
