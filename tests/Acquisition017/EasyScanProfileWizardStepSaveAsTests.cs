/*
 * Tests the save-as step's private name generator by reflection, against a real file planted in
 * the step's own scan profile folder. The test creates that folder if needed, writes an empty
 * profile named after the first candidate, asks for a new name, and deletes the file in finally
 * whatever the outcome.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Wizards;

namespace Tests.Acquisition017
{
    /// <summary>
    /// The save-as step proposes "&lt;base&gt; - Copy", numbered on until no profile file of that name exists in the
    /// user's scan profile folder.
    /// </summary>
    public class EasyScanProfileWizardStepSaveAsTests
    {
        [Fact]
        public void ANameWithAPeriodIsNumberedPastAnExistingCopy()
        {
            // The folder field and the generator method are private statics, so a rename surfaces
            // only at run time, as a null reference here.
            Type step = typeof(EasyScanProfileWizardStepSaveAs);
            var folder = (string)step.GetField("UserScanProfilesFolder", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The GUID in "N" format gives 32 hex digits without hyphens, so no leftover file can
            // clash; the trailing ".2" puts a period inside the base name.
            string baseName = "SaveAs" + Guid.NewGuid().ToString("N") + ".2";
            string existing = Path.Combine(folder, baseName + " - Copy" + ScanProfile.Extension);
            Directory.CreateDirectory(folder);
            File.WriteAllText(existing, string.Empty);
            try
            {
                var name = (string)step.GetMethod("GenerateNewProfileName", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { baseName });

                // " - Copy" is taken by the planted file, so the next candidate is " - Copy (2)",
                // with ".2" kept in the base.
                Assert.Equal(baseName + " - Copy (2)", name);
            }
            finally
            {
                File.Delete(existing);
            }
        }
    }
}
