using System;
using System.Xml.Serialization;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.UI.Configuration
{
    /// <summary>
    /// How the window of one document type is built: keyed by the document type, it names the
    /// thumbnail source, the view options area and the panes (tabs) that show the document.
    /// </summary>
    [Serializable]
    public class UIDocumentWindowTemplate : IZisConfigure
    {
        private string key;
        private string thumbnail;
        private UIViewOptionsArea viewOptionsArea;
        private UIDocumentPaneCollection panes;

        private ConfigNode configNode = new ConfigNode();

        [XmlAttribute]
        public string Key { get { return this.key; } set { this.key = value; } }

        public string Thumbnail { get { return this.thumbnail; } set { this.thumbnail = value; } }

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

        public UIDocumentPaneCollection Panes
        {
            get
            {
                if (this.panes == null)
                {
                    this.panes = new UIDocumentPaneCollection();
                }
                return this.panes;
            }
            set { this.panes = value; }
        }

        public override string ToString()
        {
            return key;
        }

        /// <summary>
        /// A copy with its own pane list (the panes themselves are shared), so panes can be
        /// removed from the copy without touching this template.
        /// </summary>
        public object Clone()
        {
            var copy = new UIDocumentWindowTemplate { key = this.key, thumbnail = this.thumbnail, viewOptionsArea = this.viewOptionsArea };
            foreach (UIDocumentPane pane in this.Panes)
            {
                copy.Panes.Add(pane);
            }
            return copy;
        }

        /// <summary>
        /// Takes what other sets: its thumbnail and view options area replace these; a pane of a
        /// key held here is merged, a new pane is added.
        /// </summary>
        public void Merge(UIDocumentWindowTemplate other)
        {
            if (other.Thumbnail != null)
            {
                this.thumbnail = other.Thumbnail;
            }
            if (other.viewOptionsArea != null)
            {
                this.viewOptionsArea = other.viewOptionsArea;
            }
            foreach (UIDocumentPane pane in other.Panes)
            {
                if (this.Panes.Contains(pane.Key))
                {
                    this.Panes[pane.Key].Merge(pane);
                }
                else
                {
                    this.Panes.Add(pane);
                }
            }
        }

        #region IZisConfigure Members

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
            this.key = this.configNode.Key;
            this.thumbnail = this.configNode.GetStringValue("Thumbnail");
            this.ViewOptionsArea.Initialize(this.configNode.OpenChildNode("ViewOptionsArea", true));
            this.Panes.Initialize(this.configNode.OpenChildNode("Panes", true));
        }
        #endregion
    }
}
