using CyriTix.Controls;
using Xunit;

namespace Tests.Analyzing
{
    /// <summary>
    /// The topography profile converts millimetre widths to inches with 2.54 cm per inch.
    /// </summary>
    public class TopoUnitsConverterTests
    {
        [Fact]
        public void TwentyFivePointFourMillimetresAreOneInch()
        {
            Assert.Equal(1.0, TopoUnitsConverter.ConvertResult(25.4, 0, 9), 9);
        }
    }
}
