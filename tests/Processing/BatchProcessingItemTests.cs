/*
 * Checks that a batch item built on a file no document type opens ends with no input and reports
 * itself invalid. The constructor gives each test a fresh temporary folder and a configured
 * service container, and Dispose clears the container and deletes the folder.
 */
using System;
using System.IO;
using Tests.Codecs;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing.ViewModels;

namespace Tests.Processing
{
    /// <summary>
    /// A batch item loads its input file on first use, and marks itself invalid where the file gives no document.
    /// </summary>
    public class BatchProcessingItemTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance gives every test its own folder, so runs never share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public BatchProcessingItemTests()
        {
            Directory.CreateDirectory(folder);
            // Registers the services through the codec tests' helper; Dispose clears them again,
            // so each test starts from the same provider.
            OmeTiffImageCodecTests.SetTheServiceContainer();
        }

        public void Dispose()
        {
            ApplicationServiceProvider.ClearServiceProvider();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AFileOfATypeThatNoDocumentOpensMakesTheItemInvalid()
        {
            string path = Path.Combine(folder, "notes.xyz");
            File.WriteAllText(path, "not an image");

            using (var item = new BatchProcessingItem(path, string.Empty, "ImageCalculatorViewModel"))
            {
                Assert.Null(item.Input);
                Assert.False(item.IsValid);
            }
        }
    }
}
