namespace Zenlelio.Micro.Document;

/// <summary>
/// Represents a base class for providing metadata.
/// </summary>
public abstract class MetadataProvider
{
    /// <summary>
    /// Determines whether a file is an internal file.
    /// </summary>
    /// <param name="path">The path to the file.</param>
    /// <returns>True if the file is an internal file; otherwise, false.</returns>
    public abstract bool IsInternalFile(string path);

    /// <summary>
    /// Deletes the metadata for the ase at the specified URI.
    /// </summary>
    /// <param name="asset">The asset whose metadata needs to be deleted.</param>
    /// <returns>True if the metadata is successfully deleted; otherwise, false.</returns>
    public abstract bool DeleteMetadata(Asset asset);

    /// <summary>
    /// Loads the metadata from the ase at the specified URI into the provided asset.
    /// </summary>
    /// <param name="asset">The asset to load the metadata into.</param>
    public abstract void LoadMetadata(Asset asset);

    /// <summary>
    /// Loads the metadata from the ase at the specified URI into the provided asset.
    /// </summary>
    /// <param name="asset">The asset to load the metadata into.</param>
    /// <param name="overrideByOriginalFileMetadata">A boolean value indicating whether the metadata should be overridden by the original file metadata.</param>
    public abstract void LoadMetadata(Asset asset, bool overrideByOriginalFileMetadata);

    /// <summary>
    /// Saves the metadata of a ase to a specified URI.
    /// </summary>
    /// <param name="asset">The ase whose metadata is to be saved.</param>
    public abstract void SaveMetadata(Asset asset);

    /// <summary>
    /// Loads a metadata from a specified file.
    /// </summary>
    /// <param name="fileName">The path of the file from which the metadata is loaded.</param>
    /// <returns>The loaded metadata.</returns>
    public abstract AssetMetadata LoadMetadata(string fileName);

    /// <summary>
    /// Saves the specified metadata to a file.
    /// </summary>
    /// <param name="metadata">The metadata to be saved.</param>
    /// <param name="fileName">The path of the file to save the metadata to.</param>
    public abstract void SaveMetadata(AssetMetadata metadata, string fileName);
}
