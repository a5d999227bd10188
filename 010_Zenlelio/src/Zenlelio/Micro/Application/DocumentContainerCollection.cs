/*
 * One pane of the document area: its open containers (Items, in tab order) and the one on top.
 * Making a pane current (IsCurrentCollection) makes its top container the area's current one.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Zenlelio.Micro.Application
{
    public class DocumentContainerCollection : INotifyPropertyChanged
    {
        private readonly DocumentContainerArea area;
        private readonly ObservableCollection<DocumentContainer> items = new ObservableCollection<DocumentContainer>();
        private DocumentContainer currentDocumentContainer;

        internal DocumentContainerCollection(DocumentContainerArea area)
        {
            this.area = area;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the containers of this pane in tab order.
        /// </summary>
        public ObservableCollection<DocumentContainer> Items
        {
            get { return this.items; }
        }

        /// <summary>
        /// Gets or sets the container on top of this pane; only a container of this pane (or null).
        /// </summary>
        public DocumentContainer CurrentDocumentContainer
        {
            get { return this.currentDocumentContainer; }
            set
            {
                if (value != null && !this.items.Contains(value))
                {
                    throw new ArgumentException("The container is not in this collection.", nameof(value));
                }

                if (this.currentDocumentContainer != value)
                {
                    this.currentDocumentContainer = value;
                    this.OnPropertyChanged("CurrentDocumentContainer");
                    this.area.OnCollectionCurrentChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this pane is the area's current one; setting it makes it so.
        /// </summary>
        public bool IsCurrentCollection
        {
            get { return this.area.CurrentDocumentContainerCollection == this; }
            set
            {
                if (value)
                {
                    this.area.CurrentDocumentContainerCollection = this;
                }
            }
        }

        /// <summary>
        /// Closes a container of this pane and removes it.
        /// </summary>
        /// <param name="container">The container to close.</param>
        /// <param name="ignoreCancel">True to close the document even when a handler cancels.</param>
        /// <returns>True when the container was closed.</returns>
        public bool CloseItem(DocumentContainer container, bool ignoreCancel)
        {
            if (container == null || !this.items.Contains(container))
            {
                return false;
            }

            return this.area.CloseItem(container, ignoreCancel);
        }

        internal void AddItem(DocumentContainer container)
        {
            this.items.Add(container);
        }

        internal void RemoveItem(DocumentContainer container)
        {
            int index = this.items.IndexOf(container);
            if (index < 0)
            {
                return;
            }

            this.items.RemoveAt(index);
            if (this.currentDocumentContainer == container)
            {
                // The neighbour that took its place (or the last one) comes on top.
                this.CurrentDocumentContainer = this.items.Count == 0 ? null : this.items[Math.Min(index, this.items.Count - 1)];
            }
        }

        internal void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
