using System;
using System.IO;
using System.Reflection;
using Xunit;
using Zenlelio.Micro.Extensions.ImageJ;

namespace Tests.Processing
{
    /// <summary>
    /// Every ImageJ routine run first removes the temporary files and folders registered by the
    /// earlier runs (ImageJUtils.CleanupTmpFiles, internal, so it is called by reflection).
    /// </summary>
    public class ImageJTempFilesTests
    {
        private static void Call(string name, params object[] arguments)
        {
            MethodInfo method = typeof(ImageJUtils).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic);
            method.Invoke(null, arguments);
        }

        // A registered export folder that holds a file and a subfolder is removed as a whole.
        [Fact]
        public void ARegisteredFolderWithASubfolderIsRemoved()
        {
            string folder = Path.Combine(ImageJUtils.GetTempDir(), "Cells_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "series"));
            File.WriteAllText(Path.Combine(folder, "Cells.tif"), "x");
            Call("AddTmpFile", new object[] { new[] { folder } });

            Call("CleanupTmpFiles");

            Assert.False(Directory.Exists(folder));
        }
    }
}
