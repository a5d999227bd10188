/*
 * Holds the settings of one UI command: a key, texts, an icon, a key gesture and three binding
 * strings. Values come from the constructors, from a ConfigNode through Initialize, or from
 * another command laid over this one with Merge. Every constructor and Initialize go through Init,
 * which sets every field except group, so group is set only through its property or by Merge.
 * GetConfigNode returns the node last given to Initialize, or a fresh empty node if Initialize was
 * never called.
 */
using System;
using System.Xml.Serialization;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.UI.Configuration
{
    [Serializable()]
    public class UICommand : IZisConfigure
    {
        private string key;
        private string header;
        private string group;
        private string menuText;
        private string tooltipText;
        private string icon;
        private string parameterBinding;
        private string visibilityBinding;
        private string menuTextBinding;
        private string keyGesture;

        /// <summary>
        /// Starts as an empty node so GetConfigNode returns a node even before Initialize, which
        /// replaces it.
        /// </summary>
        private ConfigNode configNode = new ConfigNode();

        /// <summary>
        /// Overwrites every field it takes, nulls included, so calling it after Merge or a setter
        /// discards those values; group is left as it was.
        /// </summary>
        internal void Init(string key, string header, string menuText, string tooltipText, string icon, string keyGesture, string parameterBinding, string visibilityBinding, string menuTextBinding)
        {
            this.key = key;
            this.header = header;
            this.menuText = menuText;
            this.tooltipText = tooltipText;
            this.icon = icon;
            this.keyGesture = keyGesture;
            this.parameterBinding = parameterBinding;
            this.visibilityBinding = visibilityBinding;
            this.menuTextBinding = menuTextBinding;
        }


        // Default constructor
        public UICommand()
        {
        }


        // Constructors with different parameter sets
        public UICommand(string key)
        {
            // Only the key is set and every other field is null, so a later Merge from another
            // command can fill them.
            Init(key, null, null, null, null, null, null, null, null);
        }
        public UICommand(string key, string header, string menuText, string tooltipText)
        {
            Init(key, header, menuText, tooltipText, null, null, null, null, null);
        }
        public UICommand(string key, string header, string menuText, string tooltipText, string icon)
        {
            Init(key, header, menuText, tooltipText, icon, null, null, null, null);
        }
        public UICommand(string key, string header, string menuText, string tooltipText, string icon, string keyGesture)
        {
            Init(key, header, menuText, tooltipText, icon, keyGesture, null, null, null);
        }


        // Methods

        public override string ToString()
        {
            // Returns null when no key has been set.
            return key;
        }

        // Properties
        [XmlAttribute]
        public string Key
        {
            // Key is the only member marked XmlAttribute, so XmlSerializer writes it as an
            // attribute and the other public properties as child elements.
            get { return key; }
            set { key = value; }
        }
        public string Group
        {
            get { return group; }
            set { group = value; }
        }
        public string Header
        {
            get { return header; }
            set { header = value; }
        }
        public string MenuText
        {
            get { return menuText; }
            set { menuText = value; }
        }
        public string TooltipText
        {
            get { return tooltipText; }
            set { tooltipText = value; }
        }
        public string Icon
        {
            get { return icon; }
            set { icon = value; }
        }
        public string KeyGesture
        {
            get { return keyGesture; }
            set { keyGesture = value; }
        }
        public string ParameterBinding
        {
            get { return parameterBinding; }
            set { parameterBinding = value; }
        }
        public string VisibilityBinding
        {
            get { return visibilityBinding; }
            set { visibilityBinding = value; }
        }
        public string MenuTextBinding
        {
            get { return menuTextBinding; }
            set { menuTextBinding = value; }
        }

        /// <summary>
        /// Any non-null value in other overwrites the current one, even where this command already
        /// has a value, and a null leaves it as it is. For example, suppose this command has Header
        /// "Open" and Icon null, and other has Header null and Icon "save.png"; the result keeps
        /// Header "Open" and gains Icon "save.png". Key is never changed, and other must not be
        /// null.
        /// </summary>
        public void Merge(UICommand other)
        {
            // Now to merge any missing values from other source.
            if (other.Header != null) header = other.Header;
            if (other.MenuText != null) menuText = other.MenuText;
            if (other.TooltipText != null) tooltipText = other.TooltipText;
            if (other.Group != null) group = other.Group;
            if (other.Icon != null) icon = other.Icon;
            if (other.KeyGesture != null) keyGesture = other.KeyGesture;
            if (other.ParameterBinding != null) parameterBinding = other.ParameterBinding;
            // Reads other's fields directly instead of its properties; both give the same value
            // because the getters only return the field.
            if (other.visibilityBinding != null) visibilityBinding = other.visibilityBinding;
            if (other.menuTextBinding != null) menuTextBinding = other.menuTextBinding;
        }


        /*************************************************************/
        /* IZisConfigure Implementation                              */
        /*************************************************************/

        public object GetConfigNode()
        {
            return configNode;
        }

        public void Initialize(object configNode)
        {
            // A null or non-ConfigNode argument leaves the field null, so GetConfigNode returns
            // null afterwards and the current values are kept.
            this.configNode = configNode as ConfigNode;
            if (this.configNode == null)
            {
                return;
            }
            // The key comes from the node's Key rather than from a named value, the icon is read
            // from the "IconSource" value, and group is not read at all.
            Init
            (
                this.configNode.Key,
                 this.configNode.GetStringValue("Header"),
                 this.configNode.GetStringValue("MenuText"),
                 this.configNode.GetStringValue("TooltipText"),
                 this.configNode.GetStringValue("IconSource"),
                 this.configNode.GetStringValue("KeyGesture"),
                 this.configNode.GetStringValue("ParameterBinding"),
                 this.configNode.GetStringValue("VisibilityBinding"),
                 this.configNode.GetStringValue("MenuTextBinding")
            );
        }

    } // class UICommand
}
