using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Components;

namespace Tests.Processing
{
    /// <summary>
    /// SetGlobalOffset places the transformed tiles into an output subset that starts elsewhere.
    /// </summary>
    public class BoundsTransformTests
    {
        [Fact]
        public void SetGlobalOffsetLeavesTheCallersOutputBoundsAsTheyWere()
        {
            var output = new SubsetBounds(200, 0, 4, 2);
            var transform = new BoundsTransform(ThirdProcessingDimension.None);

            transform.SetGlobalOffset(new SubsetBounds(10, 0, 4, 2), output);
            Assert.Equal(200, output.StartX);

            // A later change of the caller's bounds does not move the transform.
            output.StartX = 300;
            Assert.Equal(200, transform.Transform(new SubsetBounds(10, 0, 4, 2)).StartX);
        }
    }
}
