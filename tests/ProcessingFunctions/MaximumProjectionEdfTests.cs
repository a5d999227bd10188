/*
 * Builds a three-plane Gray8 Z stack from a formula and runs MultiMethodEdf with the Maximum
 * fusion method. It checks that the single output block is 16 x 16 and that each pixel equals the
 * largest of the three input values at that x, y.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The extended focus function's maximum method projects the stack along Z (the front view of
    /// its orthogonal projection): each pixel of the output is the brightest of its column.
    /// </summary>
    public class MaximumProjectionEdfTests
    {
        private const int Size = 16, Depth = 3;

        /// <summary>
        /// Values lie in 0-199, and the z * 50 term with the % 200 wrap makes the brightest plane
        /// vary from pixel to pixel. For example, x = 20, y = 10 gives 170, 220 % 200 = 20 and 270
        /// % 200 = 70, so the maximum, 170, comes from z = 0.
        /// </summary>
        private static byte Pixel(int x, int y, int z) => (byte)((x * 7 + y * 3 + z * 50) % 200);

        [Fact]
        public void TheMaximumMethodGivesTheBrightestPixelOfEachColumn()
        {
            var input = new ImageDocument();
            for (int z = 0; z < Depth; z++)
            {
                var block = new ImageSubBlock();
                // Each plane is its own block with StartZ = z and SizeZ = 1, and RecalculateBounds
                // afterwards makes the document span all three planes.
                block.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, Size, Size) { StartZ = z, SizeZ = 1 });
                var pixels = new byte[Size * Size];
                for (int y = 0; y < Size; y++)
                    for (int x = 0; x < Size; x++)
                        pixels[y * Size + x] = Pixel(x, y, z);
                Marshal.Copy(pixels, 0, block.BeginImageDataAccess().GetPtr(), pixels.Length);
                input.SubBlocks.Add(block);
            }
            input.RecalculateBounds();
            var output = new ImageDocument();

            using (var edf = new MultiMethodEdf { Input = input, Output = output })
            {
                edf.FusionMethod = ExtendedFocusMethod.Maximum;
                edf.Execute();
                Assert.Null(edf.LastError);
            }

            var result = output.SubBlocks.Single();
            Assert.Equal(Size, result.Bounds.SizeX);
            Assert.Equal(Size, result.Bounds.SizeY);
            var projected = new byte[Size * Size];
            Marshal.Copy(result.BeginImageDataAccess().GetPtr(), projected, 0, projected.Length);
            // The expected value is recomputed from Pixel rather than read back from the input, so
            // a mix-up of planes, or of x and y, makes the check fail.
            for (int y = 0; y < Size; y++)
                for (int x = 0; x < Size; x++)
                    Assert.Equal(Enumerable.Range(0, Depth).Max(z => Pixel(x, y, z)), projected[y * Size + x]);
        }
    }
}
