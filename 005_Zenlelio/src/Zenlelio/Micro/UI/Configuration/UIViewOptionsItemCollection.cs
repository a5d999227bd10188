/*
 * Holds view option entries keyed by each item's Key and rebuilds itself from a ConfigNode,
 * turning every child node into one UIViewOptionsItem.
 */
using System;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.UI.Configuration
{
    [Serializable]
    public class UIViewOptionsItemCollection : KeyedCollection<string, UIViewOptionsItem>, IObbevikConfigure
    {
        protected override string GetKeyForItem(UIViewOptionsItem item)
        {
            return item.Key;
        }

        ConfigNode configNode = new ConfigNode();
        public object GetConfigNode()
        {
            return this.configNode;
        }

        public void Initialize(object configNode)
        {
            // Because clearing comes before the null checks, a missing or childless node leaves an
            // empty collection.
            this.Clear();
            this.configNode = (configNode as ConfigNode);
            if (this.configNode == null || this.configNode.ChildNodes == null) return;

            foreach (ConfigNode cn in this.configNode.ChildNodes)
            {
                UIViewOptionsItem item = new UIViewOptionsItem();
                item.Initialize(cn);
                // Two children with the same key make Add throw, and the children added before
                // that stay in the collection.
                this.Add(item);
            }
        }
    }
}
