using Xunit;
using Zenlelio.Micro.Metadata;

namespace Tests.Core005
{
    /// <summary>
    /// A node made without bounds is cloned with its bounds, as any other node.
    /// </summary>
    public class ImageMetadataNodeTests
    {
        [Fact]
        public void ANodeWhoseBoundsWereNeverReadIsCloned()
        {
            var node = new ImageMetadataNode();

            var clone = node.Clone();

            Assert.True(clone.Bounds.Matches(node.Bounds));
        }
    }
}
