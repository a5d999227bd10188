using System.IO;
using Xunit;
using Zenlelio.Micro.App;

namespace Tests.Core005
{
    /// <summary>
    /// A naming format that ends with a single percent sign keeps it as text.
    /// </summary>
    public class IndexedNameTests
    {
        [Fact]
        public void FormatEndingWithAPercentSignKeepsIt()
        {
            string folder = Path.Combine(Path.GetTempPath(), "IndexedNameTests_" + System.Guid.NewGuid().ToString("N"));
            var rule = new IndexedName { Format = "%A_%I%", NumberOfDigits = 2 };

            Assert.Equal(Path.Combine(folder, "m_01%.czm"), rule.CreateNewFileName("m", folder, ".czm"));
        }
    }
}
