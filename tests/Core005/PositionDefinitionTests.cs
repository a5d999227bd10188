using Xunit;
using Zenlelio.Micro.Metadata;

namespace Tests.Core005
{
    /// <summary>
    /// Increasing but unevenly spaced positions are kept as given, not replaced by a fitted
    /// interval.
    /// </summary>
    public class PositionDefinitionTests
    {
        [Fact]
        public void UnevenlySpacedPositionsAreKept()
        {
            var positions = new PositionDefinition();
            positions.SetListTryToCompact(new[] { 0.0, 1.0, 3.0 });

            Assert.Equal(3.0, positions.GetValue(2));
        }
    }
}
