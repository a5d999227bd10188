using System;
using System.IO;
using CyriTix;
using Xunit;
using Zenlelio.Micro;

namespace Tests.Core005
{
    /// <summary>
    /// Opening a file that isn't there reports the storage component not found, with its path.
    /// </summary>
    public class MissingFileTests
    {
        [Fact]
        public void OpeningAMissingCziThrowsTheNotFoundError()
        {
            string name = "missing-" + Guid.NewGuid().ToString("N") + ".czi";
            string path = Path.Combine(Path.GetTempPath(), name);

            var error = Assert.Throws<StorageComponentNotFoundException>(() => new ImageDocument().Open(path));
            Assert.Contains(name, error.Message);
            Assert.Contains("not found", error.Message);
        }
    }
}
