/*
 * The fitting half of FitShape3d (absent; written from Execute and FitShape with the standard
 * least-squares definitions). The samples are the heights of the ROI's pixels (NaN left out) at
 * x * ScalingMicrons[0], y * ScalingMicrons[1] (1 per pixel without a scaling); the fitted
 * structure's height is written for every pixel of the output height map. CorrectRoi clips a ROI
 * that leaves the image to it; otherwise such a ROI is refused.
 * - Plane z = a x + b y + c; FittingParams is 2 x 3: (a, b, c) and the unit normal.
 * - Sphere, algebraic fit x^2 + y^2 + z^2 = 2 cx x + 2 cy y + 2 cz z + d; the cap on the side of
 *   the samples; FittingParams is 1 x 4: (cx, cy, cz, r).
 * - Cylinder with its axis along x or along y (whichever fits better, by the RMS distance to the
 *   surface), algebraic circle fit across the axis; FittingParams is 1 x 5: (axis: 0 = along x,
 *   1 = along y, centre across the axis, centre height, r, cap side +1 or -1).
 * Where the output pixel lies beyond a sphere or cylinder, its height is the centre height.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class FitShape3d
    {
        private static unsafe Matrix ExecuteOnData(Image2dData data, Image2dData output, FittingShape shape, bool correctRoi, Int32Rect roi, Vector scaling, ExecutionSiteHelper site)
        {
            double sx = scaling != null && scaling.Length > 0 && scaling[0] > 0 ? scaling[0] : 1.0;
            double sy = scaling != null && scaling.Length > 1 && scaling[1] > 0 ? scaling[1] : 1.0;
            Int32Rect rect = roi.IsEmpty || roi.Width <= 0 || roi.Height <= 0 ? new Int32Rect(0, 0, data.width, data.height) : roi;
            if (rect.X < 0 || rect.Y < 0 || rect.X + rect.Width > data.width || rect.Y + rect.Height > data.height)
            {
                if (!correctRoi)
                {
                    throw new ArgumentOutOfRangeException("roi", "The region lies outside the image.");
                }

                int left = Math.Max(0, rect.X), top = Math.Max(0, rect.Y);
                rect = new Int32Rect(left, top, Math.Max(0, Math.Min(data.width, rect.X + rect.Width) - left), Math.Max(0, Math.Min(data.height, rect.Y + rect.Height) - top));
            }

            var xs = new List<double>();
            var ys = new List<double>();
            var zs = new List<double>();
            for (int y = rect.Y; y < rect.Y + rect.Height; y++)
            {
                float* row = ((float**)data.dataLines)[y];
                for (int x = rect.X; x < rect.X + rect.Width; x++)
                {
                    if (!float.IsNaN(row[x]))
                    {
                        xs.Add(x * sx);
                        ys.Add(y * sy);
                        zs.Add(row[x]);
                    }
                }

                site?.OnIteration(y - rect.Y);
            }

            Func<double, double, double> surface;
            Matrix parameters;
            switch (shape)
            {
                case FittingShape.Plane:
                    {
                        double[] p = LeastSquares(xs.Count, i => new[] { xs[i], ys[i], 1.0 }, i => zs[i]);
                        double norm = Math.Sqrt((p[0] * p[0]) + (p[1] * p[1]) + 1);
                        parameters = new Matrix(new[,] { { p[0], p[1], p[2] }, { -p[0] / norm, -p[1] / norm, 1 / norm } });
                        surface = (x, y) => (p[0] * x) + (p[1] * y) + p[2];
                        break;
                    }

                case FittingShape.Sphere:
                    {
                        double[] p = LeastSquares(xs.Count, i => new[] { 2 * xs[i], 2 * ys[i], 2 * zs[i], 1.0 }, i => (xs[i] * xs[i]) + (ys[i] * ys[i]) + (zs[i] * zs[i]));
                        double cx = p[0], cy = p[1], cz = p[2];
                        double r = Math.Sqrt(Math.Max(0, p[3] + (cx * cx) + (cy * cy) + (cz * cz)));
                        double side = CapSide(zs, cz);
                        parameters = new Matrix(new[,] { { cx, cy, cz, r } });
                        surface = (x, y) => Cap(r, x - cx, y - cy, cz, side);
                        break;
                    }

                case FittingShape.Cylinder:
                    {
                        double[] alongX = FitCircle(ys, zs);
                        double[] alongY = FitCircle(xs, zs);
                        bool useX = Rms(ys, zs, alongX) <= Rms(xs, zs, alongY);
                        double[] c = useX ? alongX : alongY;
                        double side = CapSide(zs, c[1]);
                        parameters = new Matrix(new[,] { { useX ? 0 : 1, c[0], c[1], c[2], side } });
                        surface = (x, y) => Cap(c[2], (useX ? y : x) - c[0], 0, c[1], side);
                        break;
                    }

                default:
                    throw new NotSupportedException("Fitting shape " + shape + " is not supported.");
            }

            for (int y = 0; y < output.height; y++)
            {
                float* row = ((float**)output.dataLines)[y];
                for (int x = 0; x < output.width; x++)
                {
                    row[x] = (float)surface(x * sx, y * sy);
                }

                site?.OnIteration(rect.Height + y);
            }

            return parameters;
        }

        /// <summary>
        /// The circle (centre u, centre z, r) through the samples in the (u, z) plane, algebraic fit.
        /// </summary>
        private static double[] FitCircle(List<double> us, List<double> zs)
        {
            double[] p = LeastSquares(us.Count, i => new[] { 2 * us[i], 2 * zs[i], 1.0 }, i => (us[i] * us[i]) + (zs[i] * zs[i]));
            return new[] { p[0], p[1], Math.Sqrt(Math.Max(0, p[2] + (p[0] * p[0]) + (p[1] * p[1]))) };
        }

        private static double Rms(List<double> us, List<double> zs, double[] circle)
        {
            double sum = 0;
            for (int i = 0; i < us.Count; i++)
            {
                double du = us[i] - circle[0], dz = zs[i] - circle[1];
                double d = Math.Sqrt((du * du) + (dz * dz)) - circle[2];
                sum += d * d;
            }

            return us.Count > 0 ? Math.Sqrt(sum / us.Count) : double.MaxValue;
        }

        /// <summary>
        /// +1 when most samples lie above the centre height, else -1.
        /// </summary>
        private static double CapSide(List<double> zs, double centre)
        {
            int above = 0;
            foreach (double z in zs)
            {
                if (z >= centre)
                {
                    above++;
                }
            }

            return above * 2 >= zs.Count ? 1 : -1;
        }

        private static double Cap(double r, double du, double dv, double centre, double side)
        {
            double h = (r * r) - (du * du) - (dv * dv);
            return h > 0 ? centre + (side * Math.Sqrt(h)) : centre;
        }

        /// <summary>
        /// Solves the normal equations of the linear least-squares problem row(i) . p = target(i).
        /// </summary>
        private static double[] LeastSquares(int count, Func<int, double[]> row, Func<int, double> target)
        {
            int n = row(0 < count ? 0 : throw new InvalidOperationException("The region holds no valid heights.")).Length;
            var normal = new Matrix(n, n);
            var right = new double[n];
            for (int i = 0; i < count; i++)
            {
                double[] a = row(i);
                double b = target(i);
                for (int j = 0; j < n; j++)
                {
                    right[j] += a[j] * b;
                    for (int k = 0; k < n; k++)
                    {
                        normal[j, k] += a[j] * a[k];
                    }
                }
            }

            Matrix inverse = Matrix.Inverse(normal);
            var p = new double[n];
            for (int j = 0; j < n; j++)
            {
                for (int k = 0; k < n; k++)
                {
                    p[j] += inverse[j, k] * right[k];
                }
            }

            return p;
        }
    }
}
