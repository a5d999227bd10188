/*
 * Holds the menu and status bar parts of the UI configuration. UIMenu keeps a keyed collection of
 * menu items: AddItem and Merge fold in items from other menus by key, and FindItem searches a
 * nested item tree. UIStatusBarItem holds a key and a source, and UIStatusBarItemCollection builds
 * one item for each child of a ConfigNode. Each class can be filled from a ConfigNode through
 * Initialize, which stores the node so that GetConfigNode returns it afterwards.
 */
namespace Zenlelio.Micro.UI.Configuration
{
    using System;
    using System.Collections.ObjectModel;
    using Zenlelio.Micro.Core;
    using Zenlelio.Micro.Interface;

    /// <summary>
    /// This class contains the collection of menus.
    /// </summary>
    [Serializable]
    public class UIMenu : IZisConfigure
    {
        private UIMenuItemCollection items;

        /// <summary>
        /// A menu created without a key is named Main, and ToString returns the key.
        /// </summary>
        private string key = "Main";
        
        #region Constructor
        public UIMenu()
        {
        }

        public UIMenu(string key)
        {
            this.key = key;
        }
        #endregion Constructor

        public override string ToString()
        {
            return this.key;
        }
        
        [System.Xml.Serialization.XmlAttribute]
        public string Key
        {
            get
            {
                return this.key;
            }

            set
            {
                this.key = value;
            }
        }

        /// <summary>
        /// Gets or sets the Items.
        /// </summary>
        public UIMenuItemCollection Items
        {
            // The collection is created on first read, so Items returns null only if null was
            // assigned through the setter.
            get
            {
                if (this.items == null)
                {
                    this.items = new UIMenuItemCollection();
                }
                
                return this.items;
            }

            set
            {
                this.items = value;
            }
        }

        /// <summary>
        /// Adds an item to the menu.
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(UIMenuItem item)
        {
            if (this.items == null)
            {
                this.items = new UIMenuItemCollection();
            }

            // An item whose key is already present is merged into the existing item rather than
            // added, which keeps the keys unique.
            if (this.items.Contains(item.Key))
            {
                this.items[item.Key].Merge(item);
            }
            else
            {
                this.items.Add(item);
            }
        }

        /// <summary>
        /// Searches depth first. An item whose Items is not null is treated as a submenu: only its
        /// children are searched, and its own key is not compared. A leaf matches when its key
        /// equals key ignoring case. The out parameter then holds the collection that contains the
        /// match, or null when nothing matches.
        /// </summary>
        public static UIMenuItem FindItem(UIMenuItemCollection uiMenuItemCollection, string key, out UIMenuItemCollection uiMenuItemCollectionOut)
        {
            foreach (UIMenuItem uiMenuItem in uiMenuItemCollection)
            {
                if (uiMenuItem.Items != null)
                {
                    UIMenuItem item = UIMenu.FindItem(uiMenuItem.Items, key, out uiMenuItemCollectionOut);
                    if (item != null)
                    {
                        return item;
                    }
                }
                else if (String.Compare(uiMenuItem.Key, key, true) == 0)
                {
                    uiMenuItemCollectionOut = uiMenuItemCollection;
                    return uiMenuItem;
                }
            }
            uiMenuItemCollectionOut = null;
            return null;
        }

        public static UIMenuItem FindItem(UIMenuItemCollection uiMenuItemCollection, string key)
        {
            UIMenuItemCollection uiMenuItemCollectionOut = null;
            return FindItem(uiMenuItemCollection, key, out uiMenuItemCollectionOut);
        }

        /// <summary>
        /// Merges an item to this instance.
        /// </summary>
        /// <param name="other"></param>
        public void Merge(UIMenu other)
        {
            // Each of the other menu's items goes through AddItem. Items with a key this menu
            // already has are merged into the existing ones, and the rest are appended in order.
            if (other.Items != null)
            {
                foreach (var item in other.Items)
                {
                    this.AddItem(item);
                }
            }
        }

        #region IZisConfigure
        private ConfigNode configNode = new ConfigNode();

        public object GetConfigNode()
        {
            return this.configNode;
        }

        public void Initialize(object configNode)
        {
            // An argument that is not a ConfigNode leaves the stored node null, so GetConfigNode
            // then returns null and the items stay as they were.
            this.configNode = configNode as ConfigNode;

            if (this.configNode == null)
            {
                return;
            }

            // The menu items are filled from the Items child of the node.
            this.Items.Initialize(this.configNode.OpenChildNode("Items", true));
        }
        #endregion IZisConfigure   
    }

    [Serializable]
    public class UIStatusBarItem : IZisConfigure
    {
        private string key;

        private string source;

        /// <summary>
        /// Shared by the constructors and Initialize so both fields are set together.
        /// </summary>
        internal void Init(
            string key,
            string source)
        {
            this.key = key;
            this.source = source;
        }

        private ConfigNode configNode = new ConfigNode();

        #region Constructor
        public UIStatusBarItem()
        {
        }

        public UIStatusBarItem(string key)
        {
            this.Init(key, null);
        }

        public UIStatusBarItem(
            string key,
            string source)
        {
            this.Init(key, source);
        }
        #endregion Constructor

        [System.Xml.Serialization.XmlAttribute]
        public string Key
        {
            get
            {
                return this.key;
            }

            set
            {
                this.key = value;
            }
        }

        public string Source
        {
            get
            {
                return this.source;
            }

            set
            {
                this.source = value;
            }
        }

        /// <summary>
        /// Only a non-null Source is copied, and the key is kept.
        /// </summary>
        public void Merge(UIStatusBarItem other)
        {
            if (other.Source != null)
            {
                this.source = other.Source;
            }
        }

        #region IZisConfigure
        public object GetConfigNode()
        {
            return this.configNode;
        }

        public void Initialize(object configNode)
        {
            this.configNode = configNode as ConfigNode;

            if (this.configNode == null)
            {
                return;
            }

            // The key comes from the node itself and Source from its Source value, which must be a
            // string or null, or the cast throws.
            this.Init(this.configNode.Key, (string)this.configNode.GetValue("Source"));
        }
        #endregion IZisConfigure
    }

    /// <summary>
    /// This class describes a collection of status bar items.
    /// </summary>
    [Serializable]
    public class UIStatusBarItemCollection : KeyedCollection<string, UIStatusBarItem>, IZisConfigure
    {
        /// <summary>
        /// Items are looked up by their Key.
        /// </summary>
        protected override string GetKeyForItem(UIStatusBarItem item)
        {
            return item.Key;
        }

        #region IZisConfigure
        private ConfigNode configNode = new ConfigNode();

        public object GetConfigNode()
        {
            return this.configNode;
        }

        public void Initialize(object configNode)
        {
            // Earlier items are removed first, so the collection mirrors only the given node. A
            // node without child nodes leaves it empty.
            this.Clear();

            this.configNode = configNode as ConfigNode;

            if (this.configNode == null || this.configNode.ChildNodes == null)
            {
                return;
            }

            UIStatusBarItem uiStatusBarItem;
            foreach (var node in this.configNode.ChildNodes)
            {
                uiStatusBarItem = new UIStatusBarItem();
                uiStatusBarItem.Initialize(node);
                // Add throws if two child nodes give the same key.
                this.Add(uiStatusBarItem);
            }
        }
        #endregion IZisConfigure
    }
}
