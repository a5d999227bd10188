/*
 * Holds tool items keyed by their Key and rebuilds them from a configuration node, clearing the
 * old items and then creating one item per child node.
 */
using System;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.UI.Configuration
{
    [Serializable]
    public class UIToolItemCollection : KeyedCollection<string, UIToolItem>, IObbevikConfigure
    {
        protected override string GetKeyForItem(UIToolItem item)
        {
            return item.Key;
        }

        #region IObbevikConfigure Members

        /// <summary>
        /// Before the first Initialize, GetConfigNode returns this empty node and not null.
        /// </summary>
        private ConfigNode configNode = new ConfigNode();

        public object GetConfigNode()
        {
            return this.configNode;
        }

        public void Initialize(object configNode)
        {
            // Because the collection is cleared first, a null node or one without children leaves
            // it empty.
            this.Clear();
            this.configNode = configNode as ConfigNode;
            if (this.configNode == null)
            {
                return;
            }
            if (this.configNode.ChildNodes == null)
            {
                return;
            }

            UIToolItem uIToolItem;

            foreach (ConfigNode childNode in this.configNode.ChildNodes)
            {
                uIToolItem = new UIToolItem();
                uIToolItem.Initialize(childNode);
                // A child whose Key is already present makes the keyed collection throw, which
                // keeps the items added before it.
                this.Add(uIToolItem);
            }
        }
        #endregion
    }
}
