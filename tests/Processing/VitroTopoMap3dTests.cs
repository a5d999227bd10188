using System;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// VitroTopography's primitive: every row of the height map gets the height at which the
    /// widefield profile of its pixel is in focus (relative to the lowest plane), and the
    /// mapped texture is the widefield value of the plane the composite stack marks.
    /// </summary>
    public class VitroTopoMap3dTests
    {
        private const int Width = 6, Height = 5, Depth = 9;

        // Plane where pixel (x, y) is in focus: 3 on the left half, 5 on the right.
        private static int Peak(int x) => x < Width / 2 ? 3 : 5;

        private static byte Profile(int x, int z)
        {
            int d = z - Peak(x);
            return (byte)(200 * Math.Exp(-0.5 * d * d));
        }

        [Fact]
        public unsafe void EveryRowGetsTheFocusHeightAndTheMarkedTexture()
        {
            var widefield = new Image3d(Width, Height, Depth, PixelType.Gray8, Image3dBorder.Empty);
            var composite = new Image3d(Width, Height, Depth, PixelType.Gray8, Image3dBorder.Empty);
            widefield.BeginAccess();
            composite.BeginAccess();
            for (int z = 0; z < Depth; z++)
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                    {
                        ((byte***)widefield.Data.dataSlices)[z][y][x] = Profile(x, z);
                        ((byte***)composite.Data.dataSlices)[z][y][x] = (byte)(z == Peak(x) ? 255 : 0);
                    }
            widefield.EndAccess();
            composite.EndAccess();
            var textureImage = new Image3d(Width, Height, 1, PixelType.Gray8, Image3dBorder.Empty);
            var heightImage = new Image3d(Width, Height, 1, PixelType.Gray32Float, Image3dBorder.Empty);

            // Plane depths 20.0, 20.5 ... 24.0: heights are counted from 20.
            var info = new VitroTopography.HeightInfo[Depth];
            for (int z = 0; z < Depth; z++)
                info[z] = new VitroTopography.HeightInfo(z, z, 1, 20 + (0.5 * z));

            var primitive = new VitroTopoMap3d
            {
                Info = info,
                TopographyMethod = TopographyMethod.Centroid,
                TextureMethod = TextureMethod.MaximumProjection,
            };
            primitive.Execute(new[] { widefield, composite }, new[] { textureImage, heightImage });

            textureImage.BeginAccess();
            heightImage.BeginAccess();
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                {
                    Assert.InRange(((float***)heightImage.Data.dataSlices)[0][y][x], (0.5 * Peak(x)) - 0.15, (0.5 * Peak(x)) + 0.15);
                    Assert.Equal(Profile(x, Peak(x)), ((byte***)textureImage.Data.dataSlices)[0][y][x]);
                }
            textureImage.EndAccess();
            heightImage.EndAccess();
        }
    }
}
