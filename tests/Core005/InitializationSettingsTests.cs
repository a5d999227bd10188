/*
 * Checks that settings loaded and saved under a bare file name land in the current working folder,
 * by pointing that folder at a fresh temporary directory for the test.
 */
using System;
using System.IO;
using Xunit;
using Zenlelio.Micro;

namespace Tests.Core005
{
    /// <summary>
    /// Settings saved to a plain file name are written to the working folder.
    /// </summary>
    public class InitializationSettingsTests
    {
        [Fact]
        public void SavingToAPlainFileNameWritesTheFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string workingFolder = Environment.CurrentDirectory;
            try
            {
                // A bare name resolves against the current directory, so the file is expected
                // inside the temporary folder.
                Environment.CurrentDirectory = folder;
                var settings = new InitializationSettings();
                settings.Load("Plain.config", false);
                settings.SetValue("Section", "Name", "Value");

                settings.Save("Plain.config");

                Assert.True(File.Exists(Path.Combine(folder, "Plain.config")));
            }
            finally
            {
                // The working folder is restored before the delete, so the folder is no longer the
                // current one when it is removed.
                Environment.CurrentDirectory = workingFolder;
                Directory.Delete(folder, true);
            }
        }
    }
}
