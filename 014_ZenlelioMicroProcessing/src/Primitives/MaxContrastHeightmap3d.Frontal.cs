/*
 * The frontal view of MaxContrastHeightmap3d (absent; written from the function's description:
 * for every x-y position the slice with the largest contrast value gives the height). Over the
 * slices start .. start + size - 1 (clamped to the stack) Output gets the index of the slice with
 * the largest contrast, Output2 that contrast (rounded and clamped to the 16-bit range). A colour
 * contrast stack counts the mean of its three channels. MinimumValue and MaximumValue are the
 * smallest and largest of these contrasts.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class MaxContrastHeightmap3d
    {
        private unsafe void FrontalView(Image3dData input, Image3dData output, Image3dData output2, int start, int size, Zenlelio.Micro.IFunctionExecuteSite site)
        {
            int first = Math.Min(input.depth, Math.Max(0, start));
            int end = first + Math.Min(input.depth - first, Math.Max(0, size));
            bool color = input.PixelType == PixelType.Bgr24;
            byte*** slices = (byte***)input.dataSlices;
            byte** heightLines = ((byte***)output.dataSlices)[0];
            byte** contrastLines = ((byte***)output2.dataSlices)[0];
            float minimum = float.MaxValue;
            float maximum = float.MinValue;
            for (int y = 0; y < output.height; y++)
            {
                ushort* heightLine = (ushort*)heightLines[y];
                ushort* contrastLine = (ushort*)contrastLines[y];
                for (int x = 0; x < output.width; x++)
                {
                    float best = float.MinValue;
                    int bestZ = first;
                    for (int z = first; z < end; z++)
                    {
                        float value;
                        if (color)
                        {
                            byte* pixel = slices[z][y] + 3 * x;
                            value = (pixel[0] + pixel[1] + pixel[2]) / 3f;
                        }
                        else
                        {
                            value = ((float*)slices[z][y])[x];
                        }

                        if (value > best)
                        {
                            best = value;
                            bestZ = z;
                        }
                    }

                    if (end <= first)
                    {
                        best = 0;
                    }

                    heightLine[x] = (ushort)bestZ;
                    contrastLine[x] = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(best)));
                    minimum = Math.Min(minimum, best);
                    maximum = Math.Max(maximum, best);
                }

                if (site != null && site.CancellationPending)
                {
                    break;
                }
            }

            minimumValue = minimum;
            maximumValue = maximum;
        }
    }
}
