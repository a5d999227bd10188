/*
 * A menu item description that can be built in code or loaded from a ConfigNode tree, with its
 * child items kept in a keyed collection. Header and CommandParameter are dependency properties,
 * and the other values are plain fields. Init resolves the header from
 * ObbevikApplication.Current.UIConfiguration.Commands, looked up by CommandRef, so the keyed
 * constructors and Initialize need that configuration to exist. Merge and AddItem combine menus,
 * so items with the same key are merged recursively and not duplicated.
 * UIMenuItemCollection.Initialize and UIMenuItem.Initialize call each other to load nested Items
 * nodes.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using Zenlelio.Micro.App;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.UI.Configuration {
    [Serializable]
    public class UIMenuItem : FrameworkElement, IObbevikConfigure {

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header",
   typeof(string),
   typeof(UIMenuItem),
   new UIPropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.Register("CommandParameter",
                 typeof(object),
                 typeof(UIMenuItem),
                 new UIPropertyMetadata(null));

        private string key;
        private string type = "Item";
        private System.Windows.UIElement iconElement;
        private bool isChecked;
        private bool isCheckable;
        private ConfigNode configNode = new ConfigNode();
        private string command;
        private UIMenuItemCollection items;

        public UIMenuItem() {
        }

        public UIMenuItem(string key) {
            Init(key, null, null, false);
        }

        public UIMenuItem(string key, string command) {
            Init(key, command, null, false);
        }

        public UIMenuItem(string key, string command, string header) {
            Init(key, command, header, false);
        }

        public UIMenuItem(string key, string command, string header, bool isCheckable) {
            Init(key, command, header, isCheckable);
        }

        /// <summary>
        /// Take key "Open" with no command and no header, so CommandRef is "Open". If Commands
        /// holds "Open" with an empty MenuText and a Header of "Open File", the header becomes
        /// "Open File". If Commands lacks "Open", the header falls back to "Open". A non-empty
        /// header that is passed in is never replaced.
        /// </summary>
        internal void Init(string key, string command, string header, bool isCheckable) {
            this.key = key;
            this.command = command;
            Header = header;
            this.isCheckable = isCheckable;

            if (!ObbevikApplication.Current.UIConfiguration.Commands.Contains(CommandRef)) {
                if (String.IsNullOrEmpty(Header))
                    Header = Key;
            }
            else {
                UICommand command1 = ObbevikApplication.Current.UIConfiguration.Commands[CommandRef];
                if (command1 != null) {
                    if (String.IsNullOrEmpty(Header)) {
                        if (!String.IsNullOrEmpty(command1.MenuText))
                            Header = command1.MenuText;
                        else if (!String.IsNullOrEmpty(command1.Header))
                            Header = command1.Header;
                        else
                            Header = command1.Key;
                    }
                }
            }
        }

        public override String ToString() {
            return key;
        }

        [XmlAttribute]
        public string Key {
            get {
                return key;
            }
            set {
                key = value;
            }
        }

        [XmlAttribute]
        public string Type {
            get {
                return type;
            }
            set {
                type = value;
            }
        }

        public string Header {
            get {
                return (string)GetValue(HeaderProperty);
            }
            set {
                SetValue(HeaderProperty, value);
            }
        }

        public bool IsCheckable {
            get {
                return isCheckable;
            }
        }

        public string Command {
            get {
                return command;
            }
            set {
                command = value;
            }
        }

        /// <summary>
        /// Falls back to Key when no command is set, so an item named after its command needs no
        /// separate Command value. It is excluded from XML because it is derived.
        /// </summary>
        [XmlIgnore]
        public string CommandRef {
            get {
                return command == null ? key : command;
            }
        }

        public object CommandParameter {
            get {
                return GetValue(CommandParameterProperty);
            }
            set {
                SetValue(CommandParameterProperty, value);
            }
        }

        /// <summary>
        /// Built lazily from the command's Icon source and cached, and sized to 20x20 when it is a
        /// FrameworkElement. When no icon is found, nothing is cached and the lookup runs again on
        /// each read.
        /// </summary>
        [XmlIgnore]
        public UIElement Icon {
            get {
                if ((iconElement == null) &&
                    ObbevikApplication.Current.UIConfiguration.Commands.Contains(CommandRef)) {
                    UICommand command = ObbevikApplication.Current.UIConfiguration.Commands[CommandRef];
                    if (command != null && command.Icon != null && command.Icon.Length > 0) {
                        iconElement = Helpers.UIElementFromSource(command.Icon);
                        FrameworkElement iconElement2 = iconElement as FrameworkElement;
                        if (iconElement2 != null) {
                            iconElement2.Width = 20;
                            iconElement2.Height = 20;
                        }
                    }
                }
                return iconElement;
            }
        }

        [XmlIgnore]
        public bool IsChecked {
            get {
                return isChecked;
            }
            set {
                isChecked = value;
            }
        }

        /// <summary>
        /// The other item's header replaces this one only when it is non-null. Each of its items
        /// goes through AddItem, so matching keys merge recursively. An Items collection left empty
        /// is reset to null, so callers see null and not an empty list.
        /// </summary>
        public void Merge(UIMenuItem other) {
            if (other.Header != null)
                Header = other.Header;
            if (other.Items != null) {
                foreach (UIMenuItem mi in other.Items)
                    AddItem(mi);
            }
            if (items != null && items.Count == 0)
                items = null;
        }

        /// <summary>
        /// Items are matched by Key. An item whose key is already present is merged into the
        /// existing item, so no second item with that key is added.
        /// </summary>
        public void AddItem(UIMenuItem item) {
            if (items == null)
                items = new UIMenuItemCollection();
            if (items.Contains(item.Key))
                items[item.Key].Merge(item);
            else
                items.Add(item);
        }

        public UIMenuItemCollection Items {
            get {
                return items;
            }
            set {
                items = value;
            }
        }

        public object GetConfigNode() {
            return configNode;
        }

        /// <summary>
        /// An argument that is not a ConfigNode leaves configNode null and the item unchanged.
        /// Command, Header and IsCheckable come from named values of the node, and the node's Key
        /// becomes the item key.
        /// </summary>
        public void Initialize(object configNode) {
            this.configNode = configNode as ConfigNode;
            if (this.configNode == null)
                return;
            Init(this.configNode.Key,
                 this.configNode.GetStringValue("Command"),
                 this.configNode.GetStringValue("Header"),
                 this.configNode.GetBoolValue("IsCheckable"));
            // Child items load only from an Items node. An existing items collection is reused,
            // and its Initialize clears it before loading.
            ConfigNode list = this.configNode.OpenChildNode("Items", true);
            if (list != null) {
                if (items == null)
                    items = new UIMenuItemCollection();
                Items.Initialize(list);
            }
        }
    }

    [Serializable]
    public class UIMenuItemCollection : ObservableKeyedCollection<String, UIMenuItem>, IObbevikConfigure {
        private ConfigNode configNode = new ConfigNode();
        public UIMenuItemCollection() {
        }
        protected override String GetKeyForItem(UIMenuItem item) {
            return item.Key;
        }

        public object GetConfigNode() {
            return configNode;
        }

        /// <summary>
        /// Clears first, so loading again replaces the items instead of appending to them. Each
        /// child node becomes a new item that is initialized recursively and added directly,
        /// without the key merging that AddItem does.
        /// </summary>
        public void Initialize(object configNode) {
            Clear();
            this.configNode = configNode as ConfigNode;
            if (this.configNode == null || this.configNode.ChildNodes == null)
                return;
            foreach (ConfigNode node in this.configNode.ChildNodes) {
                UIMenuItem item = new UIMenuItem();
                item.Initialize(node);
                base.Add(item);
            }
        }
    }
   
}
