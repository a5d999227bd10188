using System;
using System.IO;
using Xunit;
using Zenlelio.Micro.Acquisition;

namespace Tests.Acquisition
{
    /// <summary>
    /// The slide scanner's naming rules: a rule saved as a .cznr file opens again with its settings,
    /// and a new file name takes the original name and the suffix and skips the names already taken.
    /// </summary>
    public class NamingRuleTests
    {
        [Fact]
        public void SavedRuleOpensWithItsSettings()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "Lab" + NamingRule.Extension);
            var rule = new NamingRule("Lab", "%P%I%S") { Prefix = "Slide_", Suffix = "_end", NumberOfDigits = 3, CurrentIndex = 7 };

            rule.SaveAs(file);
            var opened = new NamingRule();
            opened.Open(file, true);

            Assert.Equal("Lab", opened.Name);
            Assert.True(opened.EqualIndexedNameData(rule.PolluxImage));
            Assert.Equal("Slide_007_end", opened.CreateNewName(null, null));
        }

        [Fact]
        public void NewFileNameTakesOriginalNameAndSuffixAndSkipsTakenNames()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var rule = new NamingRule("Lab", "%N%S_%I") { Suffix = "-s" };
            File.WriteAllText(Path.Combine(folder, "abc-s_0001.czi"), string.Empty);

            string name = rule.CreateNewFileName(null, "abc", folder, ".czi");

            Assert.Equal(Path.Combine(folder, "abc-s_0002.czi"), name);
            Assert.Equal("{RecognizedCode}-s_0003", rule.Preview);
        }
    }
}
