/*
 * Contract for a document bound to a file name, FileInfo or IStorageItem: it is opened, optionally
 * read-only, then saved in place, as a new file or as a copy, either directly or through Begin
 * methods, renamed, deleted and closed. Events mark these steps, and the interface also inherits
 * weak property-change notification and IDisposable.
 */
using System;
using System.IO;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Document;
public interface IDocument : INotifyWeakPropertyChanged, INotifyOnlyWeakPropertyChanged, IDisposable
{
	/// <summary>
	/// Each event here is paired with a Weak-prefixed twin of the same handler type, so a change to
	/// one event's argument type must be made to its twin as well.
	/// </summary>
	event EventHandler<EventArgs> DataChanged;

	event EventHandler<EventArgs> WeakDataChanged;

	event EventHandler<DocumentCloseEventArgs> Closing;

	event EventHandler<DocumentCloseEventArgs> WeakClosing;

	event EventHandler<DocumentCloseEventArgs> Closed;

	event EventHandler<DocumentCloseEventArgs> WeakClosed;

	event EventHandler<DocumentOpenEventArgs> Opening;

	event EventHandler<DocumentOpenEventArgs> WeakOpening;

	event EventHandler<DocumentOpenEventArgs> Opened;

	event EventHandler<DocumentOpenEventArgs> WeakOpened;

	event EventHandler<DocumentSaveEventArgs> Saving;

	event EventHandler<DocumentSaveEventArgs> WeakSaving;

	event EventHandler<DocumentSaveEventArgs> Saved;

	event EventHandler<DocumentSaveEventArgs> WeakSaved;

	event EventHandler<EventArgs> Modified;

	event EventHandler<EventArgs> WeakModified;

	event EventHandler<DocumentRenameEventArgs> Renaming;

	event EventHandler<DocumentRenameEventArgs> WeakRenaming;

	string DocumentType { get; }

	string FileName { get; }

	long Size { get; }

	bool CanSaveAsync { get; }

	bool CanSave { get; }

	bool IsClosed { get; }

	bool IsLoading { get; }

	bool IsSaving { get; }

	bool IsNotLoaded { get; }

	bool IsLocked { get; }

	string DefaultExtension { get; set; }

	/// <summary>
	/// May return null, so callers check it before use, whereas the Open overloads taking an
	/// IStorageItem require a non-null argument.
	/// </summary>
	[CanBeNull]
	IStorageItem StorageItem { get; }

	string Name { get; set; }

	int UniqueId { get; }

	/// <summary>
	/// IsModified and IsDataModified are separate settable flags, and nothing in this interface
	/// ties one to the other.
	/// </summary>
	bool IsModified { get; set; }

	bool IsDataModified { get; set; }

	bool IsTempFile { get; set; }

	/// <summary>
	/// Whether the document was opened in read only mode
	/// </summary>
	bool WasOpenedInReadOnlyMode { get; }

	FileInfo FileInfo { get; }

	/// <inheritdoc cref="IStorageItem.Rename(string)"/>
	void RenameFile(string newUriString);

	void DeleteFile();

	void DeleteFile(bool shouldUseRecycleBin);

	void Open(string uriString);

	void Open([NotNull] IStorageItem storageItem);

	void Open(string uriString, bool readOnly);

	void Open([NotNull] IStorageItem storage, bool readOnly);

	void Save();

	void SaveAs(string fileName);

	void SaveAs(IStorageItem storageItem);

	void SaveCopy(string uriString);

	/// <summary>
	/// The Begin methods return void, so callers learn of completion from state such as IsSaving or
	/// from the Saved events rather than from a return value.
	/// </summary>
	void BeginSave();

	void BeginSaveAs(string uriString);

	void BeginSaveAs(IStorageItem storage);

	void BeginSaveCopy(string uriString);

	void CloseFiles();

	bool CanOpen(string uriString);

	bool CanSaveAs(string uriString);

	void Close();

	void Close(bool ignoreCancel);
}
