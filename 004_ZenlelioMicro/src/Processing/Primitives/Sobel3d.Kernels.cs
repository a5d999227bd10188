/*
 * SobelFunc of Sobel3d (absent; the standard 3D Sobel operator): along each axis the derivative
 * -1 0 1 smoothed by 1 2 1 along the two others, and the magnitude sqrt(gx^2 + gy^2 + gz^2) of
 * each voxel, stored by Filter3dLine.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Sobel3d
    {
        /// <summary>
        /// Binomial smoothing weights, indexed by offset + 1, so the offsets -1, 0 and 1 pick 1, 2
        /// and 1.
        /// </summary>
        private static readonly int[] Smooth = { 1, 2, 1 };

        /// <summary>
        /// Visits the 27 neighbours once and adds each into all three gradients: the offset along
        /// that gradient's axis times the weights of the other two axes. Example: values rising by
        /// 1 along x give gx = 16 * 2 = 32 (weights 4 * 4, difference 2), gy = gz = 0 and a
        /// magnitude of 32.
        /// </summary>
        private static double SobelMagnitude(Filter3dLine.Reader read, int x)
        {
            double gx = 0, gy = 0, gz = 0;
            for (int dz = -1; dz <= 1; dz++)
                for (int dy = -1; dy <= 1; dy++)
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        double v = read(x, dz, dy, dx);
                        gx += dx * Smooth[dy + 1] * Smooth[dz + 1] * v;
                        gy += dy * Smooth[dx + 1] * Smooth[dz + 1] * v;
                        gz += dz * Smooth[dx + 1] * Smooth[dy + 1] * v;
                    }

            return Math.Sqrt(gx * gx + gy * gy + gz * gz);
        }

        private unsafe void SobelFunc(byte*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            // The centre row sits at [1, 1] and each line is read one column further on, so the
            // offsets -1..1 map to indices 0..2 and x + 1 + dx.
            Run(sizeX, (x, dz, dy, dx) => p3Inp[1 + dz, 1 + dy][x + 1 + dx], (x, v) => pOut[x] = (byte)v, byte.MaxValue);
        }

        private unsafe void SobelFunc(ushort*[,] p3Inp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            Run(sizeX, (x, dz, dy, dx) => p3Inp[1 + dz, 1 + dy][x + 1 + dx], (x, v) => pOut[x] = (ushort)v, ushort.MaxValue);
        }

        private unsafe void SobelFunc(float*[,] p3Inp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            Run(sizeX, (x, dz, dy, dx) => p3Inp[1 + dz, 1 + dy][x + 1 + dx], (x, v) => pOut[x] = (float)v, 0);
        }

        private void Run(int sizeX, Filter3dLine.Reader read, Action<int, double> write, double typeMax)
        {
            var line = new Filter3dLine(Normalization, NormMin, NormMax, NormOffset, NormFactor);
            line.Run(sizeX, read, SobelMagnitude, write, typeMax);
            // NormMin and NormMax take the line's Min and Max only when it records them, and the
            // next call builds its Filter3dLine from these values.
            if (line.Records)
            {
                NormMin = line.Min;
                NormMax = line.Max;
            }
        }
    }
}
