/*
 * Describes one tool item by key, header, source, container source, icon and visibility binding,
 * built through constructors or from a configuration node's string values. Merge overlays another
 * item's non-empty values. Two runtime properties are excluded from XML serialization.
 */
using System;
using System.Xml.Serialization;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.UI.Configuration
{
    [Serializable]
    public class UIToolItem : IObbevikConfigure
    {
        private string key;
        private string header;
        private string source;
        /// <summary>
        /// Only the parameterless constructor keeps this default. Init overwrites it, so the
        /// constructors with fewer than four arguments set it to null.
        /// </summary>
        private string containerSource = "Zenlelio.Micro.Controls;Zenlelio.Micro.Controls.ObbevikToolWindow";
        private string visibilityBinding;
        private string iconSource;
        /// <summary>
        /// Stays an empty node until Initialize replaces it with the node passed in, or with null
        /// when the argument is not a node.
        /// </summary>
        private ConfigNode configNode = new ConfigNode();

        /// <summary>
        /// Sets all six values; the visibility value goes through its property, which stores it
        /// directly in the field.
        /// </summary>
        internal void Init(string key, string header, string source, string containerSource, string iconSource, string visibilityBinding)
        {
            this.key = key;
            this.header = header;
            this.source = source;
            this.containerSource = containerSource;
            this.iconSource = iconSource;
            this.VisibilityBinding = visibilityBinding;
        }

        public UIToolItem()
        {
        }

        public UIToolItem(string key)
        {
            Init(key, null, null, null, null, null);
        }

        public UIToolItem(string key, string header)
        {
            Init(key, header, null, null, null, null);
        }

        public UIToolItem(string key, string header, string source)
        {
            Init(key, header, source, null, null, null);
        }

        public UIToolItem(string key, string header, string source, string containerSource)
        {
            Init(key, header, source, containerSource, null, null);
        }

        public UIToolItem(string key, string header, string source, string containerSource, string iconSource, string visibilityBinding)
        {
            Init(key, header, source, containerSource, iconSource, visibilityBinding);
        }

        [XmlAttribute]
        public string Key { get { return this.key; } set { this.key = value; } }
        public string Header { get { return this.header; } set { this.header = value; } }
        public string Source { get { return this.source; } set { this.source = value; } }
        public string VisibilityBinding { get { return this.visibilityBinding; } set { this.visibilityBinding = value; } }
        public string ContainerSource { get { return this.containerSource; } set { this.containerSource = value; } }
        public string IconSource { get { return this.iconSource; } set { this.iconSource = value; } }

        /// <summary>
        /// Gets or sets whether the tool is shown expanded while the application runs.
        /// </summary>
        [XmlIgnore]
        public bool IsExpanded { get; set; }

        /// <summary>
        /// Gets or sets the object that the tool's view binds to while the application runs.
        /// </summary>
        [XmlIgnore]
        public object DataContextInstance { get; set; }

        /// <summary>
        /// Unlike the pane version, null and empty are both skipped: a Header of "Tools" merged
        /// with another Header of "" stays "Tools". IsExpanded and DataContextInstance are not
        /// merged.
        /// </summary>
        public void Merge(UIToolItem other)
        {
            if (!String.IsNullOrEmpty(other.Header))
            {
                this.header = other.Header;
            }
            if (!String.IsNullOrEmpty(other.Source))
            {
                this.source = other.Source;
            }
            if (!String.IsNullOrEmpty(other.ContainerSource))
            {
                this.containerSource = other.ContainerSource;
            }
            if (!String.IsNullOrEmpty(other.IconSource))
            {
                this.iconSource = other.IconSource;
            }
            if (!String.IsNullOrEmpty(other.VisibilityBinding))
            {
                this.visibilityBinding = other.VisibilityBinding;
            }
        }

        #region IObbevikConfigure Members

        public object GetConfigNode()
        {
            return this.configNode;
        }

        public void Initialize(object configNode)
        {
            this.configNode = configNode as ConfigNode;
            // A null or non-node argument returns before Init and keeps the previous values.
            if (this.configNode == null)
            {
                return;
            }
            // ContainerSource is also read from the node, so the field default is replaced by
            // whatever GetStringValue returns for it.
            Init(this.configNode.Key,
                this.configNode.GetStringValue("Header"),
                this.configNode.GetStringValue("Source"),
                this.configNode.GetStringValue("ContainerSource"),
                this.configNode.GetStringValue("IconSource"),
                this.configNode.GetStringValue("VisibilityBinding"));
        }
        #endregion
    }
}
