/*
 * Each test instance creates a new temporary folder, and Dispose deletes it with its contents. The
 * test writes a minimal XML file named with the document's default extension and asks a new
 * document whether it can open it.
 */
using System;
using System.IO;
using CyriTix.ViewModels;
using Xunit;

namespace Tests.ViewModels
{
    /// <summary>
    /// An XML-serializable document opens the files it saves, which carry its own file extension.
    /// </summary>
    public class XmlSerializableDocumentTests : IDisposable
    {
        /// <summary>
        /// A GUID name keeps the folders of separate test instances apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public XmlSerializableDocumentTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void CanOpenAFileWithTheDocumentsOwnExtension()
        {
            string fileName = Path.Combine(folder, "layers" + GraphicLayerCollectionDocument.DefaultFileExtension);
            File.WriteAllText(fileName, "<GraphicLayerCollection />");

            Assert.True(new GraphicLayerCollectionDocument().CanOpen(fileName));
        }
    }
}
