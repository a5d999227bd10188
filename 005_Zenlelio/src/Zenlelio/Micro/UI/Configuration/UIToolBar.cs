/*
 * Describes a toolbar as a key, a dock side, a visibility binding and a keyed collection of items.
 * Toolbars are loaded from a ConfigNode tree or combined from several sources.
 * UIToolBarCollection.Initialize builds one UIToolBar per child node; each UIToolBar.Initialize
 * reads its own values and passes its "Items" child node to the item collection. Merge folds
 * another toolbar's items in by key through AddItem, then takes that toolbar's dock and visibility
 * binding.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.UI.Configuration
{
    [Serializable()]
    public class UIToolBar : IZisConfigure
    {
        private string key;
        private Dock dock;
        private string visibilityBinding;
        private UIToolBarItemCollection items;

        private ConfigNode configNode = new ConfigNode();

        public UIToolBar()
        {
            // Left is the dock used whenever none is given.
            this.dock = Dock.Left;
        }
        public UIToolBar(string key)
        {
            this.key = key;
            this.dock = Dock.Left;
        }
        public UIToolBar(string key, Dock dock)
        {
            this.key = key;
            this.dock = dock;
        }

        [XmlAttribute]
        public string Key
        {
            get { return this.key; }
            set { this.key = value; }
        }

        public string VisibilityBinding
        {
            get { return this.visibilityBinding; }
            set { this.visibilityBinding = value; }
        }

        public UIToolBarItemCollection Items
        {
            // Created on first read, so this getter never returns null and callers can add items
            // straight away.
            get { if (items == null) items = new UIToolBarItemCollection(); return items; }
            set { this.items = value; }
        }

        public override string ToString()
        {
            return this.key;
        }

        public void AddItem(UIToolBarItem item)
        {
            if (items == null)
            {
                items = new UIToolBarItemCollection();
            }
            // An item whose key already exists is passed to the existing item's Merge instead of
            // being added, so keys stay unique and the later source fills in the earlier item.
            if (items.Contains(item.Key))
            {
                items[item.Key].Merge(item);
            }
            else
            {
                items.Add(item);
            }
        }

        public void Merge(UIToolBar other)
        {
            // Items is the lazy getter, so this test is always true; an empty collection just
            // gives no loop passes.
            if (other.Items != null)
            {
                foreach (UIToolBarItem item in other.Items)
                {
                    this.AddItem(item);
                }
            }
            // Unlike the items, these two are taken from other unconditionally, so a null
            // visibility binding in other clears this one.
            this.Dock = other.Dock;
            this.VisibilityBinding = other.VisibilityBinding;
        }

        [XmlAttribute]
        public Dock Dock
        {
            get { return dock; }
            set { dock = value; }
        }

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
            string dockString = this.configNode.GetStringValue("Dock");
            if (dockString != null)
            {
                // Only the exact text "Dock.Left" gives Left; any other non-null text, such as
                // "Left" or "Top", gives Right, and a missing value keeps the current dock.
                if (dockString == "Dock.Left")
                {
                    this.dock = Dock.Left;
                }
                else
                {
                    this.dock = Dock.Right;
                }
            }
            this.VisibilityBinding = this.configNode.GetStringValue("VisibilityBinding");
            // Goes through the Items getter so the collection exists before its Initialize is
            // called.
            Items.Initialize(this.configNode.OpenChildNode("Items", true));
        }

    }

    [Serializable()]
    public class UIToolBarCollection : System.Collections.ObjectModel.KeyedCollection<string, UIToolBar>, IZisConfigure
    {
        protected override string GetKeyForItem(UIToolBar item)
        {
            return item.Key;
        }

        private ConfigNode configNode = new ConfigNode();

        public object GetConfigNode()
        {
            return configNode;
        }

        public void Initialize(object configNode)
        {
            // Clears first so a repeated Initialize replaces the toolbars rather than adding to
            // them; a null node or one with no children leaves the collection empty.
            this.Clear();
            this.configNode = configNode as ConfigNode;
            if (this.configNode == null || this.configNode.ChildNodes == null)
            {
                return;
            }
            foreach (ConfigNode childConfigNode in this.configNode.ChildNodes)
            {
                UIToolBar toolBar = new UIToolBar();
                toolBar.Initialize(childConfigNode);
                // KeyedCollection.Add throws ArgumentException when two child nodes give the same
                // key, and the toolbars added before that stay in place.
                this.Add(toolBar);
            }
        }

    }
}
