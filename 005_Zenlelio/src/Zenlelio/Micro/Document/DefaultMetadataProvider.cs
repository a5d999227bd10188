/*
 * Keeps asset metadata in an XML sidecar file named after the asset file plus ".metadata", then
 * applies metadata taken from the file itself on top of it. Load failures are logged rather than
 * thrown, so a broken sidecar does not stop the file metadata being added.
 */
using System;
using Microsoft.Extensions.Logging;
using System.IO;
using Zenlelio.Micro.Diagnostics;
using LoggerExtensions = Zenlelio.Micro.Diagnostics.LoggerExtensions;

namespace Zenlelio.Micro.Document;
/// <summary>
/// The default implementation of a metadataProvider. Loads and saves the
/// metadata from/to a file stored in the same folder
/// and with the name of the asset (file) + '.metadata'
/// </summary>
public class DefaultMetadataProvider : MetadataProvider
{
    static readonly ILogger Log = new Logger(typeof(DefaultMetadataProvider));

    /// <summary>
    /// Delete metadata file
    /// </summary>
    /// <param name="asset"></param>
    public override bool DeleteMetadata(Asset asset)
    {
        // A missing sidecar is not an error, and the method reports true on every path that
        // returns.
        string metaData = GetMetadataPath(asset);

        if (File.Exists(metaData))
        {
            File.Delete(metaData);
        }

        return true;
    }

    public override bool IsInternalFile(string path)
    {
        // Lets providers hide sidecar files from asset listings; the comparison ignores case, so
        // ".METADATA" counts too.
        return string.Equals(System.IO.Path.GetExtension(path), ".metadata", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Load metadata from the .metadata file.
    /// </summary>
    /// <param name="asset"></param>
    public override void LoadMetadata(Asset asset)
    {
        LoadMetadata(asset, true);
    }

    public override void LoadMetadata(Asset asset, bool overrideByOriginalFileMetadata)
    {
        // Without the asset file nothing is loaded, not even an existing sidecar.
        if (!File.Exists(asset.FileName))
        {
            return;
        }

        string metaData = GetMetadataPath(asset);

        if (File.Exists(metaData))
        {
            try
            {
                asset.Metadata.LoadFromXmlFile(metaData);
            }
            catch (Exception e)
            {
                LoggerExtensions.Error(Log, $"{nameof(LoadMetadata)}(): Failed to load metadata from file " +
                                                $"'{metaData}': {e}");
            }
        }

        // This runs after the sidecar is read, so the file's own metadata is applied on top of it.
        if( overrideByOriginalFileMetadata )
            FileMetadataHelper.UpdateFileMetadata(asset.Metadata, asset.FileName);
    }

    public override AssetMetadata LoadMetadata(string fileName)
    {
        // A fresh object is returned even when the file is missing, so callers never get null.
        AssetMetadata assetMetadata = new AssetMetadata();

        if (!File.Exists(fileName))
        {
            return assetMetadata;
        }

        // Same naming rule as GetMetadataPath, applied to a bare file name.
        string metaData = fileName + ".metadata";

        if (File.Exists(metaData))
        {
            try
            {
                assetMetadata.LoadFromXmlFile(metaData);
            }
            catch (Exception e)
            {
                LoggerExtensions.Error(Log, $"{nameof(LoadMetadata)}(): Failed to load metadata from file " +
                                                $"'{metaData}': {e}");
            }
        }

        FileMetadataHelper.UpdateFileMetadata(assetMetadata, fileName);

        return assetMetadata;
    }

    /// <summary>
    /// Save metadata to a .metadata file
    /// </summary>
    /// <param name="asset"></param>
    public override void SaveMetadata( Asset asset )
    {
        string metaData = GetMetadataPath(asset);

        // The asset may sit in a folder that does not exist yet; the fileName overload below
        // creates no directory.
        if (!Directory.Exists(Path.GetDirectoryName(metaData)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(metaData));
        }

        asset.Metadata.SaveToXmlFile("Metadata", metaData);
    }

    public override void SaveMetadata(AssetMetadata metadata, string fileName)
    {
        string metaData = fileName + ".metadata";

        metadata.SaveToXmlFile("Metadata", metaData);
    }

    /// <summary>
    /// Derive metadata full name
    /// </summary>
    /// <param name="asset"></param>
    /// <returns></returns>
    static string GetMetadataPath( Asset asset )
    {
        return asset.FileName + ".metadata";
    }
}
