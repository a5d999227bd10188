using System.IO;
using System.Linq;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Document
{
  /// <summary>
  /// A document collection which uses a storage.
  /// </summary>
  /// <typeparam name="TDocument">The storage document type.</typeparam>
  public class StorageDocumentCollection<TDocument> : DocumentCollection<TDocument>
    where TDocument : StorageDocument, new()
  {
    private static readonly ILog2 Logger = Log4NetWrapper.GetLogger(typeof(StorageDocumentCollection<TDocument>));

    /// <summary>
    /// Implementations create the content of a new document.
    /// </summary>
    /// <returns>An <see cref="IXStorage"/> instance.</returns>
    public delegate IXStorage CreateContent();

    #region Fields
    private readonly string fileExtension;
    #endregion

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="StorageDocumentCollection{TDocument}"/> class.
    /// </summary>
    /// <param name="documentTypeName">Name of the document type.</param>
    /// <param name="subFolder">The sub-directory.</param>
    /// <param name="fileExtension">The file extension.</param>
    protected StorageDocumentCollection(string documentTypeName, string subFolder, string fileExtension)
      : base(documentTypeName, subFolder)
    {
      this.fileExtension = fileExtension;

      // The folder is created once, when the collection is built, so later searches and saves find
      // it.
      if (FolderExists == false)
      {
        Directory.CreateDirectory(Folder);
      }
    }
    #endregion

    #region Properties
    /// <summary>Gets or sets the <see cref="CreateContent"/> delegate
    /// responsible for creating new content.</summary>
    public CreateContent ContentCreator { get; set; }

    /// <summary>Gets the folder in which the files are stored.</summary>
    [NotNull]
    public string Folder
    {
      get
      {
        var userDocumentsFolderPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
        // If there is no user documents path, SubFolder alone is used, relative to the working
        // directory. SubFolder must not be null, or Path.Combine throws.
        var path = userDocumentsFolderPath == null ? ((IDocumentCollection)this).SubFolder : Path.Combine(userDocumentsFolderPath, ((IDocumentCollection)this).SubFolder);
        return path;
      }
    }

    /// <summary>Returns if the folder exists.</summary>
    public bool FolderExists
    {
      get
      {
        return new DirectoryInfo(Folder).Exists;
      }
    }

    /// <summary>
    /// Returns the folder from the ApplicationEnvironment as
    /// a <see cref="DirectoryInfo"/> instance.
    /// The folder is created if it does not exist.
    /// </summary>
    [NotNull]
    protected internal DirectoryInfo FolderInfo
    {
      get
      {
        // Checked again on every access, because the folder may have been deleted after
        // construction.
        var folder = new DirectoryInfo(Folder);

        if (folder.Exists == false)
        {
          Logger.Info(GetType().FullName + ": Attempting to create directory " + folder.FullName);
          folder.Create();
          Logger.Info(GetType().FullName + ": Directory " + folder.FullName + " was successfully created.");
        }

        return folder;
      }
    }

    /// <summary>
    /// Gets the file extension.
    /// </summary>
    protected string FileExtension
    {
      get { return fileExtension; }
    }
    #endregion

    #region Overriden Methods

    /// <summary>
    /// Gets the file extensions to use when loading documents.
    /// </summary>
    /// <returns>The file extensions to use when loading documents.</returns>
    protected override string[] GetLoadFileExtensionsCore()
    {
      // One extension serves both for loading and for saving.
      return new[] { FileExtension };
    }
    
    /// <summary>
    /// Gets the file extensions to use when saving new documents.
    /// </summary>
    /// <returns>The file extensions to use when saving new documents.</returns>
    protected override string[] GetSaveFileExtensionsCore()
    {
      return new[] { FileExtension };
    }
    
    /// <summary>
    /// Create an instance of the document with a new content using
    /// the <see cref="ContentCreator"/> delegate.
    /// </summary>
    /// <returns>The created document.</returns>
    protected override TDocument CreateNewItemCore()
    {
      // Without ContentCreator no document is created, and Open then has nothing to load into.
      if (ContentCreator != null)
      {
        // The new() constraint is what allows the document to be built here before its content is
        // set.
        var document = new TDocument();
        document.Content = ContentCreator();
        return document;
      }

      return null;
    }
    #endregion

  }
}
