/*
 * Runs the 2D and 3D affine fusion primitives with identity matrices and nearest-neighbour
 * sampling, so each output pixel draws from the same position in every input, and checks the
 * default Average fusion. Each input has a matrix and a blender at the same array index. The 2D
 * runs get a tile context whose input and output rectangles are the whole 4 x 4 image, and the 3D
 * run gets a block context over the whole 4 x 4 x 2 volume. One test shows a blender rectangle
 * leaving out a row; the others average constant inputs of 100 and 200.
 */
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// AffineFusion2d and AffineFusion3d as FusionTransform uses them, with their default Average fusion.
    /// </summary>
    public class AffineFusion2dTests
    {
        [Fact]
        public void AverageFusionOfAnEightBitTileKeepsItsValues()
        {
            // One 8-bit tile of 100 under the identity; the blender leaves out the first row,
            // which gets the background 0, and gives full weight to the others.
            var input = new Image2d(4, 4, PixelType.Gray8);
            input.Clear(100);
            var output = new Image2d(4, 4, PixelType.Gray8);
            var rect = new Int32Rect(0, 0, 4, 4);
            // The blender rectangle (0, 1, 4, 3) starts at row 1 and spans 3 rows, so row 0 lies
            // outside it.
            var fusion = new AffineFusion2d
            {
                Matrices = new[] { new Matrix(3, 4, true) },
                Blenders = new[] { new Blender(0, 4, 4, new Int32Rect(0, 1, 4, 3)) },
                TileContext = new TileContext(rect) { InputBoundingRect = rect, OutputBoundingRect = rect },
                Interpolation = Interpolation.NearestNeighbour
            };

            fusion.Execute(new[] { input }, new[] { output });

            // Row 0, outside the blender rectangle, gets the background 0.
            Assert.Equal(0, output.GetPixel(1, 0));
            // Inside the rectangle the only tile has full weight, so the average is its own value
            // of 100.
            Assert.Equal(100, output.GetPixel(1, 2));
        }

        [Fact]
        public void AverageFusionOfTwoOverlappingTilesGivesTheirMean()
        {
            var first = new Image2d(4, 4, PixelType.Gray8);
            first.Clear(100);
            var second = new Image2d(4, 4, PixelType.Gray8);
            second.Clear(200);
            var output = new Image2d(4, 4, PixelType.Gray8);
            var rect = new Int32Rect(0, 0, 4, 4);
            // Both blenders cover the whole 4 x 4 area, so the two tiles weigh equally at every
            // pixel.
            var fusion = new AffineFusion2d
            {
                Matrices = new[] { new Matrix(3, 4, true), new Matrix(3, 4, true) },
                Blenders = new[] { new Blender(0, 4, 4), new Blender(0, 4, 4) },
                TileContext = new TileContext(rect) { InputBoundingRect = rect, OutputBoundingRect = rect },
                Interpolation = Interpolation.NearestNeighbour
            };

            fusion.Execute(new[] { first, second }, new[] { output });

            // (100 + 200) / 2 = 150.
            Assert.Equal(150, output.GetPixel(1, 2));
        }

        [Fact]
        public void AverageFusionOfTwoEightBitVolumesGivesTheirMean()
        {
            var first = new Image3d(4, 4, 2, PixelType.Gray8, Image3dBorder.Empty);
            first.Clear(100);
            var second = new Image3d(4, 4, 2, PixelType.Gray8, Image3dBorder.Empty);
            second.Clear(200);
            var output = new Image3d(4, 4, 2, PixelType.Gray8, Image3dBorder.Empty);
            // The 3D identity uses 4 x 4 matrices where the 2D case uses 3 x 4.
            var fusion = new AffineFusion3d
            {
                Matrices = new[] { new Matrix(4, 4, true), new Matrix(4, 4, true) },
                Blenders = new[] { new Blender(0, 4, 4, 2), new Blender(0, 4, 4, 2) },
                BlockContext = new BlockContext(new Int32Box(0, 0, 0, 4, 4, 2)),
                Interpolation = Interpolation.NearestNeighbour
            };

            fusion.Execute(new[] { first, second }, new[] { output });

            // Reads from slice z = 1, the second of the two, so the fused value is checked beyond
            // the first slice.
            Assert.Equal(150, output.GetValueInt(1, 2, 1));
        }
    }
}
