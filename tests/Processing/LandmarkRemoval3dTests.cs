/*
 * Builds a 13 x 13 x 9 Gray8 volume with a ball of 200 around (6, 6, 4) on a background of 30 and
 * runs LandmarkRemoval3d twice. Pass 1 works on a clone of the landmark list, Sum folds its sums
 * back into the original list, Filter picks the landmarks that pass 2 receives, and pass 2 writes
 * the replaced volume.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

namespace Tests.Processing
{
    /// <summary>
    /// LandmarkRemoval's two passes on one block: the first gathers the bead's inner and shell
    /// means, the filter keeps a bead that stands out from its shell, and the second replaces the
    /// bead by its local background.
    /// </summary>
    public class LandmarkRemoval3dTests
    {
        /// <summary>
        /// Size 13 and Depth 9 put the ball's centre (6, 6, 4) in the middle of the volume.
        /// </summary>
        private const int Size = 13, Depth = 9;

        private static unsafe byte Voxel(Image3d image, int x, int y, int z)
        {
            image.BeginAccess();
            byte value = ((byte***)image.Data.dataSlices)[z][y][x];
            image.EndAccess();
            return value;
        }

        [Fact]
        public unsafe void ABeadIsMeasuredKeptAndReplacedByItsShellMean()
        {
            var input = new Image3d(Size, Size, Depth, PixelType.Gray8, Image3dBorder.Empty);
            input.BeginAccess();
            for (int z = 0; z < Depth; z++)
                for (int y = 0; y < Size; y++)
                    for (int x = 0; x < Size; x++)
                    {
                        // A voxel is in the ball when its squared distance from the centre is at
                        // most 4, radius 2, matching the Radius given to both passes.
                        int dx = x - 6, dy = y - 6, dz = z - 4;
                        ((byte***)input.Data.dataSlices)[z][y][x] = (byte)((dx * dx) + (dy * dy) + (dz * dz) <= 4 ? 200 : 30);
                    }
            input.EndAccess();

            // The fourth component, 200, equals the ball's voxel value.
            var landmarks = new LandmarkRemoval3d.LandmarkContextCollection(new[] { new Vector(new double[] { 6, 6, 4, 200 }) });
            // Exact means of 200 and 30 require the inner region to hold only ball voxels and the
            // shell only background ones.
            var pass1 = new LandmarkRemoval3d { LandmarkContexts = landmarks.CloneWithoutIntensities(), CurrentPass = 1, Radius = 2, ShellThickness = 2, Scale = 1 };
            pass1.Execute(input, new Image3d(Size, Size, Depth, PixelType.Gray8, Image3dBorder.Empty));
            landmarks.Sum(pass1.LandmarkContexts);

            var bead = landmarks[0];
            Assert.Equal(200.0, bead.InnerSum / bead.InnerDiv);
            Assert.Equal(30.0, bead.ShellSum / bead.ShellDiv);
            var kept = landmarks.Filter(0.6);
            Assert.Single(kept);

            var output = new Image3d(Size, Size, Depth, PixelType.Gray8, Image3dBorder.Empty);
            var pass2 = new LandmarkRemoval3d { LandmarkContexts = kept.CloneWithoutIntensities(), CurrentPass = 2, Radius = 2, ShellThickness = 2, Scale = 1 };
            pass2.Execute(input, output);

            // The centre and its neighbour (7, 6, 4) lie in the ball and must become the shell
            // mean, the corner stays 30, and the input keeps its 200, so pass 2 writes only into
            // its output.
            Assert.Equal(30, Voxel(output, 6, 6, 4));
            Assert.Equal(30, Voxel(output, 7, 6, 4));
            Assert.Equal(30, Voxel(output, 0, 0, 0));
            Assert.Equal(200, Voxel(input, 6, 6, 4));
        }
    }
}
