using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Data;
using Zenlelio.Micro.App;

namespace Zenlelio.Micro.Document {
    public class DocumentCollection : ObservableCollection<ObbevikDocument> {
        
        public event DocumentOpenedHandler DocumentOpened;

        /// <summary>
        /// Any document removed from the collection is closed, so removal also disposes it; Reset
        /// from Clear does not close anything here.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
            base.OnCollectionChanged(e);
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace) {
                foreach (object item in e.OldItems) {
                    if (item is ObbevikDocument && (e.NewItems == null || !e.NewItems.Contains(item)))
                        (item as ObbevikDocument).Close();
                }
            }
        }

        /// <summary>
        /// Hides the base Add so DocumentOpened fires after insertion; calls made through the base
        /// type or interfaces skip the event.
        /// </summary>
        new public void Add(ObbevikDocument value) {
            base.Add(value);
            ObbevikDocument doc = value;
            if (doc != null && DocumentOpened != null) {
                DocumentOpened(this, new DocumentOpenedEventArgs(doc));
            }
        }

        /// <summary>
        /// Open an existing document. This method will create a new ObbevikDocument,
        /// load the information stored in fileName and append it to the current 
        /// document collection.
        /// </summary>
        /// <param name="fileName">The name of the file to be openned.</param>
        /// <returns>The new document that was created from fileName or null if
        /// it couldn't load that document.
        /// </returns>
        public ObbevikDocument OpenDocument(string fileName) {
            // A document the factory cannot create, or one that fails to load, is not added.
            ObbevikDocument doc = ObbevikApplication.Current.DocumentManager.DocumentFactory.CreateDocumentFromFile(fileName);
            if (doc == null || !doc.Load(fileName))
                return null;

            // Here DocumentOpened fires before the document joins the collection, unlike Add.
            if (doc != null && DocumentOpened != null) {
                DocumentOpened(this, new DocumentOpenedEventArgs(doc));
            }

            base.Add(doc);
            return doc;
        }

        ObbevikDocument currentItem;

        public event EventHandler CurrentChanged;

        public void RemoveCurrent() {
            CollectionView view = CollectionViewSource.GetDefaultView(this) as CollectionView;
            if (view == null) {
                // Without a default view the last document is removed; this throws on an empty
                // collection.
                Remove(this[this.Count - 1]);
            } else {
                Remove(view.CurrentItem as ObbevikDocument);
            }
        }

        public ObbevikDocument CurrentItem {
            get {
                return currentItem;
            }
            set {
                // Setting the same document again raises no CurrentChanged.
                if (currentItem == value)
                    return;
                currentItem = value;
                if (CurrentChanged != null) {
                    CurrentChanged(this, new EventArgs());
                }
            }
        }
    }
}
