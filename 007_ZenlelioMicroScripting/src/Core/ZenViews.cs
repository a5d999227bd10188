/*
 * Keeps a live list of the open views of one document for scripts. The constructor finds the
 * document's container, subscribes to its ViewInfos changes and calls Refresh. Refresh clears the
 * list and sends one AddView request per ViewInfo to the scripting provider, together with this
 * instance; the list is filled only by whatever handles those requests. Lookups by index, by view
 * type or by active state then scan that list.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Scripting.Enumerations;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Scripting.Core;
using Zenlelio.Micro.Reflection;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Collections;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// Can be used to enumerate all the open views of one document.
    /// </summary>
    public class ZenViews : StandardOleMarshalObject, IEnumerable<ZenViewBase>
    {
        #region Members

        /// <summary>
        /// The document's container; it stays null when none is found, and the list is then never
        /// filled.
        /// </summary>
        private DocumentContainer container;
        private ObservableCollection<ZenViewBase> collection = new ObservableCollection<ZenViewBase>();

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenViews"/> class.
        /// </summary>
        public ZenViews(ZenDocument document)
            : base()
        {
            // Attach the collection changed event.
            DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(document.Core);
            // With no container, no handler is attached and the collection stays empty.
            if (null != container)
            {
                this.container = container;
                this.container.ViewInfos.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.OnViewInfosCollectionChanged);
                this.Refresh();
            }
        }

        /// <summary>
        /// If the collection inside the view infos changes, to change in the Refresh method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnViewInfosCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// Get the count.
        /// </summary>
        public int Count
        {
            get { return this.collection.Count; }
        }

        /// <summary>
        /// Get the view at the specified index.
        /// </summary>
        public ZenViewBase this[int index]
        {
            get
            {
                // An index at or past Count returns null instead of throwing; a negative index
                // still reaches the collection and throws ArgumentOutOfRangeException.
                return (this.collection.Count > index) ? collection[index] : null;
            }
        }

        /// <summary>
        /// Get or set the active view.
        /// </summary>
        public ZenViewBase ActiveView
        {
            get
            {
                // Returns the first view whose viewer reports itself active, or null if none does
                // or the list is empty.
                foreach (ZenViewBase view in this.collection)
                {
                    if (view.Core.IsActive)
                        return view;
                }
                return null;
            }
            set
            {
                // Selection goes through ActiveViewType, so the last listed view of the same type
                // is made current, not necessarily value itself.
                this.ActiveViewType = value.ViewType;
            }
        }

        /// <summary>
        /// Get or set the active view.
        /// </summary>
        public ZenDocumentView ActiveViewType
        {
            get
            {
                ZenViewBase active = this.ActiveView;
                return (null != active) ? active.ViewType : default(ZenDocumentView);
            }
            set
            {
                // Acts on this document's container. Every listed view whose
                // type equals value sets CurrentItem in turn, so the last match wins.
                DocumentContainer container = this.container;
                if (null != container)
                {
                    foreach (ZenViewBase view in this.collection)
                    {
                        if (view.ViewType == value)
                        {
                            container.ViewInfos.CurrentItem = view.Info;
                        }
                    }
                }
            }
        }


        internal ObservableCollection<ZenViewBase> Collection
        {
            get { return this.collection; }
        }

        /// <summary>
        /// Get the view by ZeiViewType.
        /// </summary>
        /// <param name="viewType"></param>
        /// <returns></returns>
        public ZenViewBase GetByViewType(ZenDocumentView viewType)
        {
            foreach (ZenViewBase view in this.collection)
            {
                if (view.ViewType == viewType)
                    return view;
            }
            return null;
        }

        #region Internal members

        internal void Refresh()
        {
            // Clearing first drops views that no longer exist. Each AddView request carries the
            // ViewInfo and this instance, and nothing is added here directly.
            this.collection.Clear();

            foreach (ViewInfo info in container.ViewInfos)
            {
                InteractiveScriptingRequest request = new InteractiveScriptingRequest(String.Empty, "AddView", new object[] { info, this });
                InteractiveScriptingProvider.Instance.ProcessRequest(request);
            }
        }

        #endregion

        #region IEnumerable<ZenViewBase> Members

        [ComVisible(false)]
        public IEnumerator<ZenViewBase> GetEnumerator()
        {
            // Enumerates the live collection, so a view change that arrives mid-enumeration
            // triggers Refresh and the enumerator then throws InvalidOperationException on its
            // next step.
            return this.collection.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.collection.GetEnumerator();
        }

        #endregion
    }
}
