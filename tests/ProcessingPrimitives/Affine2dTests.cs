using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// Affine2d as Denoise uses it: the matrix scaled by 0.5 maps each output pixel to half its
    /// coordinates in the input, so a plane of half size is enlarged to full size.
    /// </summary>
    public class Affine2dTests
    {
        private static unsafe Image2d Fill(int width, int height, System.Func<int, int, float> value)
        {
            var image = new Image2d(width, height, PixelType.Gray32Float);
            image.BeginAccess();
            for (int y = 0; y < height; y++)
            {
                float* line = ((float**)image.Data.dataLines)[y];
                for (int x = 0; x < width; x++)
                {
                    line[x] = value(x, y);
                }
            }

            image.EndAccess();
            return image;
        }

        [Fact]
        public void HalfScaleMatrixEnlargesAPlaneByNearestNeighbour()
        {
            var input = Fill(4, 4, (x, y) => 10 * x + y);
            var output = new Image2d(8, 8, PixelType.Gray32Float);
            new Affine2d { Matrix = new Matrix(3, 4, true) * 0.5, Interpolation = Interpolation.NearestNeighbour }.Execute(input, output);

            Assert.Equal(0, output.GetPixel(0, 0));
            Assert.Equal(11, output.GetPixel(2, 2));
            Assert.Equal(32, output.GetPixel(6, 4));
            // the last column lies on the border of the input's last pixel, not outside it
            Assert.Equal(33, output.GetPixel(7, 7));
        }

        [Fact]
        public void LinearInterpolationAveragesTheNeighboursBetweenTwoPixels()
        {
            var input = Fill(4, 4, (x, y) => 10 * x);
            var output = new Image2d(8, 8, PixelType.Gray32Float);
            new Affine2d { Matrix = new Matrix(3, 4, true) * 0.5, Interpolation = Interpolation.Linear }.Execute(input, output);

            Assert.Equal(5, output.GetPixel(1, 2));
            Assert.Equal(20, output.GetPixel(4, 2));
        }
    }
}
