/*
 * The computing half of PeakToValleyContrast3d: for every pixel of the slices start .. end - 1,
 * the window of (2 KernelSize + 1)^2 pixels around it in x and y (the border of GetBorder3d holds
 * the pixels outside the image) gives min, max and mean of the intensity (the mean of B, G and R
 * for colour types). MinimumToMaximum: max - min; CenterToExtremum: the larger distance from the
 * centre value to min or max. Normalization divides by sqrt(mean), mean, max or min of the window
 * (0 where that is 0). The Gray32Float output gets the value; MinimumValue and MaximumValue are
 * the smallest and largest values written.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using CyriTix;
    using CyriTix.Primitives;

    public partial class PeakToValleyContrast3d
    {
        private unsafe void CalculatePeakToValleyContrast(Image3dData input, Image3dData output, int startSlice, int endSlice)
        {
            int k = Math.Max(0, this.KernelSize);
            int bytesPerPixel = input.GetBytesPerPixel();
            float min = float.NaN;
            float max = float.NaN;
            for (int z = startSlice; z < endSlice; z++)
            {
                byte** inLines = (byte**)input.GetImage2dDataSlice(z).dataLines;
                float** outLines = (float**)output.GetImage2dDataSlice(z).dataLines;
                for (int y = 0; y < output.height; y++)
                {
                    for (int x = 0; x < output.width; x++)
                    {
                        double center = Intensity(inLines[y] + (x * bytesPerPixel), input.PixelType);
                        double windowMin = double.MaxValue, windowMax = double.MinValue, sum = 0;
                        for (int dy = -k; dy <= k; dy++)
                        {
                            byte* line = inLines[y + dy];
                            for (int dx = -k; dx <= k; dx++)
                            {
                                double v = Intensity(line + ((x + dx) * bytesPerPixel), input.PixelType);
                                windowMin = Math.Min(windowMin, v);
                                windowMax = Math.Max(windowMax, v);
                                sum += v;
                            }
                        }

                        double value = this.CalculationMode == PeakToValleyMode.MinimumToMaximum
                            ? windowMax - windowMin
                            : Math.Max(center - windowMin, windowMax - center);
                        double mean = sum / ((2 * k + 1) * (2 * k + 1));
                        double divisor;
                        switch (this.Normalization)
                        {
                            case PeakToValleyContrastNormalization.SqrtMean: divisor = Math.Sqrt(Math.Max(mean, 0)); break;
                            case PeakToValleyContrastNormalization.Mean: divisor = mean; break;
                            case PeakToValleyContrastNormalization.Max: divisor = windowMax; break;
                            case PeakToValleyContrastNormalization.Min: divisor = windowMin; break;
                            default: divisor = 1; break;
                        }

                        float result = divisor != 0 ? (float)(value / divisor) : 0f;
                        outLines[y][x] = result;
                        if (float.IsNaN(min) || result < min) min = result;
                        if (float.IsNaN(max) || result > max) max = result;
                    }
                }
            }

            this.minimumValue = min;
            this.maximumValue = max;
        }

        private static unsafe double Intensity(byte* pixel, PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8: return *pixel;
                case PixelType.Gray16: return *(ushort*)pixel;
                case PixelType.Gray32Float: return *(float*)pixel;
                case PixelType.Bgr24: return (pixel[0] + pixel[1] + pixel[2]) / 3.0;
                case PixelType.Bgr48: return (((ushort*)pixel)[0] + ((ushort*)pixel)[1] + ((ushort*)pixel)[2]) / 3.0;
                case PixelType.Bgr96Float: return (((float*)pixel)[0] + ((float*)pixel)[1] + ((float*)pixel)[2]) / 3.0;
                default: throw new NotSupportedException(pixelType.ToString());
            }
        }
    }
}
