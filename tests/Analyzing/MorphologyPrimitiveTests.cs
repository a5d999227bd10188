/*
 * Runs TmMorphologyBasics2d on small Gray8 images built by Square. It checks a gray erosion with
 * and without Converge, and a binary dilation of a single pixel, by reading pixels just inside and
 * just outside the expected result.
 */
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Analyzing
{
    /// <summary>
    /// The morphology primitive that the analysis functions (Erode, Dilate, Open, Close,
    /// UltimateErode...) run on 2D images, through its gray and its packed-binary path.
    /// </summary>
    public class MorphologyPrimitiveTests
    {
        /// <summary>
        /// Returns a size x size Gray8 image in which pixels with both coordinates in from..to hold
        /// value and all others hold 0. Because no pixel can satisfy from &gt; to, Square(7, 0, -1,
        /// 0) gives an all-zero output image.
        /// </summary>
        private static unsafe Image2d Square(int size, int from, int to, byte value)
        {
            var image = new Image2d(size, size, PixelType.Gray8);
            image.BeginAccess();
            for (int y = 0; y < size; y++)
            {
                byte* line = ((byte**)image.Data.dataLines)[y];
                for (int x = 0; x < size; x++)
                {
                    line[x] = (byte)(x >= from && x <= to && y >= from && y <= to ? value : 0);
                }
            }

            image.EndAccess();
            return image;
        }

        [Fact]
        public void GrayErosionWithTheSquareShrinksABrightSquareToItsCentre()
        {
            // The bright square covers 2..4, which is 3 x 3. One erosion with the 3 x 3 square
            // element keeps only the centre (3, 3), the single pixel whose whole neighbourhood is
            // bright.
            Image2d input = Square(7, 2, 4, 200);
            Image2d output = Square(7, 0, -1, 0);

            new TmMorphologyBasics2d { Operation = "Erode", StructureElement = StructureElement.Square, Count = 1 }.Execute(input, output);

            Assert.Equal(200, output.GetPixel(3, 3));
            Assert.Equal(0, output.GetPixel(2, 3));
            Assert.Equal(0, output.GetPixel(3, 4));
        }

        [Fact]
        public void GrayErosionWithConvergeWritesItsResult()
        {
            Image2d input = Square(7, 2, 4, 200);
            Image2d output = Square(7, 0, -1, 0);

            // With Converge set, the result still has to reach the output, with the same centre
            // and border values as the plain erosion.
            new TmMorphologyBasics2d { Operation = "Erode", StructureElement = StructureElement.Square, Count = 1, Converge = true }.Execute(input, output);

            Assert.Equal(200, output.GetPixel(3, 3));
            Assert.Equal(0, output.GetPixel(2, 3));
        }

        [Fact]
        public void BinaryDilationWithTheSquareGrowsAPointByOnePixel()
        {
            // The input is a single bright pixel at (20, 20) in a 40 x 40 image.
            Image2d input = Square(40, 20, 20, 255);
            Image2d output = Square(40, 0, -1, 0);

            new TmMorphologyBasics2d { Operation = "Dilate", Binary = true, StructureElement = StructureElement.Square, Count = 1 }.Execute(input, output);

            // The diagonal neighbour (19, 19) is checked so that the test tells the square element
            // apart from a cross. One dilation fills 19..21 in both directions, so columns 18 and
            // 22 stay 0.
            Assert.Equal(255, output.GetPixel(19, 19));
            Assert.Equal(255, output.GetPixel(21, 20));
            Assert.Equal(0, output.GetPixel(22, 20));
            Assert.Equal(0, output.GetPixel(18, 20));
        }
    }
}
