using Xunit;
using Zenlelio.Micro.Algorithm;

namespace Tests.Core005
{
    /// <summary>
    /// The tuple count of a cross product is counted in the range of its long result.
    /// </summary>
    public class CrossProductTests
    {
        [Fact]
        public void ThreeSetsOfTwoThousandGiveEightBillionTuples()
        {
            var sets = new[] { new int[2000], new int[2000], new int[2000] };

            Assert.Equal(8000000000L, new CrossProduct<int>(sets).Count);
        }
    }
}
