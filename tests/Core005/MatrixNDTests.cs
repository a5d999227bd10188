using Xunit;
using Zenlelio.Micro.Algorithm;

namespace Tests.Core005
{
    /// <summary>
    /// A matrix is never equal to null.
    /// </summary>
    public class MatrixNDTests
    {
        [Fact]
        public void MatrixIsNotEqualToNull()
        {
            MatrixND matrix = new MatrixND(2);

            Assert.False(matrix == null);
            Assert.False(matrix.Equals((object)null));
        }
    }
}
