using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Analyzing
{
    /// <summary>
    /// Fill holes of the binary analysis functions (FillHoles2d through the contour tree of
    /// FillScrapHelper2d): a ring gets its hole filled, the background around it stays.
    /// </summary>
    public class FillHolesPrimitiveTests
    {
        [Fact]
        public unsafe void FillHolesFillsTheHoleOfARingAndKeepsTheBackground()
        {
            var input = new Image2d(9, 9, PixelType.Gray8);
            input.BeginAccess();
            for (int y = 0; y < 9; y++)
            {
                byte* line = ((byte**)input.Data.dataLines)[y];
                for (int x = 0; x < 9; x++)
                {
                    bool ring = x >= 2 && x <= 6 && y >= 2 && y <= 6 && !(x >= 3 && x <= 5 && y >= 3 && y <= 5);
                    line[x] = (byte)(ring ? 255 : 0);
                }
            }

            input.EndAccess();
            var output = new Image2d(9, 9, PixelType.Gray8);

            new FillHoles2d { Input = input, Output = output }.Execute();

            Assert.Equal(255, output.GetPixel(4, 4));
            Assert.Equal(255, output.GetPixel(2, 4));
            Assert.Equal(0, output.GetPixel(0, 4));
            Assert.Equal(0, output.GetPixel(8, 8));
        }
    }
}
