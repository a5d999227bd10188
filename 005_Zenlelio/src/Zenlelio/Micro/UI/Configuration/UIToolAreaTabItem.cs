/*
 * Describes tool-area tabs and their groups, read from a ConfigNode tree and combinable across
 * sources. A tab gets its key from its node's Key and its header, icon and binding strings from
 * named values, then hands its "Groups" child to its group collection. The tab collection builds
 * one tab the same way for each child node. Merge and AddGroup overlay one tab on another,
 * replacing only the strings the other tab sets and merging groups that share a key.
 */
using System;
using System.Linq;

using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.UI.Configuration
{
    [Serializable()]
    public class UIToolAreaTabItem : IZisConfigure
    {
        private String header;
        private String key;
        private String iconSource;
        private String visibilityBinding;
        private String selectedBinding;
        private UIToolGroupCollection groups;

        /// <summary>
        /// Sets all five fields together; the constructors pass null for anything they omit.
        /// </summary>
        internal void Init(String key, String header, String iconSource, String visibilityBinding, String selectedBinding)
        {
            this.key = key;
            this.header = header;
            this.iconSource = iconSource;
            this.visibilityBinding = visibilityBinding;
            this.selectedBinding = selectedBinding;
        }

        /// <summary>
        /// Holds the node last passed to Initialize, or null if that argument was not a ConfigNode.
        /// </summary>
        private ConfigNode configNode = new ConfigNode();

        public UIToolAreaTabItem()
        {
        }

        public UIToolAreaTabItem(String key)
        {
            Init(key, null, null, null, null);
        }

        public UIToolAreaTabItem(String key, String header)
        {
            Init(key, header, null, null, null);
        }

        public UIToolAreaTabItem(String key, String header, String iconSource)
        {
            Init(key, header, iconSource, null, null);
        }

        /// <summary>
        /// Returns the key, which is null for a tab built with the parameterless constructor and
        /// not yet initialized.
        /// </summary>
        public override String ToString()
        {
            return key;
        }

        /// <summary>
        /// Unique Methode key
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public String Key
        {
            get { return key; }
            set { key = value; }
        }

        public String Header
        {
            get { return header; }
            set { header = value; }
        }

        public String IconSource
        {
            get { return iconSource; }
            set { iconSource = value; }
        }

        public String VisibilityBinding
        {
            get { return visibilityBinding; }
            set { visibilityBinding = value; }
        }

        public String SelectedBinding
        {
            get { return selectedBinding; }
            set { selectedBinding = value; }
        }

        public void Merge(UIToolAreaTabItem other)
        {
            // Only non-null fields of the other tab overwrite this one, and the key is never
            // changed. For example, with Header "Start" and IconSource "a.png" here, and Header
            // null and IconSource "b.png" there, Header stays "Start" and IconSource becomes
            // "b.png".
            if (other.Header != null)
            {
                this.header = other.Header;
            }
            if (other.IconSource != null)
            {
                this.iconSource = other.IconSource;
            }

            if (other.visibilityBinding != null)
            {
                this.visibilityBinding = other.visibilityBinding;
            }
            if (other.selectedBinding != null)
            {
                this.selectedBinding = other.selectedBinding;
            }

            // Reading other.Groups creates an empty group collection on the other tab when it had
            // none.
            if (other.Groups != null)
            {
                foreach (UIToolGroup item in other.Groups)
                {
                    AddGroup(item);
                }
            }
        }

        public UIToolGroupCollection Groups
        {
            get
            {
                if (groups == null)
                {
                    // Created on first read, so callers can add to or iterate Groups without a
                    // null check.
                    groups = new UIToolGroupCollection();
                }
                return groups;
            }
            set
            {
                groups = value;
            }
        }

        /// <summary>
        /// Gets the groups of the tab (the same collection as Groups).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public UIToolGroupCollection Items
        {
            get { return this.Groups; }
        }

        /// <summary>
        /// Gets the name of the tab, its key.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public String Name
        {
            get { return this.key; }
        }

        /// <summary>
        /// Gets or sets the object that the tab's view binds to while the application runs.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public object DataContext { get; set; }

        /// <summary>
        /// Add a Group to the current tab item
        /// </summary>
        public void AddGroup(UIToolGroup group)
        {
            if (groups == null)
            {
                groups = new UIToolGroupCollection();
            }

            // A group whose key is already present is merged into the existing group, and a new
            // key is appended, so the tab never holds two groups with one key.
            if (groups.Contains(group.Key))
            {
                groups[group.Key].Merge(group);
            }
            else
            {
                groups.Add(group);
            }
        }

        #region IZisConfigure Members
        public object GetConfigNode()
        {
            return configNode;
        }

        public void Initialize(object configNode)
        {
            this.configNode = configNode as ConfigNode;
            if (this.configNode == null)
            {
                return;
            }

            // Every field is overwritten, including with whatever GetStringValue returns for a
            // value the node lacks; a node keyed "Home" sets Key to "Home".
            Init(this.configNode.Key,
                this.configNode.GetStringValue("Header"),
                this.configNode.GetStringValue("IconSource"),
                this.configNode.GetStringValue("VisibilityBinding"),
                this.configNode.GetStringValue("SelectedBinding"));

            // Process Group sub nodes
            this.Groups.Initialize(this.configNode.OpenChildNode("Groups", true));
        }
        #endregion
    }

    [Serializable()]
    public class UIToolAreaTabItemCollection : System.Collections.ObjectModel.KeyedCollection<string, UIToolAreaTabItem>, IZisConfigure
    {
        protected override String GetKeyForItem(UIToolAreaTabItem item)
        {
            return item.Key;
        }

        private ConfigNode configNode = new ConfigNode();

        #region IZisConfigure Members

        public object GetConfigNode()
        {
            return configNode;
        }

        /// <summary>
        /// Rebuilds the collection from scratch: it clears it, keeps the node and adds one
        /// initialized tab per child node. A non-ConfigNode argument or a node without children
        /// leaves the collection empty.
        /// </summary>
        public void Initialize(object configNode)
        {
            this.Clear();

            this.configNode = configNode as ConfigNode;

            if (this.configNode == null || this.configNode.ChildNodes == null)
            {
                return;
            }

            // Process ToolAreaTabItem nodes
            foreach (ConfigNode node in this.configNode.ChildNodes)
            {
                UIToolAreaTabItem item = new UIToolAreaTabItem();
                item.Initialize(node);
                // If two children share a Key, Add throws ArgumentException, because
                // KeyedCollection rejects duplicate keys.
                this.Add(item);
            }
        }

        #endregion
    }
}
