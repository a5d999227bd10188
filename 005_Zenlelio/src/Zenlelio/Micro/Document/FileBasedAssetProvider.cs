using System.Diagnostics;
using Zenlelio.Micro.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System;
using System.Linq;

namespace Zenlelio.Micro.Document;

/// <summary>
/// Provider to access physical files.<br />
/// Metadata is stored alongside as a separate file, with name '[filename + extension].metadata'
/// </summary>
[DebuggerDisplay("{Id} {DirectoryName}")]
public class FileBasedAssetProvider : AssetProvider
{
    private readonly string? fixedBaseDirectoryName;

    /// <summary>
    /// Default provider: its id is the name of the Documents folder, it resolves to the user
    /// documents folder, and it is writable.
    /// </summary>
    public FileBasedAssetProvider() : this(SpecialFolder.Documents.ToString(), SpecialFolder.UserDocuments, null,
        null, false)
    {
    }

    public FileBasedAssetProvider(string id, string? directoryName, bool isReadOnly) : this(id,
        SpecialFolder.UserDocuments,
        directoryName, null, isReadOnly)
    {
    }

    public FileBasedAssetProvider(SpecialFolder specialFolder, bool isReadOnly) : this(specialFolder.ToString(),
        specialFolder, null, null, isReadOnly)
    {
    }

    public FileBasedAssetProvider(SpecialFolder specialFolder, string? subDirectoryName,
        bool isReadOnly) : this(specialFolder.ToString(), specialFolder, null, subDirectoryName, isReadOnly)
    {
    }

    protected FileBasedAssetProvider(string id, SpecialFolder specialFolder, string? baseDirectoryName,
        string? subDirectoryName, bool isReadOnly)
    {
        Id = id;
        SpecialFolder = specialFolder;
        fixedBaseDirectoryName = baseDirectoryName;
        SubDirectoryName = subDirectoryName;
        IsReadOnly = isReadOnly;
        // Each instance gets its own sidecar-file metadata provider. It can be replaced through
        // the property.
        MetadataProvider = new DefaultMetadataProvider();
        this.Capabilities |= AssetProviderCapabilities.IsFileBased;
    }

