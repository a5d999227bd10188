/*
 * Corrects one Bgr24 test image in place and another into a separate output, then compares a pixel
 * of both results and checks that the second input kept its value.
 */
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// WhiteBalanceCorrection2d maps each colour channel of the input through its gain table.
    /// </summary>
    public class WhiteBalanceCorrectionTests
    {
        /// <summary>
        /// Every row repeats the bytes 50, 100, 150, one per channel as picked by x % 3, so all
        /// pixels are alike.
        /// </summary>
        private static unsafe Image2d Bgr24(int width, int height)
        {
            var image = new Image2d(width, height, PixelType.Bgr24);
            image.BeginAccess();
            byte** lines = (byte**)image.Data.dataLines;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < 3 * width; x++)
                    lines[y][x] = (byte)(50 + 50 * (x % 3));
            image.EndAccess();
            return image;
        }

        [Fact]
        public void SeparateOutputGetsTheCorrectedInput()
        {
            // The same image corrected in place gives the expected pixels.
            var inPlace = Bgr24(4, 2);
            new WhiteBalanceCorrection2d { TemperatureDelta = 100 }.Execute(inPlace, inPlace);
            var input = Bgr24(4, 2);
            var output = new Image2d(4, 2, PixelType.Bgr24);

            new WhiteBalanceCorrection2d { TemperatureDelta = 100 }.Execute(input, output);

            // A zero pixel would let the equality below pass for an output that was never written.
            Assert.NotEqual(0, inPlace.GetPixel(1, 1));
            Assert.Equal(inPlace.GetPixel(1, 1), output.GetPixel(1, 1));
            Assert.Equal(50, input.GetPixel(1, 1));
        }
    }
}
