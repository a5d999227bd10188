using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing.Numerics;

namespace Tests.Processing
{
    /// <summary>
    /// The document layout Rotate prepares its output with: the covered share of the input decides
    /// whether uncovered output is filled with the background, and each output sub block sits where
    /// the rotation matrix (output to input positions) puts its input block.
    /// </summary>
    public class RotateLayoutTests
    {
        private static ImageDocument Tiles(params int[] startsX)
        {
            var document = new ImageDocument();
            foreach (int x in startsX)
            {
                var block = new ImageSubBlock();
                block.Initialize(PixelType.Gray8, new SubsetBounds(x, 0, 10, 4));
                document.SubBlocks.Add(block);
            }

            document.RecalculateBounds();
            return document;
        }

        [Fact]
        public void CoverageCountsOverlappingTilesOnce()
        {
            // tiles over x 0..9, 5..14 and 20..29 of 30: 25 of 30 columns
            Assert.Equal(25.0 / 30.0, Tiles(0, 5, 20).DataCoverage(true), 6);
            Assert.Equal(1.0, Tiles(0, 10).DataCoverage(true), 6);
        }

        [Fact]
        public void EachBlockIsPlacedThroughTheInverseTransformAndCutToTheBounds()
        {
            var source = Tiles(0, 10);

            // output (x, y) reads input (x + 5, y): the blocks move 5 to the left; the first is cut
            var shift = new Matrix(3, 4, true);
            shift[0, 3] = 5;
            var shifted = new ImageDocument();
            shifted.InitializeFrom(source, PixelType.Gray16, source.Bounds, shift, ImageDimension.None);
            Assert.Equal(2, shifted.SubBlocks.Count);
            Assert.Equal(0, shifted.SubBlocks[0].Bounds.StartX);
            Assert.Equal(5, shifted.SubBlocks[0].Bounds.SizeX);
            Assert.Equal(5, shifted.SubBlocks[1].Bounds.StartX);
            Assert.Equal(10, shifted.SubBlocks[1].Bounds.SizeX);
            Assert.Equal(PixelType.Gray16, shifted.SubBlocks[1].PixelType);

            // a quarter turn: output (x, y) reads input (-y, x), so input (X, Y) lands at (Y, -X)
            var turn = new Matrix(3, 4, true);
            turn[0, 0] = 0;
            turn[0, 1] = -1;
            turn[1, 0] = 1;
            turn[1, 1] = 0;
            var turned = new ImageDocument();
            turned.InitializeFrom(source, PixelType.Gray8, null, turn, ImageDimension.None);
            SubsetBounds second = turned.SubBlocks[1].Bounds;
            Assert.Equal(0, second.StartX);
            Assert.Equal(4, second.SizeX);
            Assert.Equal(-19, second.StartY);
            Assert.Equal(10, second.SizeY);
        }
    }
}
