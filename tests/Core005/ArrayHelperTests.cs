using Xunit;
using Zenlelio.Micro.Utilities;

namespace Tests.Core005
{
    /// <summary>
    /// A pinned operation covers exactly the bytes of the array in memory.
    /// </summary>
    public class ArrayHelperTests
    {
        [Fact]
        public void BoolArrayIsPassedWithItsSizeInMemory()
        {
            int bytes = 0;

            ArrayHelper.DoPinnedOperation(new bool[8], 0, (parameter, buffer, size) => bytes += size, null);

            Assert.Equal(8, bytes);
        }
    }
}
