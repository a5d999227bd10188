/*
 * UIViewOptionsGroup is a keyed group of view-option items with a header, and it can be filled
 * from code, by merging, or from a ConfigNode. AddItem and Merge combine items by key, so a key
 * occurs once per group. UIViewOptionsGroupCollection indexes groups by their Key. Its Initialize
 * rebuilds the collection from a node's children. Each child yields a new group that reads its
 * key, its "Header" value and its "Items" child.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.UI.Configuration
{
	[Serializable]
	public class UIViewOptionsGroup : IZisConfigure
	{
		private string header;
		private string key;
		private UIViewOptionsItemCollection items;

		public UIViewOptionsGroup()
		{
		}

		/// <summary>
		/// The header stays null with this constructor.
		/// </summary>
		public UIViewOptionsGroup(string key)
		{
			Init(key, null);
		}

		public UIViewOptionsGroup(string key, string header)
		{
			Init(key, header);
		}

		/// <summary>
		/// Returns null for a group built without a key until Key is set.
		/// </summary>
		public override string ToString()
		{
			return key;
		}

		[XmlAttribute]
		public string Key
		{
			get
			{
				return key;
			}
			set
			{
				key = value;
			}
		}
		public string Header
		{
			get
			{
				return header;
			}
			set
			{
				header = value;
			}
		}

		/// <summary>
		/// Constructors and Initialize share this helper, and it overwrites both fields, so
		/// Initialize replaces any earlier header with the node's value.
		/// </summary>
		internal void Init(string key, string header)
		{
			this.key = key;
			this.header = header;
		}

        /// <summary>
        /// 合并另一个 UIViewOptionsGroup 到当前对象中。
        /// </summary>
        /// <param name="other">另一个要合并的 UIViewOptionsGroup 对象。</param>
        public void Merge(UIViewOptionsGroup other)
		{
			// A null header in the other group keeps the current one, while any non-null header,
			// even an empty one, replaces it.
			if (other.Header != null)
				header = other.Header;
			if (other.Items != null)
			{
				// Each incoming item goes through AddItem, so existing keys are merged rather than
				// duplicated.
				foreach (UIViewOptionsItem item in other.Items)
				{
					AddItem(item);
				}
			}
		}

		public UIViewOptionsItemCollection Items
		{
			get
			{
				if (items == null)
				{
					items = new UIViewOptionsItemCollection();
				}
				return items;
			}
			set
			{
				items = value;
			}
		}

		public void AddItem(UIViewOptionsItem item)
		{
			if (items == null)
			{
				items = new UIViewOptionsItemCollection();
			}
			// An item whose key already exists is merged into the stored item and never added
			// twice.
			if (items.Contains(item.Key))
			{
				items[item.Key].Merge(item);
				return;
			}
			items.Add(item);
		}

		/// <summary>
		/// The node starts as an empty ConfigNode, so GetConfigNode returns an object before
		/// Initialize runs.
		/// </summary>
		private ConfigNode configNode = new ConfigNode();
        /// <summary>
        /// 获取配置节点的对象。
        /// </summary>
        /// <returns>配置节点的对象。</returns>
        public object GetConfigNode()
		{
			return configNode;
		}
        /// <summary>
        /// 用指定的配置节点对象初始化当前实例。
        /// </summary>
        /// <param name="configNode">要初始化的配置节点对象。</param>
        public void Initialize(object configNode)
		{
			this.configNode = configNode as ConfigNode;
			if (this.configNode == null)
				return;
			// The key comes from the node itself and the header from its "Header" string value.
			Init(this.configNode.Key, this.configNode.GetStringValue("Header"));
			Items.Initialize(this.configNode.OpenChildNode("Items", true));
		}
	}

	[Serializable]
	public class UIViewOptionsGroupCollection : KeyedCollection<string, UIViewOptionsGroup>, IZisConfigure
	{
		/// <summary>
		/// The collection takes the key when a group is inserted, so a group whose Key changes
		/// afterwards stays indexed under its old key.
		/// </summary>
		protected override string GetKeyForItem(UIViewOptionsGroup item)
		{
			return item.Key;
		}

		private ConfigNode configNode = new ConfigNode();
        /// <summary>
        /// 获取配置节点的对象。
        /// </summary>
        /// <returns>配置节点的对象。</returns>
        public object GetConfigNode()
		{
			return configNode;
		}
        /// <summary>
        /// 用指定的配置节点对象初始化当前实例。
        /// </summary>
        /// <param name="configNode">要初始化的配置节点对象。</param>
        public void Initialize(object configNode)
		{
			// Clearing comes first, so a null or childless node leaves the collection empty.
			this.Clear();
			this.configNode = configNode as ConfigNode;
			if (this.configNode == null || this.configNode.ChildNodes == null)
				return;
            UIViewOptionsGroup item;
			foreach (ConfigNode child in this.configNode.ChildNodes)
			{
				// Each group is initialized before Add because its key is read at insertion. Two
				// children with the same key make Add throw ArgumentException.
				item = new UIViewOptionsGroup();
				item.Initialize(child);
				this.Add(item);
			}
		}
	}
}
