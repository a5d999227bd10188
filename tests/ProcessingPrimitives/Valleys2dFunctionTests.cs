using CyriTix;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.ProcessingPrimitives
{
    /// <summary>
    /// Valleys2dFunction smooths and extracts valleys with float-only primitives, so it runs on
    /// Gray32Float input alone.
    /// </summary>
    public class Valleys2dFunctionTests
    {
        [Fact]
        public void OnlyFloatInputIsReportedAsSupported()
        {
            var valleys = new Valleys2dFunction();

            Assert.True(valleys.SupportsInputPixelType(PixelType.Gray32Float));
            Assert.False(valleys.SupportsInputPixelType(PixelType.Gray8));
            Assert.False(valleys.SupportsInputPixelType(PixelType.Gray16));
        }
    }
}
