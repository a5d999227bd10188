using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Metadata;

namespace Tests.Core005
{
    /// <summary>
    /// A node made without bounds is cloned with its bounds, as any other node; a node saved back
    /// into the storage it was loaded from keeps no scaling it no longer has.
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

        [Fact]
        public void ClearedScalingSavedBackIntoItsStorageIsGone()
        {
            var node = new ImageMetadataNode();
            node.Scaling["X"] = new DistanceUnitItem(1e-6);
            var st = new XStorage("MetadataNode");
            node.SaveToXml(st);
            var loaded = new ImageMetadataNode();
            loaded.LoadFromXml(st);

            loaded.Scaling.Items.Clear();
            loaded.SaveToXml(st);

            Assert.False(st.HasElement("Scaling"));
        }
    }
}
