using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// Image leveling with its default settings (black 0, white 1000, gamma 1, full output range)
    /// leaves the pixels as they are, the top value included.
    /// </summary>
    public class ImageLevelingTests
    {
        private const int Size = 8;

        [Fact]
        public void DefaultLevelingKeepsTheTopValue()
        {
            var input = new ImageDocument();
            var block = new ImageSubBlock();
            block.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, Size, Size));
            var pixels = new byte[Size * Size];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = (byte)(i % 2 == 0 ? 255 : 100);
            Marshal.Copy(pixels, 0, block.BeginImageDataAccess().GetPtr(), pixels.Length);
            input.SubBlocks.Add(block);
            input.RecalculateBounds();

            var output = new ImageDocument();
            using (var leveling = new ImageLeveling { Input = input, Output = output })
            {
                leveling.Execute();
                Assert.Null(leveling.LastError);
            }

            Marshal.Copy(output.SubBlocks[0].BeginImageDataAccess().GetPtr(), pixels, 0, pixels.Length);
            Assert.Equal(255, pixels[0]);
            Assert.Equal(100, pixels[1]);
        }
    }
}
