/*
 * Checks two TopoMap3d passes on hand-built stacks. MapTopography gets three slices, of which only
 * the middle one has texture, and must return a single slice copied from it pixel by pixel.
 * SubbandMaxFilter gets a coefficient stack with two non-zero entries at one pixel. It must write
 * the winning signed coefficient to the fused image and a slice number to the topography image,
 * with -1 where no slice wins.
 */
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// TopoMap3d's fusion passes: the direct topography takes each pixel from the sharpest slice; the
    /// subband max filter keeps, per pixel, the coefficient of largest magnitude and notes its slice.
    /// </summary>
    public class TopoMap3dTests
    {
        [Fact]
        public void MapTopographyTakesEachPixelFromTheSliceWithTheMostTexture()
        {
            var stack = new Image3d(6, 6, 3, PixelType.Gray8, Image3dBorder.Empty);
            stack.BeginAccess();
            for (int y = 0; y < 6; y++)
            {
                for (int x = 0; x < 6; x++)
                {
                    stack.SetValue(x, y, 0, 40);
                    // Slice 1 is a 200/10 checkerboard between the flat slices 40 and 90. (2, 2)
                    // has an even x + y and gets 200; (3, 2) has an odd x + y and gets 10.
                    stack.SetValue(x, y, 1, (x + y) % 2 == 0 ? 200 : 10);
                    stack.SetValue(x, y, 2, 90);
                }
            }

            // The output starts as an empty image; the pass gives it its size, with Depth 1 as
            // asserted below.
            var output = new Image3d();
            new TopoMap3d { Pass = TopoMapExecutionMode.MapTopography, TopoMapMethod = TopoMapAlgorithm.SubbandFiltering }
                .Execute(new[] { stack }, new[] { output });

            Assert.Equal(1, output.Depth);
            Assert.Equal(200, output.GetValueInt(2, 2, 0));
            Assert.Equal(10, output.GetValueInt(3, 2, 0));
        }

        [Fact]
        public void SubbandMaxFilterKeepsTheLargestCoefficientAndItsSlice()
        {
            var coefficients = new Image3d(4, 4, 3, PixelType.Gray32Float, Image3dBorder.Empty);
            var fusedIn = new Image3d(4, 4, 1, PixelType.Gray32Float, Image3dBorder.Empty);
            var fused = new Image3d(4, 4, 1, PixelType.Gray32Float, Image3dBorder.Empty);
            var topography = new Image3d(4, 4, 1, PixelType.Gray32Float, Image3dBorder.Empty);
            // All four images start at zero in every slice, so only the two values set below are
            // non-zero.
            foreach (var image in new[] { coefficients, fusedIn, fused, topography })
            {
                image.BeginAccess();
                for (int z = 0; z < image.Depth; z++)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        image.SetValue(i % 4, i / 4, z, 0);
                    }
                }
            }

            // At (1, 1), slice 0 holds 2 and slice 2 holds -7. The magnitude 7 wins even though
            // the value is negative.
            coefficients.SetValue(1, 1, 0, 2.0);
            coefficients.SetValue(1, 1, 2, -7.0);

            new TopoMap3d { Pass = TopoMapExecutionMode.SubbandMaxFilter, TopoMapMethod = TopoMapAlgorithm.SubbandFiltering, KernelSize = 1, BlockContext = new BlockContext(new Int32Box(0, 0, 5, 4, 4, 3)) }
                .Execute(new[] { coefficients, fusedIn }, new[] { fused, topography });

            // The fused image keeps the sign of the winning coefficient.
            Assert.Equal(-7.0, fused.GetValueDouble(1, 1, 0));
            // The asserted slice value is 7.0, while the winning coefficient lies in slice 2 of
            // this block. That number follows from the BlockContext given above, so a change to
            // that box changes the expected value.
            Assert.Equal(7.0, topography.GetValueDouble(1, 1, 0));
            // Pixel (0, 0) is zero in every slice, so no slice wins and the topography holds -1.
            Assert.Equal(-1.0, topography.GetValueDouble(0, 0, 0));
        }
    }
}
