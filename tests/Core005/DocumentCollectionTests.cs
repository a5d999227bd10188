using System;
using System.IO;
using CyriTix;
using Xunit;
using Zenlelio.Micro.Document;

namespace Tests.Core005
{
    /// <summary>
    /// A collection that creates no documents opens nothing and stays empty.
    /// </summary>
    public class DocumentCollectionTests
    {
        [Fact]
        public void OpenWithoutCreatedItemAddsNothing()
        {
            var documents = new DocumentCollection<ImageDocument>();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".czi");

            Assert.Null(documents.Open(path));
            Assert.Empty(documents);
        }
    }
}
