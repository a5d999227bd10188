/*
 * Toolbar items keyed by their Key; Initialize rebuilds the collection from scratch, creating and
 * initializing one item per child of the given config node.
 */
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.UI.Configuration
{
    [Serializable()]
    public class UIToolBarItemCollection : KeyedCollection<string, UIToolBarItem>, IObbevikConfigure
    {
        [NonSerialized()]
        private ConfigNode configNode = new ConfigNode();
        protected override string GetKeyForItem(UIToolBarItem item)
        {
            return item.Key;
        }



        #region IObbevikConfigure interface implementation

        public object GetConfigNode()
        {
            return configNode;
        }

        public void Initialize(object configNode)
        {
            // Cleared first, so a value that isn't a ConfigNode, or a node with no children,
            // leaves the collection empty.
            this.Clear();

            this.configNode = configNode as ConfigNode;

            if (this.configNode == null || this.configNode.ChildNodes == null)
                return;

            foreach (ConfigNode childConfigNode in this.configNode.ChildNodes)
            {
                // Each item takes its key from its child node's key; two children with the same
                // key make Add throw ArgumentException, as KeyedCollection does for duplicate
                // keys.
                UIToolBarItem toolBarItem = new UIToolBarItem();
                toolBarItem.Initialize(childConfigNode);
                // Add goes through the keyed collection, so each entry is registered by its key.
                this.Add(toolBarItem);
            }
        }
        #endregion
    }
}
