/*
 * Checks that a DataSourceDefinitionCollection keeps its lookup by value path consistent with its
 * contents. Reloading an id moves its path to the new one, and clearing the collection removes
 * every path.
 */
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Data;

namespace Tests.Core005
{
    /// <summary>
    /// Data source definitions are found by id and by value path.
    /// </summary>
    public class DataSourceDefinitionCollectionTests
    {
        [Fact]
        public void ReloadedValuePathFindsTheDefinition()
        {
            var definitions = new DataSourceDefinitionCollection();
            definitions.LoadFromXml(XStorage.Parse("<Definitions><DataSourceDefinition Id=\"Zoom\"><ValuePath>View/Zoom</ValuePath></DataSourceDefinition></Definitions>"));

            // The same id is loaded again with a new value path, so the lookup must move from
            // View/Zoom to Display/Zoom.
            definitions.LoadFromXml(XStorage.Parse("<Definitions><DataSourceDefinition Id=\"Zoom\"><ValuePath>Display/Zoom</ValuePath></DataSourceDefinition></Definitions>"));

            Assert.Same(definitions["Zoom"], definitions.GetItemFromPath("Display/Zoom"));
            // The old path no longer finds anything after the reload.
            Assert.Null(definitions.GetItemFromPath("View/Zoom"));
        }

        [Fact]
        public void ClearedDefinitionsAreNotFoundByPath()
        {
            var definitions = new DataSourceDefinitionCollection();
            definitions.Add(new DataSourceDefinition("Zoom", null, "Zoom", "View/Zoom", null));

            // Clear must empty the path lookup as well as the definitions.
            definitions.Clear();

            Assert.Null(definitions.GetItemFromPath("View/Zoom"));
        }
    }
}
