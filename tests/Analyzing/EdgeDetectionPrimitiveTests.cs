/*
 * Builds a 16 x 16 float image with a vertical step from 0 to 100 between columns 7 and 8, runs
 * Canny2dFunction into a Gray8 output with two float scratch images, and checks that a pixel at
 * the step is marked while pixels well away from it stay zero.
 */
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Analyzing
{
    /// <summary>
    /// The Canny edge detector of the analysis functions (Canny2dFunction: recursive smoothing,
    /// directional gradients, non-maximum suppression, relative contour threshold).
    /// </summary>
    public class EdgeDetectionPrimitiveTests
    {
        [Fact]
        public unsafe void CannyMarksAStepEdgeAndNothingInTheFlatAreas()
        {
            var input = new Image2d(16, 16, PixelType.Gray32Float);
            input.BeginAccess();
            for (int y = 0; y < 16; y++)
            {
                // Rows are reached through the dataLines pointer table between BeginAccess and
                // EndAccess, and each row is read as floats because the image is Gray32Float.
                float* line = ((float**)input.Data.dataLines)[y];
                for (int x = 0; x < 16; x++)
                {
                    line[x] = x < 8 ? 0 : 100;
                }
            }

            input.EndAccess();
            var output = new Image2d(16, 16, PixelType.Gray8);

            new Canny2dFunction
            {
                Input = input,
                Output = output,
                ImageTmpFloat0 = new Image2d(16, 16, PixelType.Gray32Float),
                ImageTmpFloat1 = new Image2d(16, 16, PixelType.Gray32Float),
                Sigma = 1.0,
                Threshold = 0.5,
            }.Execute();

            // Either column beside the step is accepted, so the test does not fix which side the
            // thinned edge lands on.
            Assert.True(output.GetPixel(7, 8) != 0 || output.GetPixel(8, 8) != 0);
            // Columns 2 and 13 lie several pixels inside the flat areas, where the image has no
            // gradient to mark.
            Assert.Equal(0, output.GetPixel(2, 8));
            Assert.Equal(0, output.GetPixel(13, 8));
        }
    }
}
