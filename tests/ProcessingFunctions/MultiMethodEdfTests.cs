using System.Linq;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The extended focus function's stack-aligned method (the slide scanner's fluorescence default):
    /// it can be selected, and then shows the settings of an extended depth of focus that aligns the
    /// stack first.
    /// </summary>
    public class MultiMethodEdfTests
    {
        [Fact]
        public void StackAlignmentSelectsTheEdfOfTheAlignedStack()
        {
            using (var edf = new MultiMethodEdf())
            {
                edf.FusionMethod = ExtendedFocusMethod.StackAlignment;

                var properties = edf.GetFunctionProperties();
                Assert.Equal(ExtendedFocusMethod.StackAlignment, edf.FusionMethod);
                Assert.Equal(AlignmentQuality.High, properties.Single(p => p.Name == "EDFZStackAlignment").Value);
                Assert.Equal(7, properties.Single(p => p.Name == "EDFLengthScale").Value);
            }
        }
    }
}
