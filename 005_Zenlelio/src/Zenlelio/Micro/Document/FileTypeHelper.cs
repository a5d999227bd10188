using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Document;

/// <summary>
/// Contains methods for determining the type of a file based on its extension.
/// </summary>
internal static class FileTypeHelper
{
    /// <summary>
    /// Gets the type of a file based on its extension.
    /// </summary>
    /// <param name="extension">The file extension.</param>
    /// <returns>The type of the file.</returns>
    [return: NotNull]
    public static string GetFileTypeFromExtension([DisallowNull] string extension)
    {
        CheckArgument.ThrowIfNull(extension, nameof(extension));
        // Only leading periods are removed and the result is upper-cased with invariant rules, so
        // ".pdf" and "PDF" both give "PDF".
        return extension.TrimStart('.').ToUpperInvariant();
    }
}
