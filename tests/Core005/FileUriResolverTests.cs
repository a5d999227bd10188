using System;
using System.IO;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Storage;

namespace Tests.Core005
{
    /// <summary>
    /// A file URI resolves to the file that it names, with its escaped characters read back.
    /// </summary>
    public class FileUriResolverTests
    {
        [Fact]
        public void AFileUriWithASpaceResolvesToThatFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "my image.czi");

            Assert.True(new FileUriResolver().TryResolve(new Uri(path), out IStorageItem item));

            Assert.Equal(path, item.UriString);
        }
    }
}
