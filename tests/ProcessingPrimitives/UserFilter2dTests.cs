/*
 * Runs one Bgr24 pixel through a 1 x 1 identity kernel with Factor 2 on the compiled path. Each
 * component is doubled: 200 becomes 400 and is clamped to 255, while 50 and 10 become 100 and 20
 * unchanged. This shows that the clamping of one channel does not reach the others.
 */
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// UserFilter2d's compiled kernel clamps each colour component of a pixel on its own.
    /// </summary>
    public class UserFilter2dTests
    {
        [Fact]
        public unsafe void AnOverflowingComponentIsClampedAlone()
        {
            var input = new Image2d(1, 1, PixelType.Bgr24);
            var output = new Image2d(1, 1, PixelType.Bgr24);
            input.BeginAccess();
            byte* pixel = ((byte**)input.Data.dataLines)[0];
            pixel[0] = 200;
            pixel[1] = 50;
            pixel[2] = 10;
            input.EndAccess();

            // The kernel { { 1 } } leaves the pixel as it is, so Factor 2 alone makes the change.
            new UserFilter2d { KernelMatrix = new float[,] { { 1 } }, Factor = 2, OptimizedCode = true }.Execute(input, output);

            output.BeginAccess();
            byte* result = ((byte**)output.Data.dataLines)[0];
            Assert.Equal(new byte[] { 255, 100, 20 }, new[] { result[0], result[1], result[2] });
            output.EndAccess();
        }
    }
}
