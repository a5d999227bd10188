/*
 * The views of one document container, in the order they are shown, with the current one. A view
 * is found by its name or by the type of its viewer (the first view whose viewer type is, or derives
 * from, the given type); a name or type that no view has gives null.
 * Removing the current view makes the first remaining view current.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Zenlelio.Micro.Application
{
    public class ViewInfoCollection : ObservableCollection<ViewInfo>
    {
        private ViewInfo currentItem;

        /// <summary>
        /// Raised after the current view has changed.
        /// </summary>
        public event EventHandler CurrentItemChanged;

        /// <summary>
        /// Gets the view of the given name, or null.
        /// </summary>
        public ViewInfo this[string name]
        {
            get
            {
                foreach (ViewInfo info in this)
                {
                    if (info != null && info.Name == name)
                    {
                        return info;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the first view whose viewer type is the given type or derives from it, or null.
        /// </summary>
        public ViewInfo this[Type viewerType]
        {
            get
            {
                foreach (ViewInfo info in this)
                {
                    if (info != null && info.ViewerType != null && viewerType != null && viewerType.IsAssignableFrom(info.ViewerType))
                    {
                        return info;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the current view.
        /// </summary>
        public ViewInfo CurrentItem
        {
            get { return this.currentItem; }
            set
            {
                if (this.currentItem != value)
                {
                    this.currentItem = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("CurrentItem"));
                    EventHandler handler = this.CurrentItemChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        public bool Contains(Type viewerType)
        {
            return this[viewerType] != null;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            if (this.currentItem != null && !this.Contains(this.currentItem))
            {
                this.CurrentItem = this.Count > 0 ? this[0] : null;
            }
        }
    }
}
