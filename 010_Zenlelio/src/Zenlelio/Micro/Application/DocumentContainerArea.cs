/*
 * The application's document area (one instance, Instance): the open documents, each in a
 * DocumentContainer, spread over up to three panes (DocumentContainerCollection1..3, of which
 * DocumentContainerCollectionCount are shown), the current pane and the current container.
 * Adding a document that is open already gives its container; a document that closes by itself
 * leaves the area. CollectionChanged reports containers added and removed, PropertyChanged and
 * CurrentDocumentContainerChanged the change of the current container. It is the application's
 * open documents service (IOpenDocumentsService), which the start registers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Application
{
    public partial class DocumentContainerArea : INotifyPropertyChanged, INotifyCollectionChanged, IOpenDocumentsService
    {
        private static readonly object InstanceLock = new object();
        private static DocumentContainerArea instance;

        private readonly DocumentContainerCollection[] allCollections;
        private readonly ObservableCollection<DocumentContainerCollection> collections = new ObservableCollection<DocumentContainerCollection>();
        private DocumentContainerCollection currentDocumentContainerCollection;
        private DocumentContainer currentDocumentContainer;

        private DocumentContainerArea()
        {
            this.allCollections = new[] { new DocumentContainerCollection(this), new DocumentContainerCollection(this), new DocumentContainerCollection(this) };
            this.collections.Add(this.allCollections[0]);
            this.currentDocumentContainerCollection = this.allCollections[0];
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with the containers added to or removed from the area.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raised after the current container has changed.
        /// </summary>
        public event EventHandler CurrentDocumentContainerChanged;

        /// <summary>
        /// Raised after the current container, and with it the current document, has changed.
        /// </summary>
        public event EventHandler CurrentDocumentChanged;

        /// <summary>
        /// Gets the document area of the application.
        /// </summary>
        public static DocumentContainerArea Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    return instance ?? (instance = new DocumentContainerArea());
                }
            }
        }

        /// <summary>
        /// Gets or sets whether large images are stored as image pyramids; null leaves it to the
        /// application's options (acquisition sets it for the time it runs).
        /// </summary>
        public static bool? PyramidizeLargeImages { get; set; }

        public DocumentContainerCollection DocumentContainerCollection1
        {
            get { return this.allCollections[0]; }
        }

        public DocumentContainerCollection DocumentContainerCollection2
        {
            get { return this.allCollections[1]; }
        }

        public DocumentContainerCollection DocumentContainerCollection3
        {
            get { return this.allCollections[2]; }
        }

        /// <summary>
        /// Gets the panes shown, in order.
        /// </summary>
        public ReadOnlyObservableCollection<DocumentContainerCollection> Collections
        {
            get { return new ReadOnlyObservableCollection<DocumentContainerCollection>(this.collections); }
        }

        /// <summary>
        /// Gets or sets how many panes are shown (1 to 3). The containers of panes that are hidden
        /// move to the first pane.
        /// </summary>
        public int DocumentContainerCollectionCount
        {
            get
            {
                return this.collections.Count;
            }

            set
            {
                if (value < 1 || value > this.allCollections.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                if (value == this.collections.Count)
                {
                    return;
                }

                while (this.collections.Count < value)
                {
                    this.collections.Add(this.allCollections[this.collections.Count]);
                }

                while (this.collections.Count > value)
                {
                    DocumentContainerCollection hidden = this.collections[this.collections.Count - 1];
                    DocumentContainer top = hidden.CurrentDocumentContainer;
                    foreach (DocumentContainer container in new List<DocumentContainer>(hidden.Items))
                    {
                        hidden.RemoveItem(container);
                        this.allCollections[0].AddItem(container);
                    }

                    this.collections.RemoveAt(this.collections.Count - 1);
                    if (this.currentDocumentContainerCollection == hidden)
                    {
                        this.CurrentDocumentContainerCollection = this.allCollections[0];
                        if (top != null)
                        {
                            this.allCollections[0].CurrentDocumentContainer = top;
                        }
                    }
                }

                this.OnPropertyChanged("DocumentContainerCollectionCount");
            }
        }

        /// <summary>
        /// Gets or sets the current pane; its top container is the current container.
        /// </summary>
        public DocumentContainerCollection CurrentDocumentContainerCollection
        {
            get
            {
                return this.currentDocumentContainerCollection;
            }

            set
            {
                if (value == null || Array.IndexOf(this.allCollections, value) < 0)
                {
                    throw new ArgumentException("The collection is not a pane of this area.", nameof(value));
                }

                if (this.currentDocumentContainerCollection != value)
                {
                    DocumentContainerCollection previous = this.currentDocumentContainerCollection;
                    this.currentDocumentContainerCollection = value;
                    previous.OnPropertyChanged("IsCurrentCollection");
                    value.OnPropertyChanged("IsCurrentCollection");
                    this.OnPropertyChanged("CurrentDocumentContainerCollection");
                    this.SetCurrent(value.CurrentDocumentContainer);
                }
            }
        }

        /// <summary>
        /// Gets all open containers of all panes.
        /// </summary>
        public IList<DocumentContainer> AllDocumentContainer
        {
            get
            {
                List<DocumentContainer> result = new List<DocumentContainer>();
                foreach (DocumentContainerCollection collection in this.allCollections)
                {
                    result.AddRange(collection.Items);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets the current container; setting a container of another pane makes that pane
        /// current.
        /// </summary>
        public DocumentContainer CurrentDocumentContainer
        {
            get
            {
                return this.currentDocumentContainer;
            }

            set
            {
                if (value == null)
                {
                    this.currentDocumentContainerCollection.CurrentDocumentContainer = null;
                    return;
                }

                DocumentContainerCollection collection = this.CollectionFromContainer(value);
                if (collection == null)
                {
                    throw new ArgumentException("The container is not open in the document area.", nameof(value));
                }

                collection.CurrentDocumentContainer = value;
                this.CurrentDocumentContainerCollection = collection;
            }
        }

        /// <summary>
        /// Gets or sets the document of the current container; setting an open document makes its
        /// container current, a document that is not open is ignored.
        /// </summary>
        public DocumentBase CurrentDocument
        {
            get
            {
                return this.currentDocumentContainer == null ? null : this.currentDocumentContainer.Document;
            }

            set
            {
                DocumentContainer container = this.ContainerFromDocument(value);
                if (container != null)
                {
                    this.CurrentDocumentContainer = container;
                }
            }
        }

        /// <summary>
        /// Gets the documents of all open containers.
        /// </summary>
        public ReadOnlyCollection<DocumentBase> OpenDocuments
        {
            get { return this.AllDocumentContainer.Select(container => container.Document).ToList().AsReadOnly(); }
        }

        /// <summary>
        /// Gets the viewer of the current view of the current container, or null.
        /// </summary>
        public ViewerBase CurrentDocumentViewer
        {
            get
            {
                DocumentContainer container = this.currentDocumentContainer;
                ViewInfo viewInfo = container == null ? null : container.ViewInfos.CurrentItem;
                return viewInfo == null ? null : viewInfo.Viewer;
            }
        }

        /// <summary>
        /// Opens a document from a file into the current pane and makes it current; a file that is
        /// open already gives its container.
        /// </summary>
        public DocumentContainer Open(string fileName)
        {
            return this.Open(fileName, -1, true);
        }

        /// <summary>
        /// Opens a document from a file; a file that is open already gives its container.
        /// </summary>
        /// <param name="fileName">The file.</param>
        /// <param name="collectionIndex">The pane (0-based) to open it in; -1 for the current pane.</param>
        /// <param name="makeCurrent">True to make the container current.</param>
        public DocumentContainer Open(string fileName, int collectionIndex, bool makeCurrent)
        {
            DocumentBase document = this.TryFindItemByFileName(fileName);
            if (document == null)
            {
                document = DocumentBase.OpenDocumentFromFile(fileName);
                if (document == null)
                {
                    return null;
                }
            }

            return this.Add(document, collectionIndex, makeCurrent);
        }

        /// <summary>
        /// Gives the open document of the file, opening it if it is not open.
        /// </summary>
        public DocumentBase OpenDocumentFromFileOrGetExisting(string fileName)
        {
            DocumentContainer container = this.Open(fileName, -1, false);
            return container == null ? null : container.Document;
        }

        /// <summary>
        /// Adds a document to the current pane and makes it current.
        /// </summary>
        public DocumentContainer Add(DocumentBase document)
        {
            return this.Add(document, -1, true);
        }

        public DocumentContainer Add(DocumentBase document, bool makeCurrent)
        {
            return this.Add(document, -1, makeCurrent);
        }

        /// <summary>
        /// Adds a document; a document that is open already keeps its container and pane.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="collectionIndex">The pane (0-based) to add it to; -1 for the current pane.</param>
        /// <param name="makeCurrent">True to make its container current.</param>
        /// <returns>The container of the document.</returns>
        public DocumentContainer Add(DocumentBase document, int collectionIndex, bool makeCurrent)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            DocumentContainer container = this.ContainerFromDocument(document);
            if (container == null)
            {
                container = new DocumentContainer(document);
                this.Add(container, collectionIndex, makeCurrent);
            }
            else if (makeCurrent)
            {
                this.CurrentDocumentContainer = container;
            }

            return container;
        }

        public void AddImageDocument(DocumentBase document)
        {
            this.Add(document);
        }

        public void AddDocument(DocumentBase document)
        {
            this.Add(document);
        }

        public void RemoveDocument(DocumentBase document)
        {
            this.CloseItem(document);
        }

        /// <summary>
        /// Adds a container to the current pane and makes it current.
        /// </summary>
        public void Add(DocumentContainer container)
        {
            this.Add(container, -1, true);
        }

        /// <summary>
        /// Adds a container; a container that is open already only becomes current (if asked).
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="collectionIndex">The pane (0-based) to add it to; -1 for the current pane.</param>
        /// <param name="makeCurrent">True to make it current.</param>
        public void Add(DocumentContainer container, int collectionIndex, bool makeCurrent)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            if (this.CollectionFromContainer(container) == null)
            {
                if (collectionIndex >= this.collections.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(collectionIndex));
                }

                DocumentContainerCollection collection = collectionIndex < 0 ? this.currentDocumentContainerCollection : this.collections[collectionIndex];
                collection.AddItem(container);
                if (container.Document != null)
                {
                    container.Document.Closed += this.Document_Closed;
                }

                this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, container));
                if (collection.CurrentDocumentContainer == null)
                {
                    collection.CurrentDocumentContainer = container;
                }
            }

            if (makeCurrent)
            {
                this.CurrentDocumentContainer = container;
            }
        }

        /// <summary>
        /// Gives the container of an open document, or null.
        /// </summary>
        public DocumentContainer ContainerFromDocument(DocumentBase document)
        {
            if (document == null)
            {
                return null;
            }

            foreach (DocumentContainerCollection collection in this.allCollections)
            {
                foreach (DocumentContainer container in collection.Items)
                {
                    if (container.Document == document)
                    {
                        return container;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the pane that holds a container, or null.
        /// </summary>
        public DocumentContainerCollection CollectionFromContainer(DocumentContainer container)
        {
            foreach (DocumentContainerCollection collection in this.allCollections)
            {
                if (collection.Items.Contains(container))
                {
                    return collection;
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the pane that holds an open document, or null.
        /// </summary>
        public DocumentContainerCollection CollectionFromDocument(DocumentBase document)
        {
            DocumentContainer container = this.ContainerFromDocument(document);
            return container == null ? null : this.CollectionFromContainer(container);
        }

        /// <summary>
        /// Closes an open document and removes its container; a document that is not in the area
        /// is left alone.
        /// </summary>
        /// <returns>True when the document's container was closed.</returns>
        public bool CloseItem(DocumentBase document)
        {
            DocumentContainer container = this.ContainerFromDocument(document);
            return container != null && this.CloseItem(container, false);
        }

        public bool CloseItem(DocumentContainer container)
        {
            return this.CloseItem(container, false);
        }

        /// <summary>
        /// Closes a container and its document and removes it from its pane; a close that a
        /// handler of the document cancels leaves it open (unless ignoreCancel).
        /// </summary>
        /// <returns>True when the container was closed.</returns>
        public bool CloseItem(DocumentContainer container, bool ignoreCancel)
        {
            if (container == null)
            {
                return false;
            }

            if (container.Document != null)
            {
                container.Document.Closed -= this.Document_Closed;
            }

            if (!container.Close(ignoreCancel))
            {
                if (container.Document != null)
                {
                    container.Document.Closed += this.Document_Closed;
                }

                return false;
            }

            this.Remove(container);
            return true;
        }

        /// <summary>
        /// Closes every open container; those whose close is cancelled stay (unless ignoreCancel).
        /// </summary>
        /// <returns>True when all were closed.</returns>
        public bool CloseAll(bool ignoreCancel)
        {
            bool allClosed = true;
            foreach (DocumentContainer container in this.AllDocumentContainer)
            {
                allClosed &= this.CloseItem(container, ignoreCancel);
            }

            return allClosed;
        }

        /// <summary>
        /// Saves the open documents that have a file.
        /// </summary>
        /// <param name="onlyModified">True to save only modified documents.</param>
        /// <param name="includeReadOnly">True to save documents opened read-only too.</param>
        public void SaveAll(bool onlyModified, bool includeReadOnly)
        {
            foreach (DocumentContainer container in this.AllDocumentContainer)
            {
                DocumentBase document = container.Document;
                if (document == null || document.FileInfo == null || (onlyModified && !document.IsModified) ||
                    (!includeReadOnly && document.WasOpenedInReadOnlyMode))
                {
                    continue;
                }

                document.Save();
            }
        }

        /// <summary>
        /// Gives the open document of the given type (e.g. "Image", "DataTable") whose name or file
        /// name is the given one (case ignored), or null.
        /// </summary>
        public DocumentBase TryFindItemByName(string documentType, string name)
        {
            foreach (DocumentContainer container in this.AllDocumentContainer)
            {
                DocumentBase document = container.Document;
                if (document == null || document.DocumentType != documentType)
                {
                    continue;
                }

                if (string.Equals(document.Name, name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return document;
                }

                FileInfo fileInfo = document.FileInfo;
                if (fileInfo != null && string.Equals(fileInfo.Name, name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return document;
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the open document of the given file (case ignored), or null.
        /// </summary>
        public DocumentBase TryFindItemByFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return null;
            }

            string fullName = Path.GetFullPath(fileName);
            foreach (DocumentContainer container in this.AllDocumentContainer)
            {
                DocumentBase document = container.Document;
                FileInfo fileInfo = document == null ? null : document.FileInfo;
                if (fileInfo != null && string.Equals(fileInfo.FullName, fullName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return document;
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the open document whose key (its ToString) is the given one, or null.
        /// </summary>
        public DocumentBase TryFindItemByDocumentToStringKey(string documentKey)
        {
            foreach (DocumentContainer container in this.AllDocumentContainer)
            {
                if (container.Document != null && string.Equals(container.Document.ToString(), documentKey, StringComparison.CurrentCultureIgnoreCase))
                {
                    return container.Document;
                }
            }

            return null;
        }

        /// <summary>
        /// Called by a pane whose top container changed.
        /// </summary>
        internal void OnCollectionCurrentChanged(DocumentContainerCollection collection)
        {
            if (collection == this.currentDocumentContainerCollection)
            {
                this.SetCurrent(collection.CurrentDocumentContainer);
            }
        }

        partial void OnCurrentDocumentContainerChangedInternal();

        private void SetCurrent(DocumentContainer container)
        {
            if (this.currentDocumentContainer == container)
            {
                return;
            }

            this.currentDocumentContainer = container;
            this.OnPropertyChanged("CurrentDocumentContainer");
            this.OnPropertyChanged("CurrentDocument");
            this.OnCurrentDocumentContainerChangedInternal();
            this.CurrentDocumentContainerChanged?.Invoke(this, EventArgs.Empty);
            this.CurrentDocumentChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Remove(DocumentContainer container)
        {
            DocumentContainerCollection collection = this.CollectionFromContainer(container);
            if (collection == null)
            {
                return;
            }

            collection.RemoveItem(container);
            this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, container));
        }

        /// <summary>
        /// A document that closes by itself leaves the area with its container.
        /// </summary>
        private void Document_Closed(object sender, DocumentCloseEventArgs e)
        {
            DocumentBase document = (DocumentBase)sender;
            document.Closed -= this.Document_Closed;
            DocumentContainer container = this.ContainerFromDocument(document);
            if (container != null)
            {
                container.Close(true);
                this.Remove(container);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
