using CyriTix;
using Xunit;

namespace Tests.Core005
{
    /// <summary>
    /// The documents of a split view: closing the active one activates the one before it.
    /// </summary>
    public class ArrangedDocumentCollectionTests
    {
        [Fact]
        public void RemovingTheActiveDocumentActivatesTheOneBeforeIt()
        {
            var collection = new ArrangedDocumentCollection();
            var first = new ArrangedDocument(new ImageDocument(), 0, 0, true);
            var second = new ArrangedDocument(new ImageDocument(), 0, 1, true);
            var third = new ArrangedDocument(new ImageDocument(), 0, 2, true);
            collection.Add(first);
            collection.Add(second);
            collection.Add(third);
            collection.ActiveArrangedDocument = second;

            collection.Remove(second);

            Assert.Same(first, collection.ActiveArrangedDocument);
        }
    }
}
