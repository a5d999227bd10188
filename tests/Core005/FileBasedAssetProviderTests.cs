/*
 * Creates a temporary folder holding one file, asks a file-based asset provider to move that asset
 * onto the same name, and checks that the file keeps its content.
 */
using System;
using System.IO;
using Xunit;
using Zenlelio.Micro.Document;

namespace Tests.Core005
{
    /// <summary>
    /// Moving an asset onto itself keeps its file.
    /// </summary>
    public class FileBasedAssetProviderTests
    {
        [Fact]
        public void MoveOntoItselfKeepsTheFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "assets-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "a.txt"), "content");
                var provider = new FileBasedAssetProvider("Test", folder, false);

                provider.MoveAsset(new Asset(provider, "a.txt"), new Asset(provider, "a.txt"));

                Assert.Equal("content", File.ReadAllText(Path.Combine(folder, "a.txt")));
            }
            finally
            {
                // The recursive delete runs in finally, so the folder and its file are removed
                // even when the assertion fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