    public string? DirectoryName
    {
        get
        {
            // Resolved on each access, in this order: fixed base directory, environment service
            // folder, then the system MyDocuments folder. SubDirectoryName is appended only to a
            // result that is not empty.
            string? directoryName = fixedBaseDirectoryName;
            if (string.IsNullOrEmpty(directoryName))
            {
                directoryName = ApplicationServiceProvider.Instance.TryGetService<IEnvironmentService>()
                    ?.GetFolderPath(SpecialFolder);
            }
            if (string.IsNullOrEmpty(directoryName))
            {
                directoryName = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            if (!string.IsNullOrEmpty(directoryName) && !string.IsNullOrEmpty(SubDirectoryName))
            {
                directoryName = Path.Combine(directoryName, SubDirectoryName);
            }
            return directoryName;
        }
    }

    public MetadataProvider MetadataProvider { get; set; }

    public SpecialFolder SpecialFolder { get; private set; }

    protected string? SubDirectoryName { get; private set; }

    /// <summary>
    /// Create an asset for given file
    /// The asset provider is a FileBasedAssetProvider,
    /// working in the directory given by GetFolderPath; the asset name is the base name of the file name.
    /// </summary>
    /// <param name="providerId"></param>
    /// <param name="fileName"></param>
    /// <param name="readOnly"></param>
    /// <returns> an empty asset that will up try to find the file we specified. </returns>
    public static Asset CreateAssetForFile(string providerId, string fileName, bool readOnly)
    {
        // The file's folder becomes the base directory, so the asset name is just the file name.
        var assetProvider = new FileBasedAssetProvider(providerId, Path.GetDirectoryName(fileName), readOnly);
        return new Asset(assetProvider, Path.GetFileName(fileName)!);
    }

    /// <summary>
    /// Update attachment list of an asset to all other files in the same folder as the asset file (recursively)
    /// </summary>
    public override void CreateAttachmentsFromFolderContent(Asset asset)
    {
        if (!File.Exists(asset.FileName))
        {
            return;
        }

        var path = Path.GetDirectoryName(asset.FileName);
        // The trailing separator makes MakeRelativeUri treat path as a folder. Without it, the
        // last segment would be dropped.
        var baseUri = new Uri(path + Path.DirectorySeparatorChar);

        var assetFileName = Path.GetFileName(asset.FileName);
        var allFiles = Directory.EnumerateFiles(path, "*.*", SearchOption.AllDirectories);

        foreach (var file in allFiles)
        {
            var fileInfo = new FileInfo(file);

            var filename = fileInfo.Name;
            // Skips the asset itself (ignoring case) and sidecar files (matching case). All other
            // files in subfolders become attachments relative to the asset's folder.
            if (filename.Equals(assetFileName, StringComparison.InvariantCultureIgnoreCase))
            {
                continue;
            }
            if (filename.EndsWith(".metadata"))
            {
                continue;
            }

            var fileUri = new Uri(fileInfo.FullName, UriKind.RelativeOrAbsolute);
            var relativeUri = baseUri.MakeRelativeUri(fileUri);
            var relativePath = Uri.UnescapeDataString(relativeUri.ToString());
            asset.Metadata.AddAttachments(relativePath);
        }
    }

    /// <summary>
    /// Remove the asset from file system.
    /// </summary>
    public override void DeleteAsset(Asset asset)
    {
        VerifyWriteAccess();

        string fileName = GetLocalPath(asset);

        if (File.Exists(fileName))
        {
            File.Delete(fileName);
        }

        MetadataProvider.DeleteMetadata(asset);
    }

    /// <summary>
    /// Returns a file stream for reading, the file is opened for (shared) read and write access. Possibly null if the asset has no content.
    /// </summary>
    /// <param name="asset"></param>
    /// <returns></returns>
    public override Stream GetContent(Asset asset)
    {
        var localPath = GetLocalPath(asset);

        if (!File.Exists(localPath))
        {
            return null;
        }

        // FileShare.ReadWrite lets a writer keep the file open, and lets SaveAsset rewrite the
        // same file while this stream is open.
        return new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
    }

    /// <summary>
    /// Get full localpath for asset file
    /// </summary>
    /// <param name="asset"></param>
    /// <returns></returns>
    public override string GetLocalFileName(Asset asset)
    {
        return GetLocalPath(asset);
    }

    /// <summary>
    /// Load metadata from the .metadata file, if any.
    /// </summary>
    public override void LoadMetadata(Asset asset)
    {
        MetadataProvider.LoadMetadata(asset);
    }

    /// <summary>
    /// Save the asset to the file system, but save the metadata separately (to .metadata)
    /// </summary>
    public override void SaveAsset(Asset asset, Stream stream, CancellationToken cancellationToken = default)
    {
        // A null stream (for example, from GetContent on a missing file) returns before the
        // write-access check, so read-only providers do not throw here.
        if (stream == null)
        {
            // well, so save nothing.
            return;
        }

        VerifyWriteAccess();

        // Does the asset need to be saved to a new location?
        var localPath = GetLocalPath(asset);
        // Copying a stream that is already open on this same path with File.Create would truncate
        // it first. So that case is skipped, and only the metadata is saved.
        if (!IsLocalStream(stream, localPath))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(localPath));
            using var fileStream = File.Create(localPath);
            stream.CopyTo(fileStream);
        }

