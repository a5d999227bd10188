/*
 * Fills a 6 x 6 x 4 Gray32Float volume, its one-voxel border included, with 1 and a single 5, runs
 * LocalExtrema3d with Gaussian smoothing of sigma 0.4, and checks that the peak is marked in the
 * map and that the input voxel still holds 5.
 */
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// The 3D extrema detection: a Gaussian smoothing too narrow to apply leaves the caller's
    /// volume as it was.
    /// </summary>
    public class LocalExtrema3dTests
    {
        private const int Width = 6, Height = 6, Depth = 4;

        [Fact]
        public unsafe void GaussianSmoothingTooNarrowToApplyLeavesTheInputIntact()
        {
            var input = new Image3d(Width, Height, Depth, PixelType.Gray32Float, new Image3dBorder(1));
            input.BeginAccess();
            // Running from -1 to each size covers the border, so it holds 1 and not zero around
            // the volume.
            for (int z = -1; z <= Depth; z++)
                for (int y = -1; y <= Height; y++)
                    for (int x = -1; x <= Width; x++)
                        ((float***)input.Data.dataSlices)[z][y][x] = 1f;
            ((float***)input.Data.dataSlices)[1][3][2] = 5f;
            input.EndAccess();
            var map = new Image3d(Width, Height, Depth, PixelType.Gray8, Image3dBorder.Empty);

            var primitive = new LocalExtrema3d { SmoothingPrior = SmoothingPrior.Gaussian, Sigma = 0.4, Input = input, Output = map };
            primitive.Execute();

            map.BeginAccess();
            // Indexing is [z][y][x]: the peak is at x 2, y 3, z 1, the voxel set to 5 above.
            Assert.Equal(255, ((byte***)map.Data.dataSlices)[1][3][2]);
            map.EndAccess();
            input.BeginAccess();
            Assert.Equal(5f, ((float***)input.Data.dataSlices)[1][3][2]);
            input.EndAccess();
        }
    }
}
