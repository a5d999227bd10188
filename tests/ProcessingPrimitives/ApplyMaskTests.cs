using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// ApplyMask2d: every output byte is the input byte times the mask byte over 255, row by row.
    /// </summary>
    public class ApplyMaskTests
    {
        [Fact]
        public void EveryRowIsMaskedInItsOwnPlace()
        {
            // Four rows of 100; the mask keeps rows 0 and 2 and clears rows 1 and 3.
            var input = MorphologyTests.Gray8(8, 4, (x, y) => 100);
            var mask = MorphologyTests.Gray8(8, 4, (x, y) => (byte)(y % 2 == 0 ? 255 : 0));
            var output = new Image2d(8, 4, PixelType.Gray8);

            new ApplyMask2d { Input = input, Mask = mask, Output = output }.Execute();

            for (int y = 0; y < 4; y++)
            {
                Assert.Equal(y % 2 == 0 ? 100 : 0, output.GetPixel(5, y));
            }
        }
    }
}
