/*
 * Describes one view option entry made of a key, a header, a source and two display flags. The
 * keyed constructors all pass through Init, using null for any string left out and false for any
 * flag left out. Initialize fills the same fields from a ConfigNode instead. Merge lays another
 * entry's non-empty header and source over this one. Key is written as an XML attribute when
 * XmlSerializer is used.
 */
using System;
using System.Xml.Serialization;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.UI.Configuration
{
    [Serializable]
    public class UIViewOptionsItem : IObbevikConfigure
    {
        public UIViewOptionsItem()
        { }

        public UIViewOptionsItem(string key)
        {
            Init(key, null, null, false, false);
        }

        public UIViewOptionsItem(string key, string header)
        {
            Init(key, header, null, false, false);
        }

        public UIViewOptionsItem(string key, string header, string source)
        {
            Init(key, header, source, false, false);
        }

        public UIViewOptionsItem(string key, string header, string source, bool isAdvancedContent)
        {
            Init(key, header, source, isAdvancedContent, false);
        }

        public UIViewOptionsItem(string key, string header, string source, bool isAdvancedContent, bool isCollapsed)
        {
            Init(key, header, source, isAdvancedContent, isCollapsed);
        }

        /// <summary>
        /// This is the single place the five fields are set, so the overloads and Initialize stay
        /// consistent; it leaves configNode alone.
        /// </summary>
        internal void Init(string key, string header, string source, bool isAdvancedContent, bool isCollapsed)
        {
            this.key = key;
            this.header = header;
            this.source = source;
            this.isAdvancedContent = isAdvancedContent;
            this.isCollapsed = isCollapsed;
        }

        private string key;
        [XmlAttribute]
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        private string header;
        public string Header
        {
            get { return header; }
            set { header = value; }
        }

        private string source;
        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        private bool isAdvancedContent;
        public bool IsAdvancedContent
        {
            get { return isAdvancedContent; }
            set { isAdvancedContent = value; }
        }

        private bool isCollapsed;
        public bool IsCollapsed
        {
            get { return isCollapsed; }
            set { isCollapsed = value; }
        }

        /// <summary>
        /// Only header and source change, and only when the other value is neither null nor empty;
        /// key and both flags keep this item's values. Example: merging an item with header "Tools"
        /// and an empty source changes only the header.
        /// </summary>
        public void Merge(UIViewOptionsItem other)
        {
            if (!string.IsNullOrEmpty(other.Header))
                header = other.Header;
            if (!string.IsNullOrEmpty(other.Source))
                source = other.Source;
        }

        /// <summary>
        /// Starts as a new ConfigNode; Initialize replaces it, and passing anything that is not a
        /// ConfigNode leaves it null.
        /// </summary>
        ConfigNode configNode = new ConfigNode();
        public object GetConfigNode()
        {
            return this.configNode;
        }

        public void Initialize(object configNode)
        {
            this.configNode = (configNode as ConfigNode);
            // In that case the fields keep their earlier values, but GetConfigNode now returns
            // null.
            if (this.configNode == null) return;

            // Key comes from the node's own Key, while the other four values are looked up by
            // name.
            Init(
                this.configNode.Key,
                this.configNode.GetStringValue("Header"),
                this.configNode.GetStringValue("Source"),
                this.configNode.GetBoolValue("IsAdvancedContent"),
                this.configNode.GetBoolValue("IsCollapsed"));
        }
    }
}
