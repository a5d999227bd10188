/*
 * The split of a dual-view frame and the covered region of a view (absent computing halves). The
 * frame holds the two views left and right of CenterX, mirrored against each other: the reflected
 * view is the left part read from the centre outwards (column CenterX - 1 - x), the transmitted
 * view the right part (column CenterX + x), both MidWidth wide, so that the unused columns DxLeft
 * and DxRight at the frame's edges are dropped. The covered region of a view is where its field
 * is lit: the rows and columns whose mean reaches half way from the darkest to the brightest
 * row (column) mean.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ElnerioCalibration2d
    {
        public unsafe void ExecuteOnData(Image2dData inData, Image2dData outReflected, Image2dData outTransmitted, ElnerioCalibrationInfo info)
        {
            int bytes = inData.GetBytesPerPixel();
            int width = Math.Min(Math.Min(info.MidWidth, info.CenterX), inData.Width - info.CenterX);
            width = Math.Min(width, Math.Min(outReflected.Width, outTransmitted.Width));
            int height = Math.Min(inData.Height, Math.Min(outReflected.Height, outTransmitted.Height));
            for (int y = 0; y < height; y++)
            {
                byte* line = ((byte**)inData.dataLines)[y];
                byte* reflected = ((byte**)outReflected.dataLines)[y];
                byte* transmitted = ((byte**)outTransmitted.dataLines)[y];
                for (int x = 0; x < width; x++)
                {
                    byte* left = line + (info.CenterX - 1 - x) * bytes;
                    byte* right = line + (info.CenterX + x) * bytes;
                    for (int b = 0; b < bytes; b++)
                    {
                        reflected[x * bytes + b] = left[b];
                        transmitted[x * bytes + b] = right[b];
                    }
                }
            }
        }

        public Int32Rect GetCoverageRegion(Image2dData data)
        {
            double[] columns = new double[data.Width];
            double[] rows = new double[data.Height];
            for (int y = 0; y < data.Height; y++)
            {
                for (int x = 0; x < data.Width; x++)
                {
                    double value = GetValue(data, x, y);
                    columns[x] += value / data.Height;
                    rows[y] += value / data.Width;
                }
            }

            int x0, x1, y0, y1;
            LitRange(columns, out x0, out x1);
            LitRange(rows, out y0, out y1);
            return new Int32Rect(x0, y0, x1 - x0 + 1, y1 - y0 + 1);
        }

        internal static unsafe double GetValue(Image2dData data, int x, int y)
        {
            byte* line = ((byte**)data.dataLines)[y];
            switch (data.PixelType)
            {
                case PixelType.Gray8:
                    return line[x];
                case PixelType.Gray16:
                    return ((ushort*)line)[x];
                case PixelType.Gray32Float:
                    return ((float*)line)[x];
                default:
                    throw new NotSupportedException(data.PixelType.ToString());
            }
        }

        /// <summary>
        /// First and last index of the profile at or above half way from its minimum to its
        /// maximum; the whole profile when it is flat.
        /// </summary>
        private static void LitRange(double[] profile, out int first, out int last)
        {
            double min = double.MaxValue, max = double.MinValue;
            foreach (double value in profile)
            {
                min = Math.Min(min, value);
                max = Math.Max(max, value);
            }

            first = 0;
            last = profile.Length - 1;
            if (max <= min)
            {
                return;
            }

            double threshold = min + 0.5 * (max - min);
            while (first < last && profile[first] < threshold) first++;
            while (last > first && profile[last] < threshold) last--;
        }
    }
}
