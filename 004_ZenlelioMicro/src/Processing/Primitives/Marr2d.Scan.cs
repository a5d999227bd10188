/*
 * The line scan of Marr2d (absent; written from its helpers): zero crossings of the Laplacian of
 * Gaussian (the second input) are marked with the helpers line by line, the first line with
 * InternalZeroCrossTop, every further line against the one before with InternalZeroCross. In mode
 * X the mirrored lines above and below are scanned too (the last with InternalZeroCrossBottom).
 * Regions also marks the crossings of the first input, so every boundary is drawn; Edges only
 * those of the Laplacian. Neighbours are one pixel (cCnt channels) apart.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Marr2d
    {
        public unsafe void ExecuteOnData(Image2dData inputData, Image2dData input2Data, Image2dData outputData)
        {
            int cCnt = outputData.PixelType.GetComponentCount();
            this.ZeroCrossings(input2Data, outputData, cCnt);
            if (this.Mode == ContourMode.Regions)
            {
                this.ZeroCrossings(inputData, outputData, cCnt);
            }
        }

        private unsafe void ZeroCrossings(Image2dData data, Image2dData outputData, int cCnt)
        {
            int height = outputData.height;
            int size = outputData.width * cCnt;
            byte** outLines = (byte**)outputData.dataLines;
            byte[] scratch = new byte[size];
            float[] previous = ReadLine(data, 0, size, cCnt);
            fixed (byte* zoScratch = scratch)
            {
                if (this.Mode == ContourMode.X)
                {
                    fixed (float* z1 = ReadLine(data, -1, size, cCnt), z2 = previous)
                        InternalZeroCross(size, z1, z2, zoScratch, outLines[0], cCnt);
                }
                else
                {
                    fixed (float* z2 = previous)
                        InternalZeroCrossTop(size, z2, z2, outLines[0], cCnt);
                }

                for (int y = 1; y < height; y++)
                {
                    float[] current = ReadLine(data, y, size, cCnt);
                    fixed (float* z1 = previous, z2 = current)
                        InternalZeroCross(size, z1, z2, outLines[y - 1], outLines[y], cCnt);
                    previous = current;
                }

                if (this.Mode == ContourMode.X)
                {
                    fixed (float* z1 = previous, z2 = ReadLine(data, height, size, cCnt))
                        InternalZeroCrossBottom(size, z1, z2, outLines[height - 1], cCnt);
                }
            }
        }

        private static float[] ReadLine(Image2dData data, int y, int size, int cCnt)
        {
            float[] line = new float[size];
            for (int i = 0; i < size; i++)
            {
                line[i] = (float)Image2dDataPixels.Get(data, i / cCnt, y, i % cCnt);
            }

            return line;
        }
    }
}
