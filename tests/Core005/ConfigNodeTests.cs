using System.IO;
using System.Runtime.CompilerServices;
using Xunit;
using Zenlelio.Micro.Core;

namespace Tests.Core005
{
    /// <summary>
    /// Configuration files are merged into a node tree, element by element.
    /// </summary>
    public class ConfigNodeTests
    {
        public ConfigNodeTests()
        {
            // The reader names the application (for a node's Module attribute); Mono reports the first load error of
            // that WPF-bound type when it compiles the reader, unless the type was read before.
            try
            {
                RuntimeHelpers.RunClassConstructor(typeof(ConfigNode).Assembly.GetType("Zenlelio.Micro.App.ZisApplication", true).TypeHandle);
            }
            catch (System.TypeLoadException)
            {
            }
        }

        [Fact]
        public void FileWithTwoTopLevelElementsMergesBoth()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "<a><x>1</x></a><b><y>2</y></b>");
                var node = new ConfigNode("a");

                node.MergeFile(file);

                Assert.Equal("1", node.GetStringValue("x"));
                Assert.Equal("2", node.GetStringValue("b/y"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TextAfterAClosedChildBelongsToTheParent()
        {
            var node = new ConfigNode("r");

            node.MergeXMLText("<r><a>1</a>text</r>");

            Assert.Equal("1", node.GetStringValue("a"));
            Assert.Equal("text", node.GetStringValue());
        }
    }
}
