/*
 * Builds one-slice height images from a formula, runs FitShape3d on them and checks the returned
 * parameters and the heights it writes. Make pairs an unwritten Gray8 texture with a Gray32Float
 * height slice filled from the formula, in the input order texture, heights, and gives a Gray8 and
 * a Gray32Float output slice. Fitted reads a pixel of the second output, where the tests expect
 * the fitted heights.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// FitShape's primitive: a plane and a sphere cap are fitted to a height map, their parameters
    /// are returned and the fitted heights written; a region outside the image is refused unless
    /// it may be corrected.
    /// </summary>
    public class FitShape3dTests
    {
        private const int Width = 12, Height = 9;

        /// <summary>
        /// Each call makes fresh inputs and outputs, so the two fits in a test never share images;
        /// only the height slice carries values.
        /// </summary>
        private static unsafe (Image3d[] Inputs, Image3d[] Outputs) Make(Func<int, int, double> height)
        {
            var texture = new Image3d(Width, Height, 1, PixelType.Gray8, Image3dBorder.Empty);
            var heights = new Image3d(Width, Height, 1, PixelType.Gray32Float, Image3dBorder.Empty);
            heights.BeginAccess();
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    ((float***)heights.Data.dataSlices)[0][y][x] = (float)height(x, y);
            heights.EndAccess();
            var outputs = new[] { new Image3d(Width, Height, 1, PixelType.Gray8, Image3dBorder.Empty), new Image3d(Width, Height, 1, PixelType.Gray32Float, Image3dBorder.Empty) };
            return (new[] { texture, heights }, outputs);
        }

        /// <summary>
        /// Indexing is [slice][row][column], so x is the column and y the row of slice 0.
        /// </summary>
        private static unsafe float Fitted(Image3d output, int x, int y)
        {
            output.BeginAccess();
            float value = ((float***)output.Data.dataSlices)[0][y][x];
            output.EndAccess();
            return value;
        }

        [Fact]
        public void APlaneAndASphereCapAreFitted()
        {
            // The parameters come back as x slope, y slope and offset; the data is exact, so four
            // decimals are required. At (7, 2) the fit must give 3.5 - 0.5 + 3 = 6.
            var plane = Make((x, y) => (0.5 * x) - (0.25 * y) + 3);
            var fitPlane = new FitShape3d { FittingShape = FittingShape.Plane };
            fitPlane.Execute(plane.Inputs, plane.Outputs);
            Assert.Equal(0.5, fitPlane.FittingParams[0, 0], 4);
            Assert.Equal(-0.25, fitPlane.FittingParams[0, 1], 4);
            Assert.Equal(3, fitPlane.FittingParams[0, 2], 4);
            Assert.Equal(0.5 * 7 - 0.25 * 2 + 3, Fitted(plane.Outputs[1], 7, 2), 3);

            // Upper cap of a sphere centred at (5, 4, -15) with radius 20; the farthest grid
            // point, (11, 8), is at squared distance 52 below 400, so every root is real. The
            // parameters come back as centre x, y, z and radius; at (6, 6) the expected height is
            // -15 + sqrt(395).
            var sphere = Make((x, y) => -15 + Math.Sqrt(400 - ((x - 5.0) * (x - 5.0)) - ((y - 4.0) * (y - 4.0))));
            var fitSphere = new FitShape3d { FittingShape = FittingShape.Sphere };
            fitSphere.Execute(sphere.Inputs, sphere.Outputs);
            Assert.Equal(5, fitSphere.FittingParams[0, 0], 2);
            Assert.Equal(4, fitSphere.FittingParams[0, 1], 2);
            Assert.Equal(-15, fitSphere.FittingParams[0, 2], 2);
            Assert.Equal(20, fitSphere.FittingParams[0, 3], 2);
            Assert.Equal(-15 + Math.Sqrt(400 - 1 - 4), Fitted(sphere.Outputs[1], 6, 6), 2);
        }

        [Fact]
        public void ARegionOutsideTheImageIsRefusedUnlessCorrected()
        {
            var plane = Make((x, y) => x + y);
            // The rectangle reaches column 15 and row 13, past the 12 x 9 image; on the plane x +
            // y any part inside the image still gives the x slope 1.
            var outside = new Int32Rect(6, 4, 10, 10);
            Assert.ThrowsAny<ArgumentException>(() => new FitShape3d { FittingShape = FittingShape.Plane, RoiRect = outside }.Execute(plane.Inputs, plane.Outputs));

            var corrected = new FitShape3d { FittingShape = FittingShape.Plane, RoiRect = outside, CorrectRoi = true };
            corrected.Execute(plane.Inputs, plane.Outputs);
            Assert.Equal(1, corrected.FittingParams[0, 0], 4);
        }
    }
}
