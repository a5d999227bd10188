using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The FillHoles and Scrap functions' worker, as FillScrapMarkBasics runs it on an image of one
    /// tile (TmFillScrapMarkBasics2d over the run-length region labelling of TmFillScrapMarkHelper2d).
    /// The functions themselves can't be made here: their property metadata holds a WPF type.
    /// </summary>
    public class FillHolesTests
    {
        const int Width = 12, Height = 10;

        static unsafe Image2d Run(TmFillScrapMarkBasics2d worker, System.Func<int, int, bool> set)
        {
            var input = new Image2d(Width, Height, PixelType.Gray8);
            input.BeginAccess();
            for (int y = 0; y < Height; y++)
            {
                byte* line = ((byte**)input.Data.dataLines)[y];
                for (int x = 0; x < Width; x++)
                    line[x] = (byte)(set(x, y) ? 255 : 0);
            }
            input.EndAccess();
            var output = new Image2d(Width, Height, PixelType.Gray8);
            worker.Execute(input, output);
            return output;
        }

        [Fact]
        public void FillHolesFillsTheInsideOfARing()
        {
            // a ring around (3..7, 3..6), and a dot inside its hole
            var output = Run(new TmFillScrapMarkBasics2d { FunctionSelect = "FillHoles" },
                (x, y) => (x >= 2 && x <= 8 && y >= 2 && y <= 7 && (y == 2 || y == 7 || x == 2 || x == 8)) || (x == 5 && y == 4));

            Assert.Equal(255, output.GetPixel(4, 4));   // the hole is filled
            Assert.Equal(255, output.GetPixel(5, 4));
            Assert.Equal(255, output.GetPixel(2, 2));   // the ring stays
            Assert.Equal(0, output.GetPixel(0, 0));     // the background touching the border stays
            Assert.Equal(0, output.GetPixel(10, 5));
        }

        [Fact]
        public void ScrapKeepsOnlyRegionsInTheAreaRange()
        {
            // one pixel, and a 6 x 4 block
            var output = Run(new TmFillScrapMarkBasics2d { FunctionSelect = "Scrap", MinArea = 10, MaxArea = 100, SelectInRange = true },
                (x, y) => (x == 1 && y == 1) || (x >= 4 && x <= 9 && y >= 4 && y <= 7));

            Assert.Equal(0, output.GetPixel(1, 1));
            Assert.Equal(255, output.GetPixel(6, 5));
            Assert.Equal(0, output.GetPixel(0, 0));
        }
    }
}
