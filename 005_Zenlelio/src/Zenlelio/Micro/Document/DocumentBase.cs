using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Linq;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Storage;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Document
{
	/// <summary>
	/// Base document model.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("[{documentType}] Name: {name} Bytes: {size} | Disposed: {isDisposed} (<- must be false!)")]
	public abstract class DocumentBase : BindableObject, IDocument, IGetProgressInfo
	{
		/// <summary>
		/// The maximum document name length.
		/// </summary>
		public const int MaxDocumentNameLength = 240;

		/// <summary>
		/// Enumerate base operations of a document (declared on the base)
		/// </summary>
		public enum DocumentBaseOperation
		{
			/// <summary>
			/// The rename operation for this document
			/// </summary>
			Rename,

			/// <summary>
			/// The delete operation for this document
			/// </summary>
			Delete,

			/// <summary>
			/// The Save As operation for this document
			/// </summary>
			SaveAs
		}

		/// <summary>
		/// The logger.
		/// </summary>
		private static readonly Microsoft.Extensions.Logging.ILogger Log = new Logger(typeof(DocumentBase));

		/// <summary>
		/// The current IdentityCount.
		/// </summary>
		private static int id;

		/// <summary>
		/// The current UntitledCount.
		/// </summary>
		private static int untitledCount;

		/// <summary>
		/// The unique identifier.
		/// </summary>
		private readonly int uniqueId = Interlocked.Increment(ref id);

		/// <summary>
		/// The update status lock.
		/// </summary>
		private readonly object updateStatusLock = new();

		/// <summary>
		/// Whether <see cref="Name">Name</see> was assigned a default value.
		/// </summary>
		private bool hasDefaultName = true;

		/// <summary>
		/// The is bigIcon.
		/// </summary>
		private bool isBigIconView;

		/// <summary>
		/// The is loading.
		/// </summary>
		private bool isLoading;

		/// <summary>
		/// Indicates the document is not loaded, e.g. for document collection tree nodes.
		/// </summary>
		private bool isNotLoaded = true;

		/// <summary>
		/// The EventArgs counter.
		/// </summary>
		private static int eventCounter;

		/// <summary>
		/// The is saving.
		/// </summary>
		private bool isSaving;

		/// <summary>
		/// The storage item.
		/// </summary>
		private IStorageItem storageItemValue;

		/// <summary>
		/// The type of this document. This information can be used to manipulate documents.
		/// </summary>
		private string documentType;

		/// <summary>
		/// The disposed.
		/// </summary>
		private bool isDisposed;

		/// <summary>
		/// The name.
		/// </summary>
		private string name;

		/// <summary>
		/// The size.
		/// </summary>
		private long size;

		/// <summary>
		/// The thumbnail.
		/// </summary>
		private object thumbnail;

		private object lastThumbnail;

		/// <summary>
		/// The re open required flag.
		/// </summary>
		private bool isReOpenRequired;

		/// <summary>
		/// The temp file flag.
		/// </summary>
		private bool isTempFile;

		/// <summary>
		/// When modified handling is enabled, indicates if there are any workers that are not generally finished.
		/// </summary>
		private bool isModifiedHandlingEnabled = true;

		/// <summary>
		/// The locks.
		/// </summary>
		private DocumentLockCollection locks;

		/// <summary>
		/// The isInstantCloseEnforced.
		/// </summary>
		private bool isInstantCloseEnforced;

		/// <summary>
		/// The metadata.
		/// </summary>
		private bool isMetadataModified;

		/// <summary>
		/// The metadata.
		/// </summary>
		private bool isDataModified;

		/// <summary>
		/// The document metadata.
		/// </summary>
		private InformationDocumentMetadata documentMetadata;

		/// <summary>
		/// The thumbnail update running.
		/// </summary>
		private bool thumbnailUpdateRunning;

		private bool isThumbnailInvalidationEnabled = true;

		/// <summary>
		/// The transient property store.
		/// </summary>
		/// <remarks>Created on first access, and disposed when the document is closed.</remarks>
		private Lazy<PropertyStore> transientPropertyStore = new();


		/// <summary>
		/// The weak data changed source.
		/// </summary>
		private WeakEventSource<EventArgs> weakDataChangedSource;

		/// <summary>
		/// The weak modified source.
		/// </summary>
		private WeakEventSource<EventArgs> weakModifiedSource;


		/// <summary>
		/// The weak closed source.
		/// </summary>
		private WeakEventSource<DocumentCloseEventArgs> weakClosedSource;

		/// <summary>
		/// The weak pre close source.
		/// </summary>
		private WeakEventSource<EventArgs> weakPreCloseSource;

		/// <summary>
		/// The weak opening source.
		/// </summary>
		private WeakEventSource<DocumentOpenEventArgs> weakOpeningSource;

		/// <summary>
		/// The weak opened source.
		/// </summary>
		private WeakEventSource<DocumentOpenEventArgs> weakOpenedSource;

		/// <summary>
		/// The weak closing source.
		/// </summary>
		private WeakEventSource<DocumentCloseEventArgs> weakClosingSource;

		/// <summary>
		/// The weak saving source.
		/// </summary>
		private WeakEventSource<DocumentSaveEventArgs> weakSavingSource;

		/// <summary>
		/// The weak saved source.
		/// </summary>
		private WeakEventSource<DocumentSaveEventArgs> weakSavedSource;

		private WeakEventSource<EventArgs> weakBeforeDocumentReopened;

		/// <summary>
		/// The weak before rename source
		/// </summary>
		private WeakEventSource<DocumentRenameEventArgs> weakRenamingSource;

		/// <summary>
		/// Stores metadata, which is serialized as an attached xml file.
		/// </summary>
		private AssetMetadata attachedMetadata;

		private const string FileWasOpenedReadOnly = "File was opened read/only";

		/// <summary>
		/// The timer polling the progress while saving asynchronously.
		/// </summary>
		private DispatcherTimer progressWatcher;

		/// <summary>
		/// The job of the running asynchronous save.
		/// </summary>
		private ProgressJob progressJob;

		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentBase"/> class.
		/// </summary>
		/// <param name="documentType">
		/// The document type.
		/// </param>
		protected DocumentBase(string documentType)
		{
            ProgressPercentage = 0;

            // Both null and empty types are rejected, though the exception is always
            // ArgumentNullException.
            if (string.IsNullOrEmpty(documentType))
			{
				throw new ArgumentNullException("documentType");
			}

			this.documentType = documentType;

			if (ObjectObserver.Instance.TrackDocuments)
			{
				DocumentObjectObserverHelper.Register(this);
			}
		}

		#region Events

		/// <summary>
		/// Occurs when the document data changed.
		/// </summary>
		public event EventHandler<EventArgs> DataChanged;

		/// <summary>
		/// Weakly referenced variant of <see cref="DataChanged"/>.
		/// </summary>
		public event EventHandler<EventArgs> WeakDataChanged
		{
			add
			{
				// The first weak subscriber creates the source and hooks a single forwarding
				// handler to the strong event. Later subscribers only join the source.
				if (weakDataChangedSource == null)
				{
					weakDataChangedSource = new WeakEventSource<EventArgs>();
					// The forwarding lambda keeps the weak source alive as long as the document.
					// Only the subscribers are held weakly.
					DataChanged += (s, e) => weakDataChangedSource.Raise(s, e);
				}

				weakDataChangedSource.Add(value);
			}

			// Removing before any weak subscription is a no-op.
			remove => weakDataChangedSource?.Remove(value);
		}

		/// <summary>
		/// Occurs before the document is reopened.
		/// </summary>
		public event EventHandler BeforeDocumentReopened;

		/// <summary>
		/// Weakly referenced variant of <see cref="BeforeDocumentReopened"/>.
		/// </summary>
		public event EventHandler<EventArgs> WeakBeforeDocumentReopened
		{
			add
			{
				if (weakBeforeDocumentReopened == null)
				{
					weakBeforeDocumentReopened = new WeakEventSource<EventArgs>();
					BeforeDocumentReopened += (s, e) => weakBeforeDocumentReopened.Raise(s, e);
				}

				weakBeforeDocumentReopened.Add(value);
			}

			remove => weakBeforeDocumentReopened?.Remove(value);
		}

		/// <summary>
		/// Occurs when the document is closing.
		/// </summary>
		public event EventHandler<DocumentCloseEventArgs> Closing;

		/// <summary>
		/// Weakly referenced variant of <see cref="Closing"/>.
		/// </summary>
		public event EventHandler<DocumentCloseEventArgs> WeakClosing
		{
			add
			{
				if (weakClosingSource == null)
				{
					weakClosingSource = new WeakEventSource<DocumentCloseEventArgs>();
					Closing += (s, e) => weakClosingSource.Raise(s, e);
				}

				weakClosingSource.Add(value);
			}

			remove => weakClosingSource?.Remove(value);
		}

		/// <summary>
		/// Occurs right before the document is closed.
		/// </summary>
		public event EventHandler<EventArgs> PreClose;

		/// <summary>
		/// Weakly referenced variant of <see cref="PreClose"/>.
		/// </summary>
		public event EventHandler<EventArgs> WeakPreClose
		{
			add
			{
				if (weakPreCloseSource == null)
				{
					weakPreCloseSource = new WeakEventSource<EventArgs>();
					PreClose += (s, e) => weakPreCloseSource.Raise(s, e);
				}

				weakPreCloseSource.Add(value);
			}

			remove => weakPreCloseSource?.Remove(value);
		}

		/// <summary>
		/// Occurs when the document has been closed.
		/// </summary>
		public event EventHandler<DocumentCloseEventArgs> Closed;

		/// <summary>
		/// Weakly referenced variant of <see cref="Closed"/>.
		/// </summary>
		public event EventHandler<DocumentCloseEventArgs> WeakClosed
		{
			add
			{
				if (weakClosedSource == null)
				{
					weakClosedSource = new WeakEventSource<DocumentCloseEventArgs>();
					Closed += (s, e) => weakClosedSource.Raise(s, e);
				}

				weakClosedSource.Add(value);
			}

			remove => weakClosedSource?.Remove(value);
		}

		/// <summary>
		/// Occurs when the document is opening.
		/// </summary>
		public event EventHandler<DocumentOpenEventArgs> Opening;

		/// <summary>
		/// Weakly referenced variant of <see cref="Opening"/>.
		/// </summary>
		public event EventHandler<DocumentOpenEventArgs> WeakOpening
		{
			add
			{
				if (weakOpeningSource == null)
				{
					weakOpeningSource = new WeakEventSource<DocumentOpenEventArgs>();
					Opening += (s, e) => weakOpeningSource.Raise(s, e);
				}

				weakOpeningSource.Add(value);
			}

			remove => weakOpeningSource?.Remove(value);
		}

		/// <summary>
		/// Occurs when the document has been opened.
		/// </summary>
		public event EventHandler<DocumentOpenEventArgs> Opened;

		/// <summary>
		/// Weakly referenced variant of <see cref="Opened"/>.
		/// </summary>
		public event EventHandler<DocumentOpenEventArgs> WeakOpened
		{
			add
			{
				if (weakOpenedSource == null)
				{
					weakOpenedSource = new WeakEventSource<DocumentOpenEventArgs>();
					Opened += (s, e) => weakOpenedSource.Raise(s, e);
				}

				weakOpenedSource.Add(value);
			}

			remove => weakOpenedSource?.Remove(value);
		}

		/// <summary>
		/// Occurs when the document is saving.
		/// </summary>
		public event EventHandler<DocumentSaveEventArgs> Saving;

		/// <summary>
		/// Weakly referenced variant of <see cref="Saving"/>.
		/// </summary>
		public event EventHandler<DocumentSaveEventArgs> WeakSaving
		{
			add
			{
				if (weakSavingSource == null)
				{
					weakSavingSource = new WeakEventSource<DocumentSaveEventArgs>();
					Saving += (s, e) => weakSavingSource.Raise(s, e);
				}

				weakSavingSource.Add(value);
			}

			remove => weakSavingSource?.Remove(value);
		}

		/// <summary>
		/// Occurs when the document has been saved.
		/// </summary>
		public event EventHandler<DocumentSaveEventArgs> Saved;

		/// <summary>
		/// Weakly referenced variant of <see cref="Saved"/>.
		/// </summary>
		public event EventHandler<DocumentSaveEventArgs> WeakSaved
		{
			add
			{
				if (weakSavedSource == null)
				{
					weakSavedSource = new WeakEventSource<DocumentSaveEventArgs>();
					Saved += (s, e) => weakSavedSource.Raise(s, e);
				}

				weakSavedSource.Add(value);
			}

			remove => weakSavedSource?.Remove(value);
		}

		/// <summary>
		/// Occurs when the document is modified.
		/// </summary>
		public event EventHandler<EventArgs> Modified;

		/// <summary>
		/// Weakly referenced variant of <see cref="Modified"/>.
		/// </summary>
		public event EventHandler<EventArgs> WeakModified
		{
			add
			{
				if (weakModifiedSource == null)
				{
					weakModifiedSource = new WeakEventSource<EventArgs>();
					Modified += (s, e) => weakModifiedSource.Raise(s, e);
				}

				weakModifiedSource.Add(value);
			}

			remove => weakModifiedSource?.Remove(value);
		}

		/// <summary>
		/// Occurs when the document is being renamed.
		/// </summary>
		public event EventHandler<DocumentRenameEventArgs> Renaming;

		/// <summary>
		/// Weakly referenced variant of <see cref="Renaming"/>.
		/// </summary>
		public event EventHandler<DocumentRenameEventArgs> WeakRenaming
		{
			add
			{
				if (weakRenamingSource == null)
				{
					weakRenamingSource = new WeakEventSource<DocumentRenameEventArgs>();
					Renaming += (s, e) => weakRenamingSource.Raise(s, e);
				}

				weakRenamingSource.Add(value);
			}

			remove => weakRenamingSource?.Remove(value);
		}

		#endregion

		/// <summary>
		/// Gets the type of this document.
		/// </summary>
		public string DocumentType
		{
			get => documentType;

			protected internal set
			{
				// Unlike the constructor, this setter accepts an empty string. Only null is
				// rejected.
				if (value == null)
				{
					throw new ArgumentNullException("DocumentType");
				}

				documentType = value;
				OnPropertyChanged("DocumentType");
			}
		}

		/// <summary>
		/// Sets the <see cref="DocumentType"/>.
		/// </summary>
		protected void SetDocumentType(string type)
		{
			DocumentType = type;
		}

		#region IDocument Members

		/// <summary>
		/// One or more locks exist for the document
		/// </summary>
		public DocumentLock[] DocumentLocks
		{
			get
			{
				DocumentLock[] locks;
				lock (updateStatusLock)
				{
					// The caller gets a copy, so later lock changes do not affect the returned
					// array.
					locks = this.locks?.ToArray() ?? [];
				}

				return locks;
			}
		}


		/// <summary>
		/// Gets the IPropertyBag for this Document. You can use this as in a transient data store.
		/// </summary>
		public IPropertyBag TransientPropertyBag => transientPropertyStore.Value;

		/// <summary>
		/// Gets the file name.
		/// Returns <see cref="Name">Name</see> if <see cref="StorageItem">StorageItem</see> is null, otherwise it's <see cref="StorageItem">StorageItem</see>.UserFriendlyUriString
		/// </summary>
		/// <value>The file name.</value>
		public string FileName => StorageItem != null ? StorageItem.UserFriendlyUriString : Name;

		/// <summary>
		/// Indicates if the document has been assigned the default name, never having been asigned a file name.
		/// </summary>
		public bool HasDefaultName => hasDefaultName;

		/// <summary>
		/// Gets the byte size of the DocumentBase.
		/// </summary>
		/// <value>The byte size of the file.</value>
		public long Size => size;

		#endregion

		#region IOperation implementation

		/// <summary>
		/// Gets a value indicating whether the document can Save Async.
		/// </summary>
		public bool CanSaveAsync => CanSaveAsyncCore();

		/// <summary>
		/// Gets the CanSave property.
		/// </summary>
		/// <value><c>true</c> if this document can save.</value>
		public bool CanSave => CanSaveCore();

		/// <summary>
		/// Gets whether the document has been closed (Disposed).
		/// </summary>
		public bool IsClosed => isDisposed;

		#endregion

		#region IDocumentCore implementation

		/// <summary>
		/// To check if the document is still loading
		/// </summary>
		public bool IsLoading => isLoading;

		/// <summary>
		/// Gets a value indicating whether is saving.
		/// </summary>
		public bool IsSaving => isSaving;


		/// <summary>
		/// Gets a value indicating whether this instance is not loaded.
		/// </summary>
		public bool IsNotLoaded => isNotLoaded;

        /// <summary>
        /// Checks if the document is currently locked for being modified
        /// </summary>
        public bool IsLocked
        {
            get
            {
                lock (this.updateStatusLock)
                {
                    // Monitor locks are reentrant, so this is safe to call from inside
                    // BeginUpdate's own lock.
                    return this.locks is not null && this.locks.Count > 0;
                }
            }
        }

        /// <summary>
        /// Gets whether an update of the document is pending, that is, an update lock set by
        /// <see cref="BeginUpdate"/> is still held.
        /// </summary>
        public bool IsUpdatePending => IsLocked;



        #endregion

        /// <summary>
        /// Gets a value indicating whether this file has an associated rating.
        /// </summary>
        /// <remarks>If GetHasRatingCore is not overridden, returns <c>false</c>.</remarks>
        /// <value><c>true</c> if has rating; otherwise, <c>false</c>.</value>
        public bool HasRating => GetHasRatingCore();




        /// <summary>
        /// Gets the creating dispatcher.
        /// </summary>
        /// <value>The creating dispatcher.</value>
        public Dispatcher CreatingDispatcher => MainDispatcher.Get();

        /// <summary>
        /// Gets or sets the default extension.
        /// </summary>
        /// <value>The default extension.</value>
        public string DefaultExtension { get; set; }

		/// <summary>
		/// Gets the StorageItem that was used to open the current file.
		/// </summary>
		/// <value>The storage item.</value>
		[MaybeNull]
		public IStorageItem StorageItem
		{
			get => storageItemValue;

			protected set
			{
				// Notifications go out only on an actual change. The default-name flag is still
				// cleared whenever the new item has a name.
				if (SetProperty(ref storageItemValue, value))
				{
					OnMultiplePropertiesChanged("StorageItem", "FileName", "Name", "FileInfo");
				}

				if ((StorageItem != null) && (!string.IsNullOrEmpty(StorageItem.Name)))
				{
					hasDefaultName = false;
				}
			}
		}

		/// <summary>
		/// Gets the file info of the current file; null if unsaved.
		/// </summary>
		/// <value>The file info.</value>
		public FileInfo FileInfo
		{
			// A new FileInfo is built on every read and only for file storage. Other storage kinds
			// give null.
			get => StorageItem is FileStorageItem fileStorageItem ? new FileInfo(fileStorageItem.UriString) : null;

			protected set => StorageItem = new FileStorageItem(value);
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get
			{
				// Name resolves in this order: explicit name, then the storage item name, then the
				// generated untitled name.
				if (name != null)
				{
					return name;
				}

				if (StorageItem != null)
				{
					return StorageItem.Name;
				}

				if (UntitledName == null)
				{
					SetDefaultName();
				}

				return UntitledName;
			}

			set
			{
				// The comparison uses the untruncated value. Assigning the same over-long name
				// again is therefore seen as a change.
				if (name != value)
				{
					// Names are cut to MaxDocumentNameLength, 240 characters.
					name = value.LimitLength(MaxDocumentNameLength);
					hasDefaultName = false;
					OnMultiplePropertiesChanged("Name", "FileName");
				}
			}
		}

		/// <summary>
		/// Gets a unique Id identifying this object.
		/// </summary>
		public int UniqueId => uniqueId;

		/// <summary>
		/// Gets the last thumbnail that was not null.
		/// </summary>
		public object LastThumbnail => lastThumbnail;

		/// <summary>
		/// Gets the thumbnail.
		/// </summary>
		/// <value>The thumbnail.</value>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public object Thumbnail
		{
			get
			{
				// A reentrant read during GetThumbnailCore, for example from a property-changed
				// handler, gets the last known thumbnail. This avoids starting a second build.
				if (thumbnailUpdateRunning)
				{
					return lastThumbnail;
				}

				if (thumbnail == null)
				{
					try
					{
						thumbnailUpdateRunning = true;
						this.thumbnail = GetThumbnailCore();
						if (this.thumbnail != null)
						{
							// "Thumbnail" is raised only for the first non-null thumbnail, so
							// bindings that saw null refresh once.
							var raisePropertyChanged = lastThumbnail == null;
							lastThumbnail = this.thumbnail;
							OnPropertyChanged("LastThumbnail");
							if (raisePropertyChanged)
							{
								OnPropertyChanged("Thumbnail");
							}
						}
					}
					catch (Exception ex)
					{
						// A failing build is logged and leaves thumbnail null, so the next read
						// tries again.
						Log.DebugFormat("Exception when {0} getting Thumbnail", ex);
					}
					finally
					{
						thumbnailUpdateRunning = false;
					}
				}

				return thumbnail;
			}

			set
			{
				thumbnail = value;
				if (value != null)
				{
					lastThumbnail = value;
					OnPropertyChanged("LastThumbnail");
				}

				OnPropertyChanged("Thumbnail");
			}
		}

		/// <summary>
		/// Indicates if the document is closed.
		/// </summary>
		public bool IsDisposed
		{
			get => isDisposed;

			protected set => isDisposed = value;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance has been modified.
		/// </summary>
		public bool IsMetadataModified
		{
			get => isMetadataModified;

			set
			{
				// While handling is disabled (during open and save), assignments are dropped, not
				// deferred.
				if (isModifiedHandlingEnabled)
				{
					// The combined flag is read before the change. Modified is raised only when
					// IsModified itself flips. For example, if data is already modified, setting
					// metadata to true raises no Modified.
					var old = IsModified;
					if (isMetadataModified != value)
					{
						isMetadataModified = value;
						OnPropertyChanged("IsMetadataModified");
						if (IsModified != old)
						{
							// When the combined flag flips, it now equals value, so value gives
							// the new IsModified.
							InternalSetModified(value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance has been modified.
		/// </summary>
		public bool IsDataModified
		{
			get => isDataModified;

			set
			{
				if (isModifiedHandlingEnabled)
				{
					// This follows the same rule as IsMetadataModified: only a flip of the
					// combined flag is reported.
					var old = IsModified;
					if (isDataModified != value)
					{
						isDataModified = value;
						OnPropertyChanged("IsDataModified");
						if (IsModified != old)
						{
							InternalSetModified(value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance has been modified.
		/// </summary>
		public bool IsModified
		{
			get => isDataModified || isMetadataModified;

			set
			{
				// Clearing both flags from true reports the change once. The first assignment
				// leaves IsModified true, and only the second flips it.
				IsMetadataModified = value;
				IsDataModified = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is temp file.
		/// </summary>
		public bool IsTempFile
		{
			get => isTempFile;

			set
			{
				if (isTempFile != value)
				{
					isTempFile = value;
					OnThisPropertyChanged("IsTempFile");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is big icon view.
		/// </summary>
		public bool IsBigIconView
		{
			get => isBigIconView;

			set
			{
				isBigIconView = value;
				OnPropertyChanged("IsBigIconView");
			}
		}

		/// <summary>
		/// Gets or sets the instant close hint.
		/// </summary>
		public bool IsInstantCloseEnforced
		{
			get => isInstantCloseEnforced;

			set => isInstantCloseEnforced = value;
		}

		/// <summary>
		/// Gets or sets the thumbnail invalidation.
		/// </summary>
		public bool IsThumbnailInvalidationEnabled
		{
			get => isThumbnailInvalidationEnabled;

			set => isThumbnailInvalidationEnabled = value;
		}

		/// <summary>
		/// Gets or sets IsModifiedHandlingEnabled.
		/// </summary>
		protected bool IsModifiedHandlingEnabled
		{
			get => isModifiedHandlingEnabled;

			set => isModifiedHandlingEnabled = value;
		}

		/// <summary>
		/// Gets or sets the name used while the document has no name of its own.
		/// </summary>
		protected string UntitledName { get; set; }

		/// <summary>
		/// Gets the lock collection, creating it on first access.
		/// </summary>
		private DocumentLockCollection Locks
		{
			get
			{
				lock (updateStatusLock)
				{
					// The collection is created lazily under the lock, so concurrent first
					// accesses share one instance.
					locks ??= new DocumentLockCollection();
				}

				return locks;
			}
		}

		#region Static Helpers

		/// <summary>
		/// Resolve windows shell lnk to a filename
		/// </summary>
		/// <param name="fileName">filename
		/// </param>
		/// <returns>The resolved result.
		/// </returns>
		public static string ResolveLink(string fileName)
		{
			// Only names ending in ".lnk" with that exact lower case are resolved. Any other name
			// is returned unchanged.
			if (!string.IsNullOrEmpty(fileName)
				&& fileName.EndsWith(".lnk", StringComparison.InvariantCulture))
			{
				var link = (NativeMethods.IShellLinkW)new NativeMethods.CShellLink();
				var file = link as NativeMethods.IPersistFile;
				if (file != null)
				{
					file.Load(fileName, 0);
					// Resolving needs the application's main window handle. If resolving fails,
					// the original name is returned.
					if (link.Resolve(new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle, 0) == 0)
					{
						// 260 characters is the classic Windows MAX_PATH buffer passed to GetPath.
						var path = new System.Text.StringBuilder(260);
						NativeMethods._WIN32_FIND_DATAW data = default;
						if (link.GetPath(path, 260, ref data, 2) == 0)
						{
							fileName = path.ToString();
						}
					}
				}
			}

			return fileName;
		}

		/// <summary>
		/// Create a document instance registered for the filetype and the available DocumentTypes.
		/// </summary>
		/// <param name="fileName">The filename.</param>
		/// <param name="type">The Type of DocumentBase Class.</param>
		/// <returns>A instance of the DocumentBase or nothing.</returns>
		public static DocumentBase CreateDocumentInstanceForFileType(string fileName, Type type)
		{
			fileName = ResolveLink(fileName);
			// A missing file yields null before any type lookup.
			if (!File.Exists(fileName))
			{
				return null;
			}

			var imageFileTypesService = ApplicationServiceProvider.Instance.GetService<IFileTypeInfoPoolService>();
			var fileTypeInfo = imageFileTypesService.GetInfo(fileName);
			if (fileTypeInfo is not null)
			{
				// The registered document type wins and is returned without a CanOpen check. The
				// fallback type is used only if no registered type exists.
				if (Activator.CreateInstance(fileTypeInfo.DocumentType) is DocumentBase documentBase)
				{
					return documentBase;
				}
			}

			// A null fallback type means only registered types are considered.
			return type is null
				? null
				: CanOpen(fileName, Activator.CreateInstance(type));
		}

		/// <summary>
		/// Create a document instance registered for the filetype and the available DocumentTypes.
		/// </summary>
		/// <param name="file">The filename.</param>
		/// <returns>A instance of the DocumentBase or nothing.</returns>
		public static DocumentBase CreateDocumentInstanceForFileType(string file)
		{
			return CreateDocumentInstanceForFileType(file, null);
		}

		/// <summary>
		/// Opens a document from a file.
		/// </summary>
		/// <param name="fileName">
		/// The file name.
		/// </param>
		/// <returns>
		/// A <see cref="DocumentBase"/>.
		/// </returns>
		public static DocumentBase OpenDocumentFromFile(string fileName)
		{
			return OpenDocumentFromFile(fileName, false);
		}

		/// <summary>
		/// Opens a document from a file.
		/// </summary>
		/// <param name="fileName">
		/// The file name.
		/// </param>
		/// <param name="useAttachedMetadata">
		/// If the document should read and write attached metadata.
		/// </param>
		/// <returns>
		/// A <see cref="DocumentBase"/>.
		/// </returns>
		public static DocumentBase OpenDocumentFromFile(string fileName, bool useAttachedMetadata)
		{
			var document = CreateDocumentInstanceForFileType(fileName);
			if (document != null)
			{
				document.UseAttachedMetadata = useAttachedMetadata;
				document.Open(fileName);
			}

			return document;
		}

		#endregion

		/// <summary>
		/// Sets the thumbnail on this instance to null. This triggers an update of the thumbnail the next time the Thumbnail property is asked for.
		/// </summary>
		/// <remarks>Note that setting the thumbnail invalidation to false will not invalidate the Thumbnail.</remarks>
		public void InvalidateThumbnail()
		{
			// Invalidation is skipped while a build is running, or when disabled, and the current
			// thumbnail is kept.
			if (thumbnailUpdateRunning || !isThumbnailInvalidationEnabled)
			{
				return;
			}

			thumbnail = default;
			OnPropertyChanged("Thumbnail");
		}

		/// <summary>
		/// Gets the document metadata.
		/// </summary>
		/// <returns>The document metadata.</returns>
		public InformationDocumentMetadata GetDocumentMetadata()
		{
			return GetDocumentMetadataCore();
		}

		/// <summary>
		/// This method tries to set an update lock on the document. If the lock fails because another locks is already
		/// pending this method returns null
		/// </summary>
		/// <param name="lockOwner">owner - the owner of the lock</param>
		/// <param name="lockOwnerId">id - an optional id of the lock (needs to match the Key also)</param>
		/// <param name="info">info - additional info</param>
		/// <returns>null is the lock fails</returns>
		public IDisposable BeginUpdate(object lockOwner, string lockOwnerId, string info)
		{
			DocumentLock update;
			lock (this.updateStatusLock)
			{
				// Only one lock may exist at a time. Any existing lock, whatever its owner, makes
				// this return null.
				if (IsLocked)
				{
					update = null;
				}
				else
				{
					update = new DocumentLock(this, lockOwner, lockOwnerId, info);
					Locks.Add(update);
				}
			}

			// Property change is raised outside the lock so handlers never run while holding
			// updateStatusLock.
			if (update is not null)
			{
				OnPropertyChanged("IsLocked");
				OnPropertyChanged("Locks");
			}

			return update;
		}

		/// <summary>
		/// This removes the update lock on the document in case there are some left
		/// </summary>
		/// <param name="owner">The owner</param>
		public void EndUpdate(object owner)
		{
			lock (this.updateStatusLock)
			{
				// Locks are matched by owner. If no lock matches, nothing is disposed, but the
				// change notifications still fire.
				var removedItem = Locks.RemoveByOwner(owner);

				removedItem?.Dispose();
			}

			OnPropertyChanged("IsLocked");
			OnPropertyChanged("Locks");
		}


		/// <summary>
		/// Raises the public event
		/// </summary>
		public void RaiseDataChanged()
		{
			RaiseDataChanged(GetDefaultDataChangedEventArgs());
		}

        /// <summary>
        /// Returns true if this DocumentBase can open the specified URI.
        /// </summary>
        public bool CanOpen(string uriString)
		{
			return CanOpenCore(ResolveUri(uriString).UriString);
		}

		/// <summary>
		/// Returns true if this DocumentBase can be saved to the specified URI.
		/// </summary>
		public bool CanSaveAs(string uriString)
		{
			return CanSaveAsCore(ResolveUri(uriString).UriString);
		}


		/// <summary>
		/// Close the DocumentBase.
		/// </summary>
		public void Close()
		{
			InternalDispose(false);
		}

		/// <summary>
		/// Close the DocumentBase.
		/// </summary>
		/// <param name="ignoreCancel">Indicates whether or not to ignore the Cancel Event</param>
		public void Close(bool ignoreCancel)
		{
			InternalDispose(ignoreCancel);
		}

		/// <summary>
		/// Gets the DefaultInsertPosition.
		/// </summary>
		/// <returns>The default insert position.</returns>
		public DocumentCollectionInsertPosition GetDefaultInsertPosition()
		{
			return GetDefaultInsertPositionCore();
		}

		/// <summary>
		/// The to string.
		/// </summary>
		/// <returns>
		/// The <see cref="string"/>.
		/// </returns>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Document:{0}", uniqueId);
		}

		/// <summary>
		/// Sets the document meta data.
		/// </summary>
		/// <param name="newDocumentMetadata">The new document metadata.</param>
		public void SetDocumentMetaData(InformationDocumentMetadata newDocumentMetadata)
		{
			SetDocumentMetadataCore(newDocumentMetadata);
		}

		/// <summary>
		/// Disposes of the this DocumentBase class instance.
		/// </summary>
		public void Dispose()
		{
			InternalDispose(false);
			// This is the path that also suppresses finalization. Close does the same teardown
			// without it.
			GC.SuppressFinalize(this);
		}

		internal static DocumentBase CanOpen(string fileName, object obj)
		{
			if (obj is null)
			{
				return null;
			}

			// Objects that are not documents, or that decline the file, give null.
			return obj is DocumentBase documentBase && documentBase.CanOpen(fileName) ? documentBase : null;
		}

		/// <summary>
		/// Sets the default name.
		/// </summary>
		protected virtual void SetDefaultName()
		{
			// The untitled number comes from a counter shared by all documents and only grows. The
			// first one gets "Untitled1".
			if (UntitledName is null)
			{
				// A document keeps its untitled name once assigned. Only the first call per
				// document takes a number.
				untitledCount++;
				UntitledName = string.Format(CultureInfo.InvariantCulture, "Untitled{0}", untitledCount);
			}

			hasDefaultName = true;
		}

		/// <summary>
		/// Invokes registered BeforeDocumentReopened event handlers.
		/// </summary>
		/// <param name="args">
		/// The event data.
		/// </param>
		protected void RaiseBeforeReOpenDocument(EventArgs args)
		{
			if (SuppressAllEvents)
			{
				return;
			}

			if (BeforeDocumentReopened is not null)
			{
				// The handlers are dispatched through DispatchedAction, so callers on a worker
				// thread may raise this.
				DispatchedAction.Invoke(() => BeforeDocumentReopened?.Invoke(this, args));
			}
		}

		/// <summary>
		/// Gets the default data changed event arguments for the DocumentBase instance.
		/// </summary>
		/// <returns>
		/// The <see cref="EventArgs"/>.
		/// </returns>
		protected virtual EventArgs GetDefaultDataChangedEventArgs()
		{
			return EventArgs.Empty;
		}

		/// <summary>
		/// Is the DataChanged event not bound?
		/// </summary>
		/// <returns>
		/// The <see cref="bool"/>.
		/// </returns>
		protected bool IsDataChangedNull()
		{
			return DataChanged is null;
		}

		/// <summary>
		/// Raises the OnDataChanged event with the provided event arguments.
		/// </summary>
		/// <param name="args">
		/// The event arguments.
		/// </param>
		protected void RaiseDataChanged(EventArgs args)
		{
			// Without a DataChanged subscriber, no dispatch happens and the default args are not
			// used.
			if (IsDataChangedNull())
			{
				return;
			}

			RaiseDataChangedOverride(args);
		}

		/// <summary>
		/// Raise the OnDataChanged on correct thread.
		/// </summary>
		/// <param name="e">
		/// The EventArgs.
		/// </param>
		protected virtual void RaiseDataChangedOverride(EventArgs e)
		{
			if (SuppressAllEvents)
			{
				return;
			}

			if (DataChanged is null)
			{
				return;
			}

			// OnDataChanged is reached through DispatchedAction, not called directly on the
			// raising thread.
			DispatchedAction.Invoke(ev =>
			{
				if (e is DataChangedEventArgs dataChangedEventArgs)
				{
					OnDataChanged(dataChangedEventArgs);
				}
				else
				{
					OnDataChanged(e);
				}
			}, e);
		}


		/// <summary>
		/// In derived classes, update and return an instance of InformationDocumentMetadata in derived classes.
		/// </summary>
		/// <returns>The InformationDocumentMetadata</returns>
		protected virtual InformationDocumentMetadata GetDocumentMetadataCore()
		{
			return documentMetadata ??= new InformationDocumentMetadata();
		}

		/// <summary>
		/// In derived classes, set a new instance of InformationDocumentMetadata
		/// </summary>
		/// <param name="newDocumentMetadata">The InformationDocumentMetadata</param>
		protected virtual void SetDocumentMetadataCore(InformationDocumentMetadata newDocumentMetadata)
		{
			documentMetadata = newDocumentMetadata;
		}

		/// <summary>
		/// Sets IsModified.
		/// (normally also sets CanUndo depending on the number of items in the undo stack)
		/// </summary>
		protected override void SetModifiedCore()
		{
			base.SetModifiedCore();
			IsModified = true;
		}

		/// <summary>
		/// Called when document is closing.
		/// </summary>
		/// <param name="e">
		/// The event.
		/// </param>
		protected virtual void OnClosing(DocumentCloseEventArgs e)
		{
            if (SuppressAllEvents)
            {
                return;
            }

            Closing?.Invoke(this, e);
		}

		protected virtual void OnPreClose(EventArgs e)
		{
            if (SuppressAllEvents)
            {
                return;
            }

            PreClose?.Invoke(this, e);
        }

        /// <summary>
        /// Called when document has closed.
        /// </summary>
        /// <param name="e">
		/// The event.
		/// </param>
        protected virtual void OnClosed(DocumentCloseEventArgs e)
		{
			if (ObjectObserver.Instance.TrackDocuments || ObjectObserver.Instance.TrackImages)
			{
				DocumentObjectObserverHelper.UpdateTraceOfClosing(this);
			}

			if (SuppressAllEvents)
			{
				return;
			}

			Closed?.Invoke(this, e);
		}


		/// <summary>
		/// Called when document is opening.
		/// </summary>
		/// <param name="e">
		/// The event.
		/// </param>
		protected virtual void OnOpening(DocumentOpenEventArgs e)
		{
			if (SuppressAllEvents)
			{
				return;
			}

			Opening?.Invoke(this, e);
		}

		/// <summary>
		/// Called when document has opened.
		/// </summary>
		/// <param name="e">
		/// The event.
		/// </param>
		protected virtual void OnOpened(DocumentOpenEventArgs e)
		{
			if (SuppressAllEvents)
			{
				return;
			}

			Opened?.Invoke(this, e);
		}



		/// <summary>
		/// Called when document is saving.
		/// </summary>
		/// <param name="e">
		/// The event.
		/// </param>
		protected virtual void OnSaving(DocumentSaveEventArgs e)
		{
			if (SuppressAllEvents)
			{
				return;
			}

			Saving?.Invoke(this, e);
		}

		/// <summary>
		/// Called when document has saved.
		/// </summary>
		/// <param name="e">
		/// The event.
		/// </param>
		protected virtual void OnSaved(DocumentSaveEventArgs e)
		{
			if (SuppressAllEvents)
			{
				return;
			}

			Saved?.Invoke(this, e);
		}

		/// <summary>
		/// Called when the data has changed, with the hints of the change.
		/// </summary>
		/// <param name="e">The hints of the change.</param>
		protected virtual void OnDataChanged(DataChangedEventArgs e)
		{
			OnDataChanged((EventArgs)e);
		}

		/// <summary>
		/// Called when the document data is changed.
		/// </summary>
		/// <param name="e">
		/// The <see cref="EventArgs"/> instance containing the event data.
		/// </param>
		protected virtual void OnDataChanged(EventArgs e)
		{
			if (SuppressAllEvents)
			{
				return;
			}

			var sw = Stopwatch.StartNew();

			DataChanged?.Invoke(this, e);
			sw.Stop();
			// The event counter is shared by all documents and only used to number the timing
			// entries.
			TimingLog.Instance.SetAt("DocumentBase.3", $"DataChanged, Event # {++eventCounter}", sw.Elapsed.TotalMilliseconds, "Documents");
		}

		/// <summary>
		/// Called when the document is modified.
		/// </summary>
		/// <param name="e">
		/// The <see cref="EventArgs"/> instance containing the event data.
		/// </param>
		protected virtual void OnModified(EventArgs e)
		{
			if (SuppressAllEvents)
			{
				return;
			}

			Modified?.Invoke(this, e);
		}

		/// <summary>
		/// Called when the Document is renamed.
		/// </summary>
		/// <param name="e">
		/// The <see cref="DocumentRenameEventArgs"/> instance containing the event data.
		/// </param>
		protected virtual void OnRenaming(DocumentRenameEventArgs e)
		{
			if (SuppressAllEvents)
			{
				return;
			}

			Renaming?.Invoke(this, e);
		}

		/// <summary>
		/// Gets the DefaultInsertPosition.
		/// </summary>
		/// <returns>
		/// The <see cref="DocumentCollectionInsertPosition"/>.
		/// </returns>
		protected virtual DocumentCollectionInsertPosition GetDefaultInsertPositionCore()
		{
			return DocumentCollectionInsertPosition.Last;
		}

		/// <summary>
		/// Sets is loading state.
		/// </summary>
		/// <param name="value">
		/// Set this value to true when the document is loading.
		/// </param>
		protected void SetIsLoading(bool value)
		{
            if (isLoading != value)
			{
                // Volatile write so threads polling IsLoading or IsSaving see the new value.
                Volatile.Write(ref isLoading, value);
                OnPropertyChanged("IsLoading");
			}
		}


		/// <summary>
		/// The set is saving.
		/// </summary>
		/// <param name="value">
		/// The value.
		/// </param>
		protected void SetIsSaving(bool value)
		{
			if (isSaving != value)
			{
                Volatile.Write(ref isSaving, value);
                // Ending a save raises "IsSavingDone", not "IsSaving". Listeners of IsSaving are
                // not told it turned false.
                OnPropertyChanged(value ? "IsSaving" : "IsSavingDone");
			}
		}

		/// <summary>
		/// Sets DocumentBase.IsNotLoaded.
		/// </summary>
		/// <param name="value">
		/// The value.
		/// </param>
		protected void SetIsNotLoaded(bool value)
		{
			if (isNotLoaded != value)
			{
				isNotLoaded = value;
				OnPropertyChanged("IsNotLoaded");
			}
		}

		/// <summary>
		/// The set re open required.
		/// </summary>
		/// <param name="value">
		/// The value.
		/// </param>
		protected void SetReOpenRequired(bool value)
		{
			isReOpenRequired = value;
		}

		/// <summary>
		/// Determines if the specified URI can be opened.
		/// </summary>
		/// <param name="fileName">File to open.</param>
		/// <returns>
		/// Returns true if the URI can be opened; false if not.
		/// </returns>
		protected virtual bool CanOpenCore(string fileName)
		{
			return false;
		}

		protected virtual bool CanSaveAsCore(string fileName)
		{
			var imageFileTypesService = ApplicationServiceProvider.Instance.GetService<IFileTypeInfoPoolService>();
			var fileTypeInfo = imageFileTypesService.GetInfo(Path.GetFileName(fileName));
			// Saving is allowed only for file types registered with the Save usage flag, looked up
			// by the target's name.
			return fileTypeInfo != null && (fileTypeInfo.Usage & FileTypeUsage.Save) != 0;
		}

		/// <summary>
		/// Sets the file of the document.  Usually this is called by the OpenCore and SaveCore methods.
		/// </summary>
		/// <param name="fileInfo">The file.</param>
		protected void SetFileInfo(FileInfo fileInfo)
		{
			FileInfo = fileInfo;
		}

		/// <summary>
		/// Sets the byte size of the file.  Usually this is called by the OpenCore method.
		/// </summary>
		/// <param name="size">The file size in bytes.</param>
		protected void SetSize(long size)
		{
			if (this.size != size)
			{
				this.size = size;
				OnPropertyChanged("Size");
				OnPropertyChanged("FileInfo");
				OnPropertyChanged("StorageItem");
			}
		}

		/// <summary>
		/// Resolves the URI.
		/// </summary>
		/// <param name="uriString">The URI.</param>
		/// <returns>
		/// Storage Item associated with the URI.
		/// </returns>
		[return: NotNull]
		protected IStorageItem ResolveUri(string uriString)
		{
			// Null, empty or whitespace URIs are rejected before any resolution.
			CheckValidFileName(uriString);

			var uriResolverService = ApplicationServiceProvider.Instance?.TryGetService<IUriResolverService>();
			if (uriResolverService == null)
			{
				// Without a resolver service, only file URIs are accepted. The Uri constructor
				// itself rejects relative paths.
				if (new Uri(uriString).IsFile)
				{
					return new FileStorageItem(uriString);
				}

				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Service missing: Cannot resolve uri {0} without any {1}.", uriString, nameof(IUriResolverService)));
			}

			var storageItem = uriResolverService.Resolve(uriString);
			if (storageItem == null)
			{
				// A registered resolver that returns null is treated as an unresolvable URI.
				throw new ArgumentException("Could not resolve uri: " + uriString);
			}

            return storageItem;
		}

		/// <summary>
		/// Gets the thumbnail.
		/// </summary>
		/// <returns>
		/// The <see cref="object"/>.
		/// </returns>
		protected virtual object GetThumbnailCore()
		{
			return null;
		}

		/// <summary>
		/// Gets HasRating.
		/// </summary>
		/// <returns>
		/// <c>True</c> when the document should be rated.
		/// </returns>
		protected virtual bool GetHasRatingCore()
		{
			return false;
		}

		/// <summary>
		/// The can save async.
		/// </summary>
		/// <returns>
		/// The <see cref="bool"/>.
		/// </returns>
		protected virtual bool CanSaveAsyncCore()
		{
			return false;
		}

		/// <summary>
		/// Gets the CanSave access.
		/// </summary>
		/// <returns>
		/// The <see cref="bool"/>.
		/// </returns>
		protected virtual bool CanSaveCore()
		{
			return true;
		}

		/// <summary>
		/// Dispose inner objects
		/// </summary>
		/// <param name="disposing">The flag which indicates whether the disposing method is called.</param>
		protected virtual void Dispose(bool disposing)
		{
			// This only marks the instance as disposed. Derived classes release their own
			// resources in their overrides.
			if (!IsDisposed)
			{
				IsDisposed = true;
			}
		}

		/// <summary>
		/// Checks for valid file name and throws ArgumentException if it fails
		/// </summary>
		/// <param name="fileName">name of the file.</param>
		private static void CheckValidFileName(string fileName /* can be null */)
		{
			if (string.IsNullOrWhiteSpace(fileName))
			{
				throw new ArgumentException("File name must be specified in this method", "fileName");
			}
		}


		/// <summary>
		/// The internal set modified.
		/// </summary>
		/// <param name="value">
		/// The value.
		/// </param>
		private void InternalSetModified(bool value)
		{
			OnPropertyChanged("IsModified");
			// IsModified change is always notified, but the Modified event only fires on becoming
			// modified.
			if (value)
			{
				OnModified(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Disposes of the DocumentBase class instance.
		/// </summary>
		/// <param name="ignoreCancel">Indicates whether or not to ignore the Cancel Event</param>
		private void InternalDispose(bool ignoreCancel)
		{
			if (Log.IsDebugEnabled())
			{
				Log.Debug($"{nameof(InternalDispose)}(): Disposing document '{FileName}', Stack trace:\n{new StackTrace()}");
			}

			// The whole close sequence runs under updateStatusLock. Closing, PreClose and Closed
			// handlers run while it is held.
			lock (updateStatusLock)
			{
				var eventArgs = new DocumentCloseEventArgs();
				OnClosing(eventArgs);

				// A handler can cancel the close unless ignoreCancel is set. Cancelling leaves the
				// document fully open.
				if (!ignoreCancel && eventArgs.Cancel)
				{
					return;
				}

				OnPreClose(eventArgs);

				// before we signal that we are gone, delete the temporary file
				if (IsTempFile)
				{
					// A temporary file is deleted before Dispose and Closed, while StorageItem
					// still points at it.
					DeleteFile();
				}

				Dispose(true);

				// clear transient property store.
				if (transientPropertyStore.IsValueCreated)
				{
					transientPropertyStore.Value.Clear();
				}

				OnClosed(eventArgs);
				// Observer tracing runs even when events are suppressed.
				if (ObjectObserver.Instance.TrackDocuments || ObjectObserver.Instance.TrackImages)
				{
					DocumentObjectObserverHelper.UpdateTraceOfDisposing(this);
				}
			}
		}

		/// <summary>
		/// Verifies that the storage item is in a valid state for this operation
		/// </summary>
		private void CheckHasValidStorageItem()
		{
			if (StorageItem is null)
			{
				throw new InvalidOperationException("This operation requires that StorageItem is valid");
			}
		}

		public virtual bool CanExecuteOperation(DocumentBaseOperation cmd) => true;

		/// <summary>
		/// The attached metadata object is created on first access.
		/// </summary>
		public AssetMetadata AttachedMetadata => attachedMetadata ?? (attachedMetadata = []);
		public bool UseAttachedMetadata { get; set; }

		private void LoadAttachedMetadata()
		{
			if (UseAttachedMetadata)
			{
				if (FileInfo == null)
				{
					Log.Error("LoadAttachedMetadata(): The document needs a file info to load metadata.");
				}
				else
				{
					// The side file sits next to the document with ".metadata" appended. For
					// example, "photo.jpg" uses "photo.jpg.metadata".
					var attachedFileName = FileInfo.FullName + ".metadata";
					if (File.Exists(attachedFileName))
					{
						AttachedMetadata.LoadFromXmlFile(attachedFileName);

						// If the side file has no creation time, it is taken from the file's
						// creation time. If that is also absent, the current time is used.
						if (!AttachedMetadata.ContainsKey("Document.CreationTime"))
						{
							AttachedMetadata.SetValue("Document.CreationTime",
													  AttachedMetadata.GetValue("File.CreationTime", DateTime.Now));
						}

						AttachedMetadata.UpdateDocumentFromMetadata(this);
					}
				}
			}
		}

		/// <summary>
		/// Side metadata is written on every finished save that has a target, including copies and
		/// failed saves.
		/// </summary>
		private void SaveAttachedMetadata([MaybeNull] IStorageItem storageItem)
		{
			if (UseAttachedMetadata && storageItem != null)
			{
				AttachedMetadata.UpdateFromDocument(this);
				// The metadata is refreshed from the document first so the side file matches the
				// saved state.
				AttachedMetadata.SaveAsAttachedMetadata(storageItem);
			}
		}

		#region Opening and Closing DocumentBase

		/// <summary>
		/// Abstract method to define how a DocumentBase Open
		/// </summary>
		/// <param name="fileName">File of the DocumentBase.</param>
		/// <param name="readOnly">Open as read only.</param>
		/// <param name="loadOnDemand">Use the image manager to load the file later.</param>
		protected abstract void OpenCore([DisallowNull] string fileName, bool readOnly, bool loadOnDemand);

		/// <summary>
		/// Gets if the file is opened in readOnly mode.
		/// </summary>
		public bool WasOpenedInReadOnlyMode { get; private set; }

		/// <summary>
		/// Opens the DocumentBase.
		/// </summary>
		/// <param name="uriString">The URI to open.</param>
		public void Open(string uriString)
		{
			// Opening by URI or item alone defaults to read-only.
			Open(uriString, true);
		}

		/// <summary>
		/// Opens the DocumentBase.
		/// </summary>
		/// <param name="storageItem">The IStorageItem to open.</param>
		public void Open([DisallowNull] IStorageItem storageItem)
		{
			Open(storageItem, true);
		}

		/// <summary>
		/// Opens the DocumentBase.
		/// </summary>
		/// <param name="uriString">The URI to open.</param>
		/// <param name="readOnly">If true opens the DocumentBase in read only mode.</param>
		public virtual void Open(string uriString, bool readOnly)
		{
			var storage = ResolveUri(uriString);
			Open(storage, readOnly);
		}

		/// <summary>
		/// Opens the DocumentBase.
		/// </summary>
		/// <param name="storage">The storage.</param>
		/// <param name="readOnly">If true opens the DocumentBase in read only mode.</param>		
		public virtual void Open([DisallowNull] IStorageItem storage, bool readOnly)
		{
			if (storage == null)
			{
				throw new ArgumentNullException(nameof(storage));
			}

			InternalStartOpen(storage, readOnly, false);
			try
			{
				// Open always requests load-on-demand.
				OpenCore(storage.UriString, readOnly, true);
				InternalEndOpen(storage);
			}
			catch (Exception ex)
			{
				// On failure the loading flags are cleared so the document is not left reporting
				// IsLoading. The exception is then rethrown to the caller.
				SetIsLoading(false);
				SetIsNotLoaded(false);
				FreezeEvents(false);
				IsModifiedHandlingEnabled = true;
				Log.ErrorFormat(nameof(Open) + "(): Could not open '{0}'. Exception: {1}", storage.UriString, ex);
				throw;
			}
		}
		#endregion

		#region Saving the DocumentBase

		/// <summary>
		/// Abstract method to define how a DocumentBase is saved.
		/// </summary>
		/// <param name="fileName">File to save to.</param>
		/// <param name="saveCopy">If only a copy is saved.</param>
		protected abstract void SaveCore([DisallowNull] string fileName, bool saveCopy);

		/// <summary>
		/// Saves the DocumentBase.
		/// </summary>
		public void Save()
		{
			CheckHasValidStorageItem();
			InternalSave(StorageItem, false);
		}

		/// <summary>
		/// Saves the DocumentBase.
		/// </summary>
		/// <param name="fileName">The fileName where to save.</param>
		public void SaveAs(string fileName)
		{
			var storage = ResolveUri(fileName);
			InternalSave(storage, false);
		}

		/// <summary>
		/// Saves the DocumentBase.
		/// </summary>
		/// <param name="storageItem">The storageItem where to save.</param>
		public void SaveAs(IStorageItem storageItem)
		{
			InternalSave(storageItem, false);
		}

		/// <summary>
		/// Saves the DocumentBase.
		/// </summary>
		/// <param name="uriString">The URI.</param>
		public void SaveCopy(string uriString)
		{
			var storage = ResolveUri(uriString);
			InternalSave(storage, true);
		}

		#endregion

		#region Async Save

		/// <summary>
		/// Asynchronously Saves the DocumentBase.
		/// </summary>
		public void BeginSave()
		{
			CheckHasValidStorageItem();
			InternalBeginSave(StorageItem, false);
		}

		/// <summary>
		/// Asynchronously Saves the DocumentBase as provided URI.
		/// </summary>
		/// <param name="uriString">The URI to save to.</param>
		public void BeginSaveAs(string uriString)
		{
			var storage = ResolveUri(uriString);
			BeginSaveAs(storage);
		}

		/// <summary>
		/// Asynchronously Saves the DocumentBase as the provided IStorageItem.
		/// </summary>
		/// <param name="storage">The storage.</param>
		public void BeginSaveAs(IStorageItem storage)
		{
			InternalBeginSave(storage, false);
		}

		/// <summary>
		/// Asynchronously Saves a copy of the DocumentBase to the provided URI.
		/// </summary>
		/// <param name="uriString">The URI.</param>
		public void BeginSaveCopy(string uriString)
		{
			var storage = ResolveUri(uriString);
			InternalBeginSave(storage, true);
		}

		#endregion

		/// <summary>
		/// Close this document file(s) allowing only read access
		/// </summary>
		public void CloseFiles()
		{
			CloseFilesCore();
		}

		/// <summary>
		/// Gets the progress info.
		/// </summary>
		/// <returns>The progress info.</returns>
		ProgressInfo IGetProgressInfo.GetProgressInfo()
		{
			return GetProgressInfoCore();
		}

		/// <summary>
		/// Throws an exception because the file name passed in is not valid for this App.
		/// </summary>
		/// <param name="fileName">
		/// The file name.
		/// </param>
		protected static void ThrowInvalidFileNameException(string fileName)
		{
			throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Unknown File Type: {0}", fileName));
		}

		#region Properties

		/// <summary>
		/// Gets if a job of the DocumentBase is in progress
		/// </summary>
		public bool IsJobInProgress { get; private set; }

		/// <summary>
		/// Gets the ProgressPercentage
		/// </summary>
        public double ProgressPercentage { get; private set; }

        /// <summary>
        /// Gets the ProgressMessage
        /// </summary>
        public string ProgressMessage { get; private set; }

		/// <summary>
		/// Gets the Saveing in progress.
		/// </summary>
		public bool IsImageSaveTaskRunning { get; private set; }

		/// <summary>
		/// Sets IsJobInProgress and fires changed event
		/// </summary>
		/// <param name="value">The state</param>
		protected void SetIsJobInProgress(bool value)
		{
			if (IsJobInProgress != value)
			{
				IsJobInProgress = value;
				OnPropertyChanged("IsJobInProgress");
			}
		}

        /// <summary>
		/// Sets the ProgressPercentage
		/// </summary>
		/// <param name="value">The state</param>
		protected void SetProgressPercentage(int value)
        {
            // Percentages are whole numbers, so this fires on any actual change.
            if (Math.Abs(ProgressPercentage - value) > float.Epsilon)
            {
                ProgressPercentage = value;
                OnPropertyChangedSimple("ProgressPercentage");
            }
        }

        /// <summary>
		/// Sets the ProgressMessage
		/// </summary>
		/// <param name="value">The state</param>
		protected void SetProgressMessage(string value)
        {
            if (ProgressMessage != value)
            {
                ProgressMessage = value;
                OnPropertyChangedSimple("ProgressMessage");
            }
        }

        #endregion

        #region Open -> Support Methods
        protected void InternalStartOpen(IStorageItem storageItem, bool readOnly, bool incrementalReopen)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(Name);
			}

			// Missing items fail before any event is raised or state is changed.
			if (!storageItem.Exists())
			{
				throw new StorageComponentNotFoundException(storageItem);
			}

			// An item without an extension is rejected as an unknown file type.
			if (string.IsNullOrEmpty(storageItem.Extension))
			{
				ThrowInvalidFileNameException(storageItem.Name);
			}

			// Events stay frozen for the whole load. InternalRaiseDataChangedOnEndOpen unfreezes
			// them.
			FreezeEvents(true);
			OnOpening(new DocumentOpenEventArgs(storageItem, readOnly, incrementalReopen));

			WasOpenedInReadOnlyMode = readOnly;
			// Changes made by OpenCore while loading must not mark the document modified.
			// SetEndOpenState turns handling back on.
			IsModifiedHandlingEnabled = false;
			OnBeginOpen(storageItem);

			SetIsNotLoaded(true);
			SetIsLoading(true);
		}

		protected void InternalEndOpen(IStorageItem storageItem)
		{
			InternalEndOpen(storageItem, null);
		}

		protected void InternalEndOpen(IStorageItem storageItem, [MaybeNull] EventArgs args)
		{
			SetEndOpenState(storageItem);

			// load meta based on document type.
			if (UseAttachedMetadata)
			{
				LoadAttachedMetadata();
			}

			InternalRaiseDataChangedOnEndOpen(args);
			if (ObjectObserver.Instance.TrackDocuments || ObjectObserver.Instance.TrackImages)
			{
				DocumentObjectObserverHelper.UpdateTraceOfOpening(this);
			}
		}

		protected void SetEndOpenState(IStorageItem storageItem)
		{
			SetIsLoading(false);
			SetIsNotLoaded(false);
			// The same storage item is not assigned again, which avoids needless change
			// notifications.
			if (StorageItem == null || !StorageItem.Equals(storageItem))
			{
				StorageItem = storageItem;
			}

			OnEndOpen();
			IsModifiedHandlingEnabled = true;
			// This runs after handling is re-enabled, so the reset takes effect. Changes made
			// while loading never leave the document modified.
			IsModified = false;
		}

		protected void InternalRaiseDataChangedOnEndOpen(EventArgs eventArgs)
		{
			// This ends the freeze from InternalStartOpen. DataChanged and Opened are raised only
			// after it.
			FreezeEvents(false);
			if (!SuppressAllEvents)
			{
				RaiseDataChanged(eventArgs);
				OnOpened(new DocumentOpenEventArgs(StorageItem, WasOpenedInReadOnlyMode, false));
			}
		}

		protected virtual void OnBeginOpen(IStorageItem storageItem)
		{
		}

		protected virtual void OnEndOpen()
		{
		}

		#endregion

		#region Save -> Support Methods
		protected virtual void OnBeginSave(IStorageItem storageItem)
		{
		}

		protected virtual void OnEndSave()
		{
		}

		/// <summary>
		/// Saves the DocumentBase using the provided storage.
		/// </summary>
		/// <param name="storage">The storage where to save to.</param>
		/// <param name="saveCopy">If save only a copy indicate in this parameter.</param>
		protected virtual void InternalSave(IStorageItem storage, bool saveCopy)
		{
			if (storage == null)
			{
				throw new ArgumentNullException(nameof(storage));
			}

			if (!InternalStartSave(storage))
			{
				return;
			}

			Exception error = null;
			try
			{
				SaveCore(storage.UriString, saveCopy);
			}
			catch (Exception ex)
			{
				// A failed save is finished as if it were a copy. InternalEndSave then does not
				// adopt the target as the new StorageItem and does not clear IsModified or
				// IsTempFile. The error is kept and rethrown from there, after all save state has
				// been reset.
				saveCopy = true;
				error = ex;
			}
			finally
			{
				InternalEndSave(storage, saveCopy, error);
			}
		}

		protected bool InternalStartSave(IStorageItem storage)
		{
			var currentItem = StorageItem;
			// A null target means saving to the current storage. If there is none, nothing is
			// saved and false is returned.
			storage ??= currentItem;
			if (storage == null)
			{
				return false;
			}

			SetIsSaving(true);
			// The args carry the current item and the requested target. A handler can cancel the
			// save through them.
			var documentSaveEventArgs = new DocumentSaveEventArgs(currentItem, storage, false);
			OnSaving(documentSaveEventArgs);
			if (documentSaveEventArgs.Cancel)
			{
				// A cancelled save only undoes IsSaving. Nothing else has been changed yet.
				SetIsSaving(false);
				return false;
			}

			IsModifiedHandlingEnabled = false;
			// Events raised while frozen during a save are not remembered for later replay.
			// InternalEndSave turns this back on.
			RememberMissedEventsWhileFrozen = false;
			FreezeEvents(true);
			OnBeginSave(storage);

			return true;
		}

		protected void InternalEndSave([MaybeNull] IStorageItem storageItem, bool saveCopy, Exception error)
		{
			// The timer is stopped before the final progress values are set. Otherwise a late tick
			// could overwrite the 100 percent with a stale value.
			if (progressWatcher is not null)
			{
				progressWatcher.Tick -= ProgressWatcherTimerCallback;
				progressWatcher.IsEnabled = false;
				progressWatcher = null;
			}

			SetIsJobInProgress(false);
			SetProgressMessage(string.Empty);
			SetProgressPercentage(100);

			// combine event args for save operations
			var storageItemBeforeSave = StorageItem;
			// Reopen - when the files need to be replaced on a save
			if (isReOpenRequired)
			{
				CloseFiles();
			}

			if (storageItem != null && !saveCopy)
			{
				// After a successful Save As of a temp document, the previous temporary file is
				// removed. This happens only if the target differs from it and the file still
				// exists.
				if (error == null && IsTempFile && !storageItem.Equals(StorageItem))
				{
					// delete the previous temporary file only if it can still be found
					if (StorageItem?.Exists() ?? false)
					{
						DeleteFileCore(false);
					}
				}

				var isNewStorage = StorageItem == null || !StorageItem.Equals(storageItem);
				if (isNewStorage)
				{
					// Clearing the explicit name lets Name fall back to the new StorageItem's
					// name.
					name = null;
				}

				StorageItem = storageItem;
				WasOpenedInReadOnlyMode = false;
			}

			if (UseAttachedMetadata)
			{
				SaveAttachedMetadata(storageItem);
			}

			OnEndSave();

			// IsSaving is cleared before Saved is raised, so handlers already see the document as
			// idle.
			SetIsSaving(false);
			OnSaved(new DocumentSaveEventArgs(storageItemBeforeSave, storageItem, saveCopy));
			// This undoes the FreezeEvents(true) from InternalStartSave. It must run on every path
			// that got past InternalStartSave, including errors.
			FreezeEvents(false);

			if (isReOpenRequired && storageItem is not null)
			{
				// The reopen runs only after events are unfrozen. Opening freezes and unfreezes
				// events itself.
				Open(storageItem);
			}

			RememberMissedEventsWhileFrozen = true;
			// Modified handling must be enabled again before IsModified is cleared. While it is
			// disabled, the modified setters ignore every assignment.
			IsModifiedHandlingEnabled = true;

			// Only a successful save to the document's own storage marks it clean. Copies and
			// failures leave the modified state as it was.
			if (error == null && !saveCopy)
			{
				IsModified = false;
				IsTempFile = false;
			}

			if (error != null)
			{
				Log.ErrorFormat("InternalEndSave(): error: {0}", error);
				// ExceptionDispatchInfo rethrows the caught exception with its original stack
				// trace. This happens only after IsSaving, frozen events and modified handling
				// have all been restored.
				ExceptionDispatchInfo.Capture(error).Throw();
			}
		}

		#endregion

		#region Async Save -> Support Methods
		/// <summary>
		/// Saves the DocumentBase using the provided storage and a background worker.
		/// </summary>
		/// <param name="storageItem">The target storage where to save.</param>
		/// <param name="saveCopy">If save only a copy indicate in this parameter.</param>
		/// <param name="options">The options.</param>
		protected void InternalBeginSave(IStorageItem storageItem, bool saveCopy, DocumentSavingOptions options = null)
		{
			// A second background save is ignored while one is running. The flag is set in
			// InternalRunSaveAsync and cleared on completion.
			if (IsImageSaveTaskRunning)
			{
				return;
			}

			if (!InternalStartSave(storageItem))
			{
				return;
			}

			// The DispatcherTimer runs on the creating thread. It polls GetProgressInfo every 500
			// ms while the worker saves.
			progressWatcher = new DispatcherTimer
			{
				Interval = TimeSpan.FromMilliseconds(500)
			};

			progressWatcher.Tick += ProgressWatcherTimerCallback;
			progressWatcher.Start();

			InternalRunSaveAsync(storageItem, saveCopy, options);
		}

		protected virtual void AsyncSaveWorkerDoWorkCore(IStorageItem storage, bool saveCopy,
																DocumentSavingOptions options)
		{
			SaveCore(storage.UriString, saveCopy);
		}

		/// <summary>
		/// Saves an document async.
		/// </summary>
		/// <param name="storageItem">The item.</param>
		/// <param name="saveCopy">
		/// if set to <c>true</c> [save copy].
		/// </param>
		/// <param name="options">The options.</param>
		private void InternalRunSaveAsync(IStorageItem storageItem, bool saveCopy, DocumentSavingOptions options = null)
		{
			IsImageSaveTaskRunning = true;

			var worker = new BackgroundWorker
			{
				WorkerSupportsCancellation = true,
				WorkerReportsProgress = true
			};
			worker.DoWork += AsyncSaveWorkerDoWork;

			progressJob = ProgressJob.Create(worker);
			// The progress job is registered as lock owner, so IsLocked is true for the duration
			// of the save. It is released in AsyncSaveWorkerRunWorkerCompleted.
			BeginUpdate(progressJob, "Save file", null);
			progressJob.Name = "Saving File " + storageItem.Name;
			ApplicationJobManager.Instance.Add(progressJob);

			worker.RunWorkerCompleted += AsyncSaveWorkerRunWorkerCompleted;
			// The target, copy flag and options travel to the worker as one tuple. They come back
			// through e.Result.
			worker.RunWorkerAsync(Tuple.Create(storageItem, saveCopy, options));
		}

		private void ProgressWatcherTimerCallback(object sender, EventArgs e)
		{
			var progressInfo = ((IGetProgressInfo)this).GetProgressInfo();
			SetProgressMessage(progressInfo.Message);
			// The percentage is truncated to an integer. For example, 42.9 becomes 42.
			SetProgressPercentage((int)progressInfo.PercentComplete);
		}

		private void AsyncSaveWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			// This runs on a BackgroundWorker thread. SaveCore overrides reached from here must
			// not touch dispatcher-bound state.
			var param = e.Argument as Tuple<IStorageItem, bool, DocumentSavingOptions>;
			if (param != null)
			{
				AsyncSaveWorkerDoWorkCore(param.Item1, param.Item2, param.Item3);
			}

			e.Result = param;
		}

		/// <summary>
		/// A BackgroundWorker raises RunWorkerCompleted on the synchronization context that started
		/// it, normally the UI thread.
		/// </summary>
		private void AsyncSaveWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// The lock and the job entry are released before InternalEndSave. That call may
			// rethrow the save error.
			Locks.RemoveByOwner(progressJob);
			ApplicationJobManager.Instance.Remove(progressJob);
			progressJob = null;

			try
			{
				if (e.Error is not null)
				{
					// On a worker error the save is finished against the current StorageItem as a
					// copy. The document keeps its storage and modified state, and the error is
					// rethrown.
					InternalEndSave(StorageItem, true, e.Error);
				}
				else
				{
					if (e.Result is Tuple<IStorageItem, bool, DocumentSavingOptions> param)
					{
						var storage = param.Item1;
						var copy = param.Item2;
						InternalEndSave(storage, copy, null);
					}
				}
			}
			finally
			{
				IsImageSaveTaskRunning = false;
			}
		}

		#endregion

		/// <summary>
		/// Renames the current file with the given uri
		/// </summary>
		/// <param name="newUriString">new name</param>
		public void RenameFile(string newUriString)
		{
			var newStorageItem = ResolveUri(newUriString);

			if (StorageItem is null)
			{
				throw new InvalidOperationException("Cannot use this method if StorageItem is null");
			}

			// Renaming to the current item is refused. Comparison uses the storage items' Equals.
			if (StorageItem.Equals(newStorageItem))
			{
				throw new InvalidOperationException("Cannot rename to same filename");
			}

			// Renaming is raised before the move, while StorageItem still names the old location.
			OnRenaming(new DocumentRenameEventArgs(newStorageItem));
			RenameFileCore(newStorageItem);
		}

		/// <summary>
		/// Deletes the current file from disk
		/// </summary>
		public void DeleteFile()
		{
			DeleteFile(false);
		}

		/// <summary>
		/// Deletes the current file from disk
		/// </summary>
		/// <param name="shouldUseRecycleBin">If true use delete to recycle bin</param>
		public void DeleteFile(bool shouldUseRecycleBin)
		{
			if (StorageItem is null)
			{
				throw new InvalidOperationException("Cannot use this method if StorageItem is null");
			}

			// Files are closed before deleting so the document's own handles do not block the
			// delete.
			CloseFiles();

			DeleteFileCore(shouldUseRecycleBin);
		}

        /// <summary>
        /// Performs the actual rename.
        /// </summary>
        /// <param name="newStorageItem">new storage item</param>
        protected virtual void RenameFileCore([DisallowNull] IStorageItem newStorageItem)
		{
			// Files are closed first so the move is not blocked by the document's own open
			// handles.
			CloseFiles();

			var sourceStorageItem = StorageItem;
			if (sourceStorageItem is not null)
			{
				StorageItemExtensions.Move(sourceStorageItem, newStorageItem);
			}

			StorageItem = newStorageItem;
		}

        /// <summary>
        /// Perform the actual delete
        /// </summary>
        /// <param name="shouldUseRecycleBin">If true use delete to recycle bin</param>
        protected virtual void DeleteFileCore(bool shouldUseRecycleBin)
		{
			DeleteFileCore(StorageItem, shouldUseRecycleBin);
		}

		protected void DeleteFileCore([MaybeNull] IStorageItem storageItem, bool shouldUseRecycleBin)
		{
			// Deleting with no storage item does nothing.
			if (storageItem == null)
			{
				return;
			}

			if (shouldUseRecycleBin)
			{
				// Delete runs even after a recycle-bin attempt, whether or not that attempt
				// succeeded.
				storageItem.TryDeleteRestorable();
			}

			storageItem.Delete();
		}

		/// <summary>
		/// Perform the actual close
		/// </summary>
		protected virtual void CloseFilesCore()
		{
		}


		/// <summary>
		/// Progress Percent describing the state of this action.
		/// </summary>
		protected virtual ProgressInfo GetProgressInfoCore()
		{
			// The base implementation reports the values already stored. The polling timer changes
			// nothing unless a derived class overrides this.
			return new ProgressInfo(this.ProgressPercentage, this.ProgressMessage);
		}
	}
}
