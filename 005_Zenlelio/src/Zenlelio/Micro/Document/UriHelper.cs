using System;
using System.Linq;
namespace Zenlelio.Micro.Document;

/// <summary>
/// This class contains helper methods to work with uris.
/// </summary>
public static class UriHelper
{
    /// <summary>
    /// Normalizes the original path by replacing double backslashes with single backslashes and backslashes with forward slashes.
    /// </summary>
    /// <param name="originalPath">The original path to be normalized.</param>
    /// <returns>The normalized URI path.</returns>
    public static string MakeNormalizedUriPath(string originalPath)
    {
        // Normalize initial string
        string normalized = originalPath.Replace("\\\\", "\\"); // remove double backslaches
        // Runs after the double-backslash step, so "a\\\\b" becomes "a/b" rather than "a//b".
        normalized = normalized.Replace("\\", "/"); // replace backslashes with slashes

        return normalized;
    }

    /// <summary>
    /// Gets the parent folder URI from the given item URI.
    /// </summary>
    /// <param name="itemUri">The URI.</param>
    /// <returns>The parent folder URI.</returns>
    public static string GetParentFolderUri(string itemUri)
    {
        // Trailing slashes are ignored when searching, so "a/b/" and "a/b" both give "a/"; with no
        // slash the result is empty.
        int lastSlashPos = itemUri.TrimEnd('/').LastIndexOf('/');
        string parentUri = itemUri[..(lastSlashPos + 1)];

        return parentUri;
    }

    /// <summary>
    /// Gets the root folder uri from the given job|item uri.
    /// </summary>
    /// <param name="itemUri">Item uri.</param>
    /// <returns>Root folder uri.</returns>
    public static string GetRootFolderUriFromJobOrItem(string itemUri)
    {
        // Keeps the first two segments: "job/item/x" gives "job/item/", and "job" gives "job/".
        return string.Join("/", itemUri.Split('/').Take(2)) + "/";
    }

    /// <summary>
    /// Gets the relative uri of the specified itemUri,  which is relative to the specified baseUri.
    /// </summary>
    /// <param name="itemUri">The path from which built the relative URI .</param>
    /// <param name="baseUri">The base URI from whear build the relative URI.</param>
    /// <returns>The relative URI, which can be used to navigate from baseUri to itemUrI.</returns>
    public static string GetRelativeUri(string itemUri, string baseUri)
    {
        // Appending the slash keeps "a/bc" from counting as under base "a/b"; a null or empty base
        // is left unchanged.
        if (!string.IsNullOrEmpty(baseUri) && !baseUri.EndsWith("/"))
        {
            baseUri += "/";
        }

        // An empty base matches every item, so the item Uri is returned whole; an item outside the
        // base is also returned unchanged.
        if (baseUri == null || !itemUri.StartsWith(baseUri, StringComparison.InvariantCulture))
        {
            return itemUri;
        }

        return itemUri[baseUri.Length..];
    }

    /// <summary>
    /// Gets the leaf (last element)  from the specified item URI.
    /// </summary>
    /// <param name="itemUri">A URI.</param>
    /// <returns>The last element from the specified URI.</returns>
    public static string GetLeafName(string itemUri)
    {
        // For "a/b/" the slash before "b" is found, but the result still keeps the trailing slash,
        // giving "b/".
        int lastSlashPos = itemUri.TrimEnd('/').LastIndexOf('/');

        if (lastSlashPos < 0)
        {
            return itemUri;
        }

        return itemUri[(lastSlashPos + 1)..];
    }

    /// <summary>
    /// Returns the combination of a folder URI and an item URI.
    /// </summary>
    /// <param name="folderUri">The folder URI.</param>
    /// <param name="fileUri">The item URI.</param>
    /// <returns>The combined URI.</returns>
    public static string CombineUris(string folderUri, string fileUri)
    {
        // A null or empty folder returns the file Uri unchanged, with no leading slash added.
        if (string.IsNullOrEmpty(folderUri))
        {
            return fileUri;
        }

        // No check is made for a leading slash on fileUri, so "a/" plus "/b" gives "a//b".
        if (!folderUri.EndsWith("/", StringComparison.InvariantCulture))
        {
            folderUri += "/";
        }

        return folderUri + fileUri;
    }
}
