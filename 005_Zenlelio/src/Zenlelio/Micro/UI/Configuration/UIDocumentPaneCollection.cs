/*
 * Holds document panes keyed by their Key and rebuilds them from a configuration node: Initialize
 * empties the collection, then creates and adds one pane per child node.
 */
using System;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.UI.Configuration
{
    [Serializable]
    public class UIDocumentPaneCollection : KeyedCollection<string, UIDocumentPane>, IObbevikConfigure
    {
        protected override string GetKeyForItem(UIDocumentPane item)
        {
            return item.Key;
        }

        #region IObbevikConfigure Members

        ConfigNode configNode = new ConfigNode();

        public object GetConfigNode()
        {
            return this.configNode;
        }

        public void Initialize(object configNode)
        {
            // Clearing first means a null node, or one without children, leaves the collection
            // empty instead of keeping older panes.
            this.Clear();
            this.configNode = configNode as ConfigNode;
            if (this.configNode == null)
            {
                return;
            }
            if (this.configNode.ChildNodes == null)
            {
                return;
            }

            UIDocumentPane pane;

            foreach (ConfigNode childNode in this.configNode.ChildNodes)
            {
                pane = new UIDocumentPane();
                pane.Initialize(childNode);
                // A child whose Key is already present makes the keyed collection throw, which
                // ends the loop and keeps the panes added before it.
                base.Add(pane);
            }
        }
        #endregion
    }
}
