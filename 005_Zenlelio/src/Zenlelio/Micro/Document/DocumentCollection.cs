using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Document
{
  /// <summary>
  /// Represents a collection of documents with multiple current versions.
  /// </summary>
  /// <typeparam name="T">
  /// The type of the documents contained in the collection.
  /// </typeparam>
  [DebuggerDisplay("{ToString()}")]
  public class DocumentCollection<T> : ObservableCollection<T>, IDocumentCollection
    where T : DocumentBase
  {
    #region  Private Member
    private string documentType;
    private string subFolder;
    private EventHandler<DocumentOpenedEventArgs> documentOpenedHandler;
    private EventHandler currentChangedHandler;
    /// <summary>
    /// The base event is replaced by this delegate so that OnCollectionChanged can send each
    /// handler to its own dispatcher. base.OnCollectionChanged is never called.
    /// </summary>
    private NotifyCollectionChangedEventHandler collectionChangedHandler;

    #endregion
    #region  Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentCollection{T}" /> class.
    /// </summary>
    public DocumentCollection()
      : this(null, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentCollection{T}" /> class.
    /// </summary>
    /// <param name="documentType">Type of the document.</param>
    public DocumentCollection(string documentType)
      : this(documentType, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentCollection{T}" /> class.
    /// </summary>
    /// <param name="documentType">Type of the document.</param>
    /// <param name="subFolder">The sub-folder.</param>
    public DocumentCollection(string documentType, string subFolder)
    {
      this.documentType = documentType;
      this.subFolder = subFolder;

      // Hooked in the constructor, so CurrentChanged and the CurrentItem property change work from
      // the first selection. Without PresentationFramework (under Mono) there is no view to follow.
      try
      {
        InitializeCollection();
      }
      catch (TypeLoadException)
      {
      }
    }

    #endregion
    #region  Events
    /// <summary>
    /// Occurs after a new document is added to the collection.
    /// </summary>
    public event EventHandler<DocumentOpenedEventArgs> DocumentOpened
    {
      add { documentOpenedHandler += value; }
      remove { documentOpenedHandler -= value; }
    }

    /// <summary>
    /// Occurs after CurrentItem of DocumentCollectionView has changed.
    /// </summary>
    public event EventHandler CurrentChanged
    {
      add { currentChangedHandler += value; }
      remove { currentChangedHandler -= value; }
    }

    /// <summary>
    /// Occurs when an item is added, removed, changed, moved, or the entire list is refreshed.
    /// </summary>
    public override event NotifyCollectionChangedEventHandler CollectionChanged
    {
      add { collectionChangedHandler += value; }
      remove { collectionChangedHandler -= value; }
    }
    #endregion
    #region  Public Properties
    /// <summary>
    /// The current document item of the collection.
    /// </summary>
    public T CurrentItem
    {
      get
      {
        // The current item belongs to the default view, not to this list. Without a CollectionView
        // it is always null.
        var collectionVu = CollectionViewSource.GetDefaultView(this) as CollectionView;
        if (collectionVu != null)
        {
          return collectionVu.CurrentItem as T;
        }
        else
        {
          return null;
        }
      }
      set
      {
        T current = CurrentItem;
        // Leaving out an unchanged value avoids a MoveCurrentTo and the CurrentChanged it would
        // raise. Equality follows the item's Equals.
        if (current == null && value == null || current != null && current.Equals(value) == true)
        {
          return;
        }

        var collectionVu = CollectionViewSource.GetDefaultView(this) as CollectionView;
        if (collectionVu != null)
        {
          // The view then raises CurrentChanged, which CollectionView_CurrentChanged passes on as
          // this collection's CurrentChanged and PropertyChanged.
          collectionVu.MoveCurrentTo(value);
        }
      }
    }

    /// <summary>
    /// Gets the type of the document.
    /// </summary>
    public string DocumentType
    {
      get { return documentType; }
    }
    #endregion
    #region IDocumentCollection Members
    string IDocumentCollection.SubFolder
    {
      get { return subFolder; }
    }

    DocumentBase IDocumentCollection.CurrentItem
    {
      get { return CurrentItem; }
      // A DocumentBase that is not a T throws InvalidCastException here.
      set { CurrentItem = (T)value; }
    }

    DocumentBase IDocumentCollection.TryFindItemByFileName(string fileName)
    {
      return TryFindItemByFileName(fileName);
    }

    DocumentBase IDocumentCollection.Open(string fileName)
    {
      return Open(fileName);
    }

    DocumentBase IDocumentCollection.CreateNewItem()
    {
      return CreateNewItem();
    }

    void IDocumentCollection.Add(DocumentBase newItem)
    {
      // Documents of another type are ignored without notice.
      var item = newItem as T;
      if (item != null)
      {
        Add(item);
      }
    }

    event EventHandler IDocumentCollection.WeakCurrentChanged
    {
      add { CurrentChanged += value; }
      remove { CurrentChanged -= value; }
    }

    DocumentBase IDocumentCollection.CreateNewItemCopy(DocumentBase document)
    {
      // The new item takes the stored content of the given document.
      T copy = CreateNewItem();
      var source = document as IXPersistable;
      var target = copy as IXPersistable;
      if (source != null && target != null)
      {
        source.CopyViaXml(target);
      }

      return copy;
    }

    DocumentInfoCollection IDocumentCollection.FindTemplateFiles(FindFileModes modes, SpecialFolder[] specialFolders)
    {
      var infos = new DocumentInfoCollection();
      ((IDocumentCollection)this).FindTemplateFiles(modes, infos, specialFolders);
      return infos;
    }

    void IDocumentCollection.FindTemplateFiles(FindFileModes modes, DocumentInfoCollection collectionToUpdate, SpecialFolder[] specialFolders)
    {
      ApplicationEnvironment.Instance.FindFiles(subFolder, specialFolders, "*", GetLoadFileExtensions(), modes, collectionToUpdate);
    }

    void IDocumentCollection.RefreshFromFileInfos(DocumentInfoCollection infos, bool fullRefreshOfDocuments)
    {
      // A full refresh first drops the items whose files are gone.
      if (fullRefreshOfDocuments)
      {
        Purge();
      }

      RefreshFromFileInfos(infos);
    }

    #endregion
    #region  Public Methods
    /// <summary>
    /// Inserts an element into the DocumentCollection at the specified index.
    /// </summary>
    /// <param name="value">The document to insert.</param>
    new public void Add(T value)
    {
      base.Add(value);

      // Raise Event
      var document = value as DocumentBase;
      // The check for null only matters for a null value, since T is always a DocumentBase.
      if (document != null && documentOpenedHandler != null)
      {
        documentOpenedHandler(this, new DocumentOpenedEventArgs(document));
      }
    }

    /// <summary>
    /// Opens the data file if it is not already open.
    /// </summary>
    /// <param name="fileName">The file name.</param>
    /// <returns>An document object if the document is already
    /// open in the collection; otherwise a new document object.</returns>
    public T Open(string fileName)
    {
      // A shortcut and its target then map to the same document, and the lookup below is not
      // repeated on an unresolved path.
      fileName = DocumentBase.ResolveLink(fileName);

      T item = TryFindItemByFileName(fileName);

      if (item == null)
      {
        item = CreateNewItem();
        if (item == null)
        {
          return default(T);
        }

        if (item != null)
        {
          // Open the document.
          try
          {
            item.Open(fileName, true);
          }
          catch (Exception exp)
          {
            // On failure the item is never added and DocumentOpened is not raised. The exception
            // goes to the local event log, together with a user message that carries its text.
            var userInfo = new UserInformation(
              UserInformationType.Error,
              string.Format(Localizer.Instance.GetString(
                "DocumentCollectionOfT_FileOpenError_Message",
                "Error in opening the file {0}"), fileName));
            userInfo.Title = Localizer.Instance.GetString(
              "DocumentCollectionOfT_FileOpenError_Header",
              "File Open Error");
            userInfo.PossibleSolutionTitle = Localizer.Instance.GetString(
              "DocumentCollectionOfT_FileOpenError_SystemErrorMessageTitle",
              "System Error Message");
            userInfo.PossibleSolution = exp.Message;
            LocalEventLog.Instance.Add(LocalEventType.Error, exp);
            LocalEventLog.Instance.Add(userInfo);
            return default(T);
          }
        }

        // Uses base.Add, not this.Add, so that DocumentOpened is raised only once, by the code
        // below.
        base.Add(item);
      }

      // DocumentOpened is raised also in case the item is already loaded.

      if (documentOpenedHandler != null)
      {
        // Raised for a newly opened item and for one that was already open, so listeners can, for
        // example, bring the existing document to the front.
        documentOpenedHandler(this, new DocumentOpenedEventArgs(item));
      }

      return item;
    }

    /// <summary>
    /// Finds all data files.
    /// </summary>
    /// <returns>The list of found files.</returns>
    public DocumentInfoCollection FindDataFiles()
    {
      return FindDataFiles(FindFileModes.None);
    }

    /// <summary>
    /// Finds all data files according to the find mode.
    /// </summary>
    /// <param name="modes">The find mode.</param>
    /// <returns>The list of found files.</returns>
    public DocumentInfoCollection FindDataFiles(FindFileModes modes)
    {
      var infos = new DocumentInfoCollection();
      FindDataFiles(modes, infos);
      return infos;
    }

    /// <summary>
    /// Finds all data files according to the find mode.
    /// </summary>
    /// <param name="modes">The find mode.</param>
    /// <param name="collectionToUpdate">The <see cref="DocumentInfoCollection"/> to update.</param>
    public void FindDataFiles(FindFileModes modes, DocumentInfoCollection collectionToUpdate)
    {
      FindDataFilesCore(modes, collectionToUpdate);
    }

    /// <summary>
    /// Finds template file infos using the environment.
    /// </summary>
    /// <param name="modes">The find mode.</param>
    /// <returns>The found file infos.</returns>
    public DocumentInfoCollection FindTemplateFiles(FindFileModes modes)
    {
      var infos = new DocumentInfoCollection();
      FindTemplateFiles(modes, infos);
      return infos;
    }

    /// <summary>
    /// Finds template file infos using the environment.
    /// </summary>
    /// <param name="modes">The find mode.</param>
    /// <param name="collectionToUpdate">The files to update.</param>
    public void FindTemplateFiles(FindFileModes modes, DocumentInfoCollection collectionToUpdate)
    {
      // The folders are handed over in the order user, workgroup, program.
      var specialFolders = new[]
                             {
                               SpecialFolder.UserTemplates,
                               SpecialFolder.WorkgroupTemplates,
                               SpecialFolder.ProgramTemplates
                             };

      // Every name matches "*"; only the load extensions filter the files, and those are null
      // unless a subclass overrides them.
      ApplicationEnvironment.Instance.FindFiles(
        subFolder,
        specialFolders, 
        "*",
        GetLoadFileExtensions(),
        modes,
        collectionToUpdate);
    }

    /// <summary>
    /// Tries to find an item by its file name.
    /// </summary>
    /// <param name="fileName">File name of the backing <see cref="FileInfo"/>.</param>
    /// <returns>An instance of type <see cref="DocumentBase"/></returns>
    public T TryFindItemByFileName(string fileName)
    {
      // A null or empty name always returns null.
      if (string.IsNullOrEmpty(fileName) == false)
      {
        fileName = DocumentBase.ResolveLink(fileName);
        var info = new FileInfo(fileName);

        foreach (T item in this)
        {
          // An item with no file yet is matched only on its name, without the folder. For example
          // "C:\a\Report.x" finds an unsaved item named "Report.x".
          if (item.FileInfo == null)
          {
            if (info.Name.Equals( item.Name, StringComparison.CurrentCultureIgnoreCase) == true)
            {
              return item;
            }
          }
          else if (item.FileInfo.FullName.Equals(fileName, StringComparison.CurrentCultureIgnoreCase) == true)
          {
            return item;
          }
        }
      }

      return null;
    }


    /// <summary>
    /// Tries to find an item by its name. Names can be a <see cref="FileInfo"/>'s
    /// <see cref="FileInfo.Name"/> or the <see cref="DocumentBase.Name"/>.
    /// </summary>
    /// <param name="name">A <see cref="DocumentBase"/> name or a file
    /// info name.</param>
    /// <returns>The matching document.</returns>
    public T TryFindItemByName(string name)
    {
      foreach (T item in this)
      {
        // The first item wins. For each item its document name is checked before its file name.
        if (item.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase) == true)
        {
          return item;
        }

        var info = item.FileInfo;
        if (info != null && info.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase) == true)
        {
          return item;
        }
      }

      return null;
    }

    /// <summary>
    /// Update, or refresh, the collection from the specified file information.
    /// </summary>
    /// <param name="infos">A collection that identifies the files that should be in
    /// this collection.</param>
    public void RefreshFromFileInfos(DocumentInfoCollection infos)
    {
      foreach (var info in infos)
      {
        // Files already open are not reloaded. DocumentOpened still fires for each one, and files
        // that fail to open are logged and skipped.
        Open(info.FileInfo.FullName);
      }
    }

    /// <summary>
    /// Purges this collection of all items that no longer exist in the environment.
    /// </summary>
    public void Purge()
    {
      // Purge all items that no longer exist in the environment.
      this.Remove(item => 
        item.FileInfo == null || 
        File.Exists(item.FileInfo.FullName) == false);
    }

    /// <summary>
    /// Refreshes the collection contents based on the specified find file modes.
    /// </summary>
    /// <param name="modes">The file finding modes.</param>
    public void Refresh(FindFileModes modes)
    {
      // Purge runs first so that removed items are closed before the scan. It also drops items
      // that have no file yet.
      Purge();
      RefreshFromFileInfos(FindDataFiles(modes));
    }

    /// <summary>
    /// Removes the current item from the collection.
    /// </summary>
    public void RemoveCurrent()
    {
      var collectionVu = CollectionViewSource.GetDefaultView(this) as CollectionView;
      if (collectionVu == null)
      {
        // Without a view the last item is removed. On an empty collection this throws
        // ArgumentOutOfRangeException.
        Remove(this[Count - 1]);
      }
      else
      {
        // When there is no current item, nothing is removed.
        Remove(collectionVu.CurrentItem as T);
      }
    }

    /// <summary>
    /// Provides method access to the protected GetLoadFileExtensionsCore method.
    /// </summary>
    /// <returns>The list of file extensions.</returns>
    public string[] GetLoadFileExtensions()
    {
      return GetLoadFileExtensionsCore();
    }

    /// <summary>
    /// Provides method access to the protected GetSaveFileExtensionsCore method.
    /// </summary>
    /// <returns>The list of file extensions.</returns>
    public string[] GetSaveFileExtensions()
    {
      return GetSaveFileExtensionsCore();
    }

    /// <summary>
    /// Provides method access to the protected CreateNewItemCore method.
    /// </summary>
    /// <returns>The created <see cref="DocumentBase"/> instance.</returns>
    public T CreateNewItem()
    {
      return CreateNewItemCore();
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      return string.Format(
        "{0} DocumentType:{1} ({2})",
        GetType().Name,
        DocumentType,
        Count);
    }
    #endregion
    #region  Protected Methods

    #region  Virtual

    /// <summary>
    /// Finds all data files according to the find mode.
    /// </summary>
    /// <param name="modes">The find mode.</param>
    /// <param name="collectionToUpdate">The file finding mode.</param>
    protected virtual void FindDataFilesCore(
      FindFileModes modes,
      DocumentInfoCollection collectionToUpdate)
    {
      // Same folder order as for templates, but in the document folders. Subclasses may override
      // this to search elsewhere.
      var specialFolders = new[]
                             {
                               SpecialFolder.UserDocuments,
                               SpecialFolder.WorkgroupDocuments,
                               SpecialFolder.ProgramDocuments
                             };

      ApplicationEnvironment.Instance.FindFiles(
        subFolder,
        specialFolders,
        "*",
        GetLoadFileExtensions(),
        modes,
        collectionToUpdate);
    }

    /// <summary>
    /// Gets the save file extensions returned by this collection.
    /// </summary>
    /// <returns>The save file extensions returned by this collection.</returns>
    protected virtual string[] GetSaveFileExtensionsCore()
    {
      return null;
    }

    /// <summary>
    /// Gets the load file extensions returned by this collection.
    /// </summary>
    /// <returns>The load file extensions returned by this collection.</returns>
    protected virtual string[] GetLoadFileExtensionsCore()
    {
      return null;
    }

    /// <summary>
    /// Creates a new item instance.
    /// </summary>
    /// <returns>The new <see cref="DocumentBase"/> instance.</returns>
    protected virtual T CreateNewItemCore()
    {
      // The base collection creates nothing, so Open adds no loaded document unless a subclass
      // overrides this.
      return null;
    }
    #endregion

    #region  Overridden Methods

    /// <summary>
    /// Raises the <see cref="M:CollectionChanged"/> event.
    /// </summary>
    /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      if (collectionChangedHandler != null)
      {
        // The list is copied once so that each handler can be sent to the dispatcher of its own
        // target.
        Delegate[] delegates = collectionChangedHandler.GetInvocationList();

        foreach (NotifyCollectionChangedEventHandler handler in delegates)
        {
          var dispObj = handler.Target as DispatcherObject;
          if (dispObj != null)
          {
            Dispatcher dispatcher = dispObj.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
              // A handler owned by another thread is queued on its dispatcher and gets Reset
              // instead of e. By the time it runs, the indices in e may no longer fit the
              // collection.
              dispatcher.BeginInvoke(DispatcherPriority.DataBind, () => handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)));
              continue;
            }
          }
          // Handlers on the current thread, and handlers not owned by a DispatcherObject, get the
          // original arguments at once.
          handler(this, e);
        }
      }

      // Documents are closed only after all handlers have been notified. Only Remove closes them:
      // Replace and Reset (Clear) leave the old documents open.
      if (e.Action == NotifyCollectionChangedAction.Remove)
      {
        foreach (object item in e.OldItems)
        {
          if (item is DocumentBase)
          {
            (item as DocumentBase).Close();
          }
        }
      }
    }

    #endregion
    #endregion
    #region  Private Methods

    private void InitializeCollection()
    {
      var collectionVu = CollectionViewSource.GetDefaultView(this) as CollectionView;

      if (collectionVu != null)
      {
        var eh = new EventHandler(CollectionView_CurrentChanged);
        // Wrapped together with the action that detaches it from the view.
        var handler = WeakEventHandler.Wrap(eh, eh2 => collectionVu.CurrentChanged -= eh2);
        // Removing before adding keeps the handler from being attached twice if this runs again.
        collectionVu.CurrentChanged -= handler;
        collectionVu.CurrentChanged += handler;
      }
    }

    #endregion
    #region  Eventhandling

    private void CollectionView_CurrentChanged(object sender, EventArgs e)
    {
      if (currentChangedHandler != null)
      {
        currentChangedHandler(this, new EventArgs());
      }

      // Bindings to CurrentItem are refreshed through this, because the getter reads the value
      // from the view.
      OnPropertyChanged(new PropertyChangedEventArgs("CurrentItem"));
    }
    #endregion
  }
}
