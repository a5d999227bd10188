/*
 * The computing half of Correlation2dSpatial (absent; written from the class's own formula and its
 * callers). Output pixel (x, y) holds the correlation for the shift (XOffset, YOffset) = (x, y) in
 * the wrap-around layout of the FFT correlations (x >= width/2 stands for x - width): the sum over
 * the ROI of Input(u, v) * Input2(u - XOffset, v - YOffset), over the pairs that lie in both
 * images; the normalized form divides it by sqrt(sum Input^2 over the ROI * sum Input2^2), the
 * same for every shift, as the class's formula has it. The list form computes only the shifts the
 * list names (each vector holds XOffset, YOffset) and leaves the other outputs 0.
 * NormalizedScalarProduct is the normalized form for two equally sized rectangles.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Correlation2dSpatial
    {
        /// <summary>
        /// sum(a * b) / sqrt(sum(a^2) * sum(b^2)) of two Gray32Float rectangles of equal size
        /// (the smaller width and height are used); 0 when either rectangle is all zero.
        /// </summary>
        public static unsafe double NormalizedScalarProduct(Image2d image1, Int32Rect rect1, Image2d image2, Int32Rect rect2)
        {
            int width = Math.Min(rect1.Width, rect2.Width);
            int height = Math.Min(rect1.Height, rect2.Height);
            double product = 0, square1 = 0, square2 = 0;
            using (new ImageDataLock(image1, image2))
            {
                IntPtr* lines1 = (IntPtr*)image1.GetDataLines();
                IntPtr* lines2 = (IntPtr*)image2.GetDataLines();
                for (int y = 0; y < height; y++)
                {
                    float* row1 = (float*)lines1[rect1.Y + y] + rect1.X;
                    float* row2 = (float*)lines2[rect2.Y + y] + rect2.X;
                    for (int x = 0; x < width; x++)
                    {
                        product += row1[x] * row2[x];
                        square1 += row1[x] * row1[x];
                        square2 += row2[x] * row2[x];
                    }
                }
            }

            double norm = Math.Sqrt(square1 * square2);
            return norm > 0 ? product / norm : 0;
        }

        private static void SpatialCorrelation(Image2d input, Image2d input2, Image2d output, Int32Rect roi)
        {
            ForEachShift(input, input2, output, roi, false);
        }

        private static void SpatialCorrelationNormalized(Image2d input, Image2d input2, Image2d output, Int32Rect roi)
        {
            ForEachShift(input, input2, output, roi, true);
        }

        private static unsafe void SpatialCorrelationNormalizedList(Image2d input, Image2d input2, Image2d output, Int32Rect roi, Dictionary<string, Vector> list)
        {
            Int32Rect clipped = Clip(roi, input);
            int width = output.Width;
            int height = output.Height;
            using (new ImageDataLock(input, input2, output))
            {
                double norm = Norm(input, input2, clipped);
                IntPtr* outLines = (IntPtr*)output.GetDataLines();
                for (int y = 0; y < height; y++)
                {
                    float* row = (float*)outLines[y];
                    for (int x = 0; x < width; x++)
                    {
                        row[x] = 0;
                    }
                }

                foreach (Vector shift in list.Values)
                {
                    int dx = (int)Math.Round(shift[0]);
                    int dy = (int)Math.Round(shift[1]);
                    int x = ((dx % width) + width) % width;
                    int y = ((dy % height) + height) % height;
                    ((float*)outLines[y])[x] = (float)Correlate(input, input2, clipped, dx, dy, norm);
                }
            }
        }

        private static unsafe void ForEachShift(Image2d input, Image2d input2, Image2d output, Int32Rect roi, bool normalized)
        {
            Int32Rect clipped = Clip(roi, input);
            int width = output.Width;
            int height = output.Height;
            using (new ImageDataLock(input, input2, output))
            {
                double norm = normalized ? Norm(input, input2, clipped) : 1;
                IntPtr outLines = output.GetDataLines();
                Parallel.For(0, height, y =>
                {
                    float* row = (float*)((IntPtr*)outLines)[y];
                    int dy = y < (height + 1) / 2 ? y : y - height;
                    for (int x = 0; x < width; x++)
                    {
                        int dx = x < (width + 1) / 2 ? x : x - width;
                        row[x] = (float)Correlate(input, input2, clipped, dx, dy, norm);
                    }
                });
            }
        }

        /// <summary>
        /// The correlation of one shift divided by norm; the images must be locked.
        /// </summary>
        private static unsafe double Correlate(Image2d input, Image2d input2, Int32Rect roi, int dx, int dy, double norm)
        {
            IntPtr* lines1 = (IntPtr*)input.GetDataLines();
            IntPtr* lines2 = (IntPtr*)input2.GetDataLines();
            int x0 = Math.Max(roi.X, dx);
            int x1 = Math.Min(roi.X + roi.Width, input2.Width + dx);
            int y0 = Math.Max(roi.Y, dy);
            int y1 = Math.Min(roi.Y + roi.Height, input2.Height + dy);
            double product = 0;
            for (int v = y0; v < y1; v++)
            {
                float* row1 = (float*)lines1[v];
                float* row2 = (float*)lines2[v - dy];
                for (int u = x0; u < x1; u++)
                {
                    product += row1[u] * row2[u - dx];
                }
            }

            return norm > 0 ? product / norm : 0;
        }

        /// <summary>
        /// sqrt(sum of Input^2 over the ROI * sum of Input2^2); the images must be locked.
        /// </summary>
        private static unsafe double Norm(Image2d input, Image2d input2, Int32Rect roi)
        {
            IntPtr* lines1 = (IntPtr*)input.GetDataLines();
            IntPtr* lines2 = (IntPtr*)input2.GetDataLines();
            double square1 = 0, square2 = 0;
            for (int v = roi.Y; v < roi.Y + roi.Height; v++)
            {
                float* row1 = (float*)lines1[v];
                for (int u = roi.X; u < roi.X + roi.Width; u++)
                {
                    square1 += row1[u] * row1[u];
                }
            }

            for (int v = 0; v < input2.Height; v++)
            {
                float* row2 = (float*)lines2[v];
                for (int u = 0; u < input2.Width; u++)
                {
                    square2 += row2[u] * row2[u];
                }
            }

            return Math.Sqrt(square1 * square2);
        }

        /// <summary>
        /// The part of the ROI inside the image (from the ROI's origin to the image's size).
        /// </summary>
        private static Int32Rect Clip(Int32Rect roi, Image2d image)
        {
            int x = Math.Max(0, roi.X);
            int y = Math.Max(0, roi.Y);
            int width = Math.Max(0, Math.Min(roi.X + roi.Width, image.Width) - x);
            int height = Math.Max(0, Math.Min(roi.Y + roi.Height, image.Height) - y);
            return new Int32Rect(x, y, width, height);
        }
    }
}
