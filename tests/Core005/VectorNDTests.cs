using Xunit;
using Zenlelio.Micro.Algorithm;

namespace Tests.Core005
{
    /// <summary>
    /// A vector is never equal to null.
    /// </summary>
    public class VectorNDTests
    {
        [Fact]
        public void VectorIsNotEqualToNull()
        {
            VectorND vector = new VectorND(3);

            Assert.False(vector == null);
            Assert.False(vector.Equals((object)null));
        }
    }
}
