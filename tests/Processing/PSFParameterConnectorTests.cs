/*
 * Feeds small XML PSF stores to PSFParameterConnector over a freshly initialized 4 × 4 Gray8
 * document, then checks what lands in the processing metadata or in the connector's constraints.
 */
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;

namespace Tests.Processing
{
    /// <summary>
    /// PSFParameterConnector loads a PSF store into a PSF document's processing metadata.
    /// </summary>
    public class PSFParameterConnectorTests
    {
        [Fact]
        public void AStoreWithoutImmersionIndicesLoadsItsEmbeddingIndex()
        {
            var document = new ImageDocument();
            document.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, 4, 4));
            // Only this test sets the PSF subtype before loading; the second test loads into a
            // document without it.
            document.DocumentSubType = "PSF";

            new PSFParameterConnector(document).LoadFromXml(
                XStorage.Parse("<PSF><EmbeddingRefractiveIndex>1.33</EmbeddingRefractiveIndex></PSF>"));

            // The store holds only an embedding index, with no immersion indices, yet that index
            // must still be loaded.
            Assert.Equal(1.33, document.Metadata.Information.Processing.PSF.EmbeddingIndex.Value, 6);
        }

        [Fact]
        public void LoadingChannelsWithoutAnInitialStoreKeepsTheCallersTolerances()
        {
            var document = new ImageDocument();
            document.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, 4, 4));
            var tolerances = new XPersistableComparer.ConstrainingElements();
            // The tolerances are passed to the constructor, and no initial store is given.
            var connector = new PSFParameterConnector(document, tolerances);

            connector.LoadFromXml(XStorage.Parse("<PSF><Channels><c0 /></Channels></PSF>"));

            // Assert.Same checks identity, so a load that replaced the tolerances with an equal
            // copy would also fail.
            Assert.Same(tolerances, connector.Constraints);
        }
    }
}
