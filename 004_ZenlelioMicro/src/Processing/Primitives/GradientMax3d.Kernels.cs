/*
 * GradientMaxFunc of GradientMax3d (absent; the 3D form of GradientMax2d): the largest absolute
 * central difference over the 13 directions through each voxel, stored by Filter3dLine.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class GradientMax3d
    {
        private static double MaxGradient(Filter3dLine.Reader read, int x)
        {
            double max = 0;
            foreach (int[] d in Filter3dLine.Directions)
            {
                max = Math.Max(max, Filter3dLine.Difference(read, x, d));
            }

            return max;
        }

        private unsafe void GradientMaxFunc(byte*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            Run(sizeX, (x, dz, dy, dx) => p3Inp[1 + dz, 1 + dy][x + 1 + dx], (x, v) => pOut[x] = (byte)v, byte.MaxValue);
        }

        private unsafe void GradientMaxFunc(ushort*[,] p3Inp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            Run(sizeX, (x, dz, dy, dx) => p3Inp[1 + dz, 1 + dy][x + 1 + dx], (x, v) => pOut[x] = (ushort)v, ushort.MaxValue);
        }

        private unsafe void GradientMaxFunc(float*[,] p3Inp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            Run(sizeX, (x, dz, dy, dx) => p3Inp[1 + dz, 1 + dy][x + 1 + dx], (x, v) => pOut[x] = (float)v, 0);
        }

        private void Run(int sizeX, Filter3dLine.Reader read, Action<int, double> write, double typeMax)
        {
            var line = new Filter3dLine(Normalization, NormMin, NormMax, NormOffset, NormFactor);
            line.Run(sizeX, read, MaxGradient, write, typeMax);
            if (line.Records)
            {
                NormMin = line.Min;
                NormMax = line.Max;
            }
        }
    }
}
