using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Analyzing.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// Sequence3d runs its steps one after the other and leaves the last step's result in Output.
    /// </summary>
    public class Sequence3dTests
    {
        /// <summary>
        /// A step that writes each voxel of its input plus one.
        /// </summary>
        private sealed class AddOne3d : ImageProcessingPrimitive3d1In1Out
        {
            public override bool SupportsInputPixelType(PixelType pixelType)
            {
                return true;
            }

            public override void Execute()
            {
                for (int z = 0; z < Input.Depth; z++)
                    for (int y = 0; y < Input.Height; y++)
                        for (int x = 0; x < Input.Width; x++)
                            Output.SetValue(x, y, z, Input.GetValueInt(x, y, z) + 1);
            }
        }

        [Fact]
        public void TwoStepsWriteTheirResultToOutput()
        {
            var input = new Image3d(4, 3, 2, PixelType.Gray8, Image3dBorder.Empty);
            input.Clear(10);
            var output = new Image3d(4, 3, 2, PixelType.Gray8, Image3dBorder.Empty);
            output.Clear(0);
            var steps = new ImageProcessingPrimitive3d1In1OutCollection { new AddOne3d(), new AddOne3d() };

            new Sequence3d(input, output, steps).Execute();

            Assert.Equal(12, output.GetValueInt(0, 0, 0));
            Assert.Equal(12, output.GetValueInt(3, 2, 1));
        }
    }
}
