/*
 * Keeps processing method items keyed by their Key and rebuilds them from a configuration node:
 * Initialize clears the collection, then adds one item per child node, each item taking its key
 * from its own node.
 */
using System;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.UI.Tools
{
    /// <summary>
    /// Processing method items keyed by UIProcessingMethodesItem.Key.
    /// </summary>
    [Serializable]
    public class UIProcessingMethodesItemCollection : KeyedCollection<string, UIProcessingMethodesItem>, IZisConfigure
    {
        private ConfigNode configNode = new ConfigNode();

        protected override string GetKeyForItem(UIProcessingMethodesItem item)
        {
            return item.Key;
        }

        public object GetConfigNode()
        {
            return this.configNode;
        }

        public void Initialize(object configNode)
        {
            // Clearing first makes a repeated Initialize replace the items rather than append to
            // them; a null node or one without children leaves the collection empty.
            this.Clear();
            this.configNode = configNode as ConfigNode;
            if (this.configNode == null || this.configNode.ChildNodes == null)
            {
                return;
            }
            foreach (ConfigNode childNode in this.configNode.ChildNodes)
            {
                UIProcessingMethodesItem item = new UIProcessingMethodesItem();
                item.Initialize(childNode);
                // Two child nodes with the same key make Add throw, because a KeyedCollection
                // rejects duplicate keys.
                this.Add(item);
            }
        }
    }
}
