/*
 * Checks the two time-axis primitives on tiny stacks whose frames run along the third axis. Frames
 * makes a 2 x 1 image with one frame per value. Pixel 0 holds the value and pixel 1 twice the
 * value, so one run also checks that the pixels are filtered separately. Both outputs have two
 * frames, because a three-frame window fits only twice in four input frames.
 */
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// The time-axis primitives that TimeAverage and TimeDerivative run block-wise: a gliding mean
    /// with a scaling factor, and a convolution along the frames.
    /// </summary>
    public class TimeFilterPrimitiveTests
    {
        private static unsafe Image3d Frames(params float[] values)
        {
            var image = new Image3d(2, 1, values.Length, PixelType.Gray32Float, Image3dBorder.Empty);
            image.BeginAccess();
            for (int t = 0; t < values.Length; t++)
            {
                float* line = ((float***)image.Data.dataSlices)[t][0];
                line[0] = values[t];
                line[1] = 2 * values[t];
            }

            image.EndAccess();
            return image;
        }

        private static unsafe float At(Image3d image, int x, int t)
        {
            image.BeginAccess();
            // The finally block calls EndAccess after the value is read, before it is returned.
            try
            {
                return ((float***)image.Data.dataSlices)[t][0][x];
            }
            finally
            {
                image.EndAccess();
            }
        }

        [Fact]
        public void GlidingMeanOverThreeFramesIsScaled()
        {
            var input = Frames(1, 2, 3, 10);
            var output = new Image3d(2, 1, 2, PixelType.Gray32Float, Image3dBorder.Empty);
            // The window is 3 frames and the scale factor is 2. Output frame t averages input
            // frames t .. t + 2.
            new TimeAverage3d(3, 2f, input, output).Execute();

            Assert.Equal(4f, At(output, 0, 0), 3);   // (1 + 2 + 3) / 3 * 2
            Assert.Equal(10f, At(output, 0, 1), 3);  // (2 + 3 + 10) / 3 * 2
            Assert.Equal(20f, At(output, 1, 1), 3);  // second pixel holds twice the values
        }

        [Fact]
        public void TimeConvolutionWithTheDerivativeKernelGivesTheCentralDifference()
        {
            // The first-order kernel of TimeDerivative: increasing intensities give a positive slope.
            var input = Frames(1, 4, 9, 16);
            var output = new Image3d(2, 1, 2, PixelType.Gray32Float, Image3dBorder.Empty);
            // The window covers frames t .. t + 2 with weights -1, 0, 1. Frames 1, 4, 9, 16 give 9
            // - 1 = 8 and 16 - 4 = 12. Pixel 1 gives twice the latter, 24.
            new TimeConvolution3d(new[] { -1f, 0f, 1f }, input, output).Execute();

            Assert.Equal(8f, At(output, 0, 0), 3);
            Assert.Equal(12f, At(output, 0, 1), 3);
            Assert.Equal(24f, At(output, 1, 1), 3);
        }
    }
}
