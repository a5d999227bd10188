using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Document;

/// <summary>
/// The document close event args.
/// </summary>
public class DocumentCloseEventArgs : CancelEventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentCloseEventArgs"/> class.
    /// </summary>
    public DocumentCloseEventArgs()
    {
    }
}

/// <summary>
/// Represents a lock on a document.
/// </summary>
public sealed class DocumentLock : IDisposable
{
    private readonly object owner;
    private readonly string? ownerId;
    private readonly string? info;
    private readonly DocumentBase lockedDocument;
    private bool isDisposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentLock"/> class with the specified parameters.
    /// </summary>
    /// <param name="lockedDocument">The document to be locked.</param>
    /// <param name="owner">The owner of the lock.</param>
    /// <param name="ownerId">The ID of the lock owner.</param>
    /// <param name="info">Additional information about the lock.</param>
    public DocumentLock(DocumentBase lockedDocument, object owner, string? ownerId, string? info)
    {
        CheckArgument.ThrowIfNull(lockedDocument, nameof(lockedDocument));
        CheckArgument.ThrowIfNull(owner, nameof(owner));

        this.owner = owner;
        this.ownerId = ownerId;
        this.info = info;

        this.lockedDocument = lockedDocument;
    }

    /// <summary>
    /// Gets the owner of the document lock.
    /// </summary>
    public object Owner
    {
        get { return owner; }
    }

    /// <summary>
    /// Gets the identifier of the owner of the document lock.
    /// </summary>
    public string? OwnerId
    {
        get { return ownerId; }
    }

    /// <summary>
    /// Gets the information about the document lock.
    /// </summary>
    public string? Info
    {
        get { return info; }
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current document lock.
    /// </summary>
    /// <param name="obj">The object to compare with the current document lock.</param>
    /// <returns>true if the specified object is equal to the current document lock; otherwise, false.</returns>
    public override bool Equals(object? obj)
    {
        // Equality compares owner, owner id, info and the locked document; owner uses its own
        // Equals, the strings compare by value.
        return obj is DocumentLock documentLock && Owner.Equals(documentLock.Owner) && object.Equals(documentLock.OwnerId, OwnerId)
            && object.Equals(documentLock.Info, Info) && lockedDocument.Equals(documentLock.lockedDocument);
    }

    /// <summary>
    /// Returns the hash code for this document lock.
    /// </summary>
    /// <returns>The hash code for this document lock.</returns>
    public override int GetHashCode()
    {
        // The hash leaves out the locked document, which is still consistent with Equals since
        // equal locks give equal hashes.
        int hash = 17;
        hash = (37 * hash) + Owner.GetHashCode();
        hash = (37 * hash) + (OwnerId == null ? 0 : OwnerId.GetHashCode());
        hash = (37 * hash) + (Info == null ? 0 : Info.GetHashCode());

        return hash;
    }

    /// <summary>
    /// Releases all resources used by the current instance of the <see cref="DocumentLock"/> class.
    /// </summary>
    public void Dispose()
    {
        // Repeated Dispose calls return here, so EndUpdate is called at most once per lock.
        if (this.isDisposed)
        {
            return;
        }

        // Ends the update on the document for this lock's owner; the flag is set only after
        // EndUpdate returns, so if it throws a later Dispose calls it again.
        this.lockedDocument.EndUpdate(this.Owner);
        this.isDisposed = true;
    }

    /// <summary>
    /// Returns a string that represents the current DocumentLock object.
    /// </summary>
    /// <returns>A string that represents the current DocumentLock object.</returns>
    public override string ToString()
    {
        // A null owner id or info yields empty text in the result, for example "owner (): ".
        return owner?.ToString() + " (" + ownerId + "): " + Info;
    }
}

/// <summary>
/// Ordered list of locks, where one owner may hold several entries.
/// </summary>
internal class DocumentLockCollection : List<DocumentLock>
{
    /// <summary>
    /// Removes only the first lock whose owner equals the given one, returning it, or null when
    /// none matches.
    /// </summary>
    public DocumentLock? RemoveByOwner(object owner)
    {
        for (int i = 0; i < this.Count; i++)
        {
            // The Equals of the given owner decides the match, not the Equals of the stored owner.
            if (owner.Equals(this[i].Owner))
            {
                DocumentLock lockToRemove = this[i];
                this.RemoveAt(i);
                return lockToRemove;
            }
        }

        return null;
    }
}

/// <summary>
/// Represents the event arguments for the DocumentOpened event.
/// </summary>
public class DocumentOpenedEventArgs : EventArgs
{
    /// <summary>
    /// Represents a stored document in the document collection.
    /// </summary>
    private DocumentBase document;

    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentOpenedEventArgs"/> class.
    /// </summary>
    /// <param name="document">The document.</param>
    public DocumentOpenedEventArgs(DocumentBase document)
    {
        this.document = document;
    }

    /// <summary>
    /// Gets the document that was opened.
    /// </summary>
    public DocumentBase Document
    {
        get { return this.document; }
    }

