/*
 * The kernels of Roberts2d: the Roberts cross on the 2x2 block right and below each pixel,
 * |I(x,y) - I(x+1,y+1)| + |I(x+1,y) - I(x,y+1)| (per channel for BGR), written through the
 * filter's normalization.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Roberts2d
    {
        private static float Cross(float a, float b, float c, float d)
        {
            return Math.Abs(a - d) + Math.Abs(b - c);
        }

        // The rows start one pixel left of the line (border 1): the pixel x is at index x + 1.
        private unsafe void RobertsFunc(byte*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            byte* r0 = ppInp[1];
            byte* r1 = ppInp[2];
            for (int x = 0; x < sizeX; x++)
            {
                pOut[x] = NormalizeByte(Cross(r0[x + 1], r0[x + 2], r1[x + 1], r1[x + 2]));
            }
        }

        private unsafe void RobertsFuncBGR(byte*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            byte* r0 = ppInp[1];
            byte* r1 = ppInp[2];
            for (int i = 0; i < sizeX * 3; i++)
            {
                pOut[i] = NormalizeByte(Cross(r0[i + 3], r0[i + 6], r1[i + 3], r1[i + 6]));
            }
        }

        private unsafe void RobertsFunc(ushort*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            ushort* r0 = ppInp[1];
            ushort* r1 = ppInp[2];
            for (int x = 0; x < sizeX; x++)
            {
                pOut[x] = NormalizeWord(Cross(r0[x + 1], r0[x + 2], r1[x + 1], r1[x + 2]));
            }
        }

        private unsafe void RobertsFuncBGR(ushort*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            ushort* r0 = ppInp[1];
            ushort* r1 = ppInp[2];
            for (int i = 0; i < sizeX * 3; i++)
            {
                pOut[i] = NormalizeWord(Cross(r0[i + 3], r0[i + 6], r1[i + 3], r1[i + 6]));
            }
        }

        private unsafe void RobertsFunc(float*[] ppInp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list)
        {
            float* r0 = ppInp[1];
            float* r1 = ppInp[2];
            for (int x = 0; x < sizeX; x++)
            {
                pOut[x] = NormalizeFloat(Cross(r0[x + 1], r0[x + 2], r1[x + 1], r1[x + 2]));
            }
        }
    }
}
