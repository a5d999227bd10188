using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// The Haar gradient primitive that the HaarGradient function runs per tile: the x and y
    /// gradients are the differences of the StepSize-pixel bins on both sides of each pixel.
    /// </summary>
    public class HaarGradientTests
    {
        [Fact]
        public unsafe void AStepEdgeGivesItsHeightTimesTheStepAtTheCornerAndZeroInFlatParts()
        {
            const int step = 2;
            var border = new Image2dBorder(step, step, step, step);
            var input = new Image2d(8, 6, PixelType.Gray32Float, border);
            var gx = new Image2d(8, 6, PixelType.Gray32Float);
            var gy = new Image2d(8, 6, PixelType.Gray32Float);

            // Columns from x = 4 on (border included) are 10, the rest 0: a vertical step edge.
            input.BeginAccess();
            Image2dData data = input.Data;
            float** lines = (float**)data.dataLines;
            for (int y = -step; y < data.height + step; y++)
            {
                for (int x = -step; x < data.width + step; x++)
                {
                    lines[y][x] = x >= 4 ? 10f : 0f;
                }
            }
            input.EndAccess();

            new HaarGradient2d { StepSize = step }.Execute(input, gx, gy);

            gx.BeginAccess();
            gy.BeginAccess();
            float** gxLines = (float**)gx.Data.dataLines;
            float** gyLines = (float**)gy.Data.dataLines;
            Assert.Equal(20f, gxLines[3][4]);   // both right pixels 10, both left 0
            Assert.Equal(10f, gxLines[3][3]);   // one right pixel past the edge
            Assert.Equal(0f, gxLines[3][0]);
            Assert.Equal(0f, gyLines[3][4]);    // no change along y
            gx.EndAccess();
            gy.EndAccess();
        }
    }
}
