/*
 * RankFunc of Rank3d (absent; the 3D form of Rank2d's): the value of the given rank (0 = minimum,
 * window size - 1 = maximum) of each KernelSizeX x KernelSizeY x KernelSizeZ window, read from a
 * histogram (list[1], one counter per grey value) that slides along the line.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Rank3d
    {
        private static unsafe void RankFunc(byte*[,] p3Inp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            RankLine(sizeX, kernelSizeX, kernelSizeY, kernelSizeZ, (int)list[0], (ushort[])list[1], (k, j, i) => p3Inp[k, j][i], (x, v) => pOut[x] = (byte)v);
        }

        private static unsafe void RankFunc(ushort*[,] p3Inp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, params object[] list)
        {
            RankLine(sizeX, kernelSizeX, kernelSizeY, kernelSizeZ, (int)list[0], (ushort[])list[1], (k, j, i) => p3Inp[k, j][i], (x, v) => pOut[x] = (ushort)v);
        }

        private static void RankLine(int sizeX, int kernelSizeX, int kernelSizeY, int kernelSizeZ, int rank, ushort[] histogram, Func<int, int, int, int> read, Action<int, int> write)
        {
            Array.Clear(histogram, 0, histogram.Length);
            for (int k = 0; k < kernelSizeZ; k++)
                for (int j = 0; j < kernelSizeY; j++)
                    for (int i = 0; i < kernelSizeX; i++)
                        histogram[read(k, j, i)]++;

            for (int x = 0; x < sizeX; x++)
            {
                if (x > 0)
                {
                    for (int k = 0; k < kernelSizeZ; k++)
                        for (int j = 0; j < kernelSizeY; j++)
                        {
                            histogram[read(k, j, x - 1)]--;
                            histogram[read(k, j, x + kernelSizeX - 1)]++;
                        }
                }

                int count = histogram[0];
                int value = 0;
                while (count <= rank)
                {
                    value++;
                    count += histogram[value];
                }

                write(x, value);
            }
        }
    }
}
