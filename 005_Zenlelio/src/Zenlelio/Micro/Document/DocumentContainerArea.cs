/*
 * Mirrors a source list of documents into three DocumentContainerCollection instances. The
 * constructor adds the three collections, makes the first one current in the default collection
 * view, and subscribes to the source's CollectionChanged when the source raises it. Each added
 * document is wrapped in a DocumentContainer, placed in whichever collection is current, and made
 * current there. For each removed document, a matching container is closed and taken out of each
 * collection, and a Reset closes and clears everything. Replace and Move changes are ignored.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.App;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.Document {

    /// <summary>
    /// Represents a data source to generate the composite view of 3 DocumentContainerCollections
    /// containing documents.
    /// Each time a new ObbevikDocument is added to the observed source collection,
    /// the DocumentContainerArea creates a DocumentContainer that wraps the ObbevikDocument
    /// and inserts it inside the current DocumentContainerCollection. When a ObbevikDocument
    /// is removed, its DocumentContainer is closed and removed from whichever of the
    /// 3 collections holds it.
    /// </summary>
    public class DocumentContainerArea : ObservableCollection<DocumentContainerCollection> {
        private object source;

        #region Constructors
        /// <summary>
        /// The source is kept only to subscribe to it. A source that does not implement
        /// INotifyCollectionChanged leaves the area with three collections that stay empty.
        /// </summary>
        public DocumentContainerArea(Object source) {
            this.source = source;
            // The three collections are added before the view is requested, so MoveCurrentTo can
            // find documentContainerCollection1 among the area's items.
            Add(documentContainerCollection1);
            Add(documentContainerCollection2);
            Add(documentContainerCollection3);

            // set the root collection visible
            ICollectionView view = CollectionViewSource.GetDefaultView(this);
            if (view != null) {
                view.MoveCurrentTo(documentContainerCollection1);
            }

            INotifyCollectionChanged notifyCollectionChanged = this.source as INotifyCollectionChanged;
            if (notifyCollectionChanged == null)
                return;

            notifyCollectionChanged.CollectionChanged += new NotifyCollectionChangedEventHandler(notifyCollectionChanged_CollectionChanged);
        }
        #endregion

        #region Properties
        public DocumentContainerCollection DocumentContainerCollection1 {
            get {
                return documentContainerCollection1;
            }
        }

        public DocumentContainerCollection DocumentContainerCollection2 {
            get {
                return documentContainerCollection2;
            }
        }

        public DocumentContainerCollection DocumentContainerCollection3 {
            get {
                return documentContainerCollection3;
            }
        }

        /// <summary>
        /// Falls back to collection 1 only when there is no default view. When a view exists but
        /// its current item is not a DocumentContainerCollection, the as-cast yields null.
        /// </summary>
        public DocumentContainerCollection CurrentDocumentContainerCollection {
            get {
                DocumentContainerCollection dcc = documentContainerCollection1;
                ICollectionView cv = CollectionViewSource.GetDefaultView(this);
                if (cv != null)
                    dcc = cv.CurrentItem as DocumentContainerCollection;
                return dcc;
            }
        }

        DocumentContainerCollection documentContainerCollection1 = new DocumentContainerCollection();
        DocumentContainerCollection documentContainerCollection2 = new DocumentContainerCollection();
        DocumentContainerCollection documentContainerCollection3 = new DocumentContainerCollection();
        #endregion

        #region Methods
        /// <summary>
        /// This property is write-only and selects the container holding the given document. It
        /// searches the collections exposed by
        /// ObbevikApplication.Current.DocumentManager.DocumentDisplay and stops at the first match.
        /// It makes the container current in its collection's view, then makes that collection
        /// current in this area's view. A null or unknown document changes nothing.
        /// </summary>
        public ObbevikDocument CurrentItem {
            set {
                if (value == null)
                    return;

                foreach (DocumentContainerCollection collection in ObbevikApplication.Current.DocumentManager.DocumentDisplay) {
                    foreach (DocumentContainer container in collection) {
                        if (container.Document.Equals(value)) {
                            ICollectionView view = CollectionViewSource.GetDefaultView(collection);
                            if (view != null)
                                view.MoveCurrentTo(container);
                            view = CollectionViewSource.GetDefaultView(this);
                            if (view != null)
                                view.MoveCurrentTo(collection);
                            return;
                        }
                    }
                }
            }
        }
        #endregion

        #region Implementation details
        internal void notifyCollectionChanged_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action == NotifyCollectionChangedAction.Add) {
                foreach (ObbevikDocument doc in e.NewItems) {
                    DocumentContainer documentContainer = new DocumentContainer(doc);
                    DocumentContainerCollection documentContainerCollection;

                    // Each new document goes to the currently selected collection, or to
                    // collection 1 if there is no view or the view points at something else. For
                    // example, with collection 2 current, three added documents all land in
                    // collection 2, and the last one becomes its current item.
                    ICollectionView view = CollectionViewSource.GetDefaultView(this);
                    documentContainerCollection = documentContainerCollection1;
                    if (view != null && view.CurrentItem is DocumentContainerCollection)
                        documentContainerCollection = (DocumentContainerCollection)view.CurrentItem;
                    documentContainerCollection.Add(documentContainer);

                    view = CollectionViewSource.GetDefaultView(documentContainerCollection);
                    if (view != null)
                        view.MoveCurrentTo(documentContainer);
                }
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Remove) {
                // Each collection is searched separately. The loop breaks right after Remove,
                // because changing a collection during foreach would invalidate its enumerator, so
                // at most one container per collection is removed for each document.
                foreach (ObbevikDocument doc in e.OldItems) {
                    foreach (DocumentContainer container in documentContainerCollection1) {
                        if (container.Document != null && container.Document.Equals(doc)) {
                            container.Close();
                            documentContainerCollection1.Remove(container);
                            break;
                        }
                    }
                    foreach (DocumentContainer container in documentContainerCollection2) {
                        if (container.Document.Equals(doc)) {
                            container.Close();
                            documentContainerCollection2.Remove(container);
                            break;
                        }
                    }
                    foreach (DocumentContainer container in documentContainerCollection3) {
                        if (container.Document.Equals(doc)) {
                            container.Close();
                            documentContainerCollection3.Remove(container);
                            break;
                        }
                    }
                }                
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Reset) {
                // Containers are closed before the collections are cleared, because Clear only
                // drops the references.
                foreach (DocumentContainer container in documentContainerCollection1)
                    container.Close();
                foreach (DocumentContainer container in documentContainerCollection2)
                    container.Close();
                foreach (DocumentContainer container in documentContainerCollection3)
                    container.Close();

                documentContainerCollection1.Clear();
                documentContainerCollection2.Clear();
                documentContainerCollection3.Clear();
                return;
            }
        }
        #endregion
    }
}
