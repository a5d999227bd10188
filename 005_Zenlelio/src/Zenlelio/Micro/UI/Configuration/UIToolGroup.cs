/*
 * Describes a group of tool items: a key, a header text with its visibility, a visibility binding,
 * and either a single UIToolItem or a keyed collection of items. Groups are filled from a
 * ConfigNode by Initialize, or combined by Merge, which folds in items by key.
 * UIToolGroupCollection keys groups by Key and builds one group for each child of a ConfigNode.
 */
namespace Zenlelio.Micro.UI.Configuration
{
    using System;
    using System.Collections.ObjectModel;

    using System.Windows;
    using System.Xml.Serialization;

    using Zenlelio.Micro.Core;
    using Zenlelio.Micro.Interface;

    /// <summary>
    /// This class describes the toolgroup.
    /// </summary>
    [Serializable]
    public class UIToolGroup : IZisConfigure
    {
        private string key;

        private string header;

        private Visibility headerVisibility;

        private string visibilityBinding;

        /// <summary>
        /// Gets the name of the group, its key.
        /// </summary>
        [XmlIgnore]
        public string Name
        {
            // Name is the same value as Key. XmlIgnore keeps it out of the XML, so the key is
            // written once, as the Key attribute.
            get
            {
                return this.key;
            }
        }

        [XmlAttribute]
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
        /// Used by the constructors and Initialize so all four fields are set together.
        /// </summary>
        internal void Init(
            string key,
            string header,
            Visibility headerVisibility,
            string visibilityBinding)
        {
            this.key = key;
            this.header = header;
            this.headerVisibility = headerVisibility;
            this.visibilityBinding = visibilityBinding;
        }

        private ConfigNode configNode = new ConfigNode();
        
        #region Constructor
        /// <summary>
        /// The parameterless constructor leaves header and visibilityBinding null and
        /// headerVisibility at its default, Visible. The other constructors use an empty binding.
        /// </summary>
        public UIToolGroup()
        {
        }

        public UIToolGroup(string key)
        {
            this.Init(key, null, Visibility.Visible, "");
        }

        public UIToolGroup(
            string key,
            string header)
        {
            this.Init(key, header, Visibility.Visible, "");
        }

        public UIToolGroup(
            string key,
            string header,
            Visibility headerVisibility)
        {
            this.Init(key, header, headerVisibility, "");
        }

        public UIToolGroup(
            string key,
            string header,
            Visibility headerVisibility,
            string visibilityBinding)
        {
            this.Init(key, header, headerVisibility, visibilityBinding);
        }
        #endregion Constructor

        /// <summary>
        /// Gets or sets the Header.
        /// </summary>
        public string Header
        {
            get
            {
                return this.header;
            }

            set
            {
                this.header = value;
            }
        }

        /// <summary>
        /// Gets or sets the HeaderVisibility.
        /// </summary>
        public Visibility HeaderVisibility
        {
            get
            {
                return this.headerVisibility;
            }

            set
            {
                this.headerVisibility = value;
            }
        }

        /// <summary>
        /// Gets or sets the VisibilityBinding.
        /// </summary>
        public string VisibilityBinding
        {
            get
            {
                return this.visibilityBinding;
            }

            set
            {
                this.visibilityBinding = value;
            }
        }

        /// <summary>
        /// A group is built either from one item, kept here, or from Items, and Initialize fills
        /// only one of the two.
        /// </summary>
        private UIToolItem uiToolItem;

        public UIToolItem UIToolItem
        {
            get
            {
                return this.uiToolItem;
            }
            set
            {
                this.uiToolItem = value;
            }
        }

        private UIToolItemCollection items;

        /// <summary>
        /// Gets or sets the Items.
        /// </summary>
        public UIToolItemCollection Items
        {
            // The collection is created on first read, so the getter returns null only if null was
            // assigned.
            get
            {
                if (this.items == null)
                {
                    this.items = new UIToolItemCollection();
                }

                return this.items;
            }

            set
            {
                this.items = value;
            }
        }

        /// <summary>
        /// Adds an item to the ToolGroup.Items collection.
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(UIToolItem item)
        {
            if (this.items == null)
            {
                this.items = new UIToolItemCollection();
            }

            // An item whose key is already present is merged into the existing one, which keeps
            // keys unique.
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
        /// Only a non-null header replaces this one. Header visibility, the binding and the single
        /// UIToolItem are not touched.
        /// </summary>
        public void Merge(UIToolGroup other)
        {
            if (other.Header != null)
            {
                this.header = other.Header;
            }

            // Reading other.Items creates an empty collection on other when it had none, so this
            // check always passes.
            if (other.Items != null)
            {
                foreach (var item in other.Items)
                {
                    this.AddItem(item);
                }
            }

            // AddItem creates the collection even when nothing is added, so an empty result is set
            // back to null.
            if (this.items != null && this.items.Count == 0)
            {
                this.items = null;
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

            // HeaderVisibility is stored as an integer: 0 becomes Visible, 1 Hidden and 2
            // Collapsed. It is cast through byte because byte is the underlying type of
            // Visibility.
            this.Init(
                this.configNode.Key,
                this.configNode.GetStringValue("Header"),
                (Visibility)(byte)this.configNode.GetIntValue("HeaderVisibility"),
                this.configNode.GetStringValue("VisibilityBinding"));

            // When OpenChildNode returns a node for Item, the group gets a new single UIToolItem
            // built from that node and Items is left unchanged. Otherwise the items are filled
            // from the Items child.
            var itemNode = this.configNode.OpenChildNode("Item", true);
            if (itemNode != null)
            {
                this.uiToolItem = new UIToolItem();
                this.UIToolItem.Initialize(itemNode);
            }
            else
            {
                this.Items.Initialize(this.configNode.OpenChildNode("Items", true));
            }
        }
        #endregion IZisConfigure
    }

    /// <summary>
    /// This class describes a collection of toolgroups.
    /// </summary>
    public class UIToolGroupCollection : KeyedCollection<string, UIToolGroup>, IZisConfigure
    {
        protected override string GetKeyForItem(UIToolGroup item)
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
            // Earlier groups are removed first, so the collection reflects only the given node. A
            // node without child nodes leaves it empty.
            this.Clear();

            this.configNode = configNode as ConfigNode;

            if (this.configNode == null || this.configNode.ChildNodes == null)
            {
                return;
            }

            UIToolGroup toolGroup;
            foreach (var node in this.configNode.ChildNodes)
            {
                toolGroup = new UIToolGroup();
                toolGroup.Initialize(node);
                // Add throws when two child nodes produce the same key.
                this.Add(toolGroup);
            }
        }
        #endregion IZisConfigure
    }
}
