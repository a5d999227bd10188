/*
 * The focus surface through a set of support points: the least-squares plane z = a + b*x + c*y.
 * With fewer than three points, or points on one line, the surface is flat at their mean Z.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Zenlelio.Micro.Acquisition
{
    internal sealed class FocusSurface
    {
        private readonly double a;
        private readonly double b;
        private readonly double c;

        private FocusSurface(double a, double b, double c)
        {
            this.a = a;
            this.b = b;
            this.c = c;
        }

        /// <summary>
        /// Fits the surface, or returns null when there are no points.
        /// </summary>
        public static FocusSurface Fit(IEnumerable<SupportPoint> supportPoints)
        {
            SupportPoint[] points = supportPoints.ToArray();
            if (points.Length == 0)
            {
                return null;
            }

            double meanX = points.Average(p => p.X);
            double meanY = points.Average(p => p.Y);
            double meanZ = points.Average(p => p.Z);
            if (points.Length < 3)
            {
                return new FocusSurface(meanZ, 0, 0);
            }

            // Normal equations of the centred problem.
            double sxx = 0, sxy = 0, syy = 0, sxz = 0, syz = 0;
            foreach (SupportPoint p in points)
            {
                double dx = p.X - meanX;
                double dy = p.Y - meanY;
                double dz = p.Z - meanZ;
                sxx += dx * dx;
                sxy += dx * dy;
                syy += dy * dy;
                sxz += dx * dz;
                syz += dy * dz;
            }

            double det = (sxx * syy) - (sxy * sxy);
            double scale = (sxx * syy) + (sxy * sxy);
            if (scale <= 0 || det <= 1e-12 * scale)
            {
                return new FocusSurface(meanZ, 0, 0);
            }

            double slopeX = ((sxz * syy) - (syz * sxy)) / det;
            double slopeY = ((syz * sxx) - (sxz * sxy)) / det;
            return new FocusSurface(meanZ - (slopeX * meanX) - (slopeY * meanY), slopeX, slopeY);
        }

        public double GetZ(Point point)
        {
            return a + (b * point.X) + (c * point.Y);
        }
    }
}
