/*
 * Checks two steps of a 2D registration's pyramid setup. The first fact runs Pyramid with three
 * levels on a 64 x 64 float plane of 500. It checks that 32-wide and 16-wide blocks appear and
 * that the 32 x 32 level stays float and flat. The second fact converts an 8 x 4 float ramp to
 * Gray16 with ChangePixelType2d and checks the size, the type and that the integer values survive.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The pyramid a 2D registration builds first: the Pyramid function with its own default
    /// filter (GaussianIir: Gaussian blur, then every second pixel), and the pixel type change the
    /// registration's Hessian step makes.
    /// </summary>
    public class PyramidTests
    {
        [Fact]
        public void TheDefaultPyramidOfAPlaneHalvesItLevelByLevel()
        {
            const int size = 64;
            var input = new ImageDocument();
            input.Initialize(PixelType.Gray32Float, size, size);
            var pixels = new float[size * size];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = 500f;
            Marshal.Copy(pixels, 0, input.SubBlocks[0].BeginImageDataAccess().GetPtr(), pixels.Length);
            var output = new ImageDocument();

            using (var pyramid = new Pyramid { Input = input, Output = output, Levels = 3, CenterTiles = false })
            {
                pyramid.Execute();
                Assert.Null(pyramid.LastError);
            }

            // The widths are sorted, but only their presence is tested, so whether a 64-wide block
            // is also in the output is not checked.
            var widths = output.SubBlocks.Select(b => b.Bounds.SizeX).OrderByDescending(w => w).ToArray();
            Assert.Contains(32, widths);
            Assert.Contains(16, widths);
            // The first 32-wide block is taken, and its data is copied as 32 x 32 floats.
            var half = output.SubBlocks.First(b => b.Bounds.SizeX == 32);
            var level = new float[32 * 32];
            Marshal.Copy(half.BeginImageDataAccess().GetPtr(), level, 0, level.Length);
            // every pixel of the level written, and a flat plane stays flat
            Assert.Equal(PixelType.Gray32Float, half.PixelType);
            // The level is compared with level[0] within 0.1 percent rather than with 500, so a
            // constant gain from the filter does not fail the test. The level[0] > 0 check keeps
            // an all-zero block from passing as flat.
            Assert.True(level[0] > 0);
            Assert.All(level, v => Assert.InRange(v, level[0] * 0.999f, level[0] * 1.001f));
        }

        [Fact]
        public void ChangingThePixelTypeGivesAnImageOfTheSameSize()
        {
            // The image is created with Image2dBorder.Empty, and exactly 8 * 4 = 32 floats are
            // copied from the start of its data buffer.
            using (var input = new Image2d(8, 4, PixelType.Gray32Float, Image2dBorder.Empty))
            {
                // The buffer is written only while the ImageDataLock is held, and the lock ends
                // with the using statement. The output is read the same way.
                using (new ImageDataLock(input))
                    Marshal.Copy(Enumerable.Range(0, 32).Select(i => (float)i).ToArray(), 0, input.Data.GetDataBuffer(), 32);

                using (var output = ChangePixelType2d.Execute(input, PixelType.Gray16))
                {
                    Assert.Equal(8, output.Width);
                    Assert.Equal(4, output.Height);
                    Assert.Equal(PixelType.Gray16, output.PixelType);
                    var values = new short[32];
                    using (new ImageDataLock(output))
                        Marshal.Copy(output.Data.GetDataBuffer(), values, 0, 32);
                    // The input holds 0 to 31 in row-major order, so after conversion index 9 must
                    // read 9 and index 31 must read 31.
                    Assert.Equal(9, values[9]);
                    Assert.Equal(31, values[31]);
                }
            }
        }
    }
}
