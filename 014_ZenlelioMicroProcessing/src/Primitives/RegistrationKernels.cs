/*
 * The sums of the registration's Gauss-Newton step that Merit2d/3d and Hessian2d/3d compute
 * (absent; standard least-squares definitions). Over the masked pixels, with the source's spatial
 * derivatives taken by central differences (one-sided at the edges) and the coordinates measured
 * from Origin, each pixel has a row K of 13 derivatives by the parameter layout of
 * RegistrationHelper: slots 0-2 translation x/y/z; for the skew kind slots 3-11 the skew matrix
 * entries row by row (slot 3 + 3 row + column) and slot 12 the grey level gamma; for the rotation
 * kind slots 3-5 rotations about x, y and z, slot 6 the isotropic scale and slot 7 gamma.
 * Hessian = sum K^T K, gradient = sum K^T r and chi-squared = sum r^2 with the residual
 * r = source / ExpGamma - destination; the norm is the number of masked pixels. The destination
 * is the moving image resampled through the inverse fit, so a translation step moves it along
 * the source's gradient while skew, rotation and scale steps (which enter the inverse) move it
 * against: those rows carry a minus sign.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    internal static class RegistrationKernels
    {
        public const int NPar = 13;

        /// <summary>Reads a grey value: float (or the real part of a complex float), 8 or 16 bit.</summary>
        public static unsafe float Read(byte* line, int x, PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return line[x];
                case PixelType.Gray16:
                    return ((ushort*)line)[x];
                case PixelType.Gray64ComplexFloat:
                    return ((float*)line)[2 * x];
                default:
                    return ((float*)line)[x];
            }
        }

        /// <summary>
        /// Fills the 13 derivatives of one pixel. gx, gy, gz are the source's spatial derivatives,
        /// u, v, w the coordinates from the origin, value the source value.
        /// </summary>
        public static void FillRow(double[] k, EvaluationKind kind, double gx, double gy, double gz, double u, double v, double w, double value)
        {
            Array.Clear(k, 0, k.Length);
            k[0] = gx;
            k[1] = gy;
            k[2] = gz;
            if (kind == EvaluationKind.Rotation)
            {
                k[3] = -(-w * gy + v * gz);        // about x: (0, -w, v)
                k[4] = -(w * gx - u * gz);         // about y: (w, 0, -u)
                k[5] = -(-v * gx + u * gy);        // about z: (-v, u, 0)
                k[6] = -(u * gx + v * gy + w * gz); // isotropic scale
                k[7] = value;                   // gamma
            }
            else
            {
                double[] coordinates = { u, v, w };
                double[] gradient = { gx, gy, gz };
                for (int row = 0; row < 3; row++)
                {
                    for (int column = 0; column < 3; column++)
                    {
                        k[3 + 3 * row + column] = -gradient[row] * coordinates[column];
                    }
                }

                k[12] = value; // gamma
            }
        }

        public static void AddOuter(double[,] sum, double[] k)
        {
            for (int i = 0; i < NPar; i++)
            {
                if (k[i] == 0)
                {
                    continue;
                }

                for (int j = 0; j < NPar; j++)
                {
                    sum[i, j] += k[i] * k[j];
                }
            }
        }

        /// <summary>
        /// Runs over the masked pixels of a 2D tile (offset: the tile's position in the image) and
        /// adds the Hessian (when hessian is not null) and the gradient and chi-squared (when
        /// destination is given) of the step. Returns the number of masked pixels.
        /// </summary>
        public static unsafe double Accumulate2d(Image2dData source, Image2dData? destination, Image2dData mask, int offsetX, int offsetY, double[] origin, double expGamma, EvaluationKind kind, double[,] hessian, double[] gradient, ref double chiSquared)
        {
            var k = new double[NPar];
            double norm = 0;
            int width = source.width;
            int height = source.height;
            PixelType sourceType = source.PixelType;
            PixelType maskType = mask.PixelType;
            byte** s = (byte**)source.dataLines;
            byte** m = (byte**)mask.dataLines;
            byte** d = destination.HasValue ? (byte**)destination.Value.dataLines : null;
            PixelType destinationType = destination.HasValue ? destination.Value.PixelType : sourceType;
            for (int y = 0; y < height; y++)
            {
                byte* line = s[y];
                byte* above = s[y > 0 ? y - 1 : y];
                byte* below = s[y < height - 1 ? y + 1 : y];
                double dyScale = (y > 0 && y < height - 1) ? 0.5 : 1.0;
                for (int x = 0; x < width; x++)
                {
                    if (Read(m[y], x, maskType) == 0)
                    {
                        continue;
                    }

                    norm++;
                    float value = Read(line, x, sourceType);
                    double gx = (x > 0 && x < width - 1 ? 0.5 : 1.0) * (Read(line, Math.Min(width - 1, x + 1), sourceType) - Read(line, Math.Max(0, x - 1), sourceType));
                    double gy = height < 2 ? 0 : dyScale * (Read(below, x, sourceType) - Read(above, x, sourceType));
                    if (width < 2)
                    {
                        gx = 0;
                    }

                    FillRow(k, kind, gx, gy, 0, x + offsetX - origin[0], y + offsetY - origin[1], 0, value);
                    if (hessian != null)
                    {
                        AddOuter(hessian, k);
                    }

                    if (d != null)
                    {
                        double r = value / expGamma - Read(d[y], x, destinationType);
                        chiSquared += r * r;
                        for (int i = 0; i < NPar; i++)
                        {
                            gradient[i] += k[i] * r;
                        }
                    }
                }
            }

            return norm;
        }

        /// <summary>The same over the masked voxels of a 3D block.</summary>
        public static unsafe double Accumulate3d(Image3dData source, Image3dData? destination, Image3dData mask, int offsetX, int offsetY, int offsetZ, double[] origin, double expGamma, EvaluationKind kind, double[,] hessian, double[] gradient, ref double chiSquared)
        {
            var k = new double[NPar];
            double norm = 0;
            int width = source.width;
            int height = source.height;
            int depth = source.depth;
            PixelType sourceType = source.PixelType;
            PixelType maskType = mask.PixelType;
            byte*** s = (byte***)source.dataSlices;
            byte*** m = (byte***)mask.dataSlices;
            byte*** d = destination.HasValue ? (byte***)destination.Value.dataSlices : null;
            PixelType destinationType = destination.HasValue ? destination.Value.PixelType : sourceType;
            for (int z = 0; z < depth; z++)
            {
                int z0 = z > 0 ? z - 1 : z;
                int z1 = z < depth - 1 ? z + 1 : z;
                double dzScale = z1 - z0 == 2 ? 0.5 : 1.0;
                for (int y = 0; y < height; y++)
                {
                    byte* line = s[z][y];
                    byte* above = s[z][y > 0 ? y - 1 : y];
                    byte* below = s[z][y < height - 1 ? y + 1 : y];
                    double dyScale = (y > 0 && y < height - 1) ? 0.5 : 1.0;
                    for (int x = 0; x < width; x++)
                    {
                        if (Read(m[z][y], x, maskType) == 0)
                        {
                            continue;
                        }

                        norm++;
                        float value = Read(line, x, sourceType);
                        double gx = width < 2 ? 0 : (x > 0 && x < width - 1 ? 0.5 : 1.0) * (Read(line, Math.Min(width - 1, x + 1), sourceType) - Read(line, Math.Max(0, x - 1), sourceType));
                        double gy = height < 2 ? 0 : dyScale * (Read(below, x, sourceType) - Read(above, x, sourceType));
                        double gz = depth < 2 ? 0 : dzScale * (Read(s[z1][y], x, sourceType) - Read(s[z0][y], x, sourceType));
                        FillRow(k, kind, gx, gy, gz, x + offsetX - origin[0], y + offsetY - origin[1], z + offsetZ - origin[2], value);
                        if (hessian != null)
                        {
                            AddOuter(hessian, k);
                        }

                        if (d != null)
                        {
                            double r = value / expGamma - Read(d[z][y], x, destinationType);
                            chiSquared += r * r;
                            for (int i = 0; i < NPar; i++)
                            {
                                gradient[i] += k[i] * r;
                            }
                        }
                    }
                }
            }

            return norm;
        }

        public static double[] GetOrigin(Zenlelio.Micro.Processing.Numerics.Vector origin)
        {
            var result = new double[3];
            if (origin != null)
            {
                for (int i = 0; i < Math.Min(3, origin.Length); i++)
                {
                    result[i] = origin[i];
                }
            }

            return result;
        }
    }
}
