/*
 * UIToolArea is a serializable configuration for a tool area, holding a keyed collection of tab
 * configurations. Tabs are created on first use. AddTab merges a tab into an existing entry with
 * the same key, and Merge folds another area's tabs in through AddTab. CurrentItem tracks the
 * shown tab only at run time and raises CurrentItemChanged with the old and new tab. Initialize
 * loads the tabs from the "Tabs" child of a ConfigNode.
 */
using System;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.UI.Configuration
{
    [Serializable]
    public class UIToolArea : IZisConfigure
    {
        /// <summary>
        /// If the setter assigns null, the next Tabs read creates a fresh empty collection.
        /// </summary>
        private UIToolAreaTabItemCollection tabs;
        /// <summary>
        /// 用于存储工具区选项卡配置的集合。
        /// 获取工具区选项卡配置的集合。
        /// </summary>
        public UIToolAreaTabItemCollection Tabs
        {
            get
            {
                if (tabs == null)
                {
                    tabs = new UIToolAreaTabItemCollection();
                }
                return tabs;
            }
            set { tabs = value; }
        }

        /// <summary>
        /// The selection is excluded from serialization and XML, so after loading, CurrentItem is
        /// null until it is set.
        /// </summary>
        [NonSerialized]
        private UIToolAreaTabItem currentItem;

        /// <summary>
        /// Raised when another tab becomes the current one.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<ToolAreaCurrentItemChangedArgs> CurrentItemChanged;

        /// <summary>
        /// Gets the tabs of the tool area (the same collection as Tabs).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public UIToolAreaTabItemCollection Items
        {
            // This returns the same object as Tabs, so a change made through either is seen by
            // both.
            get { return this.Tabs; }
        }

        /// <summary>
        /// Gets or sets the tab that is shown; setting another tab raises CurrentItemChanged.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public UIToolAreaTabItem CurrentItem
        {
            get
            {
                return this.currentItem;
            }

            set
            {
                // Setting the tab that is already current raises nothing.
                if (this.currentItem == value)
                {
                    return;
                }

                UIToolAreaTabItem oldItem = this.currentItem;
                this.currentItem = value;
                // The handler is copied to a local first so that it cannot become null between the
                // check and the call.
                EventHandler<ToolAreaCurrentItemChangedArgs> handler = this.CurrentItemChanged;
                if (handler != null)
                {
                    // Either tab may be null, for example the old tab on the first selection.
                    handler(this, new ToolAreaCurrentItemChangedArgs(oldItem, value));
                }
            }
        }
        /// <summary>
        /// 添加一个选项卡配置到集合中。
        /// 如果已存在该选项卡，则合并到对应的选项卡配置中。
        /// </summary>
        /// <param name="tab">要添加的选项卡配置。</param>
        public void AddTab(UIToolAreaTabItem tab)
        {
            if (tabs == null)
            {
                tabs = new UIToolAreaTabItemCollection();
            }
            // Each key appears only once. Adding a second tab with key "X" merges it into the
            // first "X" tab instead of adding an entry.
            if (tabs.Contains(tab.Key))
            {
                tabs[tab.Key].Merge(tab);
                return;
            }
            tabs.Add(tab);
        }
        /// <summary>
        /// 合并另一个工具区配置中的所有选项卡配置到当前配置中。
        /// </summary>
        /// <param name="other">要合并的另一个工具区配置对象。</param>
        public void Merge(UIToolArea other)
        {
            if (other.Tabs != null)
            {
                // Because each tab goes through AddTab, keys already present are merged and new
                // keys are appended.
                foreach (UIToolAreaTabItem tab in other.Tabs)
                {
                    AddTab(tab);
                }
            }
        }
        /// <summary>
        /// The node starts as an empty ConfigNode, so GetConfigNode returns an object before
        /// Initialize runs.
        /// </summary>
        private ConfigNode configNode = new ConfigNode();
        /// <summary>
        /// 获取配置节点对象。
        /// </summary>
        /// <returns>当前的配置节点对象。</returns>
        public object GetConfigNode()
        {
            return configNode;
        }
        /// <summary>
        /// 使用给定的配置节点对象初始化当前对象。
        /// </summary>
        /// <param name="configNode">要初始化的配置节点对象。</param>
        public void Initialize(object configNode)
        {
            // If the argument is not a ConfigNode, the field becomes null, the tabs are left
            // untouched and GetConfigNode then returns null.
            this.configNode = configNode as ConfigNode;
            if (this.configNode == null)
                return;
            // The Tabs getter creates the collection if needed before it initializes itself from
            // the "Tabs" child node.
            Tabs.Initialize(this.configNode.OpenChildNode("Tabs", true));
        }
    }
}
