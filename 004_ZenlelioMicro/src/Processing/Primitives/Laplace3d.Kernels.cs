/*
 * The gray forms of LapFunc and LapOfLapFunc of Laplace3d (absent; the operator of its LapFuncBGR
 * forms): the six-neighbour Laplace, sum of the six face neighbours - 6 * centre, and for
 * GrayFloat the Laplace of that Laplace (reaching two voxels, the border GetBorder3d gives it),
 * stored by Filter3dLine under the normalization mode as LapFuncBGR stores it.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Laplace3d
    {
        private static double Laplace(Filter3dLine.Reader read, int x, int dz, int dy, int dx)
        {
            return read(x, dz - 1, dy, dx) + read(x, dz + 1, dy, dx) + read(x, dz, dy - 1, dx) + read(x, dz, dy + 1, dx)
                + read(x, dz, dy, dx - 1) + read(x, dz, dy, dx + 1) - 6 * read(x, dz, dy, dx);
        }

        private static double LapOfLap(Filter3dLine.Reader read, int x)
        {
            return Laplace(read, x, -1, 0, 0) + Laplace(read, x, 1, 0, 0) + Laplace(read, x, 0, -1, 0) + Laplace(read, x, 0, 1, 0)
                + Laplace(read, x, 0, 0, -1) + Laplace(read, x, 0, 0, 1) - 6 * Laplace(read, x, 0, 0, 0);
        }

        private unsafe void LapFunc(byte*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            Run(sizeX, (x, dz, dy, dx) => p3Inp[1 + dz, 1 + dy][x + 1 + dx], (r, x) => Laplace(r, x, 0, 0, 0), (x, v) => pOut[x] = (byte)v, byte.MaxValue);
        }

        private unsafe void LapFunc(ushort*[,] p3Inp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            Run(sizeX, (x, dz, dy, dx) => p3Inp[1 + dz, 1 + dy][x + 1 + dx], (r, x) => Laplace(r, x, 0, 0, 0), (x, v) => pOut[x] = (ushort)v, ushort.MaxValue);
        }

        private unsafe void LapFunc(float*[,] p3Inp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            Run(sizeX, (x, dz, dy, dx) => p3Inp[1 + dz, 1 + dy][x + 1 + dx], (r, x) => Laplace(r, x, 0, 0, 0), (x, v) => pOut[x] = (float)v, 0);
        }

        private unsafe void LapOfLapFunc(float*[,] p3Inp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            Run(sizeX, (x, dz, dy, dx) => p3Inp[2 + dz, 2 + dy][x + 2 + dx], LapOfLap, (x, v) => pOut[x] = (float)v, 0);
        }

        private void Run(int sizeX, Filter3dLine.Reader read, Func<Filter3dLine.Reader, int, double> value, Action<int, double> write, double typeMax)
        {
            var line = new Filter3dLine(Normalization, NormMin, NormMax, NormOffset, NormFactor);
            line.Run(sizeX, read, value, write, typeMax);
            if (line.Records)
            {
                NormMin = line.Min;
                NormMax = line.Max;
            }
        }
    }
}
