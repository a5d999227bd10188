/*
 * The computing half of TimeProfileImage2d: output pixel i is the input value at path point i
 * (ExecuteSimple: SamplingPathX[i], SamplingPathY[i]) or the mean of the input values at the
 * samples of path point i (ExecuteMean: SamplingPathX[i, j], SamplingPathY[i, j] for every j).
 * Coordinates are rounded to the nearest pixel and clamped to the image; the output has the pixel
 * type of the input (Gray8, Gray16 or Gray32Float).
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using CyriTix;
    using CyriTix.Primitives;

    public partial class TimeProfileImage2d
    {
        private void ExecuteSimple(Image2d input, Image2d output)
        {
            for (int i = 0; i < this.SamplingPathX.Length; i++)
            {
                double value = ReadPixel(input, this.SamplingPathX.GetValue(i), this.SamplingPathY.GetValue(i));
                WritePixel(output, i, value);
            }
        }

        private void ExecuteMean(Image2d input, Image2d output)
        {
            int points = this.SamplingPathX.GetLength(0);
            int samples = this.SamplingPathX.Length / Math.Max(points, 1);
            for (int i = 0; i < points; i++)
            {
                double sum = 0;
                for (int j = 0; j < samples; j++)
                {
                    sum += ReadPixel(input, this.SamplingPathX.GetValue(i, j), this.SamplingPathY.GetValue(i, j));
                }

                WritePixel(output, i, samples > 0 ? sum / samples : 0);
            }
        }

        private static unsafe double ReadPixel(Image2d image, object xValue, object yValue)
        {
            int x = Math.Max(0, Math.Min(image.Width - 1, (int)Math.Round(Convert.ToDouble(xValue))));
            int y = Math.Max(0, Math.Min(image.Height - 1, (int)Math.Round(Convert.ToDouble(yValue))));
            byte* line = ((byte**)image.Data.dataLines)[y];
            switch (image.PixelType)
            {
                case PixelType.Gray8:
                    return line[x];
                case PixelType.Gray16:
                    return ((ushort*)line)[x];
                default:
                    return ((float*)line)[x];
            }
        }

        private static unsafe void WritePixel(Image2d image, int x, double value)
        {
            byte* line = ((byte**)image.Data.dataLines)[0];
            switch (image.PixelType)
            {
                case PixelType.Gray8:
                    line[x] = (byte)Math.Max(0, Math.Min(byte.MaxValue, Math.Round(value)));
                    break;
                case PixelType.Gray16:
                    ((ushort*)line)[x] = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(value)));
                    break;
                default:
                    ((float*)line)[x] = (float)value;
                    break;
            }
        }
    }
}
