/*
 * Runs LocalMaxOrMin3d with KernelSize 1, a 3 x 3 window, on a single 3 x 3 slice and checks the
 * centre result, the only pixel whose whole window lies in the written values. Run writes the nine
 * values row-major into the input and reads nine results back from the output.
 */
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// LocalMaxOrMin3d: the minimum or maximum within the (2k+1) square around each pixel of a slice.
    /// </summary>
    public class LocalMaxOrMinTests
    {
        private static unsafe float[] Run(LocalMaxOrMin3d.LocalMinOrMaxMode mode, params float[] values)
        {
            // The input has a one-pixel border in x and y and none in z; its border pixels are not
            // written here.
            var input = new Image3d(3, 3, 1, PixelType.Gray32Float, new Image3dBorder(1, 1, 0, 1, 1, 0, BorderMode.Repeat));
            var output = new Image3d(3, 3, 1, PixelType.Gray32Float, Image3dBorder.Empty);
            input.BeginAccess();
            // values[i] goes to row i / 3, column i % 3, so values[4] is the centre.
            for (int i = 0; i < 9; i++)
            {
                ((float***)input.Data.dataSlices)[0][i / 3][i % 3] = values[i];
            }

            input.EndAccess();
            var primitive = new LocalMaxOrMin3d { Input = input, Output = output, KernelSize = 1, MinimumOrMaximumMode = mode, Start = 0, Size = 1 };
            primitive.Execute();

            var result = new float[9];
            output.BeginAccess();
            for (int i = 0; i < 9; i++)
            {
                result[i] = ((float***)output.Data.dataSlices)[0][i / 3][i % 3];
            }

            output.EndAccess();
            return result;
        }

        [Fact]
        public void TheCentrePixelTakesTheMaximumOrMinimumOfItsWholeWindow()
        {
            // Only the centre: the border that the processing framework fills is left raw here.
            float[] max = Run(LocalMaxOrMin3d.LocalMinOrMaxMode.Maximum, 1, 2, 3, 4, 0, 5, 6, 7, 8);
            // The centre's window covers all nine values, so its maximum is 8 from the corner,
            // although the centre itself holds 0.
            Assert.Equal(8f, max[4]);

            float[] min = Run(LocalMaxOrMin3d.LocalMinOrMaxMode.Minimum, 5, 6, 7, 8, 9, 4, 3, 2, 9);
            // The minimum 2 comes from row 2, column 1, while the centre holds 9.
            Assert.Equal(2f, min[4]);
        }
    }
}
