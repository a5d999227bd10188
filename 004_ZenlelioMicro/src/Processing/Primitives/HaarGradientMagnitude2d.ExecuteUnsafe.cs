/*
 * The computing half of HaarGradientMagnitude2d (a standard definition, written here as it was
 * missing): on Gray16 images, the magnitude sqrt(gx^2 + gy^2) of the Haar gradients (the sum of
 * StepSize pixels from this one on minus the sum of the StepSize pixels before it, along x and
 * along y), clipped to the Gray16 range. The input carries a border of StepSize pixels on every
 * side (GetBorder2d), which the sums reach into.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using CyriTix;
    using CyriTix.Primitives;

    public partial class HaarGradientMagnitude2d
    {
        private unsafe void ExecuteUnsafe(Image2d input, Image2d output)
        {
            Image2dData inData = input.Data;
            Image2dData outData = output.Data;
            ushort** lines = (ushort**)inData.dataLines;
            ushort** outLines = (ushort**)outData.dataLines;
            int width = System.Math.Min(inData.width, outData.width);
            int height = System.Math.Min(inData.height, outData.height);
            int step = this.stepSize;

            for (int y = 0; y < height; y++)
            {
                ushort* line = lines[y];
                ushort* outLine = outLines[y];
                for (int x = 0; x < width; x++)
                {
                    double gx = 0, gy = 0;
                    for (int k = 0; k < step; k++)
                    {
                        gx += line[x + k] - line[x - 1 - k];
                        gy += lines[y + k][x] - lines[y - 1 - k][x];
                    }

                    double magnitude = System.Math.Sqrt((gx * gx) + (gy * gy));
                    outLine[x] = (ushort)System.Math.Min(ushort.MaxValue, magnitude + 0.5);
                }
            }
        }
    }
}
