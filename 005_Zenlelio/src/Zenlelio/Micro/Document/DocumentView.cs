/*
 * SimpleObjectMoniker resolves an object lazily from a source string and discards it when the
 * source changes, and PaneInfo and PaneInfoCollection hold header, source and view-options data
 * for panes in an observable list. DocumentViewConnector exposes Document and Viewer with change
 * notifications. A connector built with a parent subscribes to the parent's PropertyChanged
 * through a private WeakContainer and copies the parent's Document each time the parent reports a
 * "Document" change. The event holds only the weak container, so the child can be collected. The
 * container unhooks itself from the parent on the first event after its child is gone.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Zenlelio.Micro.UI.Configuration;
using Zenlelio.Micro.Utilities;

namespace  Zenlelio.Micro.Document
{
    /// <summary>
    /// 简单对象包装类。
    /// </summary>
    public class SimpleObjectMoniker
    {
        private string source;
        private object instance;

        public string Source
        {
            get { return source; }
            set
            {
                // Only a different string clears the cache, so assigning the same source again
                // keeps the resolved instance.
                if (source != value)
                {
                    source = value;
                    // Clearing the cache makes the next Instance read resolve again from the new
                    // source.
                    instance = null;
                }
            }
        }
        /// <summary>
        /// 实例对象。
        /// </summary>
        public Object Instance
        {
            get
            {
                // A null result is not cached as a value, so while resolution yields null every
                // read calls Helpers.UIElementFromSource again.
                if (instance == null)
                {
                    instance = Helpers.UIElementFromSource(source);
                }
                return instance;
            }
            // A value set here bypasses the source and is kept until Source changes to a different
            // string.
            set
            {
                instance = value;
            }
        }
    }
    /// <summary>
    /// 面板信息
    /// </summary>
    public class PaneInfo
    {
        private string header;
        private string source;
        private UIViewOptionsArea viewOptionsArea;

        public string Header
        {
            get { return header; }
            set { header = value; }
        }
        public string Source
        {
            get { return source; }
            set { source = value; }
        }
        public UIViewOptionsArea ViewOptionsArea
        {
            get { return viewOptionsArea; }
            set { viewOptionsArea = value; }
        }
    }
    /// <summary>
    /// 面板集合
    /// </summary>
    public class PaneInfoCollection : ObservableCollection<PaneInfo>
    { }
    /// <summary>
    /// 文档视图连接器
    /// </summary>
    public class DocumentViewConnector : INotifyPropertyChanged
    {
        private object document;
        private string source;
        /// <summary>
        /// The container, not this connector, is what the parent's event list refers to, so the
        /// parent does not keep this child alive.
        /// </summary>
        private WeakContainer weakContainer;
        private WeakReference parentReference;
        private object viewer;

        /// <summary>
        /// The collection is created with the connector and has no setter, so anything bound to
        /// OptionsPaneInfos always sees the same instance.
        /// </summary>
        private PaneInfoCollection optionsPaneInfos = new PaneInfoCollection();
        /// <summary>
        /// 获取视图选项对应的面板信息集合。
        /// </summary>
        public PaneInfoCollection OptionsPaneInfos
        {
            get { return optionsPaneInfos; }
        }
        public string Source
        {
            get { return source; }
            set { source = value; }
        }
        /// <summary>
        /// 创建实例
        /// </summary>
        public DocumentViewConnector()
        {
        }
        /// <summary>
        /// 创建实例
        /// </summary>
        public DocumentViewConnector(DocumentViewConnector parent)
        {
            // With a null parent this behaves like the parameterless constructor, and Document
            // changes only when set directly.
            if (parent != null)
            {
                weakContainer = new WeakContainer(this);
                parentReference = new WeakReference(parent);
                // The parent's current Document is not copied here, so the child picks up only
                // changes made after construction.
                parent.PropertyChanged += weakContainer.PropertyChanged;
            }
        }
        /// <summary>
        /// 父级属性值发生改变事件委托
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="e">属性值发生变化后的参数</param>
        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Document is propagated, and a parent's Viewer change is ignored.
            if (e.PropertyName != "Document")
            {
                return;
            }
            if (parentReference != null && parentReference.IsAlive == true)
            {
                object target = parentReference.Target;
                // The sender check limits updates to events raised by the stored parent.
                if (sender == target)
                {
                    DocumentViewConnector connector = target as DocumentViewConnector;
                    if (connector != null)
                    {
                        // Assigning through the setter raises this connector's own "Document"
                        // event, so chains pass changes down. For example, with A as the parent of
                        // B and B as the parent of C, setting A.Document updates B, and B's event
                        // then updates C.
                        this.Document = connector.Document;
                    }
                }
            }
        }
        /// <summary>
        /// 文档对象。
        /// </summary>
        public object Document
        {
            get { return document; }
            set
            {
                // The comparison is by reference, so setting the same instance raises no event.
                if (document != value)
                {
                    document = value;
                    OnPropertyChanged("Document");
                }
            }
        }
        /// <summary>
        /// 视图对象
        /// </summary>
        public object Viewer
        {
            get { return viewer; }
            set
            {
                // Unlike Document, Viewer raises PropertyChanged on every assignment, even when
                // the value is unchanged.
                viewer = value;
                OnPropertyChanged("Viewer");
            }
        }
        #region INotifyPropertyChanged 成员
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 触发属性更该事件委托
        /// </summary>
        /// <param name="name">属性更该后获取属性的名称</param>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        /// <summary>
        /// 弱引用容器对象
        /// </summary>
        private class WeakContainer : WeakReference
        {
            public WeakContainer(DocumentViewConnector target)
                : base(target)
            {
            }
            internal void PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Target is null once the child connector has been collected.
                DocumentViewConnector repository=Target as DocumentViewConnector ;
                if (repository != null)
                {
                    repository.Parent_PropertyChanged(sender, e);
                }
                else
                {
                    // The dead container removes itself from the parent that raised the event, so
                    // it is dropped after the parent's next property change of any name.
                    DocumentViewConnector restContainer= sender as DocumentViewConnector;
                    if (restContainer != null)
                    {
                        restContainer.PropertyChanged -= this.PropertyChanged;
                    }
                }
            }
        }
    }
}
