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

        /// <summary>
        /// A file the document factory creates no document for (here one that doesn't exist) adds no entry.
        /// </summary>
        [Fact]
        public void OpenDocumentWithoutCreatedDocumentAddsNothing()
        {
            // The application context reads the WPF application object (PresentationFramework's stand-in here).
            Type applicationType = Type.GetType("System.Windows.Application, PresentationFramework", true);
            if (applicationType.GetProperty("Current").GetValue(null) == null)
                Activator.CreateInstance(applicationType);
            var documents = new DocumentCollection();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".czi");

            Assert.Null(documents.OpenDocument(path));
            Assert.Empty(documents);
        }
    }
}
