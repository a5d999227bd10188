/*
 * A keyed status-bar description whose items are merged by key and rebuilt from a config node.
 * AddItem merges an item into an existing one with the same key, or appends it. Merge applies
 * AddItem to every item of another bar. Initialize keeps the given node and hands its "Items"
 * child to the item collection; a value that isn't a ConfigNode leaves the items untouched.
 */
using System;
using System.Xml.Serialization;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.UI.Configuration
{
    [Serializable()]
    public class UIStatusBar : IObbevikConfigure
    {
        /// <summary>
        /// Excluded from serialization; it is replaced by whatever Initialize receives, which may
        /// be null.
        /// </summary>
        [NonSerialized()]
        private ConfigNode configNode = new ConfigNode();

        private string key;
        private UIStatusBarItemCollection items;

        public UIStatusBar()
        {
        }

        public UIStatusBar(string key)
        {
            this.key = key;
        }

        [XmlAttribute()]
        public string Key
        {
            set { key = value; }
            get { return key; }
        }

        /// <summary>
        /// Created on first read, so reading Items returns null only if null was assigned through
        /// the setter and read back before the next creation.
        /// </summary>
        public UIStatusBarItemCollection Items
        {
            set { items = value; }
            get
            {
                if (items == null)
                {
                    items = new UIStatusBarItemCollection();
                }
                return items;
            }
        }

        /// <summary>
		/// Returns the key of the status bar.
		/// </summary>
		public override string ToString()
        {
            return key;
        }

        public void AddItem(UIStatusBarItem item)
        {
            if (items == null)
            {
                items = new UIStatusBarItemCollection();
            }
            if (items.Contains(item.Key))
            {
                items[item.Key].Merge(item);
            }
            else
            {
                items.Add(item);
            }
        }

        /// <summary>
        /// Reading other.Items creates an empty collection on the other bar if it had none.
        /// </summary>
        public void Merge(UIStatusBar other)
        {
            if (other.Items != null)
            {
                foreach (UIStatusBarItem item in other.Items)
                {
                    AddItem(item);
                }
            }
        }

        #region IObbevikConfigure interface implementation

        public object GetConfigNode()
        {
            return configNode;
        }

        public void Initialize(object configNode)
        {
            this.configNode = configNode as ConfigNode;

            if (this.configNode == null)
                return;

            Items.Initialize(this.configNode.OpenChildNode("Items", true));
        }

        #endregion
    }
}
