using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.Processing
{
    /// <summary>
    /// The Haar-gradient sharpness score that the autofocus and the focus map rate images with: a
    /// checkerboard of sharp edges scores higher than a gentle ramp, a flat image scores nothing,
    /// and the image keeps its size.
    /// </summary>
    public class SharpnessComputationTests
    {
        private static unsafe Image2d Gray16(int width, int height, System.Func<int, int, int> value)
        {
            var image = new Image2d(width, height, PixelType.Gray16);
            image.BeginAccess();
            ushort** lines = (ushort**)image.Data.dataLines;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    lines[y][x] = (ushort)value(x, y);
                }
            }

            image.EndAccess();
            return image;
        }

        [Fact]
        public void SharpEdgesScoreHigherThanARampAndAFlatImageScoresNothing()
        {
            var measure = new SharpnessMeasure { ScoreType = ScoreType.HaarGradient };
            measure.Parameters.Add(1);
            measure.Parameters.Add(2);
            var computation = new SharpnessComputation();

            Image2d checkerboard = Gray16(32, 32, (x, y) => ((x / 4) + (y / 4)) % 2 == 0 ? 1000 : 3000);
            Image2d ramp = Gray16(32, 32, (x, y) => 1000 + (10 * x));
            Image2d flat = Gray16(32, 32, (x, y) => 2000);

            double sharp = computation.CalculateSharpness(checkerboard, measure, false);
            double smooth = computation.CalculateSharpness(ramp, measure, false);

            Assert.True(smooth > 0);
            Assert.True(sharp > smooth);
            Assert.Equal(0.0, computation.CalculateSharpness(flat, measure, false));
            Assert.Equal(32, checkerboard.Width);
            Assert.Equal(32, checkerboard.Height);
        }
    }
}
