using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// Callers that named normalization modes of another version: the expression parser's image
    /// addition (absolute values: clipped to the pixel type) and the Laplace function's Auto
    /// normalization (second pass scales the range the first one gathered).
    /// </summary>
    public class NormalizeModeFunctionTests
    {
        private const int Size = 8;

        internal static ImageDocument Gray8(System.Func<int, int, byte> value)
        {
            var document = new ImageDocument();
            var block = new ImageSubBlock();
            block.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, Size, Size));
            var pixels = new byte[Size * Size];
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                    pixels[y * Size + x] = value(x, y);
            Marshal.Copy(pixels, 0, block.BeginImageDataAccess().GetPtr(), pixels.Length);
            document.SubBlocks.Add(block);
            document.RecalculateBounds();
            return document;
        }

        internal static byte[] Pixels(ImageDocument document)
        {
            var pixels = new byte[Size * Size];
            Marshal.Copy(document.SubBlocks[0].BeginImageDataAccess().GetPtr(), pixels, 0, pixels.Length);
            return pixels;
        }

        [Fact]
        public void TheParsersImageAdditionClipsTheSumToThePixelType()
        {
            var left = Gray8((x, y) => (byte)(x < 4 ? 200 : 20));
            var right = Gray8((x, y) => 100);

            // A tree makes the parser environment its nodes read (AbsoluteValues true by default).
            new ExpressionTree();
            new ImageOperand(left).AddOperation(new ImageOperand(right));

            var sum = Pixels(left);
            Assert.Equal(255, sum[0]);
            Assert.Equal(120, sum[Size - 1]);
        }

        [Fact]
        public void LaplaceAutoScalesTheGatheredRangeOntoThePixelType()
        {
            // 100 in the middle of 0: the Laplace is -400 there and 100 at its four neighbours.
            var input = Gray8((x, y) => (byte)(x == 4 && y == 4 ? 100 : 0));
            var output = new ImageDocument();
            using (var laplace = new Laplace { Input = input, Output = output })
            {
                laplace.Normalization = NormalizeMode.Auto;
                laplace.Execute();
                Assert.Null(laplace.LastError);
            }

            var pixels = Pixels(output);
            Assert.Equal(255, pixels[4 * Size + 3]);
            Assert.Equal(0, pixels[4 * Size + 4]);
            Assert.Equal(0, pixels[0]);
        }
    }
}