    /// <summary>
    /// Initializes a new instance for a document of the application's document manager.
    /// </summary>
    public DocumentOpenedEventArgs(ObbevikDocument openedDocument)
    {
        this.OpenedDocument = openedDocument;
    }

    /// <summary>
    /// Gets the document of the application's document manager that was opened.
    /// </summary>
    public ObbevikDocument? OpenedDocument { get; }
}

/// <summary>
/// Represents the event arguments for opening a document.
/// </summary>
public class DocumentOpenEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentOpenEventArgs"/> class.
    /// </summary>
    /// <param name="storageItem">The storage item.</param>
    /// <param name="readOnly">Indicates whether the document should be opened in read-only mode.</param>
    /// <param name="incrementalReopen">Indicates whether the document should be incrementally reopened.</param>
    public DocumentOpenEventArgs(IStorageItem? storageItem, bool readOnly, bool incrementalReopen = false)
    {
        this.StorageItem = storageItem;
        this.ReadOnly = readOnly;
        this.IncrementalReopen = incrementalReopen;
    }

    /// <summary>
    /// Initializes a new instance for a file given by its path (the form the documents that open
    /// files by name use).
    /// </summary>
    /// <param name="fileName">The path of the file; null for none.</param>
    /// <param name="readOnly">Indicates whether the document should be opened in read-only mode.</param>
    public DocumentOpenEventArgs(string fileName, bool readOnly)
        : this(fileName == null ? null : new Zenlelio.Micro.Storage.FileStorageItem(fileName), readOnly)
    {
    }

    /// <summary>
    /// Gets the IStorageItem associated with the DocumentOpenEventArgs.
    /// </summary>
    public IStorageItem? StorageItem { get; }

    /// <summary>
    /// Gets a value indicating whether the document should be opened in read-only mode.
    /// </summary>
    public bool ReadOnly { get; }

    /// <summary>
    /// Gets a value indicating whether the document should be incrementally reopened.
    /// </summary>
    public bool IncrementalReopen { get; }
}

/// <summary>
/// Represents the event arguments for the Document.DocumentRenamed event.
/// </summary>
public class DocumentRenameEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentRenameEventArgs"/> class.
    /// </summary>
    /// <param name="newStorageItem">The new storage item.</param>
    public DocumentRenameEventArgs(IStorageItem? newStorageItem)
    {
        this.NewStorageItem = newStorageItem;
    }

    /// <summary>
    /// Gets the new storage item.
    /// </summary>
    public IStorageItem? NewStorageItem { get; }
}

/// <summary>
/// Represents the event arguments for saving a document.
/// </summary>
public class DocumentSaveEventArgs : CancelEventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentSaveEventArgs"/> class.
    /// </summary>
    /// <param name="oldStorage">The old storage item.</param>
    /// <param name="newStorage">The new storage item.</param>
    /// <param name="asCopy">A value indicating whether to save the document as a copy.</param>
    public DocumentSaveEventArgs([MaybeNull] IStorageItem oldStorage, [MaybeNull] IStorageItem newStorage, bool asCopy)
    {
        this.OldStorageItem = oldStorage;
        this.NewStorageItem = newStorage;
        this.IsCopy = asCopy;
    }

    /// <summary>
    /// Initializes a new instance for a save from one file path to another (not a copy), the form
    /// the documents that save files by name use.
    /// </summary>
    /// <param name="oldFileName">The previous path; null when the document had none.</param>
    /// <param name="newFileName">The path saved to.</param>
    public DocumentSaveEventArgs(string oldFileName, string newFileName)
        : this(oldFileName == null ? null : new Zenlelio.Micro.Storage.FileStorageItem(oldFileName),
               newFileName == null ? null : new Zenlelio.Micro.Storage.FileStorageItem(newFileName), false)
    {
    }

    /// <summary>
    /// Gets the old storage item.
    /// </summary>
    [MaybeNull]
    public IStorageItem OldStorageItem { get; }

    /// <summary>
    /// Gets the new storage item.
    /// </summary>
    [MaybeNull]
    public IStorageItem NewStorageItem { get; }

    /// <summary>
    /// True when initiated with Save As.
    /// </summary>
    public bool IsCopy { get; }
}

/// <summary>
/// The request file name event args.
/// </summary>
public class RequestFileNameEventArgs : CancelEventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RequestFileNameEventArgs"/> class.
    /// </summary>
    public RequestFileNameEventArgs()
    {
    }

    /// <summary>
    /// Gets or sets the name of the file.
    /// </summary>
    public string? FileName { get; set; }
}

/// <summary>
/// Represents the event arguments for the SelectViewOptionRequested event.
/// </summary>
public class SelectViewOptionRequestedEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SelectViewOptionRequestedEventArgs"/> class.
    /// </summary>
    /// <param name="viewOptionId">The ID of the view option.</param>
    public SelectViewOptionRequestedEventArgs(string? viewOptionId)
    {
        this.ViewOptionId = viewOptionId;
    }

    /// <summary>
    /// Gets or sets the ID of the view option.
    /// </summary>
    public string? ViewOptionId { get; set; }
}
