using System;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// The computing steps of ExtendedDepthOfFocus, run through its primitives (the function
    /// itself holds WPF metadata types that Mono can't load): on a synthetic z-stack the merit
    /// (peak-to-valley contrast), the height map (slice of largest merit) and the texture mapping
    /// take each region from the slice that is in focus there; the height-map interpolation fills
    /// bad pixels from good neighbours; the registration step that ZStackAlignment iterates moves a
    /// shifted image towards the reference.
    /// </summary>
    public class ExtendedDepthOfFocusTests
    {
        private const int Width = 24, Height = 10, Depth = 5;

        private static byte Sharp(int x, int y, int z)
        {
            bool left = x < Width / 2;
            bool white = ((x + y) & 1) == 0;
            if (z == 1 && left) return (byte)(white ? 200 : 20);
            if (z == 3 && !left) return (byte)(white ? 250 : 60);
            return 100;   // out of focus: flat
        }

        private static unsafe Image3d Stack(Image3dBorder border)
        {
            var image = new Image3d(Width, Height, Depth, PixelType.Gray8, border);
            image.BeginAccess();
            for (int z = 0; z < Depth; z++)
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        ((byte***)image.Data.dataSlices)[z][y][x] = Sharp(x, y, z);
            image.EndAccess();
            return image;
        }

        private static unsafe T Read<T>(Image3d image, Func<IntPtr, T> read)
        {
            image.BeginAccess();
            try { return read((IntPtr)image.Data.dataSlices); }
            finally { image.EndAccess(); }
        }

        [Fact]
        public unsafe void HeightMapAndTextureTakeEachRegionFromItsInFocusSlice()
        {
            var meritPrimitive = new PeakToValleyContrast3d { KernelSize = 1, Start = 0, Size = Depth };
            var stack = Stack(meritPrimitive.GetBorder3d());
            var merit = new Image3d(Width, Height, Depth, PixelType.Gray32Float, Image3dBorder.Empty);
            meritPrimitive.Execute(stack, merit);

            var heights = new Image3d(Width, Height, 1, PixelType.Gray16, Image3dBorder.Empty);
            var best = new Image3d(Width, Height, 1, PixelType.Gray16, Image3dBorder.Empty);
            new MaxContrastHeightmap3d { Start = 0, Size = Depth, ViewDirection = ViewDirection.Frontal }.Execute(merit, heights, best);

            var heightMap = new Image3d(Width, Height, 1, PixelType.Gray32Float, Image3dBorder.Empty);
            heights.BeginAccess();
            heightMap.BeginAccess();
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    ((float***)heightMap.Data.dataSlices)[0][y][x] = ((ushort***)heights.Data.dataSlices)[0][y][x];
            heights.EndAccess();
            heightMap.EndAccess();

            var texture = new Image3d(Width, Height, 1, PixelType.Gray8, Image3dBorder.Empty);
            new HeightTextureMapping2d().Execute(Stack(Image3dBorder.Empty), heightMap, texture);

            for (int y = 1; y < Height - 1; y++)
                for (int x = 1; x < Width - 1; x++)
                {
                    if (Math.Abs(x - Width / 2) < 2) continue;   // the seam between the regions
                    int z = x < Width / 2 ? 1 : 3;
                    Assert.Equal(z, Read(heights, p => (int)((ushort***)p)[0][y][x]));
                    Assert.Equal(Sharp(x, y, z), Read(texture, p => ((byte***)p)[0][y][x]));
                }
        }

        private static unsafe Image2d Plane(int width, int height, Func<int, int, float> value, int border = 0)
        {
            var image = new Image2d(width, height, PixelType.Gray32Float, border == 0 ? Image2dBorder.Empty : new Image2dBorder(border, BorderMode.Repeat));
            image.BeginAccess();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    ((float**)image.Data.dataLines)[y][x] = value(x, y);
            image.EndAccess();
            return image;
        }

        private static unsafe Image2d Mask(int width, int height)
        {
            var image = new Image2d(width, height, PixelType.Gray8);
            image.BeginAccess();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    ((byte**)image.Data.dataLines)[y][x] = 1;
            image.EndAccess();
            return image;
        }

        private static unsafe float At(Image2d image, int x, int y)
        {
            image.BeginAccess();
            try { return ((float**)image.Data.dataLines)[y][x]; }
            finally { image.EndAccess(); }
        }

        [Fact]
        public void InterpolationFillsBadPixelsFromGoodNeighboursOnly()
        {
            // Heights 2 everywhere, 9 at a bad pixel (quality 0.1); a 3 x 3 bad block further right
            // has no good neighbour at its centre.
            Func<int, int, bool> bad = (x, y) => (x == 2 && y == 2) || (x >= 6 && x <= 8 && y >= 1 && y <= 3);
            var height = Plane(10, 5, (x, y) => bad(x, y) ? 9 : 2, 1);
            var quality = Plane(10, 5, (x, y) => bad(x, y) ? 0.1f : 1f, 1);
            var output = Plane(10, 5, (x, y) => 0);
            var output2 = Plane(10, 5, (x, y) => 0);
            var primitive = new HeightmapInterpolation2d { BadContrastThreshold = 0.5 };
            primitive.Execute(height, quality, output, output2);

            Assert.Equal(2f, At(output, 2, 2), 3);       // filled from its neighbours
            Assert.Equal(0.5f, At(output2, 2, 2), 3);    // now counts as good
            Assert.Equal(2f, At(output, 6, 1), 3);       // block edge: has good neighbours
            Assert.Equal(-1f, At(output, 7, 2), 3);      // block centre: left for the next pass
            Assert.True(primitive.MorePixelsForInterpolation);
            Assert.Equal(2f, At(output, 0, 0), 3);       // good pixels pass unchanged
        }

        [Fact]
        public void RegistrationStepMovesAShiftedImageTowardsTheReference()
        {
            // A smooth blob; the moving image is the blob moved by +0.6 pixels along x. The step
            // (Hessian^-1 * gradient) for the translation must be about +0.6 in x and 0 in y.
            Func<double, double, float> blob = (x, y) => (float)(100 * Math.Exp(-((x - 12) * (x - 12) + (y - 10) * (y - 10)) / 18.0));
            var reference = Plane(24, 20, (x, y) => blob(x, y), 1);
            var moving = Plane(24, 20, (x, y) => blob(x - 0.6, y));
            var mask1 = Mask(24, 20);
            var mask2 = Mask(24, 20);
            var gradient = new Image2d(24, 20, PixelType.Gray32Float);
            var registration = new Registration2d { ExecuteSite = new NoProgressExecuteSite(null), CreateGradients = true, Origin = new Vector(3), ExpGamma = 1, MeritKind = EvaluationKind.Skew };
            registration.Execute(new[] { reference, moving, mask1, mask2 }, new[] { gradient });

            Assert.Equal(24 * 20, registration.Norm);
            var h = new Matrix(2, 2);
            h[0, 0] = registration.Hessian[0, 0]; h[0, 1] = registration.Hessian[0, 1];
            h[1, 0] = registration.Hessian[1, 0]; h[1, 1] = registration.Hessian[1, 1];
            var inverse = Matrix.Inverse(h);
            double dx = inverse[0, 0] * registration.Gradient[0] + inverse[0, 1] * registration.Gradient[1];
            double dy = inverse[1, 0] * registration.Gradient[0] + inverse[1, 1] * registration.Gradient[1];
            Assert.InRange(dx, 0.45, 0.75);
            Assert.InRange(dy, -0.05, 0.05);
        }
    }
}
