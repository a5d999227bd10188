using Xunit;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.UI.Configuration;

namespace Tests.Core005
{
    /// <summary>
    /// Tool items read from a configuration node are found by their key, also in a collection that held items before.
    /// </summary>
    public class UIToolItemCollectionTests
    {
        [Fact]
        public void ItemsReadIntoAUsedCollectionAreFoundByKey()
        {
            var items = new UIToolItemCollection();
            items.Add(new UIToolItem("Earlier"));
            var node = new ConfigNode("Items");
            node.AddChildNode(new ConfigNode("ImageJFunctions"));

            items.Initialize(node);

            Assert.True(items.Contains("ImageJFunctions"));
            Assert.Equal("ImageJFunctions", items["ImageJFunctions"].Key);
        }
    }
}
