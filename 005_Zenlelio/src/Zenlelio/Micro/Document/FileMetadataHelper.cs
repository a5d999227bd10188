using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System;

namespace Zenlelio.Micro.Document;

/// <summary>
/// Helper class for updating file metadata.
/// </summary>
public static class FileMetadataHelper
{
    /// <summary>
    /// Updates the file metadata for a given metadata object using the specified file name.
    /// </summary>
    /// <param name="metadata">The metadata object to update.</param>
    /// <param name="fileName">The file name used to get additional metadata information.</param>
    public static void UpdateFileMetadata([DisallowNull] AssetMetadata metadata, [DisallowNull] string fileName)
    {
        CheckArgument.ThrowIfNull(metadata, nameof(metadata));
        CheckArgument.ThrowIfNull(fileName, nameof(fileName));

        // Uses a single shared real file system; the overload taking an IFileSystem lets tests
        // pass an in-memory one.
        UpdateFileMetadata(metadata, fileName, defaultFileSystem);
    }

    /// <summary>
    /// Updates the file metadata with the specified file information.
    /// </summary>
    /// <param name="metadata">The metadata to update.</param>
    /// <param name="fileName">The file name used to get the file metadata.</param>
    /// <param name="fileSystem">The file system used for file operations.</param>
    public static void UpdateFileMetadata([DisallowNull] AssetMetadata metadata, [DisallowNull] string fileName, IFileSystem fileSystem)
    {
        CheckArgument.ThrowIfNull(metadata, nameof(metadata));
        CheckArgument.ThrowIfNull(fileName, nameof(fileName));
        CheckArgument.ThrowIfNull(fileSystem, nameof(fileSystem));

        // A missing file fails here with a message naming it, before any metadata value is
        // written.
        if (!fileSystem.File.Exists(fileName))
        {
            throw new InvalidOperationException($"The file '{fileName}' does not exist.");
        }

        IFileInfo fileInfo = fileSystem.FileInfo.New(fileName);
        metadata.SetValue("File.Name", fileInfo.Name);
        metadata.SetValue("File.CreationTime", fileInfo.CreationTime);
        metadata.SetValue("File.Size", fileInfo.Length);
        metadata.SetValue("File.LastWriteTime", fileInfo.LastWriteTime);

        // File.FullName is only refreshed when the key is already present, so metadata that never
        // stored the full path does not gain it.
        if (metadata.ContainsKey("File.FullName"))
        {
            metadata.SetValue("File.FullName", fileInfo.FullName);
        }

        // Extension includes the leading period, for example ".txt", which the helper turns into
        // "TXT"; an empty extension gives an empty type.
        string? fileType = FileTypeHelper.GetFileTypeFromExtension(fileInfo.Extension);
        metadata.SetValue("File.Type", fileType);
    }

    private static readonly IFileSystem defaultFileSystem = new FileSystem();
}
