using System;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// EdfFilter's wavelet method runs ContentFusion, which runs TopoMap3d in MapTopography mode
    /// with the default fusion method (Wavelets; the function itself holds WPF metadata types that
    /// Mono can't load): each region of the fused image comes from the slice in focus there.
    /// </summary>
    public class ContentFusionPrimitiveTests
    {
        private const int Width = 24, Height = 10, Depth = 5;

        private static byte Sharp(int x, int y, int z)
        {
            bool left = x < Width / 2;
            bool white = ((x + y) & 1) == 0;
            if (z == 1 && left) return (byte)(white ? 200 : 20);
            if (z == 3 && !left) return (byte)(white ? 250 : 60);
            return 100;
        }

        [Fact]
        public unsafe void FusionTakesEachRegionFromItsInFocusSlice()
        {
            var stack = new Image3d(Width, Height, Depth, PixelType.Gray8, Image3dBorder.Empty);
            stack.BeginAccess();
            for (int z = 0; z < Depth; z++)
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        ((byte***)stack.Data.dataSlices)[z][y][x] = Sharp(x, y, z);
            stack.EndAccess();
            var fused = new Image3d(Width, Height, 1, PixelType.Gray8, Image3dBorder.Empty);

            var primitive = new TopoMap3d { Pass = TopoMapExecutionMode.MapTopography };
            Assert.Equal(TopoMapAlgorithm.Wavelets, primitive.TopoMapMethod);
            primitive.Execute(new[] { stack }, new[] { fused });

            fused.BeginAccess();
            try
            {
                for (int y = 1; y < Height - 1; y++)
                    for (int x = 1; x < Width - 1; x++)
                    {
                        if (Math.Abs(x - Width / 2) < 2) continue;   // the seam
                        int z = x < Width / 2 ? 1 : 3;
                        Assert.Equal(Sharp(x, y, z), ((byte***)fused.Data.dataSlices)[0][y][x]);
                    }
            }
            finally { fused.EndAccess(); }
        }
    }
}
