using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The subtraction function on 6-bit images in 8-bit pixels: the function reads the valid bits
    /// from the first channel's metadata and hands them to the primitive, whose Divide
    /// normalization halves the difference around the middle of those 6 bits.
    /// </summary>
    public class DyadicArithmeticFunctionTests
    {
        private const int Size = 8;

        private static ImageDocument Gray8With6ValidBits(byte left, byte right)
        {
            var document = new ImageDocument();
            var block = new ImageSubBlock();
            block.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, Size, Size));
            var pixels = new byte[Size * Size];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = i % Size < Size / 2 ? left : right;
            Marshal.Copy(pixels, 0, block.BeginImageDataAccess().GetPtr(), pixels.Length);
            document.SubBlocks.Add(block);
            document.RecalculateBounds();
            var channel = new DimensionChannelMetadata { ComponentBitCount = 6 };
            channel.AssignIdForIndex(0);
            document.Metadata.Information.Image.Dimensions.Channels.Add(channel);
            return document;
        }

        [Fact]
        public void SubtractionDividesTheDifferenceAroundTheMiddleOfTheValidBits()
        {
            var output = new ImageDocument();
            using (var subtraction = new Subtraction { Input = Gray8With6ValidBits(60, 20), Input2 = Gray8With6ValidBits(20, 20), Output = output })
            {
                subtraction.Normalization = NormalizeMode.Divide;
                subtraction.Execute();
                Assert.Null(subtraction.LastError);
            }

            var pixels = new byte[Size * Size];
            Marshal.Copy(output.SubBlocks[0].BeginImageDataAccess().GetPtr(), pixels, 0, pixels.Length);
            Assert.Equal((60 - 20 + 64) / 2, pixels[0]);
            Assert.Equal(32, pixels[Size - 1]);
        }
    }
}
