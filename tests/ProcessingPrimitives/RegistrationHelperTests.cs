using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// The pyramid levels a rigid registration may use: a 2D registration (no third dimension, as the
    /// z-stack alignment of the extended focus runs it) counts the plane's X and Y only.
    /// </summary>
    public class RegistrationHelperTests
    {
        [Fact]
        public void PlaneOfTwoDimensionalRegistrationGetsItsPyramidLevels()
        {
            int[] levels = RegistrationHelper.GetMaxLevelGivenRam(new SubsetBounds(0, 0, 128, 96), ImageDimension.None);

            // 96 halves to 48, 24, 12, 6: four levels
            Assert.Equal(4, levels[1]);
        }
    }
}
