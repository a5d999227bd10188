/*
 * Keeps a list of script wrappers for the documents open in the application's document container
 * area and forwards adds, activations, closes and saves to that area. The list is a snapshot:
 * Refresh clears it and wraps each open container's document again. ZenApplication calls Refresh
 * whenever the area's collection changes, so the list follows the area and never the other way
 * round. Lookups by name and by file name walk the snapshot in order and return the first match.
 */
namespace Zenlelio.Micro.Scripting.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.InteropServices;

    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Collection of open <see cref="ZenDocument"/> controlless in the MTB workspace.
    /// </summary>
    public class ZenDocuments : StandardOleMarshalObject, IEnumerable<ZenDocument>
    {
        /// <summary>
        /// Collection of documents
        /// </summary>
        private ObservableCollection<ZenDocument> collection = new ObservableCollection<ZenDocument>();

        // =============================================
        // Public properties
        /// <summary>
        /// Gets the number of documents.
        /// <example>
        /// <code>
        /// for(int i=0; i &lt; Zen.Documents.Count; i++)
        /// {
        /// }
        /// </code>
        /// </example>
        /// </summary>
        public int Count
        {
            get
            {
                return this.collection.Count;
            }
        }

        #region Documents

        /// <summary>
        /// Gets the active <see cref="ZenDocument"/> object.
        /// </summary>
        public ZenDocument ActiveDocument
        {
            get
            {
                // The active document is found by name in the snapshot, so with two open documents
                // of the same name the first one in container order is returned.
                if (DocumentContainerArea.Instance.CurrentDocument != null)
                {
                    return this.GetByName(DocumentContainerArea.Instance.CurrentDocument.Name);
                }

                return null;
            }

            set
            {
                // A null value throws before anything changes; a document the area does not hold
                // yet is opened through Add first and then made current.
                DocumentContainer dc = DocumentContainerArea.Instance.ContainerFromDocument(value.Core);
                if (dc == null)
                {
                    this.Add(value);
                }

                DocumentContainerArea.Instance.CurrentDocument = value.Core;
                DispatcherHelper.DoEvents();
            }
        }

        /// <summary>
        /// Access to the document collection.
        /// </summary>
        /// <example>
        /// This example shows how to iterate over all open documents
        /// <code>
        /// for(int i=0; i &lt; Zen.Documents.Count; i++)
        /// {
        ///    ZenDocument doc = Zen.Documents[i];
        ///    if(doc == null) continue;
        ///    if(doc.IsZenTable())
        ///    {
        ///    }
        /// }
        /// </code>
        /// </example>
        /// <param name="index">The zero-based index of the document.</param>
        /// <returns>Returns the <see cref="ZenDocument"/> object by index.</returns>
        public ZenDocument this[int index]
        {
            get
            {
                // Indexes at or past Count return null instead of throwing: with three documents,
                // this[3] gives null. A negative index still throws ArgumentOutOfRangeException
                // from the collection.
                if (this.collection.Count > index)
                {
                    return this.collection[index];
                }

                return null;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Opens and views the given <see cref="ZenDocument"/> object.
        /// </summary>
        /// <param name="document">ZenDocument object to be added to the display.</param>
        public void Add(ZenDocument document)
        {
            if (document == null || document.Core == null)
            {
                throw new ApplicationException("No document loaded.");
            }
            else
            {
                // Check if doc is already loaded - if so activate this doc instance to avoid an exceptin from the docContainerArea
                if (this.Contains(document))
                {
                    // Contains matches by file name only, so any document whose FileName equals
                    // that of an open one takes this branch and is made current instead of being
                    // added again.
                    DocumentContainerArea.Instance.CurrentDocument = document.Core;
                }
                else
                {
                    DocumentContainerArea.Instance.Add(document.Core);
                }
            }
        }

        /// <summary>
        /// Determines whether the specified document is opened by document conatiner.
        /// </summary>
        /// <param name="document">Document to check if alread opened by documentcontainer.</param>
        /// <returns><see cref="bool"/> value that specifies if the document is aleady opened by documentcontainer.</returns>
        public bool Contains(ZenDocument document)
        {
            if (document == null || document.Core == null)
            {
                throw new ApplicationException("No document loaded.");
            }
            else
            {
                // Linear scan of the snapshot with exact, case-sensitive string comparison; paths
                // that differ only in case or in relative form do not match.
                for (int i = 0; i < this.collection.Count; i++)
                {
                    if (this.collection[i].FileName == document.FileName)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a document matching the specified name.
        /// </summary>
        /// <param name="name">Name of the document.</param>
        /// <returns>Returns the <see cref="ZenDocument"/> object with the specified name.</returns>
        public ZenDocument GetByName(string name)
        {
            foreach (ZenDocument document in this.collection)
            {
                // A document matches on its full name or on its name without extension, so "cells"
                // finds "cells.czi"; the first match in list order wins.
                if (document.Name == name)
                {
                    return document;
                }
                else if (Path.GetFileNameWithoutExtension(document.Name) == name)
                {
                    return document;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a document matching the specified file name.
        /// </summary>
        /// <param name="fileName">Filename of the document.</param>
        /// <returns>Returns the <see cref="ZenDocument"/> object with the specified filename.</returns>
        public ZenDocument GetByFileName(string fileName)
        {
            foreach (ZenDocument document in this.collection)
            {
                // Exact string match against the stored file name, so callers pass the same fully
                // expanded path the document was opened with.
                if (document.FileName == fileName)
                {
                    return document;
                }
            }

            return null;
        }

        /// <summary>
        /// Remove a document from display.
        /// </summary>
        /// <param name="document">ZenDocument to be removed.</param>
        /// <param name="askForSave">If true shows the save request dialog of the document was modified.</param>
        public void Remove(ZenDocument document, bool askForSave)
        {
            if (document == null || document.Core == null)
            {
                throw new ApplicationException("No document loaded.");
            }
            else
            {
                // Clearing IsModified before closing means a changed document is closed without
                // the save prompt; with askForSave true the flag is left for the area to act on.
                if (!askForSave)
                {
                    document.Core.IsModified = false;
                }

                DocumentContainerArea.Instance.CloseItem(document.Core);
            }
        }

        /// <summary>
        /// Remove a document from display.
        /// </summary>
        /// <param name="document">ZenDocument to be removed.</param>
        public void Remove(ZenDocument document)
        {
            this.Remove(document, true);
        }

        /// <summary>
        /// Remove all document from display.
        /// </summary>
        /// <param name="askForSave">If true shows the save request dialog of the document was modified.</param>
        public void RemoveAll(bool askForSave)
        {
            if (!askForSave)
            {
                // Only documents in the current snapshot get their flag cleared before CloseAll is
                // called on the area.
                for (int i = 0; i < this.collection.Count; i++)
                {
                    this.collection[i].Core.IsModified = false;
                }
            }

            DocumentContainerArea.Instance.CloseAll(false);
        }

        /// <summary>
        /// Remove all document from display.
        /// </summary>
        public void RemoveAll()
        {
            this.RemoveAll(true);
        }

        /// <summary>
        /// Save all open documents.
        /// </summary>
        public void SaveAll()
        {
            DocumentContainerArea.Instance.SaveAll(false, false);
        }

        /// <summary>
        /// Get enumerator of the documents.
        /// </summary>
        /// <returns>Enumerator to iterate.</returns>
        [ComVisible(false)]
        public IEnumerator<ZenDocument> GetEnumerator()
        {
            // Enumerates the live ObservableCollection; opening or closing a document during the
            // loop triggers Refresh, and the next MoveNext throws InvalidOperationException.
            return this.collection.GetEnumerator();
        }

        /// <summary>
        /// Get enumerator of the documents.
        /// </summary>
        /// <returns>Enumerator to iterate.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.collection.GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Refresh all documents.
        /// </summary>
        internal void Refresh()
        {
            // Clear raises a Reset change and each Add its own change on this collection; every
            // entry is a new wrapper from ZenDocument.CreateInstance, in the area's container
            // order, so wrapper identity does not survive a refresh.
            this.collection.Clear();
            foreach (DocumentContainer container in DocumentContainerArea.Instance.AllDocumentContainer)
            {
                this.collection.Add(ZenDocument.CreateInstance(container.Document));
            }
        }
    }
}
