/*
 * Holds table documents indexed by their Key and merges another collection into this one by ID.
 * Documents whose ID already exists receive the source content, and the others are copied in as
 * new documents. Event handling on each document's TableConfigView is locked around every copy or
 * append and released afterwards. UpdateRowsCollectionHack lets callers refresh each view's rows
 * collection as a separate step.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;


namespace Zenlelio.Micro.Data
{
    #region TableDocumentCollection

    /// <summary>
    /// Table document collection used to combine/aggregate tables
    /// </summary>
    [Serializable]
    public class TableDocumentCollection : KeyedCollection<string, TableDocument>
    {
        #region TableDocumentCollection

        public TableDocumentCollection() : base()
        {            
        }

        #endregion TableDocumentCollection
        #region GetTableAtID

        /// <summary>
        /// Scans in enumeration order and returns the first document whose ID matches. Returns null
        /// when none matches, including on an empty collection.
        /// </summary>
        public TableDocument GetTableDocumentAtID(int id)
        {
            foreach (TableDocument doc in this)
            {
                if (doc.ID == id)
                {
                    return doc;
                }
            }
            return null;
        }

        #endregion GetTableAtID

        /// <summary>
        /// Append a content from source documents to the collection. 
        /// If no corresponding original doc found, create a new one. 
        /// </summary>
        /// <param name="tablesSrc"></param>
        public void Append(TableDocumentCollection tablesSrc)
        {
            TableDocument currentDoc;

            foreach (TableDocument tableSrc in tablesSrc)
            {
                currentDoc = null;

                // first get the right table document (original view)
                foreach (TableDocument doc in this)
                {
                    // Matching uses ID, not the Key that indexes the collection, so the first
                    // document with the same ID takes the content and any later ones are ignored.
                    if (doc.ID == tableSrc.ID)
                    {
                        currentDoc = doc;
                        break;
                    }
                }


                if (currentDoc == null)
                {
                    currentDoc = new TableDocument();
                    currentDoc.TableConfigView.LockEventHandling(true);
                    currentDoc.CopyFrom(tableSrc);
                    currentDoc.TableConfigView.LockEventHandling(false);
                    // If a document with the same Key is already present, KeyedCollection rejects
                    // this one with an ArgumentException.
                    this.Add(currentDoc);
                }
                else
                {
                    currentDoc.TableConfigView.LockEventHandling(true);
                    currentDoc.AppendContent(tableSrc);
                    currentDoc.TableConfigView.LockEventHandling(false);
                }

            }

        }

        /// <summary>
        /// Calls UpdateRowsCollection on every document's view, with no event locking around it.
        /// </summary>
        public void UpdateRowsCollectionHack()
        {
            foreach (TableDocument tableSrc in this)
            {
                tableSrc.TableConfigView.UpdateRowsCollection();
            }

        }

        /// <summary>
        /// For use by KeyedCollection
        /// </summary>
        /// <param name="item">The document.</param>
        /// <returns>The key.</returns>
        protected override string GetKeyForItem(TableDocument item)
        {
            // KeyedCollection reads this when an item is added, so the Key must be set before the
            // document is added.
            return item.Key;
        }

    }

    #endregion TableDocumentCollection

}
