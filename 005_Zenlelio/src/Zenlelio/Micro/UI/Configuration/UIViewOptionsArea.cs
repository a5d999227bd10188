/*
 * Three configuration types built from config nodes: an options area holding groups, a set of
 * toolbars, and a single toolbar command item. The area and the toolbar set follow the same
 * pattern. Each has a lazily created keyed collection, an Add method that merges an entry into an
 * existing one with the same key or appends it, and a Merge that feeds another instance's entries
 * through that Add. Initialize hands a named child node ("Groups" or "Items") to the collection.
 * Toolbar items read their key, command, header and source from their node; when the referenced
 * command has a parameter binding, they use the active window as their data context.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using Zenlelio.Micro.App;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.UI.Configuration
{
    /// <summary>
    /// Describes the layout of the options area.
    /// </summary>
    [Serializable()]
    public class UIViewOptionsArea : IObbevikConfigure
    {
        /// <summary>
        /// Excluded from serialization; Initialize replaces it with the node it receives.
        /// </summary>
        [NonSerialized()]
        private ConfigNode configNode = new ConfigNode();

        private UIViewOptionsGroupCollection groups;
        public UIViewOptionsGroupCollection Groups
        {
            get
            {
                if (groups == null)
                {
                    groups = new UIViewOptionsGroupCollection();
                }
                return groups;
            }
            set
            {
                groups = value;
            }
        }

        /// <summary>
        /// Groups are matched by Key; a matching group is merged in place, so the passed group
        /// object itself is not stored.
        /// </summary>
        public void AddGroup(UIViewOptionsGroup group)
        {
            if (groups == null)
            {
                groups = new UIViewOptionsGroupCollection();
            }
            if (groups.Contains(group.Key))
            {
                groups[group.Key].Merge(group);
            }
            else
            {
                groups.Add(group);
            }
        }

        public void Merge(UIViewOptionsArea other)
        {
            if (other.Groups != null)
            {
                foreach (UIViewOptionsGroup group in other.Groups)
                {
                    AddGroup(group);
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

            // Only the "Groups" child is read; a value that isn't a ConfigNode leaves existing
            // groups as they are.
            Groups.Initialize(this.configNode.OpenChildNode("Groups", true));
        }

        #endregion
    }



    /// <summary>
    /// Describes a set of toolbars.
    /// </summary>
    [Serializable()]
    public class UIToolBars : IObbevikConfigure
    {
        [NonSerialized()]
        private ConfigNode configNode = new ConfigNode();

        private UIToolBarCollection items;
        /// <summary>
        /// Default key when the parameterless constructor is used.
        /// </summary>
        private string key = "MainToolbars";

        public UIToolBars()
        {
        }

        public UIToolBars(string key)
        {
            this.key = key;
        }

        [XmlAttribute()]
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public UIToolBarCollection Items
        {
            get
            {
                if (items == null)
                {
                    items = new UIToolBarCollection();
                }
                return items;
            }
            set
            {
                items = value;
            }
        }

        public override string ToString()
        {
            return key;
        }

        /// <summary>
        /// Same merge-or-append rule as AddGroup, keyed by the toolbar's Key.
        /// </summary>
        public void AddItem(UIToolBar item)
        {
            if (items == null)
            {
                items = new UIToolBarCollection();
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
        /// Reading other.Items creates an empty collection on the other instance if it had none.
        /// </summary>
        public void Merge(UIToolBars other)
        {
            if (other.Items != null)
            {
                foreach (UIToolBar item in other.Items)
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

    /// <summary>
    /// Describes a toolbar command item.
    /// </summary>
    [Serializable()]
    public class UIToolBarItem : FrameworkElement, IObbevikConfigure
    {
        /// <summary>
        /// Default null; as a dependency property it can be bound through the item's data context.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(UIToolBarItem), new UIPropertyMetadata(null));

        [NonSerialized()]
        private ConfigNode configNode = new ConfigNode();

        private string header;
        private string key;
        private string command;
        private string source;

        /// <summary>
        /// Sets all four fields, then looks up the command by CommandRef. Only when that command
        /// has a ParameterBinding does the item get the active window instance as DataContext, so
        /// that CommandParameter bindings resolve against it.
        /// </summary>
        internal void Init(string key, string command, string header, string source)
        {
            this.key = key;
            this.command = command;
            this.header = header;
            this.source = source;

            if (ObbevikApplication.Current.UIConfiguration.Commands.Contains(CommandRef))
            {
                UICommand commandConfig = ObbevikApplication.Current.UIConfiguration.Commands[CommandRef];

                if (commandConfig != null && commandConfig.ParameterBinding != null)
                {
                    DataContext = ObbevikApplication.Current.ServiceDistributor.GetServiceInstance(ServiceIDs.obbevikActiveWindow);
                }
            }
        }
        /// <summary>
        /// This constructor skips Init, so no command lookup happens and no DataContext is set
        /// until Initialize runs.
        /// </summary>
        public UIToolBarItem()
        {
        }

        public UIToolBarItem(string key)
        {
            Init(key, null, null, null);
        }

        public UIToolBarItem(string key, string command)
        {
            Init(key, command, null, null);
        }

        public UIToolBarItem(string key, string command, string header)
        {
            Init(key, command, header, null);
        }

        public UIToolBarItem(string key, string command, string header, string source)
        {
            Init(key, command, header, source);
        }

        [XmlAttribute()]
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public string Header
        {
            get { return header; }
            set { header = value; }
        }

        public string Command
        {
            get { return command; }
            set { command = value; }
        }

        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        /// <summary>
        /// The command name to look up: Command when it is set, otherwise the key; an item with key
        /// K and no command gives K.
        /// </summary>
        [XmlIgnore()]
        public string CommandRef
        {
            get
            {
                if (command == null)
                {
                    return key;
                }
                return command;
            }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Only non-null header and command values overwrite; key and source keep their current
        /// values.
        /// </summary>
        public void Merge(UIToolBarItem other)
        {
            if (other.Header != null)
            {
                header = other.Header;
            }
            if (other.Command != null)
            {
                command = other.Command;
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

            // Values are cast to string, so a missing value gives null while a stored non-string
            // value throws InvalidCastException.
            Init(this.configNode.Key,
                (string)this.configNode.GetValue("Command"),
                (string)this.configNode.GetValue("Header"),
                (string)this.configNode.GetValue("Source"));
        }

        #endregion
    }
}
