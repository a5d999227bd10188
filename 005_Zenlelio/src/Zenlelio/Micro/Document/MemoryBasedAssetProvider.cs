/*
 * Keeps assets in memory in two dictionaries keyed by asset URI: one holds an Asset whose metadata
 * serves as the stored copy, the other holds a byte copy of the content. SaveAsset fills both
 * maps, GetContent wraps the stored bytes in a new stream, and DeleteAsset clears both entries.
 * MoveAsset reads the source's content through the asset, saves it under the target and then
 * deletes the source. Enumeration filters the stored assets by URI suffix and prefix.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System;

namespace Zenlelio.Micro.Document;

/// <summary>
/// Memory based asset provider.
/// </summary>
public class MemoryBasedAssetProvider : AssetProvider
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MemoryBasedAssetProvider"/> class.
    /// </summary>
    public MemoryBasedAssetProvider()
        : this(Guid.NewGuid().ToString())
    {
    }

    /// <summary>
    /// SaveAsset stores the caller's own instance. SaveMetadata creates a fresh Asset only when the
    /// URI is missing, and LoadMetadata merges from whichever one is stored.
    /// </summary>
    private readonly Dictionary<string, Asset> assetDictionary = new();
    /// <summary>
    /// Bytes are copied on save, so later writes to the caller's stream do not show up here.
    /// </summary>
    private readonly Dictionary<string, byte[]> contentDictionary = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="MemoryBasedAssetProvider"/> class.
    /// </summary>
    /// <param name="id">The id.</param>
    public MemoryBasedAssetProvider(string id)
    {
        this.Id = id;
    }

    /// <inheritdoc/>
    public override void CreateAttachmentsFromFolderContent(Asset asset)
    {
    }

    /// <inheritdoc/>
    public override void DeleteAsset(Asset asset)
    {
        this.assetDictionary.Remove(asset.Uri);
        this.contentDictionary.Remove(asset.Uri);
    }

    /// <inheritdoc/>
    public override Stream? GetContent(Asset asset)
    {
        this.contentDictionary.TryGetValue(asset.Uri, out var content);
        if (content != null)
        {
            // A new stream per call gives each caller its own position. An asset saved with a null
            // stream yields null here.
            return new MemoryStream(content);
        }

        return null;
    }

    /// <inheritdoc/>
    public override string? GetLocalFileName(Asset asset)
    {
        // No file on disk backs these assets.
        return null;
    }

    /// <inheritdoc/>
    public override void LoadMetadata(Asset asset)
    {
        if (this.assetDictionary.TryGetValue(asset.Uri, out var resultAsset))
        {
            asset.Metadata.Merge(resultAsset.Metadata, true);
        }
    }

    /// <inheritdoc/>
    public override void SaveAsset(Asset asset, Stream? stream, CancellationToken cancellationToken = default)
    {
        // A null stream keeps any content saved earlier under the same URI.
        this.assetDictionary[asset.Uri] = asset;
        if (stream != null)
        {
            if (stream is MemoryStream memoryStream)
            {
                // ToArray copies the whole buffer whatever the Position is, while the branch below
                // copies only from the current position onward.
                contentDictionary[asset.Uri] = memoryStream.ToArray();
            }
            else
            {
                using var memStream = new MemoryStream();
                stream.CopyTo(memStream);
                contentDictionary[asset.Uri] = memStream.ToArray();
            }
        }
    }

    /// <inheritdoc/>
    public override void MoveAsset(Asset sourceAsset, Asset targetAsset, CancellationToken cancellationToken = default)
    {
        // The content is copied into bytes before the using block disposes the source stream.
        using (var memStream = sourceAsset.GetContent())
        {
            this.SaveAsset(targetAsset, memStream, cancellationToken);
        }

        // When source and target are the same entry, there is nothing left to delete.
        if (sourceAsset.Provider != this || sourceAsset.Uri != targetAsset.Uri)
        {
            sourceAsset.Delete();
        }
    }

    /// <inheritdoc/>
    public override void SaveMetadata(Asset asset)
    {
        if (!this.assetDictionary.TryGetValue(asset.Uri, out Asset? resultAsset))
        {
            resultAsset = new Asset(this, asset.Uri);
            this.assetDictionary[asset.Uri] = resultAsset;
        }

        // check reference equals
        if (!ReferenceEquals(resultAsset, asset))
        {
            // Skipped when the stored instance is passed in, because merging it into itself would
            // change nothing.
            resultAsset.Metadata.Merge(asset.Metadata, true);
        }
    }

    /// <inheritdoc />
    protected override IEnumerable<Asset> EnumerateAssetsCore(string? extension, string? folder)
    {
        // normalize extension, to start always with a period (.)
        if (extension != null && !extension.StartsWith("."))
        {
            // Example: "txt" becomes ".txt", so "a/b.txt" matches but "a/btxt" does not.
            extension = "." + extension;
        }

        // The loop runs lazily over the live dictionary, so saving or deleting assets while
        // enumerating throws.
        foreach (var asset in this.assetDictionary.Values)
        {
            // filter by extension
            if (extension == null || asset.Uri.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase))
            {
                // filter by path
                if (folder == null || asset.Uri.StartsWith(folder, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The folder test is a plain case-insensitive prefix match, so "docs" also
                    // matches "docs2/a.txt".
                    yield return asset;
                }
            }
        }
    }
}
