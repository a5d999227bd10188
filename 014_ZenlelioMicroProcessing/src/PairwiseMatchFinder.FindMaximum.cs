/*
 * The peak search both match finders call (absent; written from its callers): the largest value of
 * the Gray32Float correlation image among the positions whose distance from origin (the zero-shift
 * position) is at most maximalShift along x and along y; location receives the peak's position in
 * the correlation image. When no position of the image lies within the limits, the position
 * nearest to origin is taken.
 */
using System;
using CyriTix.Primitives;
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

            int bestX = x0;
            int bestY = y0;
            value = float.NegativeInfinity;
            using (new ImageDataLock(correlation))
            {
                IntPtr* lines = (IntPtr*)correlation.GetDataLines();
                for (int y = y0; y <= y1; y++)
                {
                    float* line = (float*)lines[y];
                    for (int x = x0; x <= x1; x++)
                    {
                        if (line[x] > value)
                        {
                            value = line[x];
                            bestX = x;
                            bestY = y;
                        }
                    }
                }
            }

            location = new Vector(2);
            location[0] = bestX;
            location[1] = bestY;
        }
    }
}
