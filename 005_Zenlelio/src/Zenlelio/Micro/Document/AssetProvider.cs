using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;
namespace Zenlelio.Micro.Document;
public abstract class AssetProvider
{
    [Flags]
    public enum AssetProviderCapabilities
    {
        /// <summary>
        /// IsFileBased uses bit 1, not bit 0.
        /// </summary>
        Default = 0,
        IsFileBased = 1 << 1
    }

    private Collection<AssetProvider>? mergedProviders;

    public AssetProviderCapabilities Capabilities { get; protected set; }

    public string Id { get; set; }
    public bool IsReadOnly { get; set; }

    /// <summary>
    /// Created on first access, so providers that never merge do not allocate a collection.
    /// </summary>
    public Collection<AssetProvider> MergedProviders => mergedProviders ??= [];

    [return: NotNull]
    public IEnumerable<Asset> EnumerateAssets()
    {
        return EnumerateAssets(null, null);
    }

    [return: NotNull]
    public IEnumerable<Asset> EnumerateAssets([DisallowNull] string extension)
    {
        return EnumerateAssets(extension, null);
    }

    /// <summary>
    /// Normalizes its inputs for EnumerateAssetsCore, e.g. "pdf" becomes ".pdf" and "sub" becomes
    /// "sub/". A null extension stays null and means every file.
    /// </summary>
    [return: NotNull]
    public IEnumerable<Asset> EnumerateAssets(string extension, string? folder)
    {
        if (extension != null && !extension.StartsWith("."))
        {
            extension = "." + extension;
        }
        if (!string.IsNullOrEmpty(folder) && !folder.EndsWith("/"))
        {
            folder += "/";
        }
        return InternalEnumerate(extension, folder);
    }

    public abstract void CreateAttachmentsFromFolderContent(Asset asset);
    public abstract void DeleteAsset(Asset asset);

    [return: MaybeNull]
    public abstract Stream GetContent(Asset asset);

    public abstract string GetLocalFileName(Asset asset);
    public abstract void LoadMetadata(Asset asset);
    public abstract void SaveAsset(Asset asset, Stream stream, CancellationToken cancellationToken = default);
    public abstract void MoveAsset(Asset sourceAsset, Asset targetAsset, CancellationToken cancellationToken = default);
    public abstract void SaveMetadata(Asset asset);

    public virtual void SynchronizeFileTimes(Asset sourceAsset, Asset targetAsset)
    {
    }

    /// <summary>
    /// Override to deliver assets with given extension in given folder.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Folder is normalized in the sense that it either is null or empty or ends with a ’/’ if not null or empty.
    /// extension is — if not null or empty — in the format ".ext", case insensitive. "*" deliver all files including
    /// those without extension, and without the metadata files.
    /// </para>
    /// <para>For backward compatibility reasons, if extension is passed as not starting with a ".", .’ is prepended.</para>
    /// </remarks>
    protected abstract IEnumerable<Asset> EnumerateAssetsCore(string extension, string folder);

    /// <summary>
    /// This provider's own assets come first. Then come the merged providers' assets, with the last
    /// one added first. Each merged provider also includes its own merged providers. Nothing
    /// removes duplicates.
    /// </summary>
    private IEnumerable<Asset> InternalEnumerate(string extension, string folder)
    {
        if (mergedProviders is { } && mergedProviders.Any())
        {
            return EnumerateAssetsCore(extension, folder).Concat(mergedProviders.Reverse().SelectMany(provider => provider.EnumerateAssets(extension, folder)));
        }
        return EnumerateAssetsCore(extension, folder);
    }
}
