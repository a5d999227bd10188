using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Analyzing
{
    /// <summary>
    /// The primitive of the Watersheds function (LmWatersheds2d): two bright peaks flood as two
    /// basins, and the shed output draws the one-pixel line where they meet in the valley.
    /// </summary>
    public class WatershedLinesTests
    {
        [Fact]
        public unsafe void TwoPeaksAreSplitByOneShedColumnInTheValley()
        {
            byte[] profile = { 200, 150, 100, 50, 100, 150, 200 };
            var input = new Image2d(profile.Length, 3, PixelType.Gray8);
            var output = new Image2d(profile.Length, 3, PixelType.Gray8);
            input.BeginAccess();
            for (int y = 0; y < 3; y++)
            {
                byte* line = ((byte**)input.Data.dataLines)[y];
                for (int x = 0; x < profile.Length; x++)
                {
                    line[x] = profile[x];
                }
            }

            input.EndAccess();

            new LmWatersheds2d { Basins = false }.Execute(input, output);

            for (int y = 0; y < 3; y++)
            {
                for (int x = 0; x < profile.Length; x++)
                {
                    Assert.Equal(x == 3 ? 255 : 0, output.GetPixel(x, y));
                }
            }
        }
    }
}
