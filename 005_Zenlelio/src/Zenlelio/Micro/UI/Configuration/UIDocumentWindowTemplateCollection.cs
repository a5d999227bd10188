/*
 * Builds a collection of UIDocumentWindowTemplate items, keyed by each item's Key, from the
 * children of a ConfigNode. Initialize clears the collection, keeps the node for GetConfigNode and
 * initializes one template per child.
 */
using System;

using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.UI.Configuration
{
    [Serializable()]
    public class UIDocumentWindowTemplateCollection : System.Collections.ObjectModel.KeyedCollection<string, UIDocumentWindowTemplate>, IZisConfigure
    {
        protected override String GetKeyForItem(UIDocumentWindowTemplate item)
        {
            return item.Key;
        }

        private ConfigNode configNode = new ConfigNode();

        #region IZisConfigure Members

        public object GetConfigNode()
        {
            return configNode;
        }

        public void Initialize(object configNode)
        {
            this.Clear();

            // A non-ConfigNode argument is stored as null, which leaves the collection empty and
            // makes GetConfigNode return null.
            this.configNode = configNode as ConfigNode;

            if (this.configNode == null || this.configNode.ChildNodes == null)
            {
                return;
            }

            
            foreach (ConfigNode node in this.configNode.ChildNodes)
            {
                UIDocumentWindowTemplate menuItem = new UIDocumentWindowTemplate();
                menuItem.Initialize(node);
                // If two children yield the same Key, Add throws ArgumentException, because
                // KeyedCollection rejects duplicate keys.
                this.Add(menuItem);
            }
        }

        #endregion
    }
}
