/*
 * Holds processing-method items keyed by Key and combines them from several sources. AddItem
 * merges an item into an existing one with the same key or appends it, and Merge applies AddItem
 * to each item of another instance. Initialize loads the items from the node's "Items" child.
 */
using System;
using System.Linq;

using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.UI.Tools;

namespace Zenlelio.Micro.UI.Configuration
{
    [Serializable()]
    public class UIProcessingMethodes : IZisConfigure
    {
        private UIProcessingMethodesItemCollection items;

        private ConfigNode configNode = new ConfigNode();

        public UIProcessingMethodes()
        {
        }

        /// <summary>
        /// Created on first read, so the getter never returns null.
        /// </summary>
        public UIProcessingMethodesItemCollection Items
        {
            get
            {
                if (items == null)
                {
                    items = new UIProcessingMethodesItemCollection();
                }
                return items;
            }
            set
            {
                items = value;
            }
        }

        public void AddItem(UIProcessingMethodesItem item)
        {
            if (items == null)
            {
                items = new UIProcessingMethodesItemCollection();
            }

            if (items.Contains(item.Key))
            {
                // An existing key keeps its item and folds the new one in through Merge instead of
                // throwing on a duplicate.
                items[item.Key].Merge(item);
            }
            else
            {
                items.Add(item);
            }
        }

        public void Merge(UIProcessingMethodes other)
        {
            if (other.Items != null)
            {
                foreach (UIProcessingMethodesItem item in other.Items)
                {
                    AddItem(item);
                }
            }
        }

        #region IZisConfigure Members
        public object GetConfigNode()
        {
            return configNode;
        }

        public void Initialize(object configNode)
        {
            // A non-ConfigNode argument is stored as null, and the method returns before Items is
            // touched, so existing items stay.
            this.configNode = configNode as ConfigNode;
            if (this.configNode == null)
            {
                return;
            }

            // Process Items sub node
            this.Items.Initialize(this.configNode.OpenChildNode("Items", true));
        }
        #endregion
    }
}
