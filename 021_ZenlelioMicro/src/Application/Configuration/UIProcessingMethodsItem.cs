/*
 * One entry of a processing method list of the UI configuration, read from its configuration node:
 * a group (no Source and no Function) with the entries of its Items node, or a function given by
 * its Function name, or by the DataContext and Source of its parameter view. Name falls back to
 * the node's key; an entry is enabled unless its node says IsEnabled false.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.Application.Configuration
{
    public class UIProcessingMethodsItem
    {
        private readonly List<UIProcessingMethodsItem> items = new List<UIProcessingMethodsItem>();

        public UIProcessingMethodsItem()
        {
            this.IsEnabled = true;
        }

        public string Key { get; set; }

        public string Name { get; set; }

        public string Function { get; set; }

        public string DataContext { get; set; }

        public string Source { get; set; }

        public string VisibilityBinding { get; set; }

        public string IconSource { get; set; }

        public string HelpID { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets the entries of a group; empty for a function entry.
        /// </summary>
        public IList<UIProcessingMethodsItem> Items
        {
            get { return this.items; }
        }

        /// <summary>
        /// Reads one entry and, recursively, the entries of its Items node. A null node gives null.
        /// </summary>
        public static UIProcessingMethodsItem FromConfigNode(ConfigNode node)
        {
            if (node == null)
            {
                return null;
            }

            var item = new UIProcessingMethodsItem
            {
                Key = node.Key,
                Name = node.GetStringValue("Name"),
                Function = node.GetStringValue("Function"),
                DataContext = node.GetStringValue("DataContext"),
                Source = node.GetStringValue("Source"),
                VisibilityBinding = node.GetStringValue("VisibilityBinding"),
                IconSource = node.GetStringValue("IconSource"),
                HelpID = node.GetStringValue("HelpID"),
            };
            if (string.IsNullOrEmpty(item.Name))
            {
                item.Name = item.Key;
            }
            if (node["IsEnabled"] != null)
            {
                item.IsEnabled = node.GetBoolValue("IsEnabled");
            }

            item.items.AddRange(FromConfigNodes(node["Items"]));
            return item;
        }

        /// <summary>
        /// Reads the entries that are the child nodes of the given node, in their order; a null node
        /// or one without children gives none.
        /// </summary>
        public static List<UIProcessingMethodsItem> FromConfigNodes(ConfigNode listNode)
        {
            var list = new List<UIProcessingMethodsItem>();
            if (listNode != null && listNode.ChildNodes != null)
            {
                foreach (ConfigNode child in listNode.ChildNodes)
                {
                    list.Add(FromConfigNode(child));
                }
            }
            return list;
        }
    }
}
