/*
 * Builds a small Gray8 confocal stack whose profile along z is a Gaussian on slice 3 in the left
 * half and on slice 5 in the right half. Run fills the stack through its raw slice pointers,
 * executes the primitive with two threads, and copies the one-slice height and texture outputs
 * into managed arrays. The tests check that Centroid and Maximum heights fall within 0.3 of the
 * peak slice's stage position. They also check that the maximum-projection texture equals the peak
 * value, and that a stage list shorter than the depth makes Execute throw.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// ConfocalTopography's primitive: from a confocal stack whose profiles peak at a known stage
    /// position per pixel it gives that position as the height, and the profile's brightest value
    /// as the maximum-projection texture.
    /// </summary>
    public class ConfocalTopoMap3dTests
    {
        private const int Width = 6, Height = 4, Depth = 9;
        /// <summary>
        /// One stage position per slice, 1 apart, so slice 3 sits at 13 and slice 5 at 15; the 0.3
        /// tolerance is well inside that spacing.
        /// </summary>
        private static readonly double[] Stage = { 10, 11, 12, 13, 14, 15, 16, 17, 18 };

        // Slice where pixel (x, y) is in focus: 3 on the left half, 5 on the right.
        private static int Peak(int x) => x < Width / 2 ? 3 : 5;

        private static byte Profile(int x, int z)
        {
            int d = z - Peak(x);
            // A Gaussian one slice wide on a base of 10. At d = 0 it gives 210 and one slice away
            // about 131, so the peak value is the column's maximum that the texture must hold.
            return (byte)(200 * Math.Exp(-0.5 * d * d) + 10);
        }

        private static unsafe float[,] Run(TopographyMethod method, TextureMethod texture, out byte[,] textureOut)
        {
            var stack = new Image3d(Width, Height, Depth, PixelType.Gray8, Image3dBorder.Empty);
            // The pointer writes sit between BeginAccess and EndAccess, the same bracket the reads
            // below use; dataSlices is indexed as slice, line, pixel.
            stack.BeginAccess();
            for (int z = 0; z < Depth; z++)
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        ((byte***)stack.Data.dataSlices)[z][y][x] = Profile(x, z);
            stack.EndAccess();
            var textureImage = new Image3d(Width, Height, 1, PixelType.Gray8, Image3dBorder.Empty);
            var heightImage = new Image3d(Width, Height, 1, PixelType.Gray32Float, Image3dBorder.Empty);

            var primitive = new ConfocalTopoMap3d { StagePositions = Stage, TopographyMethod = method, TextureMethod = texture, ThreadCount = 2 };
            primitive.Execute(new[] { stack }, new[] { textureImage, heightImage });

            var heights = new float[Height, Width];
            textureOut = new byte[Height, Width];
            textureImage.BeginAccess();
            heightImage.BeginAccess();
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    heights[y, x] = ((float***)heightImage.Data.dataSlices)[0][y][x];
                    textureOut[y, x] = ((byte***)textureImage.Data.dataSlices)[0][y][x];
                }
            textureImage.EndAccess();
            heightImage.EndAccess();
            return heights;
        }

        [Fact]
        public void CentroidHeightIsTheStagePositionOfTheFocusAndTextureTheMaximum()
        {
            float[,] heights = Run(TopographyMethod.Centroid, TextureMethod.MaximumProjection, out byte[,] texture);
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    Assert.InRange(heights[y, x], Stage[Peak(x)] - 0.3, Stage[Peak(x)] + 0.3);
                    Assert.Equal(Profile(x, Peak(x)), texture[y, x]);
                }
        }

        [Fact]
        public void MaximumHeightIsTheStagePositionOfTheFocus()
        {
            float[,] heights = Run(TopographyMethod.Maximum, TextureMethod.MaximumProjection, out _);
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    Assert.InRange(heights[y, x], Stage[Peak(x)] - 0.3, Stage[Peak(x)] + 0.3);
        }

        [Fact]
        public void TooFewStagePositionsAreRefused()
        {
            var stack = new Image3d(Width, Height, Depth, PixelType.Gray8, Image3dBorder.Empty);
            var textureImage = new Image3d(Width, Height, 1, PixelType.Gray8, Image3dBorder.Empty);
            var heightImage = new Image3d(Width, Height, 1, PixelType.Gray32Float, Image3dBorder.Empty);
            // Three positions for nine slices; only a throw is checked, so any exception type
            // passes.
            var primitive = new ConfocalTopoMap3d { StagePositions = new double[] { 1, 2, 3 } };
            Assert.ThrowsAny<Exception>(() => primitive.Execute(new[] { stack }, new[] { textureImage, heightImage }));
        }
    }
}
