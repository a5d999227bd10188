/*
 * Describes one document pane by key, header, source, icon, binding names and an options area, set
 * through constructors and setters or from a configuration node. Initialize passes the node's
 * string values through Init and gives the node's ViewOptionsArea child to the options area.
 * GetConfigNode returns the node last passed in. Merge overlays another pane's non-null values
 * onto this one. For XML serialization, Key is written as an attribute.
 */
using System;
using System.Xml.Serialization;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.UI.Configuration
{
    [Serializable]
    public class UIDocumentPane : IObbevikConfigure
    {
        private string header;
        private string key;
        private string source;
        private string iconSource;
        /// <summary>
        /// Stays null until set by Merge or the setter, or until the getter first reads it and
        /// creates an empty area.
        /// </summary>
        private UIViewOptionsArea viewOptionsArea;
        private string visibilityBinding;
        private string selectedBinding;
        private string ignoreStandardOptions;

        /// <summary>
        /// Assigns every field, including nulls, so the shorter constructors leave the remaining
        /// values null; viewOptionsArea and configNode are not touched.
        /// </summary>
        internal void Init(string key, string header, string source, string selectedBinding, string visibilityBinding, string ignoreStandardOptions, string iconSource)
        {
            this.key = key;
            this.header = header;
            this.source = source;
            this.visibilityBinding = visibilityBinding;
            this.selectedBinding = selectedBinding;
            this.ignoreStandardOptions = ignoreStandardOptions;
            this.iconSource = iconSource;
        }

        /// <summary>
        /// Starts as an empty node, so GetConfigNode returns a node before Initialize; Initialize
        /// replaces it, storing null for a non-node argument.
        /// </summary>
        private ConfigNode configNode = new ConfigNode();

        public UIDocumentPane()
        {
        }

        public UIDocumentPane(string key)
        {
            Init(key, null, null, null, null, null, null);
        }

        public UIDocumentPane(string key, string header)
        {
            Init(key, header, null, null, null, null, null);
        }

        public UIDocumentPane(string key, string header, string source)
        {
            Init(key, header, source, null, null, null, null);
        }

        [XmlAttribute]
        public string Key { get { return this.key; } set { this.key = value; } }
        public string Header { get { return this.header; } set { this.header = value; } }
        public string Source { get { return this.source; } set { this.source = value; } }
        public string IconSource { get { return this.iconSource; } set { this.iconSource = value; } }

        public UIViewOptionsArea ViewOptionsArea
        {
            get
            {
                if (this.viewOptionsArea == null)
                {
                    this.viewOptionsArea = new UIViewOptionsArea();
                }
                return this.viewOptionsArea;
            }
            set { this.viewOptionsArea = value; }
        }

        public override string ToString()
        {
            return key;
        }

        public string VisibilityBinding { get { return this.visibilityBinding; } set { this.visibilityBinding = value; } }
        public string SelectedBinding { get { return this.selectedBinding; } set { this.selectedBinding = value; } }
        public string IgnoreStandardOptions { get { return this.ignoreStandardOptions; } set { this.ignoreStandardOptions = value; } }

        /// <summary>
        /// Only null is skipped, so an empty string still overwrites: a Header of "Main" merged
        /// with another Header of "" becomes "". other must not be null.
        /// </summary>
        public void Merge(UIDocumentPane other)
        {
            if (other.Header != null)
            {
                this.header = other.Header;
            }
            if (other.Source != null)
            {
                this.source = other.Source;
            }
            if (other.IconSource != null)
            {
                this.IconSource = other.IconSource;
            }
            // The field is read so that an area the getter would create on demand is not taken.
            // A set options area from other is taken by reference.
            if (other.viewOptionsArea != null)
            {
                this.viewOptionsArea = other.ViewOptionsArea;
            }

            if (other.visibilityBinding != null)
            {
                this.visibilityBinding = other.visibilityBinding;
            }
            if (other.selectedBinding != null)
            {
                this.selectedBinding = other.selectedBinding;
            }
            if (other.ignoreStandardOptions != null)
            {
                this.ignoreStandardOptions = other.ignoreStandardOptions;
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
            // A null or non-node argument stops here and keeps the earlier field values.
            if (this.configNode == null)
            {
                return;
            }
            // The arguments follow Init's parameter order, with SelectedBinding before
            // VisibilityBinding.
            Init(this.configNode.Key,
                this.configNode.GetStringValue("Header"),
                this.configNode.GetStringValue("Source"),
                this.configNode.GetStringValue("SelectedBinding"),
                this.configNode.GetStringValue("VisibilityBinding"),
                this.configNode.GetStringValue("IgnoreStandardOptions"),
                this.configNode.GetStringValue("IconSource"));
            // Reading the property creates the area when it is missing, so the child node always
            // reaches an area.
            this.ViewOptionsArea.Initialize(this.configNode.OpenChildNode("ViewOptionsArea", true));
        }
        #endregion
    }
}
