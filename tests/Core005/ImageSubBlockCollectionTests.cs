using CyriTix;
using Xunit;
using Zenlelio.Micro;

namespace Tests.Core005
{
    /// <summary>
    /// Removing an index range of one dimension from a collection of sub blocks.
    /// </summary>
    public class ImageSubBlockCollectionTests
    {
        [Fact]
        public void BlocksWithoutTheDimensionAreKeptWhenARangeIsRemoved()
        {
            var plain = new ImageSubBlock(PixelType.Gray8, 2, 2);
            var channel1 = new ImageSubBlock(PixelType.Gray8, 2, 2);
            channel1.Bounds.SetStart(ImageDimension.C, 1);
            channel1.Bounds.SetSize(ImageDimension.C, 1);
            var blocks = new ImageSubBlockCollection { plain, channel1 };

            blocks.RemoveItems(ImageDimension.C, 1, 1);

            Assert.Same(plain, Assert.Single(blocks));
        }
    }
}
