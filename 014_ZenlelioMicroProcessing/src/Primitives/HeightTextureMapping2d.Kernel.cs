/*
 * The computing half of HeightTextureMapping2d (absent; written from its checks and callers):
 * each pixel of the one-slice output takes the pixel of the stack at the slice the height map
 * names there (its value as a slice index, rounded and kept inside the stack), all channels.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class HeightTextureMapping2d
    {
        private static unsafe void ExecuteOnData(Image3dData stack, Image3dData heightMap, Image3dData output, IFunctionExecuteSite site)
        {
            int bytesPerPixel = PixelHelper.GetBytesPerPixel(stack.PixelType);
            byte*** stackSlices = (byte***)stack.dataSlices;
            float* heights;
            byte** outLines = ((byte***)output.dataSlices)[0];
            for (int y = 0; y < output.height; y++)
            {
                heights = (float*)((byte***)heightMap.dataSlices)[0][y];
                byte* outLine = outLines[y];
                for (int x = 0; x < output.width; x++)
                {
                    float h = heights[x];
                    int z = float.IsNaN(h) ? 0 : Math.Max(0, Math.Min(stack.depth - 1, (int)Math.Round(h)));
                    byte* source = stackSlices[z][y] + x * bytesPerPixel;
                    for (int b = 0; b < bytesPerPixel; b++)
                    {
                        outLine[x * bytesPerPixel + b] = source[b];
                    }
                }

                if (site != null && site.CancellationPending)
                {
                    return;
                }
            }
        }
    }
}
