using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The Distance function: each foreground pixel gets its Euclidean distance to the nearest
    /// background pixel, computed tile by tile by the exact distance primitive.
    /// </summary>
    public class DistanceTests
    {
        [Fact]
        public void EachObjectPixelGetsItsDistanceToTheBackground()
        {
            const int width = 40, height = 12;
            var input = new ImageDocument();
            input.Initialize(PixelType.Gray8, width, height);
            var pixels = new byte[width * height];
            for (int y = 2; y <= 9; y++)
                for (int x = 5; x <= 34; x++)
                    pixels[y * width + x] = 255;   // an 8 line high bar, background around it
            using (var accessor = input.CreateAccessor())
                Assert.True(accessor.CopyPixelsFromArray(pixels, PixelType.Gray8));
            var output = new ImageDocument();

            new Distance { Input = input, Output = output }.Execute();

            // Read from the sub block's memory (reading through the accessor maps the data with
            // display types, which this test host lacks).
            var result = new byte[width * height];
            Assert.Single(output.SubBlocks);
            System.Runtime.InteropServices.Marshal.Copy(output.SubBlocks[0].BeginImageDataAccess().GetPtr(), result, 0, result.Length);
            Assert.Equal(0, result[0]);
            Assert.Equal(1, result[2 * width + 20]);   // top line of the bar
            Assert.Equal(4, result[5 * width + 20]);   // middle: 4 lines to the background above
            Assert.Equal(2, result[5 * width + 6]);    // near the left end (x 4 is background)
        }

        [Fact]
        public void EverySliceOfAStackGetsItsOwnDistances()
        {
            const int width = 20, height = 12;
            var input = new ImageDocument();
            for (int z = 0; z < 2; z++)
            {
                var block = new ImageSubBlock();
                block.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, width, height) { StartZ = z, SizeZ = 1 });
                var pixels = new byte[width * height];
                for (int y = 2; y <= 9 - 2 * z; y++)
                    for (int x = 3; x <= 16; x++)
                        pixels[y * width + x] = 255;   // a bar 8 lines high in slice 0, 6 in slice 1
                System.Runtime.InteropServices.Marshal.Copy(pixels, 0, block.BeginImageDataAccess().GetPtr(), pixels.Length);
                input.SubBlocks.Add(block);
            }
            input.RecalculateBounds();
            var output = new ImageDocument();

            var distance = new Distance { Input = input, Output = output };
            distance.Execute();

            Assert.Null(distance.LastError);
            Assert.Equal(2, output.SubBlocks.Count);
            var result = new byte[width * height];
            foreach (var block in output.SubBlocks)
            {
                System.Runtime.InteropServices.Marshal.Copy(block.BeginImageDataAccess().GetPtr(), result, 0, result.Length);
                Assert.Equal(block.Bounds.StartZ == 0 ? 4 : 3, result[5 * width + 10]);   // middle line of each bar
            }
        }
    }
}
