/*
 * The gray forms of ECFunc of EnhanceContour3d (absent; the same operator as its ECFuncBGR forms):
 * v = centre + strength * (6 * centre - sum of the six face neighbours), stored by Filter3dLine
 * under the normalization mode as ECFuncBGR stores it.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class EnhanceContour3d
    {
        private static double Enhance(Filter3dLine.Reader read, int x, int strength)
        {
            double centre = read(x, 0, 0, 0);
            double neighbours = read(x, -1, 0, 0) + read(x, 1, 0, 0) + read(x, 0, -1, 0) + read(x, 0, 1, 0) + read(x, 0, 0, -1) + read(x, 0, 0, 1);
            // The factor (strength - 1) * 6 + 7 equals 6 * strength + 1. With strength 1, a centre
            // of 10 and six neighbours of 8 (sum 48), it gives 70 - 48 = 22.
            return ((strength - 1) * 6 + 7) * centre - strength * neighbours;
        }

        private unsafe void ECFunc(byte*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            // The offsets of one map dz and dy from -1..1 onto the 3x3 array of line pointers, and
            // dx onto x + dx + 1, so the centre for output x sits at entry x + 1.
            Run(sizeX, (int)list[0], (x, dz, dy, dx) => p3Inp[1 + dz, 1 + dy][x + 1 + dx], (x, v) => pOut[x] = (byte)v, byte.MaxValue);
        }

        private unsafe void ECFunc(ushort*[,] p3Inp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            Run(sizeX, (int)list[0], (x, dz, dy, dx) => p3Inp[1 + dz, 1 + dy][x + 1 + dx], (x, v) => pOut[x] = (ushort)v, ushort.MaxValue);
        }

        private unsafe void ECFunc(float*[,] p3Inp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            Run(sizeX, (int)list[0], (x, dz, dy, dx) => p3Inp[1 + dz, 1 + dy][x + 1 + dx], (x, v) => pOut[x] = (float)v, 0);
        }

        private void Run(int sizeX, int strength, Filter3dLine.Reader read, Action<int, double> write, double typeMax)
        {
            var line = new Filter3dLine(Normalization, NormMin, NormMax, NormOffset, NormFactor);
            // Enhance computes each value of the line, which is then passed to write together with
            // typeMax.
            line.Run(sizeX, read, (r, x) => Enhance(r, x, strength), write, typeMax);
            // Copying the recorded Min and Max back into NormMin and NormMax lets the next call
            // build its Filter3dLine from them, so the range carries over from line to line.
            if (line.Records)
            {
                NormMin = line.Min;
                NormMax = line.Max;
            }
        }
    }
}
