/*
 * Checks two primitives by running each once on a small synthetic Gray32Float image and sampling
 * chosen output pixels with GetPixel. Marr2dFunction gets a vertical step and must mark an edge
 * near it and nothing in the flat parts. FastThirdsSubsample5x5Filter2d reduces a 9 x 9 image to 3
 * x 3 and must keep a constant and the centre of a linear ramp.
 */
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// Marr-Hildreth edges (Marr2dFunction: recursive LoG and smoothing, then the zero-crossing
    /// scan of Marr2d) and the thirds subsampling of the resolution pyramid.
    /// </summary>
    public class MarrAndThirdsSubsampleTests
    {
        /// <summary>
        /// Writes value(x, y) into every pixel through the line pointers, and only between
        /// BeginAccess and EndAccess.
        /// </summary>
        private static unsafe Image2d Fill(int width, int height, System.Func<int, int, float> value)
        {
            var image = new Image2d(width, height, PixelType.Gray32Float);
            image.BeginAccess();
            for (int y = 0; y < height; y++)
            {
                float* line = ((float**)image.Data.dataLines)[y];
                for (int x = 0; x < width; x++)
                {
                    line[x] = value(x, y);
                }
            }

            image.EndAccess();
            return image;
        }

        [Fact]
        public void MarrMarksTheZeroCrossingOfAStepAndNothingInFlatAreas()
        {
            // The step sits between columns 11 (value 0) and 12 (value 100), so the zero crossing
            // of the filtered image lies there.
            var input = Fill(24, 24, (x, y) => x < 12 ? 0 : 100);
            var output = new Image2d(24, 24, PixelType.Gray8);

            new Marr2dFunction
            {
                Input = input,
                Output = output,
                ImageTmpFloat0 = new Image2d(24, 24, PixelType.Gray32Float),
                ImageTmpFloat1 = new Image2d(24, 24, PixelType.Gray32Float),
                Sigma = 1.5,
                ContourMode = ContourMode.Edges,
            }.Execute();

            bool edge = false;
            // Any 255 in columns 9 to 14 of the middle row passes, so the test does not fix on
            // which side of the step the mark lands.
            for (int x = 9; x <= 14; x++)
            {
                edge |= output.GetPixel(x, 12) == 255;
            }

            Assert.True(edge);
            // Columns 2 and 21 are about ten columns from the step and must stay 0.
            Assert.Equal(0, output.GetPixel(2, 12));
            Assert.Equal(0, output.GetPixel(21, 12));
        }

        [Fact]
        public void ThirdsSubsampleKeepsAConstantAndTheCentreOfARamp()
        {
            // Each output pixel stands for a 3 x 3 block of the 9 x 9 input.
            var constant = new Image2d(3, 3, PixelType.Gray32Float);
            new FastThirdsSubsample5x5Filter2d { Input = Fill(9, 9, (x, y) => 90), Output = constant }.Execute();
            // Output pixels (0, 0) and (2, 2) are corners, where the 5 x 5 kernel reaches past the
            // image edge, and the constant must still come out as 90.
            Assert.Equal(90, constant.GetPixel(0, 0));
            Assert.Equal(90, constant.GetPixel(2, 2));

            // In the interior the symmetric weights reproduce a linear ramp at the block centre 3x + 1.
            var ramp = new Image2d(3, 3, PixelType.Gray32Float);
            new FastThirdsSubsample5x5Filter2d { Input = Fill(9, 9, (x, y) => 10 * x), Output = ramp }.Execute();
            // Output column 1 has its block centre at input column 3 * 1 + 1 = 4, and 10 * 4 = 40.
            Assert.Equal(40, ramp.GetPixel(1, 1));
        }
    }
}
