using System.Globalization;
using System.Resources;
using Xunit;
using Zenlelio.Micro.Localization;

namespace Tests.Core005
{
    /// <summary>
    /// An empty value in a registered resource manager counts as not found, so the default is returned.
    /// </summary>
    public class StringPoolTests
    {
        private const string Id = "Tests_StringPoolEmptyValue";

        [Fact]
        public void AnEmptyValueGivesTheDefault()
        {
            StringPool.AddResourceManager(new EmptyValueResources());

            Assert.Equal("Default text", StringPool.GetString(Id, "Default text"));
        }

        /// <summary>Holds an empty value for <see cref="Id"/> and nothing else.</summary>
        private sealed class EmptyValueResources : ResourceManager
        {
            public override string GetString(string name, CultureInfo culture)
            {
                return name == Id ? string.Empty : null;
            }
        }
    }
}
