using System.IO;
using Xunit;
using Zenlelio.Micro.App;

namespace Tests.Processing
{
    /// <summary>
    /// Batch processing names each output from a copy of the "BatchResult" naming rule, with the
    /// function as the additional token and the input's base name as the original name.
    /// </summary>
    public class BatchOutputNamingTests
    {
        [Fact]
        public void NamesTheOutputAfterInputAndFunctionAndSkipsTakenNames()
        {
            string folder = Path.Combine(Path.GetTempPath(), "BatchOutputNamingTests_" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var rule = new IndexedName { Format = "%N_%A_%I", NumberOfDigits = 2 };
                IndexedName copy = rule.Clone();

                File.WriteAllText(Path.Combine(folder, "a_b_Sharpen_01.tif"), string.Empty);
                string name = copy.CreateNewFileName("Sharpen", "a_b", folder, ".tif", false);

                Assert.Equal(Path.Combine(folder, "a_b_Sharpen_02.tif"), name);
                // The copy counts on its own; the rule it came from keeps its index.
                Assert.Equal(1, rule.CurrentIndex);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CountsANameWhoseTemporaryFileExistsAsTakenOnlyWhenAsked()
        {
            string folder = Path.Combine(Path.GetTempPath(), "BatchOutputNamingTests_" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "m_01.czm~"), string.Empty);

                var plain = new IndexedName { Format = "%A_%I", NumberOfDigits = 2 };
                var checking = new IndexedName { Format = "%A_%I", NumberOfDigits = 2 };

                Assert.Equal(Path.Combine(folder, "m_01.czm"), plain.CreateNewFileName("m", string.Empty, folder, ".czm", false));
                Assert.Equal(Path.Combine(folder, "m_02.czm"), checking.CreateNewFileName("m", string.Empty, folder, ".czm", true));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
