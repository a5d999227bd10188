using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// The brute-force autocorrelation primitive of the BruteForceAutocorrelation function: output
    /// pixel (tx, ty) is the sum of I(x, y) * I(x + tx, y + ty) over the pixels that stay inside the
    /// image for every shift up to MaxTranslation.
    /// </summary>
    public class AutocorrelationTests
    {
        [Fact]
        public unsafe void EachOutputPixelIsTheSumOfProductsForItsShift()
        {
            var input = new Image2d(5, 5, PixelType.Gray32Float);
            var output = new Image2d(2, 2, PixelType.Gray32Float);

            // I(x, y) = x + 1: constant along y.
            input.BeginAccess();
            float** lines = (float**)input.Data.dataLines;
            for (int y = 0; y < 5; y++)
            {
                for (int x = 0; x < 5; x++)
                {
                    lines[y][x] = x + 1;
                }
            }
            input.EndAccess();

            new BruteForceAutocorrelation2d { Input = input, Output = output, MaxTranslation = 2 }.Execute();

            output.BeginAccess();
            float** r = (float**)output.Data.dataLines;
            Assert.Equal(42f, r[0][0]);   // 3 rows x (1 + 4 + 9)
            Assert.Equal(60f, r[0][1]);   // shift tx = 1: 3 rows x (1*2 + 2*3 + 3*4)
            Assert.Equal(42f, r[1][0]);   // shift ty = 1 changes nothing along y
            output.EndAccess();
        }
    }
}
