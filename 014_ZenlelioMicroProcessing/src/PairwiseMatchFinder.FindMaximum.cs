/*
 * The peak search both match finders call (absent; written from its callers): the largest value of
 * the Gray32Float correlation image among the positions whose distance from origin (the zero-shift
 * position) is at most maximalShift along x and along y; location receives the peak's position in
 * the correlation image. When no position of the image lies within the limits, the position
 * nearest to origin is taken.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

namespace Zenlelio.Micro.Processing
{
    internal abstract partial class PairwiseMatchFinder
    {
        protected unsafe void FindMaximumConsideringMaximalShift(Image2d correlation, Vector maximalShift, Vector origin, out Vector location, out float value)
        {
            int width = correlation.Width;
            int height = correlation.Height;
            int x0 = Math.Max(0, (int)Math.Ceiling(origin[0] - maximalShift[0]));
            int x1 = Math.Min(width - 1, (int)Math.Floor(origin[0] + maximalShift[0]));
            int y0 = Math.Max(0, (int)Math.Ceiling(origin[1] - maximalShift[1]));
            int y1 = Math.Min(height - 1, (int)Math.Floor(origin[1] + maximalShift[1]));
            if (x0 > x1)
            {
                x0 = x1 = Math.Min(width - 1, Math.Max(0, (int)Math.Round(origin[0])));
            }

            if (y0 > y1)
            {
                y0 = y1 = Math.Min(height - 1, Math.Max(0, (int)Math.Round(origin[1])));
            }

            Tuple<float, int, int, float, int, int> peak;
            using (new ImageDataLock(correlation))
            {
                IntPtr* lines = (IntPtr*)correlation.GetDataLines();
                peak = IppPrimitives.MinMaxIndex(PixelType.Gray32Float, lines[y0] + x0 * sizeof(float), correlation.Stride, x1 - x0 + 1, y1 - y0 + 1);
            }

            value = peak.Item1;
            location = new Vector(2);
            location[0] = x0 + peak.Item2;
            location[1] = y0 + peak.Item3;
        }
    }
}
