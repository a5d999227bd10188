using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Metadata;

namespace Tests.Core005
{
    /// <summary>
    /// Loading the tracks again keeps only the other elements of the new document.
    /// </summary>
    public class DimensionTrackMetadataCollectionTests
    {
        [Fact]
        public void ASecondLoadDropsTheOtherElementsOfTheFirst()
        {
            var tracks = new DimensionTrackMetadataCollection();
            tracks.LoadFromXml(XStorage.Parse("<Tracks><Note>first</Note></Tracks>"));
            tracks.LoadFromXml(XStorage.Parse("<Tracks />"));

            var saved = new XStorage("Tracks");
            tracks.SaveToXml(saved);

            Assert.DoesNotContain("Note", saved.Xml);
        }
    }
}
