using Xunit;
using Zenlelio.Micro.Acquisition;

namespace Tests.Acquisition
{
    /// <summary>
    /// The z-stack interval that a range and a slice count give.
    /// </summary>
    public class ZStackCalculationsTests
    {
        [Fact]
        public void SixSlicesOverARangeOfPointSevenArePointFourteenApart()
        {
            Assert.Equal(0.14, ZStackCalculations.GetInterval(0.7, 6));
        }
    }
}
