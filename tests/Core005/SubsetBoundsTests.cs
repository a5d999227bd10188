/*
 * Freezes bounds with M set, clones them with true, and checks that the clone has no valid M but
 * keeps SizeX 4.
 */
using CyriTix;
using Xunit;

namespace Tests.Core005
{
    public class SubsetBoundsTests
    {
        [Fact]
        public void AFrozenBoundsClonesWithoutM()
        {
            var bounds = new SubsetBounds(0, 0, 4, 2) { StartM = 3, SizeM = 2 };
            bounds.Freeze();

            var copy = bounds.Clone(true);

            Assert.False(copy.ValidM);
            Assert.Equal(4, copy.SizeX);
        }
    }
}
