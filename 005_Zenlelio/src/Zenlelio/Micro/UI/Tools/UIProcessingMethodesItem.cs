using System;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.UI.Tools
{
    /// <summary>
    /// One processing method of the UI configuration, keyed by its node's key; it keeps its
    /// configuration node.
    /// </summary>
    [Serializable]
    public class UIProcessingMethodesItem : IZisConfigure
    {
        private string key;

        private ConfigNode configNode = new ConfigNode();

        public string Key
        {
            get { return this.key; }
            set { this.key = value; }
        }

        public override string ToString()
        {
            return this.key;
        }

        /// <summary>
        /// The other item's configuration replaces this one's.
        /// </summary>
        public void Merge(UIProcessingMethodesItem other)
        {
            if (other.configNode != null)
            {
                this.configNode = other.configNode;
            }
        }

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
        }
    }
}