        if (asset.HasMetadata)
        {
            SaveMetadata(asset);
        }
    }

    /// <summary>
    /// Shortcut to save source asset to target asset and delete source asset
    /// </summary>
    public override void MoveAsset(Asset sourceAsset, Asset targetAsset, CancellationToken cancellationToken = default)
    {
        // Writes to the target and closes the source stream before deleting the source. If the
        // save throws, the source is kept.
        bool isSameFile;
        using (Stream stream = sourceAsset.GetContent())
        {
            isSameFile = IsLocalStream(stream, GetLocalPath(targetAsset));
            SaveAsset(targetAsset, stream, cancellationToken);
        }
        // When source and target are the same file, there is nothing left to delete.
        if (isSameFile)
        {
            return;
        }
        // Deletes through the source's own provider, which may differ from this one. The source
        // provider may throw if it is read-only, after the target has already been written.
        sourceAsset.Provider.DeleteAsset(sourceAsset);
    }

    /// <summary>
    ///  Save the asset only to the metadata file. The physical file is the same!
    /// </summary>
    public override void SaveMetadata(Asset asset)
    {
        MetadataProvider.SaveMetadata(asset);
    }

    /// <summary>
    /// Duplicate file times from annotation
    /// because after moving/copying them the current time is new.
    /// </summary>
    public override void SynchronizeFileTimes(Asset sourceAsset, Asset targetAsset)
    {
        try
        {
            // Missing values default to now. A stored value of DateTime.MinValue (0 ticks) leaves
            // the file times unchanged.
            DateTime creationTime = sourceAsset.Metadata.GetValue("File.CreationTime", DateTime.Now);
            DateTime lastWriteTime = sourceAsset.Metadata.GetValue("File.LastWriteTime", DateTime.Now);
            string filename = GetLocalFileName(targetAsset);
            if (creationTime.Ticks > 0 && lastWriteTime.Ticks > 0)
            {
                File.SetCreationTime(filename, creationTime);
                File.SetLastWriteTime(filename, lastWriteTime);
            }
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Test if a stream can be written because it is a local stream.
    /// </summary>
    private static bool IsLocalStream(Stream stream, string path)
    {
        if (stream is not FileStream fileStream)
        {
            return false;
        }

        return fileStream.Name == path;
    }

    /// <summary>
    /// Builds a new asset with a given file name. The file name must be a physical path and a sub-path of the directory
    /// space managed by this object (instance).
    /// </summary>
    /// <param name="fileName">
    /// Must be in the base directory space managed by this instance. The input file name will be converted
    /// to relative file name
    /// </param>
    public Asset BuildAsset(string fileName)
    {
        // The trailing separator makes the base a folder, e.g. base "C:\Docs" and file
        // "C:\Docs\a\b.pdf" give "a/b.pdf".
        var root = new Uri(DirectoryName + Path.DirectorySeparatorChar);
        var uri = new Uri(fileName);
        var relativeUri = root.MakeRelativeUri(uri);

        // MakeRelativeUri returns the absolute uri unchanged when it cannot be made relative, for
        // example on another drive.
        if (relativeUri == uri)
        {
            throw new ArgumentException($"Must be sub-path of the base directory of this instance ({root}).",
                nameof(fileName));
        }

        string relativePath = Uri.UnescapeDataString(relativeUri.ToString());
        return new Asset(this, relativePath);
    }

    protected override IEnumerable<Asset> EnumerateAssetsCore(string extension, string folder)
    {
        string directoryName = DirectoryName;

        if (!string.IsNullOrEmpty(folder))
        {
            directoryName = Path.Combine(DirectoryName, folder);
        }

        if (!Directory.Exists(directoryName))
        {
            yield break;
        }

        // A null extension becomes ".*", so the search pattern "*.*" matches all files, including
        // ones without an extension.
        extension ??= "*";
        if (!extension.StartsWith("."))
        {
            extension = "." + extension;
        }

        string searchName = "*" + extension;
        var fileNames = SafelyGetAllDirectoryFiles(directoryName, searchName);

        // Deliver only assets that are not metadata or layout files.
        var FileNames = fileNames.Where(fileName => !IsInternalFile(fileName));

        foreach (string? fileName in FileNames)
        {
            // Runs lazily, one asset per file, as the caller enumerates.
            yield return BuildAsset(fileName);
        }
    }

    /// <summary>
    /// Subfolders come first, then this folder's files. Folders that cannot be read are skipped
    /// quietly, not thrown, so one locked folder does not stop the whole enumeration.
    /// </summary>
    private IEnumerable<string> SafelyGetAllDirectoryFiles(string directoryPath, string searchPattern)
    {
        var result = Enumerable.Empty<string>();
        try
        {
            var directories = Directory.EnumerateDirectories(directoryPath);
            foreach (var directory in directories)
            {
                result = result.Concat(SafelyGetAllDirectoryFiles(directory, searchPattern));
            }
        }
        catch (UnauthorizedAccessException)
        {
            // ignored
        }
        catch (IOException)
        {
            // ignored
        }
        catch (System.Security.SecurityException)
        {
            // ignored
        }
        try
        {
            result = result.Concat(Directory.EnumerateFiles(directoryPath, searchPattern));
        }
        catch (UnauthorizedAccessException)
        {
            // ignored
        }
        catch (IOException)
        {
            // ignored
        }
        catch (System.Security.SecurityException)
        {
            // ignored
        }

        return result;
    }

    /// <summary>
    /// Get full local path for an asset
    /// Internally, the asset name is relative to the directory name which is the provider base path.
    /// </summary>
    /// <param name="asset"></param>
    /// <returns></returns>
    private string GetLocalPath(Asset asset)
    {
        var root = new Uri(DirectoryName + Path.DirectorySeparatorChar);
        // asset.Uri must be relative. Resolving it against the base folder gives the absolute path
        // on disk.
        var uri = new Uri(asset.Uri, UriKind.Relative);
        return new Uri(root, uri).LocalPath;
    }

    private bool IsInternalFile(string fileName)
    {
        return MetadataProvider.IsInternalFile(fileName) || IsA5ProjectLockFile(fileName);
    }

    private bool IsA5ProjectLockFile(string fileName)
    {
        return string.Equals(Path.GetExtension(fileName), ".a5lock", StringComparison.OrdinalIgnoreCase);
    }


    private void VerifyWriteAccess()
    {
        if (IsReadOnly)
        {
            throw new InvalidOperationException(DirectoryName + " is read/only");
        }
    }
}
